/*
 * Computes per-track statistics (play count, length, a constant 1.0 per track, or year) keyed by
 * genre, artist, album or title. The Library-based entry points first fetch filtered tracks
 * through ILibrary.GetTracks and then call the matching FromTracks method. Each FromTracks method
 * supplies a field extractor to GetResults. GetResults keys each track by level, can drop
 * non-positive values, and, except at song level, hands the rows to ProcessResults. ProcessResults
 * groups them through Util.GetKey and reduces each group with Util.GetValue and either a sum or an
 * average. Every stage is a lazy F# sequence, so no work runs until the caller enumerates the
 * result, and it runs again on each enumeration.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace ZenraNia.Libraries
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Analytics
    {
        /// <summary>
        /// Groups rows by the key from Util.GetKey, then reduces each group to one value. It
        /// averages when shouldAverage is set and sums otherwise.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        internal static IEnumerable<Tuple<Tuple<string, string>, double>> ProcessResults(bool shouldAverage, IEnumerable<Tuple<Tuple<string, string>, double>> results)
        {
            // Set in both branches before the lazy Map below runs, so the closure always sees an
            // assigned reducer.
            FSharpFunc<IEnumerable<Tuple<Tuple<string, string>, double>>, double> fn;
            // Both branches build the same per-row value function through Util.GetValue. They
            // differ only in the reducer that wraps it.
            if (shouldAverage)
            {
                FSharpFunc<Tuple<Tuple<string, string>, double>, double> valueFn = FSharpFunc<Tuple<Tuple<string, string>, double>, double>.FromConverter((Tuple<Tuple<string, string>, double> tupledArg) =>
                {
                    Tuple<string, string> k = tupledArg.Item1;
                    double v = tupledArg.Item2;
                    return ZenraNia.Common.Util.GetValue(k, v);
                });
                // Seq.groupBy only yields keys that occur in the input, so every group handed to
                // the reducer has at least one row. Averaging therefore never sees an empty
                // sequence.
                fn = new AverageOfValues(valueFn);
            }
            else
            {
                FSharpFunc<Tuple<Tuple<string, string>, double>, double> valueFn = FSharpFunc<Tuple<Tuple<string, string>, double>, double>.FromConverter((Tuple<Tuple<string, string>, double> tupledArg) =>
                {
                    Tuple<string, string> k = tupledArg.Item1;
                    double v = tupledArg.Item2;
                    return ZenraNia.Common.Util.GetValue(k, v);
                });
                fn = new SumOfValues(valueFn);
            }
            // Lazy: nothing is grouped or reduced until the caller enumerates. Each output row is
            // (group key, reduced value), one per distinct key.
            return Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<Tuple<Tuple<string, string>, IEnumerable<Tuple<Tuple<string, string>, double>>>, Tuple<Tuple<string, string>, double>>.FromConverter((Tuple<Tuple<string, string>, IEnumerable<Tuple<Tuple<string, string>, double>>> tupledArg) =>
            {
                Tuple<string, string> k = tupledArg.Item1;
                IEnumerable<Tuple<Tuple<string, string>, double>> v = tupledArg.Item2;
                // The emitted key is the one returned by Util.GetKey, not the key the row
                // originally carried.
                return Tuple.Create(k, fn.Invoke(v));
            }), Microsoft.FSharp.Collections.SeqModule.GroupBy(FSharpFunc<Tuple<Tuple<string, string>, double>, Tuple<string, string>>.FromConverter((Tuple<Tuple<string, string>, double> tupledArg) =>
                       {
                           Tuple<string, string> k = tupledArg.Item1;
                           double v = tupledArg.Item2;
                           // Rows are grouped by what Util.GetKey returns for the whole row, key
                           // and value together, rather than by the row's key directly.
                           return ZenraNia.Common.Util.GetKey(k, v);
                       }), results));
        }

        /// <summary>
        /// Pairs each track with a key for the chosen level and the value from extractFieldFn. Then
        /// it optionally drops non-positive values and collapses rows per key.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
        internal static IEnumerable<Tuple<Tuple<string, string>, double>> GetResults(IEnumerable<ITrack> tracks, ZenraNia.Common.Levels.Level level, bool shouldAverage, bool shouldDropZeros, FSharpFunc<ITrack, double> extractFieldFn)
        {
            // The captured level and extractFieldFn are read lazily. The extractor is invoked
            // again for each track every time the result is enumerated.
            IEnumerable<Tuple<Tuple<string, string>, double>> rows = Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<ITrack, Tuple<Tuple<string, string>, double>>.FromConverter((ITrack t) =>
            {
                Tuple<string, string> k;
                // Tag 1 is artist, 2 is album and 3 is song title. Any other tag keys by genre.
                switch (level.Tag)
                {
                    case 1:
                        k = Tuple.Create(t.Artist, (string)null);
                        break;
                    case 2:
                        // Album keys carry the artist as well, so two artists' albums with the
                        // same name stay separate groups.
                        k = Tuple.Create(t.Album, t.Artist);
                        break;
                    case 3:
                        k = Tuple.Create(t.Title, (string)null);
                        break;
                    default:
                        k = Tuple.Create(t.Genre, (string)null);
                        break;
                }
                // The value is taken from the whole track, independent of the key chosen above.
                double v = extractFieldFn.Invoke(t);
                return new Tuple<Tuple<string, string>, double>(k, v);
            }), tracks);

            // The filter keeps only values strictly above 0.0, so negative values are dropped
            // along with zeros. The public entry points below all pass false.
            IEnumerable<Tuple<Tuple<string, string>, double>> filteredRows = shouldDropZeros ?
                 Microsoft.FSharp.Collections.SeqModule.Filter(FSharpFunc<Tuple<Tuple<string, string>, double>, bool>.FromConverter((Tuple<Tuple<string, string>, double> tupledArg) =>
                 {
                     Tuple<string, string> k = tupledArg.Item1;
                     double v = tupledArg.Item2;
                     return v > 0.0;
                 }), rows) : rows;

            // At song level every row is returned as is, with no grouping. Two tracks with the
            // same title stay separate rows, and shouldAverage has no effect.
            switch (level.Tag)
            {
                case 3:
                    // Song-level rows never pass through Util.GetKey or Util.GetValue, so their
                    // values are the raw extractor outputs.
                    return filteredRows;
            }

            // Grouping and reduction happen here for artist, album and genre levels, and for any
            // other tag.
            return ProcessResults(shouldAverage, filteredRows);
        }

        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static IEnumerable<Tuple<Tuple<string, string>, double>> GetPlaycountsFromTracks(IEnumerable<ITrack> tracks, ZenraNia.Common.Levels.Level level, bool shouldAverage)
        {
            // Playcount is an int widened to double so that averages keep their fraction. For
            // example, 3 and 4 average to 3.5.
            FSharpFunc<ITrack, double> extractFieldFn = FSharpFunc<ITrack, double>.FromConverter((ITrack track) => track.Playcount);
            // Because zeros are kept, tracks with no plays still count. For example, averaging
            // play counts 0 and 4 gives 2.0 rather than 4.0.
            return GetResults(tracks, level, shouldAverage, false, extractFieldFn);
        }

        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static IEnumerable<Tuple<Tuple<string, string>, double>> GetDurationsFromTracks(IEnumerable<ITrack> tracks, ZenraNia.Common.Levels.Level level, bool shouldAverage)
        {
            // Length is passed through as a double, in whatever unit ITrack.Length carries.
            FSharpFunc<ITrack, double> extractFieldFn = new TrackDuration();
            return GetResults(tracks, level, shouldAverage, false, extractFieldFn);
        }

        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static IEnumerable<Tuple<Tuple<string, string>, double>> GetSongCountsFromTracks(IEnumerable<ITrack> tracks, ZenraNia.Common.Levels.Level level, bool shouldAverage)
        {
            // At song level each row's value is exactly 1.0. At other levels the group result is
            // built from what Util.GetValue returns for each 1.0 row.
            FSharpFunc<ITrack, double> extractFieldFn = new TrackSongCount();
            return GetResults(tracks, level, shouldAverage, false, extractFieldFn);
        }

        /// <summary>
        /// This reducer applies valueFn to each row in a group and adds the results.
        /// </summary>
        [Serializable]
        internal class SumOfValues : FSharpFunc<IEnumerable<Tuple<Tuple<string, string>, double>>, double>
        {
            public FSharpFunc<Tuple<Tuple<string, string>, double>, double> valueFn;
            internal SumOfValues(FSharpFunc<Tuple<Tuple<string, string>, double>, double> valueFn) => this.valueFn = valueFn;

            /// <summary>
            /// For example, if valueFn maps a group's three rows to 2.0, 3.0 and 5.0, the result is
            /// 10.0.
            /// </summary>
            public override double Invoke(IEnumerable<Tuple<Tuple<string, string>, double>> rows) => Microsoft.FSharp.Collections.SeqModule.Sum(Microsoft.FSharp.Collections.SeqModule.Map(valueFn, rows));
        }

        /// <summary>
        /// This reducer applies valueFn to each row in a group and takes the mean of the results.
        /// </summary>
        [Serializable]
        internal class AverageOfValues : FSharpFunc<IEnumerable<Tuple<Tuple<string, string>, double>>, double>
        {
            public FSharpFunc<Tuple<Tuple<string, string>, double>, double> valueFn;
            internal AverageOfValues(FSharpFunc<Tuple<Tuple<string, string>, double>, double> valueFn) => this.valueFn = valueFn;

            /// <summary>
            /// With the same three mapped values 2.0, 3.0 and 5.0, the result is 10.0 / 3, about
            /// 3.33.
            /// </summary>
            public override double Invoke(IEnumerable<Tuple<Tuple<string, string>, double>> rows) => Microsoft.FSharp.Collections.SeqModule.Average(Microsoft.FSharp.Collections.SeqModule.Map(valueFn, rows));
        }

        [Serializable]
        internal class TrackDuration : FSharpFunc<ITrack, double>
        {
            /// <summary>
            /// The int Length is widened to double so sums and averages stay in floating point.
            /// </summary>
            public override double Invoke(ITrack track) => track.Length;
        }

        [Serializable]
        internal class TrackSongCount : FSharpFunc<ITrack, double>
        {
            /// <summary>
            /// Every track counts as one, regardless of its fields.
            /// </summary>
            public override double Invoke(ITrack track) => 1.0;
        }

        /// <summary>
        /// GetTracks is called once, when this method runs. The tracks it returns are only
        /// enumerated later, when the caller walks the result.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1 })]
        public static IEnumerable<Tuple<Tuple<string, string>, double>> GetDurations(ILibrary lib, ZenraNia.Common.Levels.Level level, bool shouldAverage, IEnumerable<string> genres, IEnumerable<string> artists, IEnumerable<string> albums)
            => GetDurationsFromTracks(lib.GetTracks(genres, artists, albums), level, shouldAverage);

        /// <summary>
        /// Play counts for the tracks that match the genre, artist and album filters, grouped and
        /// reduced as in GetPlaycountsFromTracks.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1 })]
        public static IEnumerable<Tuple<Tuple<string, string>, double>> GetPlaycounts(ILibrary lib, ZenraNia.Common.Levels.Level level, bool shouldAverage, IEnumerable<string> genres, IEnumerable<string> artists, IEnumerable<string> albums)
            => GetPlaycountsFromTracks(lib.GetTracks(genres, artists, albums), level, shouldAverage);

        /// <summary>
        /// Song counts for the tracks that match the filters. Each track contributes 1.0 before
        /// grouping.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1 })]
        public static IEnumerable<Tuple<Tuple<string, string>, double>> GetSongCounts(ILibrary lib, ZenraNia.Common.Levels.Level level, bool shouldAverage, IEnumerable<string> genres, IEnumerable<string> artists, IEnumerable<string> albums)
            => GetSongCountsFromTracks(lib.GetTracks(genres, artists, albums), level, shouldAverage);

        /// <summary>
        /// Unlike the other entry points, this returns one (key, year) row per remaining track,
        /// with no grouping or reduction and a plain string key.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1 })]
        public static IEnumerable<Tuple<string, int>> GetYears<a>(ILibrary lib, ZenraNia.Common.Levels.Level level, a shouldAverage, IEnumerable<string> genres, IEnumerable<string> artists, IEnumerable<string> albums)
        {
            // Year stays an int here, because the rows never reach the double-based reducers.
            FSharpFunc<ITrack, int> extractFieldFn = FSharpFunc<ITrack, int>.FromConverter((ITrack track) => track.Year);
            return Microsoft.FSharp.Collections.SeqModule.Filter(FSharpFunc<Tuple<string, int>, bool>.FromConverter((Tuple<string, int> tupledArg) =>
            {
                string key = tupledArg.Item1;
                int year = tupledArg.Item2;
                // Tracks whose Year is 0 or negative are left out of the result.
                return year > 0;
            }), Microsoft.FSharp.Collections.SeqModule.Map(FSharpFunc<ITrack, Tuple<string, int>>.FromConverter((ITrack t) =>
            {
                // Uses the same tag-to-field mapping as GetResults, but each key is a single
                // string instead of a pair.
                switch (level.Tag)
                {
                    case 1:
                        return Tuple.Create(t.Artist, extractFieldFn.Invoke(t));
                    case 2:
                        // The album key holds only the album name, so same-named albums by
                        // different artists produce identical key strings.
                        return Tuple.Create(t.Album, extractFieldFn.Invoke(t));
                    case 3:
                        return Tuple.Create(t.Title, extractFieldFn.Invoke(t));
                    default:
                        return Tuple.Create(t.Genre, extractFieldFn.Invoke(t));
                }
            }), lib.GetTracks(genres, artists, albums)));
        }
    }
}
