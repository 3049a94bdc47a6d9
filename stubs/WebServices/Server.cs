// Stand-in for the Last.fm, Spotify search, Freebase and MusicBrainz web services, which can't be
// reached from here. A small HTTP server on 127.0.0.1 that answers each request by looking up or
// searching its data file (services.json: artists, albums with their tracks, genres, record
// labels), in the reply shapes the ZenraNia.WebData clients read:
//   /lastfm/?method=artist.getInfo|artist.getTopAlbums|album.getInfo&artist=..&album=..
//   /spotify/track|album|artist?q=..
//   /freebase/mqlread?query={"type":"/music/genre"|"/music/record_label","name":..,..}
//   /musicbrainz/artist/?query=artist:".."   /musicbrainz/release/?query=artist:".."
// Start it as a program: dotnet run --project stubs/WebServices -- stubs/WebServices/services.json 8080
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace WebServices
{
    public class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JsonObject data;

        public string Address { get; }

        public Server(string dataFile, int port)
        {
            data = JsonNode.Parse(System.IO.File.ReadAllText(dataFile)).AsObject();
            Address = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Address);
            listener.Start();
            Task.Run(Serve);
        }

        public static void Main(string[] args)
        {
            using (var server = new Server(args[0], int.Parse(args[1])))
            {
                Console.WriteLine("Serving " + server.Address + "lastfm/, spotify/, freebase/, musicbrainz/ (Enter stops)");
                Console.ReadLine();
            }
        }

        public void Dispose() => listener.Close();

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                var (status, type, body) = Answer(context.Request.Url.AbsolutePath.Trim('/').Split('/'), context.Request.QueryString);
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = type + "; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (int, string, string) Answer(string[] path, System.Collections.Specialized.NameValueCollection query)
        {
            switch (path[0])
            {
                case "lastfm": return Xml(LastFm(query["method"], query["artist"], query["album"]));
                case "spotify": return Xml(Spotify(path.Last(), query["q"] ?? ""));
                case "freebase": return (200, "application/json", Freebase(JsonNode.Parse(query["query"]).AsObject()).ToJsonString());
                case "musicbrainz": return Xml(MusicBrainz(path.Last(), (query["query"] ?? "").Replace("artist:", "").Trim('"')));
                default: return (404, "text/plain", "unknown service");
            }
        }

        private static (int, string, string) Xml(XElement reply) => (200, "text/xml", reply.ToString());

        private IEnumerable<JsonObject> Items(string list) => data[list].AsArray().Select(n => n.AsObject());

        private static string Text(JsonObject item, string field) => item[field]?.GetValue<string>();

        private static IEnumerable<string> Texts(JsonObject item, string field) =>
            item[field]?.AsArray().Select(n => n.GetValue<string>()) ?? Enumerable.Empty<string>();

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private JsonObject Find(string list, string name, string artist = null) =>
            Items(list).FirstOrDefault(i => Same(Text(i, "name"), name) && (artist == null || Same(Text(i, "artist"), artist)));

        private IEnumerable<JsonObject> AlbumsOf(string artist) => Items("albums").Where(a => Same(Text(a, "artist"), artist));

        private static IEnumerable<XElement> Images(string url) =>
            url == null ? Enumerable.Empty<XElement>() : new[] { new XElement("image", new XAttribute("size", "large"), url), new XElement("image", new XAttribute("size", "mega"), url) };

        private XElement LastFm(string method, string artistName, string albumName)
        {
            var artist = Find("artists", artistName);
            var album = albumName == null ? null : Find("albums", albumName, artistName);
            if (artist == null || (method == "album.getInfo" && album == null))
                return new XElement("lfm", new XAttribute("status", "failed"), new XElement("error", new XAttribute("code", 6), method == "album.getInfo" ? "Album not found" : "The artist you supplied could not be found"));
            XElement reply;
            switch (method)
            {
                case "artist.getInfo":
                    // The bio carries only content and the images only large and mega sizes,
                    // unlike Last.fm, which also sends a bio summary and small, medium and
                    // extralarge images.
                    reply = new XElement("artist", new XElement("name", Text(artist, "name")), Images(Text(artist, "image")),
                        new XElement("similar", Texts(artist, "similar").Select(s => new XElement("artist", new XElement("name", s)))),
                        new XElement("bio", new XElement("content", Text(artist, "bio") ?? "")));
                    break;
                case "artist.getTopAlbums":
                    // Lists albums of every artist whose name contains the given one, in file
                    // order and without play counts, unlike Last.fm, which lists the artist's own
                    // top albums ranked by play count.
                    reply = new XElement("topalbums", new XAttribute("artist", Text(artist, "name")),
                        Items("albums").Where(a => Text(a, "artist").IndexOf(artistName, StringComparison.OrdinalIgnoreCase) >= 0)
                            .Select(a => new XElement("album", new XElement("name", Text(a, "name")), new XElement("mbid", Text(a, "mbid") ?? ""), new XElement("artist", new XElement("name", Text(a, "artist"))))));
                    break;
                case "album.getInfo":
                    reply = new XElement("album", new XElement("name", Text(album, "name")), new XElement("artist", Text(album, "artist")), Images(Text(album, "image")),
                        new XElement("tracks", Texts(album, "tracks").Select((t, i) => new XElement("track", new XAttribute("rank", i + 1), new XElement("name", t)))),
                        Text(album, "description") == null ? null : new XElement("wiki", new XElement("content", Text(album, "description"))));
                    break;
                default:
                    return new XElement("lfm", new XAttribute("status", "failed"), new XElement("error", new XAttribute("code", 3), "Invalid Method"));
            }
            return new XElement("lfm", new XAttribute("status", "ok"), reply);
        }

        private static string Uri(string type, params string[] names) =>
            "spotify:" + type + ":" + new string(string.Join("", names).Where(char.IsLetterOrDigit).ToArray());

        /// <summary>
        /// An item matches when every word of the query text stands in its names.
        /// </summary>
        private static bool Matches(string text, string[] words) => words.All(w => text.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);

        private XElement Spotify(string type, string q)
        {
            var words = q.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            XElement Named(string name, string uri, params object[] rest) => new XElement(type, new XAttribute("href", uri), new XElement("name", name), rest);
            XElement Artist(string name) => new XElement("artist", new XAttribute("href", Uri("artist", name)), new XElement("name", name));
            switch (type)
            {
                case "artist":
                    return new XElement("artists", Items("artists").Where(a => Matches(Text(a, "name"), words)).Select(a => Named(Text(a, "name"), Uri("artist", Text(a, "name")))));
                case "album":
                    return new XElement("albums", Items("albums").Where(a => Matches(Text(a, "name") + " " + Text(a, "artist"), words))
                        .Select(a => Named(Text(a, "name"), Uri("album", Text(a, "artist"), Text(a, "name")), Artist(Text(a, "artist")))));
                default:
                    return new XElement("tracks", Items("albums").SelectMany(a => Texts(a, "tracks").Select(t => (a, t)))
                        .Where(x => Matches(x.t + " " + Text(x.a, "artist") + " " + Text(x.a, "name"), words))
                        .Select(x => Named(x.t, Uri("track", Text(x.a, "artist"), x.t), Artist(Text(x.a, "artist")),
                            new XElement("album", new XAttribute("href", Uri("album", Text(x.a, "artist"), Text(x.a, "name"))), new XElement("name", Text(x.a, "name"))))));
            }
        }

        /// <summary>
        /// Answers an MQL read: the topic of that type and name with each property the query asks
        /// for (null or []) filled in; no such topic gives a null result.
        /// </summary>
        private JsonObject Freebase(JsonObject query)
        {
            var list = Text(query, "type") == "/music/genre" ? "genres" : "labels";
            var topic = Find(list, Text(query, "name"));
            if (topic == null)
                return new JsonObject { ["result"] = null };
            var result = new JsonObject();
            foreach (var property in query)
                result[property.Key] = property.Key == "/common/topic/description" ? JsonValue.Create(Text(topic, "description"))
                    : property.Value is JsonArray ? new JsonArray(Texts(topic, "artists").Select(a => (JsonNode)JsonValue.Create(a)).ToArray())
                    : property.Value?.DeepClone();
            return new JsonObject { ["result"] = result };
        }

        private XElement MusicBrainz(string entity, string name)
        {
            XNamespace mb = "http://musicbrainz.org/ns/mmd-2.0#";
            if (entity == "release")
            {
                // Each release here carries just the one label taken from its album entry, and the
                // list is not paged, unlike MusicBrainz, which pages search results.
                var releases = AlbumsOf(name).Where(a => Text(a, "label") != null).Select(a =>
                    new XElement(mb + "release", new XElement(mb + "title", Text(a, "name")),
                        new XElement(mb + "label-info-list", new XElement(mb + "label-info", new XElement(mb + "label", new XElement(mb + "name", Text(a, "label"))))))).ToList();
                return new XElement(mb + "metadata", new XElement(mb + "release-list", new XAttribute("count", releases.Count), releases));
            }
            // Artists match by plain substring with no score attribute and no paging, unlike
            // MusicBrainz, whose search is a scored full-text search returning a limited page of
            // results.
            var artists = Items("artists").Where(a => Text(a, "name").IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0).Select(a =>
                new XElement(mb + "artist", Text(a, "type") == null ? null : new XAttribute("type", Text(a, "type")), new XElement(mb + "name", Text(a, "name")),
                    new XElement(mb + "life-span", Text(a, "begin") == null ? null : new XElement(mb + "begin", Text(a, "begin")), Text(a, "end") == null ? null : new XElement(mb + "end", Text(a, "end"))))).ToList();
            return new XElement(mb + "metadata", new XElement(mb + "artist-list", new XAttribute("count", artists.Count), artists));
        }
    }
}
