/*
 * Checks the web readers for Last.fm, Spotify, Freebase and MusicBrainz against the responses
 * served by the shared fixture, which points each service's _URL variable at its local server.
 * Readers that return an F# option appear as null in C# when the result is None. Several readers
 * distinguish None from Some of an empty list, and the assertions pin down which one each case
 * gives.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Xunit;
using ZenraNia.UI;
using ZenraNia.WebData;
using Freebase = ZenraNia.WebData.Freebase;
using LastFm = ZenraNia.WebData.LastFm;

namespace ZenraNia.Tests
{
    [Collection("services")]
    public class WebTests
    {
        [Fact]
        public void RecommendationsAreSimilarArtistsOutsideTheLibraryMostSharedFirst()
        {
            var lib = Services.Plugin("iTunes");
            var artists = new LibrarySelectionManager<Tuple<string, string>>(FSharpFunc<Tuple<string, string>, string>.FromConverter(t => t.Item1));
            // Every (artist, genre) pair in the library is made available, so IsItemAvailable
            // tells whether an artist is already in the collection.
            artists.SetAvailable(lib.GetTracks(new string[0], new string[0], new string[0]).Select(t => Tuple.Create(t.Artist, t.Genre)).ToList());
            var recommendations = UserRecommendations.Recommendations(lib, artists);
            // The three lists in the returned triple are held to identical expectations.
            foreach (var list in new[] { recommendations.Item1, recommendations.Item2, recommendations.Item3 })
            {
                // The top two are sorted before comparing because their order relative to each
                // other is not fixed by the test; both must score 2.
                Assert.Equal(new[] { "Muse:2", "Tricky:2" }, list.Take(2).Select(r => r.Item1 + ":" + r.Item2).OrderBy(r => r));
                Assert.Equal(11, list.Count());
                // A recommendation must be outside the library and must score either 1 or 2.
                Assert.DoesNotContain(list, r => artists.IsItemAvailable(r.Item1) || r.Item2 != 1 && r.Item2 != 2);
            }
        }

        [Fact]
        public void LastFmAlbumAndArtistReaders()
        {
            Assert.Equal("OK Computer is the third studio album by Radiohead.", LastFm.Album.GetInformation("Radiohead", "OK Computer").Value);
            Assert.Equal(new[] { "Airbag", "Paranoid Android", "Karma Police", "No Surprises" }, LastFm.Album.GetTracks("Radiohead", "OK Computer").Value);
            Assert.Equal("http://images.example/ok-computer.png", LastFm.Album.GetImageUrl("Radiohead", "OK Computer").Value);
            // A missing image gives None, not an empty string.
            Assert.Null(LastFm.Album.GetImageUrl("Radiohead", "Kid A"));
            Assert.Null(LastFm.Album.GetInformation("Radiohead", "Pablo Honey"));
            // The paragraph markup is kept inside the text.
            Assert.Equal("Radiohead are an English rock band from Abingdon.<p>They formed in 1985.", LastFm.Artist.GetBiography("Radiohead").Value);
            Assert.Null(LastFm.Artist.GetBiography("Coldplay"));
            Assert.Equal(new[] { "Massive Attack", "Tricky", "Bjork" }, LastFm.Artist.GetSimilarArtists("Portishead").Value);
            Assert.Null(LastFm.Artist.GetImageUrl("Massive Attack"));
            // The search also gives Miles Davis Quintet's album, which is not Miles Davis's.
            Assert.Equal(new[] { Tuple.Create("Kind of Blue", "kind-of-blue") }, LastFm.Artist.GetAlbums("Miles Davis"));
            // An unknown artist gives None for similar artists but an empty sequence for albums.
            Assert.Null(LastFm.Artist.GetSimilarArtists("Nobody"));
            Assert.Empty(LastFm.Artist.GetAlbums("Nobody"));
        }

        [Fact]
        public void SpotifyLinksMatchNameArtistAndAlbum()
        {
            // An empty album argument still finds the track, while a mismatched album gives Some
            // of an empty list.
            Assert.Equal(new[] { "spotify:track:RadioheadKarmaPolice" }, Spotify.GetTrack("Karma Police", "Radiohead", "").Value);
            Assert.Empty(Spotify.GetTrack("Kid A", "Radiohead", "OK Computer").Value);
            Assert.Equal(new[] { "spotify:album:MilesDavisKindofBlue" }, Spotify.GetAlbum("Kind of Blue", "Miles Davis").Value);
            Assert.Null(Spotify.GetAlbum("Kid A", "Portishead"));
            // GetAlbum gives None when nothing matches, unlike GetTrack's empty list.
            Assert.Null(Spotify.GetAlbum("Kid", ""));
            Assert.Equal("spotify:artist:Radiohead", Spotify.GetArtist("Radiohead").Value);
            Assert.Null(Spotify.GetArtist("Miles"));
            Assert.Equal("http://open.spotify.com/artist/Radiohead", Spotify.ConvertToHTTP("spotify:artist:Radiohead"));
            // A URI without its final part falls outside ConvertToHTTP's patterns, so F# raises
            // MatchFailureException.
            Assert.Throws<MatchFailureException>(() => Spotify.ConvertToHTTP("spotify:artist"));
        }

        [Fact]
        public void FreebaseGenreAndLabelPages()
        {
            // The genre is found even from a lower-case name.
            Assert.Equal("<p>Rock is a genre of popular music.</p>", Freebase.Genre.GetDescription("rock"));
            Assert.Equal(new[] { "Portishead", "Massive Attack", "Aphex Twin" }, Freebase.Genre.GetArtists("Electronic"));
            // A missing description comes back as fixed text rather than None.
            Assert.Equal("No description found", Freebase.Genre.GetDescription("Polka"));
            Assert.Empty(Freebase.Genre.GetArtists("Polka"));
            Assert.Equal("No description found", Freebase.Label.GetDescription("XL Recordings"));
            Assert.Equal(new[] { "Radiohead", "Adele" }, Freebase.Label.GetArtists("XL Recordings"));
        }

        [Fact]
        public void MusicBrainzArtistDatesAndLabels()
        {
            Assert.Equal(Tuple.Create("Person", "1926-05-26", "1991-09-28"), MusicBrainz.GetArtistDates("Miles Davis").Value);
            Assert.Equal(Tuple.Create("Group", "1990", "2009"), MusicBrainz.GetArtistDates("The Verve").Value);
            // The tuple is (type, begin, end), and an absent end date is null.
            Assert.Equal(Tuple.Create("Group", "1985", (string)null), MusicBrainz.GetArtistDates("Radiohead").Value);
            Assert.Null(MusicBrainz.GetArtistDates("Nobody"));
            Assert.Equal(new[] { "Parlophone", "XL Recordings" }, MusicBrainz.GetArtistRecordLabels("Radiohead").Value);
            // An unknown artist gives None for dates but Some of an empty list for labels.
            Assert.Empty(MusicBrainz.GetArtistRecordLabels("Nobody").Value);
        }
    }
}
