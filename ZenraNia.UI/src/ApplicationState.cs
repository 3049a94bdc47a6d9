/*
 * Shared UI state: a captured synchronization context, lookups of the library picked in the
 * ComboLibraries box and of settings, and selection managers for genres, artists and albums.
 * RefreshSelectionManagers resolves the library on the calling thread, then loads each manager
 * from that library on a thread-pool thread and calls SelectAll on it. Each settings read
 * constructs a fresh ApplicationSettings.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Microsoft.FSharp.Core;
using ZenraNia.Common;
using ZenraNia.Libraries;

namespace ZenraNia.UI
{
    public static partial class ApplicationState
    {
        /// <summary>
        /// Set from whichever thread first initializes the class, so it is null if that thread has
        /// no context; the setter lets callers replace it.
        /// </summary>
        private static SynchronizationContext uiContext = SynchronizationContext.Current;

        internal static SynchronizationContext UiContext
        {
            get { return uiContext; }
            set { uiContext = value; }
        }

        internal static string GetSelectedLibraryName(Window window)
        {
            // Throws if the window has no ComboLibraries element, and yields null when nothing is
            // selected.
            return (string)((System.Windows.Controls.ComboBox)XAML.FindControl("ComboLibraries", window)).SelectedItem;
        }

        internal static string GetDefaultLibrary()
        {
            return new ApplicationSettings().DefaultLibrary;
        }

        internal static ILibrary GetMediaLibrary(Window window)
        {
            string name = GetSelectedLibraryName(window);
            // Names are matched ordinally, and First throws InvalidOperationException when no
            // library matches.
            return Library.Libraries().First(l => String.Equals(l.GetName(), name));
        }

        internal static bool IsLibraryEnabled(ILibrary lib)
        {
            // The disabled list is checked first, so IsAvailable runs only for libraries not named
            // in it.
            bool disabled = new ApplicationSettings().DisabledLibraries.Any(a => String.Equals(a, lib.GetName()));
            return disabled ? false : lib.IsAvailable();
        }

        /// <summary>
        /// Each manager gets a key function; genres key by themselves, artists by the artist of their
        /// (artist, genre) pair, albums by album name only.
        /// </summary>
        private static readonly LibrarySelectionManager<string> genreSelectionManager =
            new LibrarySelectionManager<string>(FSharpFunc<string, string>.FromConverter(v => Util.Identity(v)));
        /// <summary>
        /// Artist keys come from Util.GetKey applied to both the artist and the genre.
        /// </summary>
        private static readonly LibrarySelectionManager<Tuple<string, string>> artistSelectionManager =
            new LibrarySelectionManager<Tuple<string, string>>(FSharpFunc<Tuple<string, string>, string>.FromConverter(t => Util.GetKey(t.Item1, t.Item2)));
        /// <summary>
        /// Albums key on Item1, the album name alone, so same-named albums by different artists
        /// share a key.
        /// </summary>
        private static readonly LibrarySelectionManager<Tuple<string, string, string>> albumSelectionManager =
            new LibrarySelectionManager<Tuple<string, string, string>>(FSharpFunc<Tuple<string, string, string>, string>.FromConverter(t => t.Item1));

        internal static LibrarySelectionManager<string> GenreSelectionManager
        {
            get { return genreSelectionManager; }
        }

        internal static LibrarySelectionManager<Tuple<string, string>> ArtistSelectionManager
        {
            get { return artistSelectionManager; }
        }

        internal static LibrarySelectionManager<Tuple<string, string, string>> AlbumSelectionManager
        {
            get { return albumSelectionManager; }
        }

        internal static void RefreshSelectionManagers(Window window)
        {
            var lib = GetMediaLibrary(window);
            // The library is read before queuing because WPF controls may only be touched from
            // their owning thread; the managers are then filled on a pool thread.
            ThreadPool.QueueUserWorkItem(state =>
            {
                GenreSelectionManager.SetAvailable(lib.GetGenres().ToList());
                GenreSelectionManager.SelectAll();

                // One pass yields an (artist, genre) and an (album, artist, genre) tuple per
                // track, so both lists share track order and keep duplicates.
                var pairs = lib.GetTracks(new string[0], new string[0], new string[0])
                    .Select(t => Tuple.Create(Tuple.Create(t.Artist, t.Genre), Tuple.Create(t.Album, t.Artist, t.Genre)))
                    .ToList();
                var artists = pairs.Select(p => p.Item1).ToList();
                var albums = pairs.Select(p => p.Item2).ToList();
                ArtistSelectionManager.SetAvailable(artists);
                ArtistSelectionManager.SelectAll();
                AlbumSelectionManager.SetAvailable(albums);
                AlbumSelectionManager.SelectAll();
            });
        }
    }
}
