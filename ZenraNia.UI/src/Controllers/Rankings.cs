/*
 * Builds the rankings page: it loads the page layout, then starts three background jobs that each
 * rank the media library by genre, artist or album under the current genre, artist and album
 * selections. Each job fills a named panel with one clickable label per ranked key. Ranking runs
 * inside an F# async started off the UI thread, which then switches to the shared UI context
 * before it touches controls. Clicking a label navigates to the matching view. RankBy adapts the
 * library ranking functions to the curried, list-based shape that GetTop and LoadItems expect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenraNia.Libraries;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using ZenraNia.Common;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using RankingsKey = ZenraNia.Libraries.Rankings.RankingsKey;
using LibraryRankings = ZenraNia.Libraries.Rankings;

namespace ZenraNia.UI.Controllers
{
    public static partial class Rankings
    {
        internal static TextBlock CreateSingleLabel<a, b>(a window, string k, b v, FSharpFunc<a, FSharpFunc<string, Unit>> fn)
        {

            TextBlock label = new TextBlock()
            {
                Text = k,
                TextWrapping = TextWrapping.Wrap
            };                                  

            // The handler captures window and k, so a click calls fn with this window and the
            // label's own text.
            label.MouseLeftButtonUp += (sender, e) => fn.Invoke(window).Invoke(k);
            return label;
        }

        internal static TextBlock CreateAlbumLabel<a>(Window window, string artist, string album, a v)
        {

            TextBlock label = new TextBlock()
            {
                Text = String.Format("{0} by {1}", album, artist),
                TextWrapping = TextWrapping.Wrap                
            };


            // Album navigation needs both parts of the pair, so the loader is applied to window,
            // then artist, then album.
            label.MouseLeftButtonUp += (sender, e) => ZenraNia.UI.Navigation.Loader.Album.Invoke(window).Invoke(artist).Invoke(album);

            return label;
        }

        internal static TextBlock CreateLabel<a,b>(a window, RankingsKey key, b v, FSharpFunc<a, FSharpFunc<String, Unit>> fn) where a : Window
        {
            // Pair keys become album labels and do not use fn. None gives an empty TextBlock with
            // no click handler. Any other key is cast as Single.
            if (key.IsPair)
            {
                var artist = ((RankingsKey.Pair)key).Item.Item1;
                var album = ((RankingsKey.Pair)key).Item.Item2;

                return CreateAlbumLabel(window, artist, album, v);
            }
            else if (key.IsNone)
            {
                return new TextBlock();
            }
            else
            {            
                var name = ((RankingsKey.Single) key).Item;
                return CreateSingleLabel(window, name, v, fn);
            }
        }     

        /// <summary>
        /// The top ten of the library over the genres, artists and albums the user selected.
        /// </summary>
        internal static FSharpList<Tuple<RankingsKey, b>> GetTop<a, b>(a lib,
            FSharpFunc<a, FSharpFunc<FSharpList<String>, FSharpFunc<FSharpList<String>, FSharpFunc<FSharpList<String>, FSharpFunc<int, FSharpList<Tuple<RankingsKey, b>>>>>>> fn)
        {
            // The three selections are read at call time and passed in genre, artist, album order,
            // followed by a count of 10.
            return fn.Invoke(lib).Invoke(ApplicationState.GenreSelectionManager.GetQueryItems()).Invoke(ApplicationState.ArtistSelectionManager.GetQueryItems())
                .Invoke(ApplicationState.AlbumSelectionManager.GetQueryItems()).Invoke(10);
        }

        internal static FSharpAsync<Unit> LoadItems<a, b>(Window window, String panelName, FrameworkElement page, a lib,
            FSharpFunc<a, FSharpFunc<FSharpList<String>, FSharpFunc<FSharpList<String>, FSharpFunc<FSharpList<String>, FSharpFunc<int, FSharpList<Tuple<RankingsKey, b>>>>>>> fn, FSharpFunc<Window, FSharpFunc<String, Unit>> clickFn)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // Delay defers the ranking until the async is started, so GetTop runs on the thread
            // that starts it rather than when LoadItems is called.
            return builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar => {
                var topItems = GetTop(lib, fn);
                // TextBlocks and panels are UI objects, so the work resumes on the stored UI
                // context before any labels are built.
                return builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
                {
                    // The panel is found by name inside page, and its children are replaced with
                    // one label per ranked item, kept in ranking order.
                    XAML.SetPanelChildren((Panel)XAML.FindControl(panelName, page),
                        ListModule.Map(FSharpFunc<Tuple<RankingsKey, b>, TextBlock>.FromConverter(x => CreateLabel(window, x.Item1, x.Item2, clickFn)), topItems));
                    return builder.Zero();
                }));
            }));
        }

        private static FSharpFunc<ILibrary, FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, FSharpFunc<int, FSharpList<Tuple<RankingsKey, double>>>>>>> RankBy(
            Func<ILibrary, FSharpFunc<IEnumerable<string>, FSharpFunc<IEnumerable<string>, FSharpFunc<IEnumerable<string>, FSharpFunc<int, FSharpList<Tuple<RankingsKey, double>>>>>>> rank)
        {
            return FSharpFunc<ILibrary, FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, FSharpFunc<int, FSharpList<Tuple<RankingsKey, double>>>>>>>.FromConverter(lib =>
            {
                // rank is applied once per library, and the resulting function is reused for the
                // three lists. FSharpList implements IEnumerable, so the lists pass straight
                // through.
                var ranked = rank(lib);
                return FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, FSharpFunc<int, FSharpList<Tuple<RankingsKey, double>>>>>>.FromConverter(first =>
                    FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, FSharpFunc<int, FSharpList<Tuple<RankingsKey, double>>>>>.FromConverter(second =>
                        FSharpFunc<FSharpList<string>, FSharpFunc<int, FSharpList<Tuple<RankingsKey, double>>>>.FromConverter(third =>
                            ranked.Invoke(first).Invoke(second).Invoke(third))));
            });
        }

        public static void Load(Window window)
        {
            var page = (Grid)XAML.LoadXaml("Rankings.xaml");                                                          
            
            var lib = ApplicationState.GetMediaLibrary(window);
            
            // FSharpAsync.Start with a null cancellation token runs each load on the thread pool,
            // so the three rankings may finish in any order.
            FSharpAsync.Start(LoadItems(window, "TopGenres", page, lib, RankBy(LibraryRankings.Genre), ZenraNia.UI.Navigation.Loader.Genre), null);
            FSharpAsync.Start(LoadItems(window, "TopArtists", page, lib, RankBy(LibraryRankings.Artist), ZenraNia.UI.Navigation.Loader.Artist), null);
            FSharpAsync.Start(LoadItems(window, "TopAlbums", page, lib, RankBy(LibraryRankings.Album), ZenraNia.UI.Navigation.Loader.Genre), null);

            // Navigation happens at once, and the panels fill in later as each async completes.
            ZenraNia.UI.Navigation.Navigate("Rankings", page, window);
        }
    }
}
