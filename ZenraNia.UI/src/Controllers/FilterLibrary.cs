/*
 * Builds the library filter screen as three cascading checkbox lists for genres, artists and
 * albums, each backed by its own selection manager. Load wires each "all" checkbox, fills every
 * list once, and subscribes each manager so that a change in its selection rebuilds the lists
 * below it. LoadOptions does its work on the UI context through an F# async, and the level it is
 * given decides which panels are rebuilt. Each item checkbox reports its own clicks back to its
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using ZenraNia.Common;
using static ZenraNia.Common.Levels;


namespace ZenraNia.UI.Controllers
{
    public static class FilterLibrary
    {
        /// <summary>
        /// The initial check state comes from the manager. The item string is stored as Content and
        /// is read back as the selection key.
        /// </summary>
        internal static CheckBox CreateCheckbox<T>(LibrarySelectionManager<T> selectionManager, string item)
        {                                       
                        var checkbox = new CheckBox 
                        { 
                            Content = item, IsChecked = Util.nullable(selectionManager.IsItemSelected(item))
                        };

                        // Click fires after WPF has toggled IsChecked, so the new state decides
                        // between Select and Deselect. The cast means Content must stay the item
                        // string.
                        checkbox.Click += (sender, e) =>
                        {
                            if (checkbox.IsChecked.GetValueOrDefault())
                                selectionManager.Select((string)checkbox.Content);
                            else
                                selectionManager.Deselect((string)checkbox.Content);
                        };
                        return checkbox;
        }


        internal static void LoadOptions(Grid filterLibrary, Level level)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;

            // Delay keeps the body from running until Start. Binding on SwitchToContext moves the
            // body onto the UI context, because it replaces panel children and sets check states
            // on WPF controls.
            var work = builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar =>
                builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext),
                    FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(switched =>
            {
                //Load all the checkboxes, Hierarchically filtered 
                if(level == Level.Genre)
                {
                    // Genres are filtered by nothing, so they are rebuilt only for the Genre
                    // level.
                    var panel = (StackPanel) XAML.FindControl("StackAvailableGenres", filterLibrary);
                    XAML.SetPanelChildren<CheckBox>
                                     (panel, SeqModule.ToList(ApplicationState.GenreSelectionManager.GetAvailableItems().Select(item => CreateCheckbox(ApplicationState.GenreSelectionManager, item))));
                }

                // Artists are shown only when their genre (Item2 of the tuple) is selected. Genre
                // rebuilds all three panels, Artist rebuilds artists and albums, Album rebuilds
                // only albums, and Track rebuilds none.
                if(level == Level.Genre || level == Level.Artist)
                {
                    var panel = (StackPanel) XAML.FindControl("StackAvailableArtists", filterLibrary);
                    XAML.SetPanelChildren<CheckBox>
                                     (panel, SeqModule.ToList(ApplicationState.ArtistSelectionManager.GetAvailableItemsWith(
                                         FSharpFunc<Tuple<string, string>, bool>.FromConverter(item => ApplicationState.GenreSelectionManager.IsItemSelected(item.Item2)))
                                         .Select(item => CreateCheckbox(ApplicationState.ArtistSelectionManager, item))));
                }

                // An album is shown only when both its genre (Item3) and its artist (Item2) are
                // selected.
                if(level == Level.Genre || level == Level.Artist || level == Level.Album)
                {
                    var panel = (StackPanel) XAML.FindControl("StackAvailableAlbums", filterLibrary);
                    XAML.SetPanelChildren<CheckBox>
                                     (panel, SeqModule.ToList(ApplicationState.AlbumSelectionManager.GetAvailableItemsWith(
                                         FSharpFunc<Tuple<string, string, string>, bool>.FromConverter(item =>
                                             ApplicationState.GenreSelectionManager.IsItemSelected(item.Item3) && ApplicationState.ArtistSelectionManager.IsItemSelected(item.Item2)))
                                         .Select(item => CreateCheckbox(ApplicationState.AlbumSelectionManager, item))));
                }

                // The "all" boxes are refreshed for every level, including Track, because any
                // selection change can alter AreAllSelected.
                XAML.SetIsChecked("CheckboxAllGenres", filterLibrary, ApplicationState.GenreSelectionManager.AreAllSelected());     
                XAML.SetIsChecked("CheckboxAllArtists", filterLibrary, ApplicationState.ArtistSelectionManager.AreAllSelected());     
                XAML.SetIsChecked("CheckboxAllAlbums", filterLibrary, ApplicationState.AlbumSelectionManager.AreAllSelected());     
                return builder.Zero();
            }))));

            // Passing null for the cancellation token leaves the async with the default token.
            FSharpAsync.Start(work, null);
        }

        //Special button handler for selecting all
        internal static void ToggleAllHandler<T>(LibrarySelectionManager<T> selectionManager, StackPanel items, RoutedEventArgs e)
        {

            // Comparing with true makes a null (indeterminate) state take the SelectNone branch.
            if (((CheckBox)e.Source).IsChecked == true)
            {
                //Significant performance boost doing raw updates & refreshing with the observable, compared with XAML.SetPanelChildren 
                selectionManager.SelectAll();
               
                // This loop only touches the children already in the panel, and it assumes each of
                // them is a CheckBox. Setting IsChecked from code does not raise Click, so the
                // per-item handlers do not call Select again.
                for (int i = 0; i <items.Children.Count; i++) 
                    ((CheckBox)items.Children[i]).IsChecked = Util.nullable(true);
                
            }
            else
            {
                selectionManager.SelectNone();
                
                for (int i = 0; i<items.Children.Count; i++) 
                    ((CheckBox)items.Children[i]).IsChecked = Util.nullable(false);
            }

        }


        /// <summary>
        /// The "all" box must be set before the handler is attached, so that its initial state
        /// matches the manager.
        /// </summary>
        internal static void SetupToggleAll<T>(string name, Grid parent, LibrarySelectionManager<T> selectionManager, StackPanel panel)
        {
            XAML.SetIsChecked(name, parent, selectionManager.AreAllSelected());     
            XAML.AddButtonClick(name, parent, FSharpFunc<RoutedEventArgs, Unit>.FromConverter(e => { ToggleAllHandler(selectionManager, panel, e); return null; }));
        }



        //Due to significant development of XAML elements, has been migrated to a single large XAML file
        internal static void Load(Window window)
        {
            // The grid is passed to every later FindControl and LoadOptions call, so all controls
            // are looked up inside it.
            var filterLibrary = (Grid) XAML.LoadXaml("FilterLibrary.xaml");

            SetupToggleAll("CheckboxAllGenres", filterLibrary, ApplicationState.GenreSelectionManager, 
                           (StackPanel) XAML.FindControl("StackAvailableGenres", filterLibrary));
            SetupToggleAll("CheckboxAllArtists", filterLibrary, ApplicationState.ArtistSelectionManager, 
                           (StackPanel) XAML.FindControl("StackAvailableArtists", filterLibrary));
            SetupToggleAll("CheckboxAllAlbums", filterLibrary, ApplicationState.AlbumSelectionManager,
                           (StackPanel) XAML.FindControl("StackAvailableAlbums", filterLibrary));
    

            // The Genre level is the only one that fills all three panels, so it is used for the
            // first load.
            LoadOptions(filterLibrary, Level.Genre);

            // Each subscription rebuilds the level below its own. For example, a genre change
            // reloads artists and albums, while an album change only refreshes the "all" boxes
            // through the Track level. The count argument is ignored.
            ApplicationState.GenreSelectionManager.Subscribe(FSharpFunc<int, Unit>.FromConverter(count => {LoadOptions(filterLibrary, Level.Artist); return null;}));
            ApplicationState.ArtistSelectionManager.Subscribe(FSharpFunc<int, Unit>.FromConverter(count => {LoadOptions(filterLibrary, Level.Album); return null;}));
            ApplicationState.AlbumSelectionManager.Subscribe(FSharpFunc<int, Unit>.FromConverter(count => {LoadOptions(filterLibrary, Level.Track); return null;}));

            // Navigation happens after the wiring is done, so the screen shows up with its
            // handlers already in place.
            ZenraNia.UI.Navigation.Navigate("EditLibrarySelection", filterLibrary, window);
        }
    }
}
