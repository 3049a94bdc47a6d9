// Stand-in for the iTunes COM interop: the player is a Windows host program that can't run here.
// The library's tracks come from the tab-separated file named by ITUNES_LIBRARY (a header row
// names the fields: Name, Artist, Album, Genre, Duration, PlayedCount, Year, VideoKind). Unset
// or missing file: iTunes is not installed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace iTunesLib
{
    public enum ITVideoKind
    {
        ITVideoKindNone = 0,
        ITVideoKindMovie = 1
    }

    public interface IITTrack
    {
        string Name { get; }
        string Artist { get; }
        string Album { get; }
        string Genre { get; }
        int Duration { get; }
        int PlayedCount { get; }
        int Year { get; }
    }

    public interface IITFileOrCDTrack : IITTrack
    {
        ITVideoKind VideoKind { get; }
    }

    public interface IITTrackCollection
    {
        int Count { get; }

        /// <summary>1-based, as the player numbers its tracks.</summary>
        IITTrack this[int index] { get; }
    }

    public interface IITLibraryPlaylist
    {
        IITTrackCollection Tracks { get; }
    }

    public class iTunesAppClass : IITLibraryPlaylist, IITTrackCollection
    {
        private readonly List<FileTrack> tracks;

        /// <summary>Throws, as creating the COM object does, when iTunes is not installed.</summary>
        public iTunesAppClass()
        {
            var path = Environment.GetEnvironmentVariable("ITUNES_LIBRARY");
            if (!ITDETECTORLib.iTunesDetectorClass.LibraryExists(path))
                throw new InvalidOperationException("iTunes is not installed");
            var lines = File.ReadAllLines(path).Where(l => l.Trim() != "").Select(l => l.Split('\t')).ToList();
            tracks = lines.Skip(1).Select(fields => new FileTrack(lines[0], fields)).ToList();
        }

        public IITLibraryPlaylist LibraryPlaylist => this;

        public IITTrackCollection Tracks => this;

        public int Count => tracks.Count;

        public IITTrack this[int index] => tracks[index - 1];
    }

    internal class FileTrack : IITFileOrCDTrack
    {
        private readonly Dictionary<string, string> fields = new Dictionary<string, string>();

        internal FileTrack(string[] header, string[] values)
        {
            for (int i = 0; i < header.Length; i++)
                fields[header[i].Trim()] = i < values.Length ? values[i] : "";
        }

        private string Text(string name) => fields.TryGetValue(name, out var v) ? v : "";

        private int Number(string name) => int.TryParse(Text(name), out var n) ? n : 0;

        public string Name => Text("Name");
        public string Artist => Text("Artist");
        public string Album => Text("Album");
        public string Genre => Text("Genre");
        public int Duration => Number("Duration");
        public int PlayedCount => Number("PlayedCount");
        public int Year => Number("Year");
        public ITVideoKind VideoKind => (ITVideoKind)Number("VideoKind");
    }
}

namespace ITDETECTORLib
{
    public class iTunesDetectorClass
    {
        internal static bool LibraryExists(string path) => !string.IsNullOrEmpty(path) && System.IO.File.Exists(path);

        public bool IsiTunesAvailable => LibraryExists(System.Environment.GetEnvironmentVariable("ITUNES_LIBRARY"));
    }
}
