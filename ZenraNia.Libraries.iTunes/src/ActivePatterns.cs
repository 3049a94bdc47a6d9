using Microsoft.FSharp.Core;

using ZenraNia.Libraries;

namespace ZenraNia.Libraries.iTunes
{
    /// <summary>
    /// Single-case active patterns that take a track apart by genre, artist and album.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class ActivePatterns
    {
        public static string Genre(ITrack track) => track.Genre;

        public static string Artist(ITrack track) => track.Artist;

        public static string Album(ITrack track) => track.Album;
    }
}
