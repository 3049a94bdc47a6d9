/*
 * Builds an artist information page and fills it from several web sources in the background. Load
 * parses the page XAML, sets the artist name, starts four independent F# async workflows (Last.fm,
 * the local media library, Spotify and MusicBrainz) and navigates to the page straight away. Each
 * workflow fetches data off the UI thread, switches to ApplicationState.UiContext to change
 * controls, and in places switches back to the thread pool before its next fetch. The workflows
 * write to different named controls, so the order in which they finish does not matter. The label
 * helpers make clickable labels that navigate to further label, artist or album pages.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using ZenraNia.Libraries;
using ZenraNia.WebData;

namespace ZenraNia.UI.Controllers.Information
{
	public static class Artist
	{
		/// <summary>
		/// Wraps a C# lambda as the F# function from unit to async that the async builder's Delay
		/// and Bind expect, so the workflows can be written as nested lambdas.
		/// </summary>
		private static FSharpFunc<Unit, FSharpAsync<Unit>> AsyncStep(Func<FSharpAsync<Unit>> body)
		{
			return FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unit => body());
		}

		/// <summary>
		/// Clicking the label calls the curried navigation loader with the window and the record
		/// label name.
		/// </summary>
		internal static System.Windows.Controls.Label CreateLabelLabel(Window window, string name)
		{
			var label = new System.Windows.Controls.Label 
			{
				Content = name
			};

			label.MouseLeftButtonUp += (sender, e) => FSharpFunc<Window, string>.InvokeFast<Unit>(ZenraNia.UI.Navigation.Loader.Label, window, name);

			return label; 
		}

		internal static System.Windows.Controls.Label CreateArtistLabel(Window window, string artistName)
		{
			var label = new System.Windows.Controls.Label 
			{
				Content = artistName
			};

			label.MouseLeftButtonUp += (sender, e) => FSharpFunc<Window, string>.InvokeFast<Unit>(ZenraNia.UI.Navigation.Loader.Artist, window, artistName);

			return label; 
		}

		/// <summary>
		/// Album navigation needs both the artist and the album name, so both are captured and
		/// passed to the loader.
		/// </summary>
		internal static System.Windows.Controls.Label CreateAlbumLabel(Window window, string artistName, string albumName)
		{
			var label = new System.Windows.Controls.Label 
			{
				Content = albumName
			};

			label.MouseLeftButtonUp += (sender, e) => FSharpFunc<Window, string>.InvokeFast<string, Unit>(ZenraNia.UI.Navigation.Loader.Album, window, artistName, albumName);

			return label; 
		}

		/// <summary>
		/// Any string DateTime.Parse rejects, or a null, comes back unchanged rather than throwing.
		/// The long form follows the current culture.
		/// </summary>
		internal static string TryFormatDate(string date)
		{
			try {
				return DateTime.Parse(date).ToLongDateString();
			} catch (System.Exception) {
				return date;
			}
		}

		/// <summary>
		/// An option result of null means None, so each section is skipped or given a fallback.
		/// Each UI update switches back to the thread pool, so the next network fetch in the chain
		/// does not block the UI thread.
		/// </summary>
		internal static FSharpAsync<Unit> LoadLastFm(Window window, Grid page, string artistName)
		{
			var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
			return builder.Delay(AsyncStep(() => 
			{
				// Load Image
				FSharpAsync<Unit> loadImage;
				var imageUrlTmp = ZenraNia.WebData.LastFm.Artist.GetImageUrl(artistName);
				if (null != imageUrlTmp) 
				{
					var imageUrl = imageUrlTmp.Value;
					loadImage = builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext), AsyncStep(() => 
					{
						XAML.SetImageUrl("ImageArtist", page, imageUrl);

						return builder.Bind(FSharpAsync.SwitchToThreadPool(),
							AsyncStep(() => builder.Return<Unit>(null))
						);
					}));
				} else {
					loadImage = builder.Zero();
				}

				// Combine runs the image step to completion before the delayed similar-artists
				// step starts.
				return builder.Combine(loadImage, builder.Delay(AsyncStep(() => 
				{
					// Load Similar Artists
					FSharpAsync<Unit> loadSimilarArtists;
					var similarArtistsTmp = ZenraNia.WebData.LastFm.Artist.GetSimilarArtists(artistName);
					if (null != similarArtistsTmp) 
					{
						var similarArtists = similarArtistsTmp.Value;
						loadSimilarArtists = builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext), AsyncStep(() => 
						{
							XAML.SetPanelChildren<System.Windows.Controls.Label>(
								(Panel)XAML.FindControl("StackSimilarArtists", page), 
								SeqModule.ToList(
									SeqModule.Map(
										FSharpFunc<string, System.Windows.Controls.Label>.FromConverter(f => CreateArtistLabel(window, f)), 
										similarArtists)));

							return builder.Bind(FSharpAsync.SwitchToThreadPool(),
								AsyncStep(() => builder.Return<Unit>(null))
							);
						}));
					} else {
						loadSimilarArtists = builder.Zero();
					}

					// Unlike the steps before it, the biography step ends on the UI context in
					// both branches and does not switch back.
					return builder.Combine(loadSimilarArtists, builder.Delay(AsyncStep(() => 
					{
						// Load Biography
						FSharpAsync<Unit> loadBiography;
						var biographyTmp = ZenraNia.WebData.LastFm.Artist.GetBiography(artistName);
						if (null != biographyTmp) 
						{
							var biography = biographyTmp.Value;
							loadBiography = builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext), AsyncStep(() => 
							{
								XAML.SetFlowDocument("ArtistBiography", 
									page, CleanHtml.ConvertToFlowDocument(biography));

								return builder.Zero();
							}));
						} else {
							loadBiography = builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext), AsyncStep(() => 
							{
								XAML.SetFlowDocument("ArtistBiography", 
									page, CleanHtml.ConvertToFlowDocument("No biography found"));

								return builder.Zero();
							}));
						}

						// The collapse below relies on the biography step having left execution on
						// the UI context; it needs no switch of its own.
						return builder.Combine(loadBiography, builder.Delay(AsyncStep(() => 
						{
							// Load Albums
							XAML.CollapseUiElement("LoadingInfo", page);

							// The album fetch is moved to the thread pool because the step before
							// it left the workflow on the UI thread.
							return builder.Bind(FSharpAsync.SwitchToThreadPool(), AsyncStep(() => 
							{
								var albums = ZenraNia.WebData.LastFm.Artist.GetAlbums(artistName);

								return builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext), AsyncStep(() => 
								{
									XAML.SetPanelChildren<System.Windows.Controls.Label>(
										(Panel)XAML.FindControl("AllAlbums", page), 
										SeqModule.ToList(
											SeqModule.Map(
												FSharpFunc<Tuple<string, string>, System.Windows.Controls.Label>.FromConverter(album => CreateAlbumLabel(window, artistName, album.Item1)), 
												albums)));

									return builder.Zero();
								}));
							}));
						})));
					})));
				})));
			}));
		}

		/// <summary>
		/// The library is queried with an empty first list and a one-item list holding the artist
		/// name. The query runs on the starting thread, and only the panel update is marshalled to
		/// the UI context.
		/// </summary>
		internal static FSharpAsync<Unit> LoadOwnedAlbums(Window window, Grid page, ILibrary lib, string artistName)
		{
			var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
			return builder.Delay(AsyncStep(() => 
			{
				var ownedAlbumLabels = lib.GetAlbums(ListModule.Empty<string>(), 
					ListModule.OfArray(new [] {artistName}));

				return builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext), AsyncStep(() => 
				{
					XAML.SetPanelChildren<System.Windows.Controls.Label>(
						(Panel)XAML.FindControl("OwnedAlbums", page), 
						SeqModule.ToList(
							SeqModule.Map(
								FSharpFunc<string, System.Windows.Controls.Label>.FromConverter(albumName => CreateAlbumLabel(window, artistName, albumName)), 
								ownedAlbumLabels)));

					return builder.Zero();
				}));
			}));
		}

		/// <summary>
		/// The label is created by the page XAML and passed in. It gets either a click handler or
		/// an unavailable text and style, never both.
		/// </summary>
		internal static FSharpAsync<Unit> LoadSpotify(Window window, System.Windows.Controls.Label spotifyLink, string artistName)
		{
			var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
			return builder.Delay(AsyncStep(() => 
			{
				var spotifyTmp = ZenraNia.WebData.Spotify.GetArtist(artistName);
				// When a URI is found, this branch returns early, so the fallback below runs only
				// for None.
				if (null != spotifyTmp) 
				{
					var spotifyUri = spotifyTmp.Value;
					return builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext), AsyncStep(() => 
					{
						// The handler captures spotifyUri and is added once per workflow run.
						spotifyLink.MouseLeftButtonUp += (sender, e) => Spotify.Launch(spotifyUri); 

						return builder.Zero(); 
					}));
				}

				return builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext), AsyncStep(() => 
				{
					spotifyLink.Content = "Not Available on Spotify";
					// FindResource throws if the window has no resource with this key.
					spotifyLink.Style = (Style)window.FindResource("LabelSpotifyUnavailable");
					return builder.Zero();
				}));
			}));
		}

		internal static FSharpAsync<Unit> LoadMusicBrainz(Window window, Grid page, string artistName)
		{
			var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
			return builder.Delay(AsyncStep(() => 
			{
				// Load Dates
				FSharpAsync<Unit> loadDates;
				var mbDatesTmp = ZenraNia.WebData.MusicBrainz.GetArtistDates(artistName);
				if (null != mbDatesTmp) {
					var mbDates = mbDatesTmp.Value;
					var startDate = mbDates.Item2;
					var endDate = mbDates.Item3;
					// Only the exact type string "Person" gets the Born/Died captions; every other
					// value, including null, gets Founded/Disbanded.
					var valLabels = (string.Equals(mbDates.Item1, "Person") ? new Tuple<string, string>("Born", "Died") : new Tuple<string, string>("Founded", "Disbanded"));
					var startText = valLabels.Item1;
					var endText = valLabels.Item2;

					loadDates = builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext), AsyncStep(() => 
					{
						// Show Artist Dates
						if (null != startDate) {
							XAML.SetControlContents<string>(
								"LabelFoundedDate", page, startText + ": " + TryFormatDate(startDate)
							);
							XAML.ShowUiElement("LabelFoundedDate", page);
						}

						if (null != endDate) {
							XAML.SetControlContents<string>(
								"LabelEndDate", page, endText + ": " + TryFormatDate(endDate)
							);
							XAML.ShowUiElement("LabelEndDate", page);
						}

						// The whole dates heading is hidden only when both dates are missing; a
						// missing result from GetArtistDates hides it in the other branch.
						if (string.Equals(endDate, null) && string.Equals(startDate, null)) {
							XAML.CollapseUiElement("LabelNotableDates", page); 
						}

						return builder.Zero();
					})); 
				} else {
					loadDates = builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext), AsyncStep(() =>
					{
						// Hide Artist Dates
						XAML.CollapseUiElement("LabelNotableDates", page); 

						return builder.Zero();
					}));
				}

				return builder.Combine(loadDates, builder.Delay(AsyncStep(() =>
				{
					// Both branches of loadDates end on the UI context, so this collapse runs on
					// the UI thread.
					XAML.CollapseUiElement("LoadingDates", page);

					return builder.Bind(FSharpAsync.SwitchToThreadPool(), AsyncStep(() => 
					{
						// Load Record Labels
						var mbRecordLabelsTmp = ZenraNia.WebData.MusicBrainz.GetArtistRecordLabels(artistName);
						// The null check short-circuits before .Value is read. Both an absent
						// result and one that EmptyOrCons puts in its first case hide the record
						// label list and its caption.
						if (null == mbRecordLabelsTmp || ZenraNia.Common.Util.EmptyOrCons<string>(mbRecordLabelsTmp.Value).IsChoice1Of2)
						{
							return builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext), AsyncStep(() => 
							{
								XAML.CollapseUiElement("StackRecordLabels", page);
								XAML.CollapseUiElement("LabelRecordLabels", page);

								return builder.Zero();
							}));
						}

						var recordLabels = mbRecordLabelsTmp.Value;
						return builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext), AsyncStep(() => 
						{
							var stack = (StackPanel)XAML.FindControl("StackRecordLabels", page);
							XAML.SetPanelChildren<System.Windows.Controls.Label>(stack, SeqModule.ToList(
								SeqModule.Map(
									FSharpFunc<string, System.Windows.Controls.Label>.FromConverter(name => CreateLabelLabel(window, name)), 
									recordLabels)));

							return builder.Zero();
						}));
					}));
				})));
			}));
		}

		/// <summary>
		/// Entry point. The four workflows are started fire-and-forget with the default
		/// cancellation token and are not awaited. The page is therefore shown right away, with its
		/// loading indicators, and controls fill in as each source answers.
		/// </summary>
		public static void Load(Window window, string artistName)
		{
			var page = (Grid)XAML.LoadXaml("ArtistInformation.xaml");
			XAML.SetControlContents<string>("LabelArtistName", page, artistName);

			FSharpAsync.Start(Controllers.Information.Artist.LoadLastFm(window, page, artistName), null);
			FSharpAsync.Start(Controllers.Information.Artist.LoadOwnedAlbums(window, page, ApplicationState.GetMediaLibrary(window), artistName), null);
			FSharpAsync.Start(Controllers.Information.Artist.LoadSpotify(window, (System.Windows.Controls.Label)XAML.FindControl("SpotifyLink", page), artistName), null);
			FSharpAsync.Start(Controllers.Information.Artist.LoadMusicBrainz(window, page, artistName), null);

			// The navigation key joins a fixed prefix and the name, e.g. artist "Foo" gives
			// "ArtistInformation:Foo".
			ZenraNia.UI.Navigation.Navigate("ArtistInformation:" + artistName, 
				page, window);
		}
	}
}
