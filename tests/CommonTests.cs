/*
 * Checks three helpers from the common module: level names convert to text and back regardless of
 * case, tryTake yields at most the requested count, and SeqRevSortBy orders by a key from highest
 * to lowest while tied items keep their input order.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Xunit;
using ZenraNia.Common;

namespace ZenraNia.Tests
{
    public class CommonTests
    {
        [Fact]
        public void LevelNamesRoundTripAndUnknownNameThrows()
        {
            // The name is upper-cased before parsing, so StringToLevel must ignore case;
            // Assert.Same requires the very same level value back.
            foreach (var level in new[] { Levels.Level.Genre, Levels.Level.Artist, Levels.Level.Album, Levels.Level.Track })
                Assert.Same(level, Levels.StringToLevel(Levels.LevelAsString(level).ToUpper()));
            // A leading space is not trimmed, so the name is unknown; Assert.Throws requires
            // exactly System.Exception, not a subclass.
            Assert.Throws<Exception>(() => Levels.StringToLevel(" album"));
        }

        [Fact]
        public void TryTakeStopsAtTheShorterOfCountAndSource()
        {
            Assert.Equal(new[] { 1, 2 }, Util.tryTake(2, new[] { 1, 2, 3 }));
            Assert.Equal(new[] { 1, 2 }, Util.tryTake(5, new[] { 1, 2 }));
            Assert.Empty(Util.tryTake(0, new[] { 1 }));
        }

        [Fact]
        public void SeqRevSortBySortsDescendingAndKeepsTiesInOrder()
        {
            // Keys 1, 3, 1, 2 sort to b(3) and d(2), then a and c tied at 1 in input order, giving
            // "bdac".
            var sorted = Util.SeqRevSortBy(FSharpFunc<Tuple<string, double>, double>.FromConverter(x => x.Item2))
                .Invoke(new[] { Tuple.Create("a", 1.0), Tuple.Create("b", 3.0), Tuple.Create("c", 1.0), Tuple.Create("d", 2.0) });
            Assert.Equal("bdac", string.Concat(sorted.Select(x => x.Item1)));
        }
    }
}
