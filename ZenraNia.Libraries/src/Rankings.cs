using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using ZenraNia.Common;

namespace ZenraNia.Libraries
{
    /// <summary>
    /// The top genres, artists and albums of a library's tracks by total play count.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Rankings
    {
        /// <summary>
        /// A three-case union: Single holds a genre or artist name, Pair an (artist, album) and
        /// None nothing.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class RankingsKey
        {
            public static RankingsKey None { get; } = new NoneKey();

            public static RankingsKey NewSingle(string item) => new Single(item);

            public static RankingsKey NewPair(Tuple<string, string> item) => new Pair(item);

            public bool IsPair => this is Pair;

            public bool IsNone => this is NoneKey;

            [Serializable]
            public class Single : RankingsKey
            {
                public string Item { get; }
                internal Single(string item) => Item = item;
            }

            [Serializable]
            public class Pair : RankingsKey
            {
                public Tuple<string, string> Item { get; }
                internal Pair(Tuple<string, string> item) => Item = item;
            }

            [Serializable]
            internal class NoneKey : RankingsKey
            {
            }
        }

        /// <summary>
        /// Ranks the filtered tracks' play counts at the level, turning each group key into a
        /// RankingsKey, highest total first, at most count of them.
        /// </summary>
        internal static FSharpFunc<IEnumerable<string>, FSharpFunc<IEnumerable<string>, FSharpFunc<IEnumerable<string>, FSharpFunc<int, FSharpList<Tuple<RankingsKey, double>>>>>> RankBy(
            ILibrary lib, Levels.Level level, Func<Tuple<string, string>, RankingsKey> toKey)
        {
            return FSharpFunc<IEnumerable<string>, FSharpFunc<IEnumerable<string>, FSharpFunc<IEnumerable<string>, FSharpFunc<int, FSharpList<Tuple<RankingsKey, double>>>>>>.FromConverter(genres =>
                FSharpFunc<IEnumerable<string>, FSharpFunc<IEnumerable<string>, FSharpFunc<int, FSharpList<Tuple<RankingsKey, double>>>>>.FromConverter(artists =>
                    FSharpFunc<IEnumerable<string>, FSharpFunc<int, FSharpList<Tuple<RankingsKey, double>>>>.FromConverter(albums =>
                        FSharpFunc<int, FSharpList<Tuple<RankingsKey, double>>>.FromConverter(count =>
                            ListModule.OfSeq(Util.tryTake(count,
                                Util.SeqRevSortBy(FSharpFunc<Tuple<RankingsKey, double>, double>.FromConverter(x => Util.GetValue(x.Item1, x.Item2))).Invoke(
                                    SeqModule.Map(FSharpFunc<Tuple<Tuple<string, string>, double>, Tuple<RankingsKey, double>>.FromConverter(x => Tuple.Create(toKey(x.Item1), x.Item2)),
                                        Analytics.GetPlaycounts(lib, level, false, genres, artists, albums)))))))));
        }

        public static FSharpFunc<IEnumerable<string>, FSharpFunc<IEnumerable<string>, FSharpFunc<IEnumerable<string>, FSharpFunc<int, FSharpList<Tuple<RankingsKey, double>>>>>> Genre(ILibrary lib)
            => RankBy(lib, Levels.Level.Genre, k => RankingsKey.NewSingle(k.Item1));

        public static FSharpFunc<IEnumerable<string>, FSharpFunc<IEnumerable<string>, FSharpFunc<IEnumerable<string>, FSharpFunc<int, FSharpList<Tuple<RankingsKey, double>>>>>> Artist(ILibrary lib)
            => RankBy(lib, Levels.Level.Artist, k => RankingsKey.NewSingle(k.Item1));

        /// <summary>
        /// Album groups are keyed (album, artist); the ranking key turns them round to (artist,
        /// album).
        /// </summary>
        public static FSharpFunc<IEnumerable<string>, FSharpFunc<IEnumerable<string>, FSharpFunc<IEnumerable<string>, FSharpFunc<int, FSharpList<Tuple<RankingsKey, double>>>>>> Album(ILibrary lib)
            => RankBy(lib, Levels.Level.Album, k => RankingsKey.NewPair(Tuple.Create(k.Item2, k.Item1)));
    }
}
