/*
 * Contract for a library source: a name, an availability check, and queries from genres to
 * artists, albums and tracks, where each later query takes string sequences for all the earlier
 * levels as its arguments.
 */
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;

namespace ZenraNia.Libraries
{
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface ILibrary
    {
        string GetName();
        IEnumerable<string> GetGenres();
        IEnumerable<string> GetArtists(IEnumerable<string> genres);

        [CompilationArgumentCounts(new int[] { 1, 1 })]
        IEnumerable<string> GetAlbums(IEnumerable<string> genres, IEnumerable<string> artists);

        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        IEnumerable<ITrack> GetTracks(IEnumerable<string> genres, IEnumerable<string> artists, IEnumerable<string> albums);
        bool IsAvailable();
    }
}
