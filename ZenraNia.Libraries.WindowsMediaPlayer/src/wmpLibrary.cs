/*
 * Exposes the local Windows Media Player library as an exported ILibrary. Each lookup calls Init
 * to create the player once, turns its filter lists into nested condition lists through
 * QueryHelpers, loads them into a media-collection query limited to "Audio", and yields results
 * lazily. StringList serves the distinct-value lookups, while GetTracks runs a playlist query and
 * wraps each item in Track.
 */
using System;

namespace ZenraNia.Libraries.WindowsMediaPlayer
{
	[Serializable]
	[System.ComponentModel.Composition.Export(typeof(ZenraNia.Libraries.ILibrary))]
	public class wmpLibrary : ZenraNia.Libraries.ILibrary
	{
		/// <summary>
		/// Stays null until Init runs, and every lookup calls Init before touching it.
		/// </summary>
		internal WMPLib.WindowsMediaPlayerClass lib;

		public wmpLibrary()
		{
			lib = null;
		}

		internal void Init()
		{
			if (lib == null) {
				lib = new WMPLib.WindowsMediaPlayerClass();
			}
		}

		/// <summary>
		/// Because this is an iterator, the query is only built when the caller starts enumerating.
		/// An empty parameters list, as GetGenres passes, adds no conditions. Whitespace-only
		/// values are skipped, but kept values are returned untrimmed.
		/// </summary>
		internal System.Collections.Generic.IEnumerable<string> StringList(string attribute, Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Collections.FSharpList<string>>> parameters)
		{
			WMPLib.IWMPMediaCollection2 mediaCollection = (WMPLib.IWMPMediaCollection2)lib.mediaCollection;
			WMPLib.IWMPQuery q = mediaCollection.createQuery();

			QueryHelpers.AddParameters(q, parameters);

			WMPLib.IWMPStringCollection sc = mediaCollection.getStringCollectionByQuery(attribute, q, "Audio", "", false);

			for (int i = 0, loopTo = sc.count - 1; i <= loopTo; i++) {
				if (!String.Equals(sc.Item(i).Trim(), "")) {
					yield return sc.Item(i);
				}
			}
		}

		string ILibrary.GetName() => "Windows Media Player";

		System.Collections.Generic.IEnumerable<string> ILibrary.GetGenres()
		{
			Init();

			return StringList("Genre", Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Collections.FSharpList<string>>>.Empty);
		}

		System.Collections.Generic.IEnumerable<string> ILibrary.GetArtists(System.Collections.Generic.IEnumerable<string> genres)
		{
			Init();

			return StringList("Artist", QueryHelpers.BuildCondition("Genre", genres));
		}

		/// <summary>
		/// Builds a throwaway player without storing it in lib. Any exception thrown during
		/// creation yields false.
		/// </summary>
		bool ILibrary.IsAvailable()
		{
			try {
				new WMPLib.WindowsMediaPlayerClass();
				return true;
			} catch (Exception ex) {
				return false;
			}
		}

		System.Collections.Generic.IEnumerable<string> ILibrary.GetAlbums(System.Collections.Generic.IEnumerable<string> genres, System.Collections.Generic.IEnumerable<string> artists)
		{
			Init();

			Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Collections.FSharpList<string>>> qParams;

			// When genres are blank, only artists filter; otherwise artists are added if present.
			// For example, genres ["Rock"] with blank artists gives BuildCondition("Genre",
			// ["Rock"]).
			if (!ZenraNia.Common.Util.isBlanks(genres).IsChoice1Of2) {
				if (ZenraNia.Common.Util.isBlanks(artists).IsChoice1Of2) {
					qParams = QueryHelpers.BuildCondition("Genre", genres);
				} else {
					qParams = QueryHelpers.BuildDoubleCondition("Genre", genres, "Artist", artists);
				}
			} else {
				qParams = QueryHelpers.BuildCondition("Artist", artists);
			}

			return StringList("Album", qParams);
		}

		System.Collections.Generic.IEnumerable<ZenraNia.Libraries.ITrack> ILibrary.GetTracks(System.Collections.Generic.IEnumerable<string> genres, System.Collections.Generic.IEnumerable<string> artists, System.Collections.Generic.IEnumerable<string> albums)
		{
			// GetTracks contains yield, so Init and the query run only when enumeration begins,
			// unlike GetAlbums, where Init runs on the call.
			Init();

			Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Collections.FSharpList<string>>> qParams;

			// Each blank list is dropped, and the number of remaining lists picks a single, double
			// or triple condition. When all three are blank, the Album branch is taken with the
			// blank albums.
			if (ZenraNia.Common.Util.isBlanks(genres).IsChoice1Of2) {
				if (ZenraNia.Common.Util.isBlanks(artists).IsChoice1Of2) {
					qParams = QueryHelpers.BuildCondition("Album", albums);
				} else if (ZenraNia.Common.Util.isBlanks(albums).IsChoice1Of2) {
					qParams = QueryHelpers.BuildCondition("Artist", artists);
				} else {
					qParams = QueryHelpers.BuildDoubleCondition("Artist", artists, "Album", albums);
				}
			} else if (ZenraNia.Common.Util.isBlanks(artists).IsChoice1Of2) {
				if (ZenraNia.Common.Util.isBlanks(albums).IsChoice1Of2) {
					qParams = QueryHelpers.BuildCondition("Genre", genres);
				} else {
					qParams = QueryHelpers.BuildDoubleCondition("Genre", genres, "Album", albums);
				}
			} else if (ZenraNia.Common.Util.isBlanks(albums).IsChoice1Of2) {
				qParams = QueryHelpers.BuildDoubleCondition("Genre", genres, "Artist", artists);
			} else {
				qParams = QueryHelpers.BuildTripleCondition("Genre", genres, "Artist", artists, "Album", albums);
			}

			WMPLib.IWMPMediaCollection2 mediaCollection = (WMPLib.IWMPMediaCollection2)lib.mediaCollection;
			WMPLib.IWMPQuery q = mediaCollection.createQuery();

			QueryHelpers.AddParameters(q, qParams);

			WMPLib.IWMPPlaylist playlist = mediaCollection.getPlaylistByQuery(q, "Audio", "", false);

			for (int i = 0, loopTo = playlist.count - 1; i <= loopTo; i++) {
				// Items with a blank Artist, Album or Title are skipped, so the yielded count can
				// be below playlist.count.
				if (!String.Equals(playlist[i].getItemInfo("Artist").Trim(), "") && !String.Equals(playlist[i].getItemInfo("Album").Trim(), "") && !String.Equals(playlist[i].getItemInfo("Title").Trim(), "")) {
					yield return new Track(playlist[i]);
				}
			}
		}
	}
}
