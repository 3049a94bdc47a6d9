/*
 * Wires the main window's toolbar and navigation buttons, the pages reached from them, and the
 * library combo box. Plain C# handlers that take a window and event arguments are turned by
 * Toolbar.ClickHandler into curried F# functions, which XAML.AddButtonClickWindow attaches by
 * control name. Page handlers pass the window to a page controller's Load, while the Back button
 * restores content from ZenraNia.UI.Navigation.history. Selection-count subscriptions post label
 * updates to ApplicationState.UiContext, so AddHandlers must run after that context is saved, as
 * MainWindow does in ContentRendered.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

using ZenraNia.Libraries;
using ZenraNia.UI.Controllers;
using ZenraNia.UI.Controllers.Information;
using ZenraNia.WebData;

using FSharpOption = Microsoft.FSharp.Core.FSharpOption<string>;

namespace ZenraNia.UI.Controllers
{
    public static partial class Toolbar
    {
        // Handles the Click event of the Options button
        internal static void ButtonOptionsClick
        (
            Window window,
            RoutedEventArgs args
        )
        {
            // Options.ShowWindow is given the main window and returns the dialog result tested
            // below.
            var dialogResult = Options.ShowWindow(window);

            // If the options window exits with
            // 'OK' and not 'cancel', update
            // the media library combo box
            if (dialogResult.Value)
                Navigation.SetMediaLibraries(window);
        }

        internal static void ButtonHelpClick(Window window, RoutedEventArgs args)
        {
            About.ShowWindow(window);
        }

        // Wraps a click handler so that it can be attached to a button of a window
        internal static FSharpFunc<Window, FSharpFunc<RoutedEventArgs, Unit>> ClickHandler
        (
            Action<Window, RoutedEventArgs> handler
        )
        {
            // The outer function takes the window and returns a second function that takes the
            // event arguments, so the handler is applied in two curried steps; returning null
            // yields F#'s unit value.
            return FSharpFunc<Window, FSharpFunc<RoutedEventArgs, Unit>>.FromConverter(target =>
                FSharpFunc<RoutedEventArgs, Unit>.FromConverter(args =>
                {
                    handler(target, args);

                    return null;
                }));
        }

        // Add behavior to all Toolbar buttons
        internal static void AddHandlers(Window window)
        {
            // The inner call runs first and its result is passed as the window argument of the
            // outer call, so ButtonHelp is wired before ButtonOptions on the same window.
            XAML.AddButtonClickWindow
            (
                "ButtonOptions",
                ClickHandler(ButtonOptionsClick),
                XAML.AddButtonClickWindow
                (
                    "ButtonHelp",
                    ClickHandler(ButtonHelpClick),
                    window
                )
            );
        }
    }
}

namespace ZenraNia.UI.Controllers
{
    public static partial class Navigation
    {
        // Shows the page at the head of the history and drops it from there
        internal static void ButtonBackClick(Window window, RoutedEventArgs args)
        {
            // history is an F# list whose head is the page to return to; Item2 of that pair is the
            // content placed in the ContentPane grid.
            var history = ZenraNia.UI.Navigation.history;
            // With an empty history there is nothing to show, so the current page and the history
            // stay unchanged.
            if (history.IsEmpty)
                return;
            XAML.SetPanelContents((Grid)XAML.FindControl("ContentPane", window), history.Head.Item2);
            // Replacing the list with its tail drops the entry just shown, so repeated Back clicks
            // walk back one entry at a time.
            ZenraNia.UI.Navigation.history = history.Tail;
            // Runs after the history is shortened so that it sees the updated list.
            ZenraNia.UI.Navigation.SetBackState(window);
        }

        internal static void ButtonHomeClick(Window window, RoutedEventArgs args)
        {
            Home.Load(window);
        }

        internal static void ButtonStatisticsClick(Window window, RoutedEventArgs args)
        {
            StatisticsMain.Load(window);
        }

        internal static void ButtonInformationClick(Window window, RoutedEventArgs args)
        {
            InformationMain.Load(window);
        }

        internal static void ButtonUserClick(Window window, RoutedEventArgs args)
        {
            User.Load(window);
        }

        internal static void ButtonEditLibrarySelectionClick(Window window, RoutedEventArgs args)
        {
            FilterLibrary.Load(window);
        }

        internal static void ButtonRankingsClick(Window window, RoutedEventArgs args)
        {
            Rankings.Load(window);
        }

        // Fills top-left corner label in Main Window
        internal static void UpdateLabelContentAsync<T>
        (
            FrameworkElement window,
            string name,
            T v
        )
        {
            // The work is built lazily: Delay wraps a function that runs only when the computation
            // starts. That function first switches to the saved UI context and then sets the
            // control, because WPF controls may only be changed from the thread that created them.
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;

            var work =
                builder
                    .Delay
                        (
                            FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unit =>
                                builder.Bind
                                (
                                    FSharpAsync.SwitchToContext(ApplicationState.UiContext),
                                    FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar =>
                                    {
                                        // Runs on the UI context after the switch; for example, a
                                        // genre count of 12 becomes the content of the control
                                        // named LabelGenreCount.
                                        XAML.SetControlContents
                                        <T>
                                        (
                                            name,
                                            window,
                                            v
                                        );

                                        // Zero ends the async computation with unit once the
                                        // content is set.
                                        return builder.Zero();
                                    })
                                ))
                        )
                ;

            // Start queues the computation and returns at once, so callers never wait for the
            // label; passing null gives no cancellation token option, so the default token is
            // used.
            FSharpAsync.Start(work, null);
        }

        // Add behavior to all navigation buttons
        internal static void AddHandlers(Window window)
        {
            // Nested the same way as Toolbar.AddHandlers: ButtonBack is attached first and
            // ButtonRankings last, and each call receives the window returned by the call inside
            // it.
            XAML.AddButtonClickWindow
            (
                "ButtonRankings",
                Toolbar.ClickHandler(ButtonRankingsClick),
                XAML.AddButtonClickWindow
                (
                    "ButtonEditLibrarySelection",
                    Toolbar.ClickHandler(ButtonEditLibrarySelectionClick),
                    XAML.AddButtonClickWindow
                    (
                        "ButtonUser",
                        Toolbar.ClickHandler(ButtonUserClick),
                        XAML.AddButtonClickWindow
                        (
                            "ButtonInformation",
                            Toolbar.ClickHandler(ButtonInformationClick),
                            XAML.AddButtonClickWindow
                            (
                                "ButtonStatistics",
                                Toolbar.ClickHandler(ButtonStatisticsClick),
                                XAML.AddButtonClickWindow
                                (
                                    "ButtonHome",
                                    Toolbar.ClickHandler(ButtonHomeClick),
                                    XAML.AddButtonClickWindow
                                    (
                                        "ButtonBack",
                                        Toolbar.ClickHandler(ButtonBackClick),
                                        window
                                    )
                                )
                            )
                        )
                    )
                )
            );

            // Add handlers that will update labels
            ApplicationState.GenreSelectionManager
                .Subscribe(FSharpFunc<int, Unit>.FromConverter(x =>
                {
                    // Each new count, such as 3 selected genres, reaches its label through the
                    // async hop to the UI context, wherever the notification is raised.
                    UpdateLabelContentAsync
                    (
                        window,
                        "LabelGenreCount",
                        x
                    );

                    return null;
                }))
                ;
            ApplicationState.ArtistSelectionManager
                .Subscribe(FSharpFunc<int, Unit>.FromConverter(x =>
                {
                    UpdateLabelContentAsync
                    (
                        window,
                        "LabelArtistCount",
                        x
                    );

                    return null;
                }))
                ;
            ApplicationState.AlbumSelectionManager
                .Subscribe(FSharpFunc<int, Unit>.FromConverter(x =>
                {
                    UpdateLabelContentAsync
                    (
                        window,
                        "LabelAlbumCount",
                        x
                    );

                    return null;
                }))
                ;
        }

        // FILLS the combo box with all the current available libraries
        internal static void SetMediaLibraries(Window window)
        {
            // The current selection is captured before the Clear below, because clearing the items
            // loses it. An existing selection wins; otherwise the stored default library is used.
            // An empty default leaves null, which here means no option.
            var combo = XAML.FindControl("ComboLibraries", window) as ComboBox;

            // Write the currently selected library, or default if none selected
            FSharpOption selectedItem =
                (combo.SelectedIndex >= 0) ?
                    FSharpOption.Some((combo.SelectedValue.ToString()))
                    : (ApplicationState.GetDefaultLibrary() != "") ?
                        FSharpOption.Some(ApplicationState.GetDefaultLibrary())
                        : null
                ;

            // Insert the correct items
            combo.Items.Clear();

            //Get all of the current libraries and display the enabled ones
            var libraries = Library.Libraries();
            // Only libraries that ApplicationState reports as enabled are listed, each shown by
            // its GetName value.
            foreach (var l in libraries.Where(lib => ApplicationState.IsLibraryEnabled(lib)))
                combo.Items.Add(l.GetName());

            // Select either the previously selected library, 
            // to be defaulted to: the previously selected library
            // or the first library if all else fails
            if (selectedItem != null)
            {
                // Reached only when an option is present, so Value holds the name to look for.
                var item = selectedItem.Value;

                // Attempt to reselect the last selected item
                foreach (var i in combo.Items)
                {
                    // Matching is by exact text. If several items match, the last one found stays
                    // selected; if none match, the index stays -1 and the check below falls back
                    // to the first item.
                    if (i.ToString().Equals(item))
                        combo.SelectedIndex = combo.Items.IndexOf(i);
                }
            }

            // First some options to automatically select an item
            // If nothing is selected after these
            if (combo.SelectedIndex == -1)
                combo.SelectedIndex = 0;

            // Refresh application state managers
            ApplicationState.RefreshSelectionManagers(window);
        }
    }

    /// <summary>
    /// Builds the landing page and hands it to ZenraNia.UI.Navigation.Navigate under the name
    /// MainPage.
    /// </summary>
    public static class Home
    {
        // Loads home page of the application
        internal static void Load(Window window)
        {
            // A fresh grid is loaded on every call, so its button handlers are attached anew each
            // time the home page is shown.
            var grid = XAML.LoadXaml("MainPage.xaml") as Grid;

            // Add event handlers
            XAML.AddButtonClick("ButtonTopRankedMusic_MP", grid, FSharpFunc<RoutedEventArgs, Unit>.FromConverter(args => { Rankings.Load(window); return null; }));
            XAML.AddButtonClick("ButtonRecommendations_MP", grid, FSharpFunc<RoutedEventArgs, Unit>.FromConverter(args => { User.Load(window); return null; }));
            XAML.AddButtonClick("ButtonYourLibrary_MP", grid, FSharpFunc<RoutedEventArgs, Unit>.FromConverter(args => { InformationMain.Load(window); return null; }));
            XAML.AddButtonClick("ButtonStatistics_MP", grid, FSharpFunc<RoutedEventArgs, Unit>.FromConverter(args => { StatisticsMain.Load(window); return null; }));

            // Load main page
            ZenraNia.UI.Navigation.Navigate("MainPage", grid, window);
        }
    }
}
