/*
 * Manages page navigation inside a window's content pane, keeping a back history and a replaceable
 * set of page loaders. Navigate first asks ShouldNavigate whether the move is allowed, then
 * AddToHistory records what the pane is showing, then the pane's contents are replaced and
 * SetBackState updates the back button. The history is shared static state, so every window that
 * navigates through this class reads and writes the same list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace ZenraNia.UI
{
    public static class Navigation
    {
        /// <summary>
        /// Immutable F# list with the newest entry at the head, because Cons prepends. Each entry
        /// pairs the id passed to Navigate with the element the pane showed just before that
        /// navigation.
        /// </summary>
        internal static FSharpList<Tuple<string, FrameworkElement>> history { get; set; } = FSharpList<Tuple<string, FrameworkElement>>.Empty;

        internal static void SetBackState(Window window)
        {
            Button backButton = (Button)UI.XAML.FindControl("ButtonBack", window);
            // TailOrNull is null only for an empty list, so the button is dimmed only when no
            // entry has been recorded. A one-entry list still counts as able to go back.
            if (history.TailOrNull == null)
                backButton.Opacity = 0.5; //We can't go back anymore
            else
                backButton.Opacity = 1.0;
        }
        
        // Repetitive navigation can cause problems, so test that we're safe to navigate
        internal static bool ShouldNavigate(string id, Grid contentPane)
        {
            // An empty pane means nothing is displayed yet, so any page is allowed, even
            // "MainPage".
            if (contentPane.Children.Count == 0)
                return true;

            if (history.TailOrNull == null)
                return !String.Equals(id, "MainPage"); // Don't navigate to main page twice

            // Blocks a repeat of the most recent target: with head id "Artist", navigating to
            // "Artist" again returns false.
            return !String.Equals(history.Head.Item1, id);
        }

        internal static void AddToHistory(string id, Grid contentPane)
        {
            if (contentPane.Children.Count > 0)
            {
                // Only the pane's first child is recorded, and it must be a FrameworkElement or
                // the cast throws.
                history = FSharpList<Tuple<string, FrameworkElement>>.Cons(new Tuple<string, FrameworkElement>(id, (FrameworkElement)contentPane.Children[0]), history);
            }
        }
       

        internal static void Navigate(string id, FrameworkElement content, Window window)
        {
            Grid contentPane = (Grid)UI.XAML.FindControl("ContentPane", window);

            if( Navigation.ShouldNavigate(id, contentPane))
            {
                // This has to run before SetPanelContents, which clears the pane and would leave
                // nothing to record.
                AddToHistory(id, contentPane);
                UI.XAML.SetPanelContents(contentPane, content);
                SetBackState(window);
            }
            else System.Diagnostics.Debug.WriteLine("Navigation blocked");
        }

        /// <summary>
        /// Holds four curried loader functions, each taking the window and then one or more
        /// strings. The album loader takes two strings. The fields are set only by the constructor,
        /// so an instance cannot change after it is built.
        /// </summary>
        [Serializable]
        internal sealed class LoaderType
        {
            private FSharpFunc<Window, FSharpFunc<String, Unit>> _Genre;
            internal FSharpFunc<Window, FSharpFunc<String, Unit>> Genre { get { return this._Genre; } }

            private FSharpFunc<Window, FSharpFunc<String, Unit>> _Artist;
            internal FSharpFunc<Window, FSharpFunc<String, Unit>> Artist { get { return this._Artist; } }

            private FSharpFunc<Window, FSharpFunc<String, FSharpFunc<String, Unit>>> _Album;
            internal FSharpFunc<Window, FSharpFunc<String, FSharpFunc<String, Unit>>> Album { get { return this._Album; } }

            private FSharpFunc<Window, FSharpFunc<String, Unit>> _Label;
            internal FSharpFunc<Window, FSharpFunc<String, Unit>> Label { get { return this._Label; } }

            internal LoaderType(FSharpFunc<Window, FSharpFunc<string, Unit>> genre, FSharpFunc<Window, FSharpFunc<string, Unit>> artist, FSharpFunc<Window, FSharpFunc<String, FSharpFunc<String, Unit>>> album,
                              FSharpFunc<Window, FSharpFunc<string, Unit>> label)
            {
                _Genre = genre;
                _Artist = artist;
                _Album = album;
                _Label = label;
            }
        }

        /// <summary>
        /// The default loaders do nothing: each one returns null as its Unit result. Callers
        /// replace the whole instance through the setter.
        /// </summary>
        internal static LoaderType Loader { get; set; } = new LoaderType(
            genre: FSharpFunc<Window, FSharpFunc<string, Unit>>.FromConverter(w => FSharpFunc<string, Unit>.FromConverter(s => null)),
            artist: FSharpFunc<Window, FSharpFunc<string, Unit>>.FromConverter(w => FSharpFunc<string, Unit>.FromConverter(s => null)),
            album: FSharpFunc<Window, FSharpFunc<string, FSharpFunc<string, Unit>>>.FromConverter(w => FSharpFunc<string, FSharpFunc<string, Unit>>.FromConverter(s => FSharpFunc<string, Unit>.FromConverter(t => null))),
            label: FSharpFunc<Window, FSharpFunc<string, Unit>>.FromConverter(w => FSharpFunc<string, Unit>.FromConverter(s => null)));
    }
}
