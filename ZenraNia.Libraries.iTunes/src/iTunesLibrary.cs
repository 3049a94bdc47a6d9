/*
 * Exposes the player's library to the host as an ILibrary export. The COM application object is
 * created on first use, and its audio tracks are cached in a list. Genre, artist, album and track
 * queries then filter that cache through FilterHelpers. Every query method calls Init first, so
 * callers need no separate setup step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using ZenraNia.Libraries;

using static ZenraNia.Libraries.iTunes.FilterHelpers;

namespace ZenraNia.Libraries.iTunes
{
    [Serializable]
    [Export(typeof(ILibrary))]
    public class iTunesLibrary : ILibrary
    {
        internal iTunesLib.iTunesAppClass lib;
        internal IEnumerable<ITrack> tracks;

        public iTunesLibrary()
        {
            lib = null;
            tracks = Enumerable.Empty<ITrack>();
        }

        public void Init()
        {
            // The null check makes the track list get built once; later calls reuse it, so tracks
            // added to the player afterwards are not seen.
            if (this.lib == null)
            {
                this.lib = new iTunesLib.iTunesAppClass();

                // The player's track collection is indexed from 1, hence Range(1, Count); ToList
                // runs the COM reads once instead of on every query.
                this.tracks =
                    (from i in Enumerable.Range(1, this.lib.LibraryPlaylist.Tracks.Count)
                     let t = this.lib.LibraryPlaylist.Tracks[i]
                     where IsAudio(t)
                     select new Track(t))
                    .ToList();
            }
        }

        string ILibrary.GetName() => "iTunes";

        bool ILibrary.IsAvailable() => InstallationDetection.IsITunesInstalled();

        IEnumerable<string> ILibrary.GetGenres()
        {
            this.Init();

            return this.tracks.Select(track => ActivePatterns.Genre(track)).Distinct();
        }

        IEnumerable<string> ILibrary.GetArtists(IEnumerable<string> genres)
        {
            this.Init();

            return this.tracks.Where(a => HasGenre(genres, a)).Select(track => ActivePatterns.Artist(track)).Distinct();
        }

        IEnumerable<string> ILibrary.GetAlbums(IEnumerable<string> genres, IEnumerable<string> artists)
        {
            this.Init();

            // Grouping by the (Album, Artist) pair keeps one entry per artist's album, so two
            // artists with an album of the same name yield that name twice.
            return this.tracks.Where(t => (HasGenre(genres, t) && HasArtist(artists, t))).GroupBy(t => new Tuple<string, string>(t.Album, t.Artist)).Select(g => g.First()).Select(track => ActivePatterns.Album(track));
        }

        IEnumerable<ITrack> ILibrary.GetTracks(IEnumerable<string> genres, IEnumerable<string> artists, IEnumerable<string> albums)
        {
            this.Init();

            // The Where is deferred, so the filter lists are read only when the caller enumerates
            // the result.
            return this.tracks.Where(t => (HasGenre(genres, t) && HasArtist(artists, t) && HasAlbum(albums, t)));
        }
    }
}
