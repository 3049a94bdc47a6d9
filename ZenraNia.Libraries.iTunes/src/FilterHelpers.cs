/*
 * Provides the per-track predicates that library queries chain to filter by genre, artist, album
 * and media kind. Each Has* method reads the track's value through ActivePatterns, passes every
 * track when Util.EmptyOrCons gives its first case for the filter list, and otherwise requires an
 * exact match.
 */
using System.Collections.Generic;
using System.Linq;

using ZenraNia.Common;
using ZenraNia.Libraries;

namespace ZenraNia.Libraries.iTunes
{
    public static class FilterHelpers
    {
        internal static bool HasGenre(IEnumerable<string> genres, ITrack track)
        {
            var genre = ActivePatterns.Genre(track);

            if (Util.EmptyOrCons(genres).IsChoice1Of2)
            {
                return true;
            }

            // string.Equals(string, string) is ordinal and case-sensitive, so "Rock" does not
            // match "rock"; two nulls do match.
            return genres.Any(g => string.Equals(g, genre));
        }

        internal static bool HasArtist(IEnumerable<string> artists, ITrack track)
        {
            var artist = ActivePatterns.Artist(track);

            if (Util.EmptyOrCons(artists).IsChoice1Of2)
            {
                return true;
            }

            return artists.Any(a => string.Equals(a, artist));
        }

        internal static bool HasAlbum(IEnumerable<string> albums, ITrack track)
        {
            var album = ActivePatterns.Album(track);

            if (Util.EmptyOrCons(albums).IsChoice1Of2)
            {
                return true;
            }

            return albums.Any(a => string.Equals(a, album));
        }

        /// <summary>
        /// Videos (movies, music videos, TV shows) are left out; other tracks count as audio.
        /// </summary>
        internal static bool IsAudio(iTunesLib.IITTrack track)
        {
            // A track that is not a file or CD track, or is null, fails the type test and counts
            // as audio.
            return !(track is iTunesLib.IITFileOrCDTrack file) || file.VideoKind == iTunesLib.ITVideoKind.ITVideoKindNone;
        }
    }
}
