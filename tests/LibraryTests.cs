/*
 * Exercises both player plug-ins through the shared services fixture, which points ITUNES_LIBRARY
 * and WMP_LIBRARY at the track files and copies the plug-in assemblies into the Extensions folder
 * that Library.Libraries() reads. Theory rows run the same assertions against each player:
 * discovery and availability, filtered genre, artist, album and track queries, analytics grouped
 * by level, and curried rankings. Expected values are tied to the contents of those track files,
 * so editing the files means updating these numbers.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Xunit;
using ZenraNia.Libraries;
using Level = ZenraNia.Common.Levels.Level;

namespace ZenraNia.Tests
{
    /// <summary>
    /// One Services instance is shared by every class in this collection, and xUnit does not run
    /// those classes in parallel, so the environment changes below cannot race with other tests.
    /// </summary>
    [Collection("services")]
    public class LibraryTests
    {
        /// <summary>
        /// An empty filter means no restriction, as the 13-track total below shows.
        /// </summary>
        private static readonly string[] None = new string[0];

        private static string[] L(params string[] xs) => xs;

        [Fact]
        public void DiscoveryFindsBothPluginsWhoseAvailabilityFollowsTheSettings()
        {
            var libraries = Library.Libraries().ToList();
            // Ordinal comparison puts the upper-case "W" ahead of the lower-case "i".
            Assert.Equal(new[] { "Windows Media Player", "iTunes" }, libraries.Select(l => l.GetName()).OrderBy(n => n, StringComparer.Ordinal));
            Assert.All(libraries, l => Assert.True(l.IsAvailable()));
            var itunes = Environment.GetEnvironmentVariable("ITUNES_LIBRARY");
            var wmp = Environment.GetEnvironmentVariable("WMP_LIBRARY");
            // The same library objects flip to unavailable below, so IsAvailable must read the
            // settings at call time rather than once at discovery.
            try
            {
                Environment.SetEnvironmentVariable("ITUNES_LIBRARY", null);
                // Appending ".missing" gives a path the fixture never creates, so the WMP plug-in
                // cannot find its file.
                Environment.SetEnvironmentVariable("WMP_LIBRARY", itunes + ".missing");
                Assert.All(libraries, l => Assert.False(l.IsAvailable()));
            }
            finally
            {
                // Restoring both variables is required because later tests in the shared
                // collection read the same files.
                Environment.SetEnvironmentVariable("ITUNES_LIBRARY", itunes);
                Environment.SetEnvironmentVariable("WMP_LIBRARY", wmp);
            }
        }

        /// <summary>
        /// The same Rock filter on Coldplay and The Verve returns "Greatest Hits" twice from iTunes
        /// but only once from Windows Media Player.
        /// </summary>
        [Theory]
        [InlineData("iTunes", 2)]
        [InlineData("Windows Media Player", 1)]
        public void PluginReadsItsPlayersCollection(string name, int greatestHits)
        {
            var lib = Services.Plugin(name);
            Assert.Equal(new[] { "Electronic", "Jazz", "Rock" }, lib.GetGenres().OrderBy(g => g));
            Assert.Equal(new[] { "Massive Attack", "Portishead", "Radiohead" }, lib.GetArtists(L("Electronic")).OrderBy(a => a));
            Assert.Equal(Enumerable.Repeat("Greatest Hits", greatestHits), lib.GetAlbums(L("Rock"), L("Coldplay", "The Verve")));
            Assert.Equal(new[] { "Kid A" }, lib.GetAlbums(L("Electronic"), L("Radiohead")));
            // The video and (for WMP) the blank-titled item of OK Computer are left out.
            var tracks = lib.GetTracks(L("Rock"), L("Radiohead"), L("OK Computer")).ToList();
            Assert.Equal(new[] { "Airbag", "Karma Police", "Paranoid Android" }, tracks.Select(t => t.Title).OrderBy(t => t));
            var track = tracks.Single(t => t.Title == "Paranoid Android");
            Assert.Equal(Tuple.Create(386.0, "Rock", "OK Computer", "Radiohead", 40, 1997), Tuple.Create(track.Length, track.Genre, track.Album, track.Artist, track.Playcount, track.Year));
            Assert.Equal(13, lib.GetTracks(None, None, None).Count());
            // No OrderBy here, so the tracks must come back in the collection's own order.
            Assert.Equal(new[] { "So What", "Blue in Green" }, lib.GetTracks(None, L("Miles Davis"), None).Select(t => t.Title));
        }

        [Theory]
        [InlineData("iTunes")]
        [InlineData("Windows Media Player")]
        public void StatisticsOfTheSelection(string name)
        {
            var lib = Services.Plugin(name);
            // Each result pairs a key tuple with a value; the dictionary keys on the key's first
            // item.
            var totals = Analytics.GetPlaycounts(lib, Level.Artist, false, L("Electronic"), None, None).ToDictionary(r => r.Item1.Item1, r => r.Item2);
            Assert.Equal(new[] { 38.0, 34.0, 52.0 }, new[] { totals["Radiohead"], totals["Massive Attack"], totals["Portishead"] });
            var averages = Analytics.GetDurations(lib, Level.Genre, true, None, None, None).ToDictionary(r => r.Item1.Item1, r => r.Item2);
            Assert.Equal(449.5, averages["Jazz"]);
            // Album keys carry the artist, so the two artists' Greatest Hits stay apart.
            var albums = Analytics.GetSongCounts(lib, Level.Album, false, L("Rock"), None, None).ToList();
            // Rows are expected in this order, so albums[2] is The Verve's album rather than
            // Coldplay's.
            Assert.Equal(new[] { 3.0, 1.0, 1.0 }, albums.Select(r => r.Item2));
            Assert.Equal(Tuple.Create("Greatest Hits", "The Verve"), albums[2].Item1);
            // The track level is not grouped: the two tracks titled Greatest Hits stay two rows.
            Assert.Equal(2, Analytics.GetPlaycounts(lib, Level.Track, true, L("Rock"), L("Coldplay", "The Verve"), None).Count());
            // The Verve's track has no year and is left out.
            Assert.Equal(new[] { Tuple.Create("Coldplay", 2008) }, Analytics.GetYears(lib, Level.Artist, true, None, L("Coldplay", "The Verve"), None));
        }

        /// <summary>
        /// Each ranking is curried: the library, then the genre, artist and album filters, then how
        /// many rows to keep.
        /// </summary>
        [Fact]
        public void RankingsOfTheSelectionHighestFirst()
        {
            var lib = Services.Plugin("iTunes");
            var empty = FSharpList<string>.Empty;
            // Electronic's 124 is the sum of its artists' playcounts asserted above: 38 + 34 + 52.
            var genres = Rankings.Genre(lib).Invoke(empty).Invoke(empty).Invoke(empty).Invoke(2);
            Assert.Equal(new[] { "Electronic:124", "Rock:99" }, genres.Select(r => ((Rankings.RankingsKey.Single)r.Item1).Item + ":" + r.Item2));
            var artists = Rankings.Artist(lib).Invoke(L("Rock")).Invoke(empty).Invoke(empty).Invoke(5);
            Assert.Equal(new[] { "Radiohead", "The Verve", "Coldplay" }, artists.Select(r => ((Rankings.RankingsKey.Single)r.Item1).Item));
            // Album rankings use a Pair key ordered artist then album, the reverse of the
            // analytics album key.
            var album = Rankings.Album(lib).Invoke(empty).Invoke(empty).Invoke(empty).Invoke(1).Single();
            Assert.True(album.Item1.IsPair);
            Assert.Equal(Tuple.Create("Radiohead", "OK Computer"), ((Rankings.RankingsKey.Pair)album.Item1).Item);
            Assert.Equal(87.0, album.Item2);
        }
    }
}
