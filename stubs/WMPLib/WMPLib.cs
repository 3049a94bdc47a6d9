// Stand-in for the Windows Media Player COM interop: the player is a Windows host program that
// can't run here. Its media collection comes from the tab-separated file named by WMP_LIBRARY
// (a header row names the attributes, e.g. Title, Artist, Album, Genre, WM/Year, UserPlayCount,
// Duration, MediaType). Unset or missing file: creating the player throws, as it does without
// the player. Queries are evaluated over the file's items: conditions in a group must all hold,
// any group may; no condition matches every item.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WMPLib
{
    public interface IWMPMedia
    {
        string getItemInfo(string bstrItemName);
    }

    public interface IWMPPlaylist
    {
        int count { get; }
        IWMPMedia this[int lIndex] { get; }
    }

    public interface IWMPStringCollection
    {
        int count { get; }
        string Item(int lIndex);
    }

    public interface IWMPQuery
    {
        void addCondition(string bstrAttribute, string bstrOperator, string bstrValue);
        void beginNextGroup();
    }

    public interface IWMPMediaCollection
    {
    }

    public interface IWMPMediaCollection2 : IWMPMediaCollection
    {
        IWMPQuery createQuery();
        IWMPStringCollection getStringCollectionByQuery(string bstrAttribute, IWMPQuery pQuery, string bstrMediaType, string bstrSortAttribute, bool fSortAscending);
        IWMPPlaylist getPlaylistByQuery(IWMPQuery pQuery, string bstrMediaType, string bstrSortAttribute, bool fSortAscending);
    }

    public class WindowsMediaPlayerClass : IWMPMediaCollection2
    {
        private readonly List<Media> items;

        public WindowsMediaPlayerClass()
        {
            var path = Environment.GetEnvironmentVariable("WMP_LIBRARY");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new InvalidOperationException("Windows Media Player is not installed");
            var lines = File.ReadAllLines(path).Where(l => l.Trim() != "").Select(l => l.Split('\t')).ToList();
            items = lines.Skip(1).Select(fields => new Media(lines[0], fields)).ToList();
        }

        public IWMPMediaCollection mediaCollection => this;

        public IWMPQuery createQuery() => new Query();

        private IEnumerable<Media> Matching(IWMPQuery query, string mediaType) =>
            items.Where(m => string.Equals(m.getItemInfo("MediaType"), mediaType, StringComparison.OrdinalIgnoreCase) && ((Query)query).Matches(m));

        /// <summary>
        /// Sort attribute and direction are ignored in this stub, so values come in first-seen file
        /// order, unlike Windows Media Player, which sorts the collection by the given attribute.
        /// </summary>
        public IWMPStringCollection getStringCollectionByQuery(string bstrAttribute, IWMPQuery pQuery, string bstrMediaType, string bstrSortAttribute, bool fSortAscending) =>
            new Strings(Matching(pQuery, bstrMediaType).Select(m => m.getItemInfo(bstrAttribute)).Distinct().ToList());

        /// <summary>
        /// Sort arguments are ignored here as well; items keep the file's order rather than being
        /// sorted as the player does.
        /// </summary>
        public IWMPPlaylist getPlaylistByQuery(IWMPQuery pQuery, string bstrMediaType, string bstrSortAttribute, bool fSortAscending) =>
            new Playlist(Matching(pQuery, bstrMediaType).ToList());
    }

    internal class Query : IWMPQuery
    {
        private readonly List<List<string[]>> groups = new List<List<string[]>> { new List<string[]>() };

        public void addCondition(string bstrAttribute, string bstrOperator, string bstrValue)
        {
            // Only Equals is accepted in this stub, unlike Windows Media Player, whose queries
            // also take operators such as Contains, BeginsWith and NotEquals.
            if (bstrOperator != "Equals")
                throw new NotSupportedException(bstrOperator);
            groups[groups.Count - 1].Add(new[] { bstrAttribute, bstrValue });
        }

        public void beginNextGroup() => groups.Add(new List<string[]>());

        internal bool Matches(Media m) =>
            groups.All(g => g.Count == 0) || groups.Any(g => g.Count > 0 && g.All(c => string.Equals(m.getItemInfo(c[0]), c[1], StringComparison.OrdinalIgnoreCase)));
    }

    internal class Media : IWMPMedia
    {
        private readonly Dictionary<string, string> fields = new Dictionary<string, string>();

        internal Media(string[] header, string[] values)
        {
            for (int i = 0; i < header.Length; i++)
                fields[header[i].Trim()] = i < values.Length ? values[i] : "";
        }

        public string getItemInfo(string bstrItemName) => fields.TryGetValue(bstrItemName, out var v) ? v : "";
    }

    internal class Strings : IWMPStringCollection
    {
        private readonly List<string> values;
        internal Strings(List<string> values) => this.values = values;
        public int count => values.Count;
        public string Item(int lIndex) => values[lIndex];
    }

    internal class Playlist : IWMPPlaylist
    {
        private readonly List<Media> media;
        internal Playlist(List<Media> media) => this.media = media;
        public int count => media.Count;
        public IWMPMedia this[int lIndex] => media[lIndex];
    }
}
