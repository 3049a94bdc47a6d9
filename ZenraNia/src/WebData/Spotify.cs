/*
 * Looks up links to tracks, albums and artists by asking a web search service for XML and keeping
 * the entries whose names match exactly. Each lookup sends its query through Request, which keeps
 * every reply in a shared map keyed by item type and query text, so repeated identical searches
 * reuse the stored root element. The lookups return an F# option, where null stands for None when
 * nothing matches or any step throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace ZenraNia
{
    namespace WebData
    {
        public static partial class Spotify
        {
            /// <summary>
            /// The map is immutable, so adding a reply replaces the whole field with a new map
            /// rather than changing it in place.
            /// </summary>
            internal static FSharpMap<Tuple<string,string>, XElement> queryCache = new FSharpMap<Tuple<string, string>, XElement>(Enumerable.Empty<Tuple<Tuple<string, string>, XElement>>());
            /// <summary>
            /// The search service's address, from SPOTIFY_URL.
            /// </summary>
            internal static string ServiceUrl => Environment.GetEnvironmentVariable("SPOTIFY_URL") ?? "http://ws.spotify.com/search/1/";

            /// <summary>
            /// Searches items of the type (track, album, artist) for the query text and returns the
            /// reply's root element; a reply is remembered, so the same search is asked once.
            /// </summary>
            internal static XElement Request(string type, string query)
            {
                var key = Tuple.Create(type, query);
                var cached = MapModule.TryFind(key, queryCache);
                // TryFind gives null for no entry, so only a stored reply returns early and skips
                // the download.
                if (cached != null) return cached.Value;
                using (var web = new System.Net.WebClient())
                {
                    // UTF-8 decoding keeps non-ASCII names intact so they can later be compared
                    // exactly with the caller's text.
                    web.Encoding = System.Text.Encoding.UTF8;
                    // The address is the base plus the type and an escaped query, so a query of "a
                    // b" is sent as "a%20b".
                    var reply = XDocument.Parse(web.DownloadString(ServiceUrl + type + "?q=" + Uri.EscapeDataString(query))).Root;
                    // The reply is stored only after it has parsed; a failed download or bad XML
                    // throws before this point and leaves the cache unchanged.
                    queryCache = MapModule.Add(key, reply, queryCache);
                    return reply;
                }
            }

            public static FSharpOption<IEnumerable<string>> GetTrack(string name, string artist, string album)
            {
                try
                {
                    // All three values are joined with spaces into a single search text; an empty
                    // artist or album counts as matching any entry.
                    var links = from e in (XmlHelpers.GetElements(FSharpList<string>.Cons("track", FSharpList<string>.Empty),
                                                     Request("track", name + " " + artist + " " + album)))
                             let artistMatches = (artist == "" || XmlHelpers.GetElementValue(
                                                  XmlHelpers.GetElement(FSharpList<string>.Cons("artist", FSharpList<string>.Cons("name", FSharpList<string>.Empty)), e)) == artist)
                             let albumMatches = (album == "" || XmlHelpers.GetElementValue(
                                                  XmlHelpers.GetElement(FSharpList<string>.Cons("album", FSharpList<string>.Cons("name", FSharpList<string>.Empty)), e)) == album)
                             where artistMatches && albumMatches
                             select XmlHelpers.GetAttributeValue("href", e);
                    // This returns Some even when no entry passed the filters, unlike GetAlbum.
                    return FSharpOption<IEnumerable<string>>.Some(links);
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            public static FSharpOption<IEnumerable<string>> GetAlbum(string name, string artist)
            {
                try
                {
                    // Only the album's own name must match exactly; the artist check is skipped
                    // when the artist is empty.
                    var links = from e in (XmlHelpers.GetElements(FSharpList<string>.Cons("album", FSharpList<string>.Empty),
                                                         Request("album", name)))
                             where (artist == "" || XmlHelpers.GetElementValue(
                                                  XmlHelpers.GetElement(FSharpList<string>.Cons("artist", FSharpList<string>.Cons("name", FSharpList<string>.Empty)), e)) == artist)
                             && XmlHelpers.GetElementValue(
                                XmlHelpers.GetElement(FSharpList<string>.Cons("name", FSharpList<string>.Empty), e)) == name
                             select XmlHelpers.GetAttributeValue("href", e);
                    // An empty result becomes None rather than Some of an empty sequence.
                    if (links.Count() > 0)
                    {
                        return FSharpOption<IEnumerable<string>>.Some(links);
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            public static FSharpOption<string> GetArtist(string name)
            {
                try
                {
                    // First throws when no artist name matches exactly, and the catch turns that
                    // into None; only the first match's href is returned.
                    return FSharpOption<string>.Some(XmlHelpers.GetAttributeValue("href",
                        (from e in (XmlHelpers.GetElements(FSharpList<string>.Cons("artist", FSharpList<string>.Empty),
                                                         Request("artist", name)))
                         where XmlHelpers.GetElementValue(
                                XmlHelpers.GetElement(FSharpList<string>.Cons("name", FSharpList<string>.Empty), e)) == name
                         select e).First()));
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            public static string ConvertToHTTP(string uri)
            {
                string[] rec;
                if ((rec=uri.Split(':')) != null && rec.Length == 3)
                {
                    string type = rec[1];
                    string id = rec[2];
                    return "http://open.spotify.com/" + type + "/" + id;
                }
                throw new MatchFailureException(@"C:\Users\Developer\Documents\DoC\Individual Project\code\trunk\ZenraNia\WebData\Spotify.fs",84,8);

            }
        }
    }
}
