/*
 * Builds and shows the album information page for one artist and album, then fills it in the
 * background from Last.fm, Spotify and the local media library. Load creates the page, wires the
 * artist link and starts two independent asynchronous workflows before navigating, so the page
 * appears while data is still arriving. Each workflow fetches web data off the UI thread and hops
 * to the UI context only to touch controls. The Last.fm chain runs in a fixed order: artwork, then
 * article text, then the track list checked against the library.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZenraNia.Libraries;
using ZenraNia.WebData;

namespace ZenraNia.UI.Controllers.Information
{
    public static class Album
    {
        /// <summary>
        /// Adapts a C# thunk into the F# continuation that Bind and Delay expect, ignoring the unit
        /// argument so work runs only when the workflow reaches it.
        /// </summary>
        private static FSharpFunc<Unit, FSharpAsync<Unit>> Then(Func<FSharpAsync<Unit>> next)
        {
            return FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unit => next());
        }

        /// <summary>
        /// Binds a switch to the stored UI context ahead of next, so every control update inside
        /// next happens on the dispatcher thread.
        /// </summary>
        private static FSharpAsync<Unit> OnUiThread(FSharpAsyncBuilder builder, Func<FSharpAsync<Unit>> next)
        {
            return builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext), Then(next));
        }

        private static FSharpAsync<Unit> OnThreadPool(FSharpAsyncBuilder builder, Func<FSharpAsync<Unit>> next)
        {
            return builder.Bind(FSharpAsync.SwitchToThreadPool(), Then(next));
        }

        internal static FSharpAsync<Unit> LoadLastFm(Window window, Grid page, string artist, string album)
        {
            FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // Delay keeps the Last.fm request from running at call time; it runs only once the
            // returned workflow is started.
            return builder.Delay(Then(() =>
            {
                FSharpOption<string> imageUrl = ZenraNia.WebData.LastFm.Album.GetImageUrl(artist, album);
                // An F# None option is null in C#, so a null result means no artwork URL and the
                // image step becomes a no-op.
                FSharpAsync<Unit> showImage = imageUrl == null
                    ? builder.Zero()
                    : OnUiThread(builder, () =>
                    {
                        XAML.SetImageUrl("ImageArtwork", page, imageUrl.Value);
                        // Switching back keeps the following information download off the UI
                        // thread.
                        return OnThreadPool(builder, () => builder.Return<Unit>(null));
                    });
                return builder.Combine(showImage, builder.Delay(Then(() => LoadInformation(builder, window, page, artist, album))));
            }));
        }

        /// <summary>
        /// Both branches update the same viewer and differ only in the text; "No article found"
        /// replaces a missing article.
        /// </summary>
        private static FSharpAsync<Unit> LoadInformation(FSharpAsyncBuilder builder, Window window, Grid page, string artist, string album)
        {
            FSharpOption<string> info = ZenraNia.WebData.LastFm.Album.GetInformation(artist, album);
            FSharpAsync<Unit> showInfo = info == null
                ? OnUiThread(builder, () =>
                {
                    XAML.SetFlowDocument("FlowViewerInfo", page, CleanHtml.ConvertToFlowDocument("No article found"));
                    return builder.Zero();
                })
                : OnUiThread(builder, () =>
                {
                    XAML.SetFlowDocument("FlowViewerInfo", page, CleanHtml.ConvertToFlowDocument(info.Value));
                    return builder.Zero();
                });
            // Runs after showInfo has switched to the UI context, so collapsing the loading
            // indicator is a control update on the UI thread.
            return builder.Combine(showInfo, builder.Delay(Then(() =>
            {
                XAML.CollapseUiElement("LoadingInfo", page);
                return OnThreadPool(builder, () => LoadTracks(builder, window, page, artist, album));
            })));
        }

        /// <summary>
        /// When no track list comes back, the chain ends here with nothing added to StackTracks.
        /// </summary>
        private static FSharpAsync<Unit> LoadTracks(FSharpAsyncBuilder builder, Window window, Grid page, string artist, string album)
        {
            FSharpOption<IEnumerable<string>> tracks = ZenraNia.WebData.LastFm.Album.GetTracks(artist, album);
            if (tracks == null)
            {
                return builder.Zero();
            }

            return OnUiThread(builder, () =>
            {
                FSharpList<System.Windows.Controls.Label> trackLabels = SeqModule.ToList(tracks.Value.Select(title => new System.Windows.Controls.Label { Content = title }));
                XAML.SetPanelChildren((StackPanel)XAML.FindControl("StackTracks", page), trackLabels);
                // The library is fetched on the UI thread because it is looked up through the
                // window.
                ILibrary library = ApplicationState.GetMediaLibrary(window);

                return OnThreadPool(builder, () =>
                {
                    // The empty title array combined with the artist and album filters asks the
                    // library for every track it holds on this album.
                    IEnumerable<ITrack> availableTracks = library.GetTracks(new string[0], new[] { artist }, new[] { album });

                    return OnUiThread(builder, () =>
                    {
                        foreach (System.Windows.Controls.Label label in trackLabels)
                        {
                            // A listed title counts as owned when any library title contains it,
                            // ignoring case; for example "Intro" matches "Intro (Remastered)" and
                            // stays normal, while an unmatched title is greyed.
                            if (!availableTracks.Any(track => track.Title.ToLower().Contains(((string)label.Content).ToLower())))
                            {
                                label.Foreground = Brushes.Gray;
                            }
                        }
                        return builder.Zero();
                    });
                });
            });
        }

        internal static FSharpAsync<Unit> LoadSpotify(Window window, Grid page, string artist, string album)
        {
            FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Delay(Then(() =>
            {
                // GetAlbum takes the album before the artist, unlike the Last.fm calls.
                FSharpOption<IEnumerable<string>> links = ZenraNia.WebData.Spotify.GetAlbum(album, artist);
                // A missing result and an empty link list are both shown as unavailable.
                if (links == null || !links.Value.Any())
                {
                    return OnUiThread(builder, () =>
                    {
                        XAML.SetControlContents("SpotifyLink", page, "Not available on Spotify");
                        XAML.SetElementStyle("SpotifyLink", "LabelSpotifyUnavailable", page, window);
                        return builder.Zero();
                    });
                }

                return OnUiThread(builder, () =>
                {
                    // Only the first returned link is bound to the click handler.
                    string link = links.Value.First();
                    XAML.AddUIElementClick("SpotifyLink", FSharpFunc<MouseButtonEventArgs, Unit>.FromConverter(e =>
                    {
                        Spotify.Launch(link);
                        // null is the C# form of F# unit, the handler's required return value.
                        return null;
                    }), page);
                    return builder.Zero();
                });
            }));
        }

        internal static void Load(Window window, string artist, string album)
        {
            Grid page = (Grid)XAML.LoadXaml("AlbumInformation.xaml");

            XAML.SetControlContents("AlbumName", page, album);
            XAML.SetControlContents("ArtistName", page, artist);

            System.Windows.Controls.Label artistNameLabel = (System.Windows.Controls.Label)XAML.FindControl("ArtistName", page);
            // Clicking the artist name opens that artist's page in the same window.
            artistNameLabel.MouseLeftButtonUp += (sender, e) => FSharpFunc<Window, string>.InvokeFast(ZenraNia.UI.Navigation.Loader.Artist, window, artist);

            // Both workflows are started without cancellation tokens and are not awaited, so they
            // keep running even after navigating away.
            FSharpAsync.Start(LoadLastFm(window, page, artist, album), FSharpOption<CancellationToken>.None);
            FSharpAsync.Start(LoadSpotify(window, page, artist, album), FSharpOption<CancellationToken>.None);

            // The navigation key joins artist and album with colons, for example
            // "album:Bjork:Post".
            ZenraNia.UI.Navigation.Navigate("album:" + artist + ":" + album, page, window);
        }
    }
}
