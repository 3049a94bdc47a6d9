/*
 * Recommends artists for a library by ranking its artists three ways (playcount, duration and song
 * count from Analytics), looking up Last.fm similar artists for the top-ranked ones and counting
 * how often each suggested name recurs. Recommendations reads every track once and shares that
 * list with three async children, one per measure, which run concurrently and are joined into a
 * triple. GetRecommendations does the ranking, lookup, availability filtering and counting; the
 * three By methods only choose the measure it ranks on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenraNia.Libraries;
using ZenraNia.WebData;
using ZenraNia.Common;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using RecommendationList = System.Collections.Generic.IEnumerable<System.Tuple<string, int>>;
using RecommendationTriple = System.Tuple<System.Collections.Generic.IEnumerable<System.Tuple<string, int>>, System.Collections.Generic.IEnumerable<System.Tuple<string, int>>, System.Collections.Generic.IEnumerable<System.Tuple<string, int>>>;

namespace ZenraNia.UI
{
    public static partial class UserRecommendations
    {
        /// <summary>
        /// Returns name/count pairs, where the count is how many lookups of the selected artists
        /// listed that name as similar; if three top artists each list the same name, it appears
        /// once with count 3. T1 travels inside the key unchanged.
        /// </summary>
        internal static IEnumerable<Tuple<string, int>> GetRecommendations<T, T1>(LibrarySelectionManager<T> selectionManager,
                                                                            IEnumerable<Tuple<Tuple<string, T1>, double>> artists)
        {
            
            // Negating the value makes the ascending SortBy put the highest-valued artists first,
            // and Util.tryTake with 10 limits how many get a Last.fm lookup. ListModule.Concat
            // builds an F# list, so it consumes the mapped sequence at once and every web lookup
            // runs here, one after another; a name similar to several artists is kept once per
            // occurrence.
            FSharpList<string> artistList =
                ListModule.Concat(
                    SeqModule.Map<Tuple<Tuple<string, T1>, double>, FSharpList<string>>(
                        FSharpFunc<Tuple<Tuple<string, T1>, double>, FSharpList<string>>.FromConverter(
                            x => GetSimilarArtistList<T1, double>(x.Item1, x.Item2)),
                        ZenraNia.Common.Util.tryTake(10, 
                            SeqModule.SortBy<Tuple<Tuple<string, T1>, double>, double>( 
                                FSharpFunc<Tuple<Tuple<string, T1>, double>, double>.FromConverter(
                                    x => -ZenraNia.Common.Util.GetValue(x.Item1, x.Item2)), artists))));
           
            // Wraps the selection manager's availability check as an F# function so Util.invert
            // can be applied to it in the filter below.
            FSharpFunc<string, bool> isAvailable =
                FSharpFunc<string, bool>.FromConverter(x => selectionManager.IsItemAvailable(x));
        
            // CountBy with Util.Identity as the key groups equal names into (name, count) pairs,
            // which are then sorted by the negated Util.GetValue of each pair and passed to
            // Util.tryTake with 20. Seq's SortBy, CountBy and Filter are lazy, so unless
            // Util.tryTake forces them, the availability checks run when the caller enumerates the
            // result.
            return ZenraNia.Common.Util.tryTake(20, //take the top matches of all these new artists
                    SeqModule.SortBy<Tuple<string, int>, int>(
                    FSharpFunc<Tuple<string, int>, int>.FromConverter(x => -ZenraNia.Common.Util.GetValue(x.Item1, x.Item2)),
                        SeqModule.CountBy(FSharpFunc<string, string>.FromConverter(x => ZenraNia.Common.Util.Identity(x)), //count how many times each instance shows up
                            SeqModule.Filter(FSharpFunc<string, bool>.FromConverter(x => ZenraNia.Common.Util.invert(isAvailable, x)), 
                                artistList)))); //in the new list
        }

        /// <summary>
        /// The Last.fm similar artists of the key's artist; empty when the lookup gives None.
        /// </summary>
        internal static FSharpList<string> GetSimilarArtistList<T1, S>(Tuple<string, T1> key, S score)
        {
            // Only the artist name in key.Item1 is used; score is never read.
            FSharpOption<IEnumerable<string>> similar = ZenraNia.WebData.LastFm.Artist.GetSimilarArtists(key.Item1);
            // F# represents None as null in .NET, so the null test is the None case; a Some value
            // becomes an F# list with its order and duplicates kept.
            return similar == null ? FSharpList<string>.Empty : SeqModule.ToList(similar.Value);
        }

        /// <summary>
        /// The three By methods differ only in the artist-level Analytics measure that
        /// GetRecommendations ranks on.
        /// </summary>
        internal static IEnumerable<Tuple<string, int>> RecommendationsByPlaycount<T1>(IEnumerable<ITrack> tracks, LibrarySelectionManager<T1> selectionManager)
        {
            return GetRecommendations(selectionManager, Analytics.GetPlaycountsFromTracks(tracks, Levels.Level.Artist, false));
        }

        internal static IEnumerable<Tuple<string, int>> RecommendationsByDuration<T1>(IEnumerable<ITrack> tracks, LibrarySelectionManager<T1> selectionManager)
        {
            return GetRecommendations(selectionManager, Analytics.GetDurationsFromTracks(tracks, Levels.Level.Artist, false));
        }

        internal static IEnumerable<Tuple<string, int>> RecommendationsBySongCount<T1>(IEnumerable<ITrack> tracks, LibrarySelectionManager<T1> selectionManager)
        {
            return GetRecommendations(selectionManager, Analytics.GetSongCountsFromTracks(tracks, Levels.Level.Artist, false));
        }

        public static Tuple<IEnumerable<Tuple<string, int>>, IEnumerable<Tuple<string, int>>, IEnumerable<Tuple<string, int>>> 
            Recommendations<T1>(ILibrary lib, LibrarySelectionManager<T1> selectionManager)
        {
            // Materialising the tracks into an immutable F# list reads the library once and lets
            // the three children share the same data.
            FSharpList<ITrack> tracks = SeqModule.ToList(
                lib.GetTracks(FSharpList<string>.Empty, FSharpList<string>.Empty, FSharpList<string>.Empty));

            FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;

            // RunSynchronously blocks the calling thread until all three results are ready; the
            // two null arguments are F#'s None for the timeout and cancellation token, so defaults
            // apply.
            return FSharpAsync.RunSynchronously(
                builder.Delay<RecommendationTriple>(
                    FSharpFunc<Unit, FSharpAsync<RecommendationTriple>>.FromConverter(
                        unitVar => 
                        {
                            // Start child tasks to calculate the playcount and duration recommendations.
                            var playcountStarter = FSharpAsync.StartChild(
                                                    builder.Delay(FSharpFunc<Unit, FSharpAsync<RecommendationList>>.FromConverter(
                                                        _ => builder.Return(UserRecommendations.RecommendationsByPlaycount<T1>(tracks, selectionManager)))),
                                                    null);
                            var durationStarter = FSharpAsync.StartChild(
                                                    builder.Delay(FSharpFunc<Unit, FSharpAsync<RecommendationList>>.FromConverter(
                                                        _ => builder.Return(UserRecommendations.RecommendationsByDuration<T1>(tracks, selectionManager)))),
                                                    null);

                            //start an additional async child for the song count recommendations
                            var songcountStarter = FSharpAsync.StartChild(
                                                    builder.Delay(FSharpFunc<Unit, FSharpAsync<RecommendationList>>.FromConverter(
                                                        _ => builder.Return(UserRecommendations.RecommendationsBySongCount<T1>(tracks, selectionManager)))),
                                                    null);

                            // A StartChild child starts only when its outer async is bound, so all
                            // three starters are bound before any result is awaited; binding
                            // playcountChild first would run the measures one after another. An
                            // exception in a child surfaces when its result is bound and
                            // propagates out of RunSynchronously.
                            return 
                                builder.Bind(playcountStarter, FSharpFunc<FSharpAsync<RecommendationList>, FSharpAsync<RecommendationTriple>>.FromConverter(
                                    playcountChild => 
                                    builder.Bind(durationStarter, FSharpFunc<FSharpAsync<RecommendationList>, FSharpAsync<RecommendationTriple>>.FromConverter(
                                        durationChild => 
                                        builder.Bind(songcountStarter, FSharpFunc<FSharpAsync<RecommendationList>, FSharpAsync<RecommendationTriple>>.FromConverter(
                                            songcountChild => 
                                            builder.Bind(playcountChild, FSharpFunc<RecommendationList, FSharpAsync<RecommendationTriple>>.FromConverter(
                                                playcount => 
                                                builder.Bind(durationChild, FSharpFunc<RecommendationList, FSharpAsync<RecommendationTriple>>.FromConverter(
                                                    duration => 
                                                    builder.Bind(songcountChild, FSharpFunc<RecommendationList, FSharpAsync<RecommendationTriple>>.FromConverter(
                                                        songcount => builder.Return(
                                                            new Tuple<IEnumerable<Tuple<string, int>>, IEnumerable<Tuple<string, int>>, IEnumerable<Tuple<string, int>>>(playcount, duration, songcount))))))))))))));
                            
                        })),
                null, null);
        }
    } 
}
