/*
 * Drives a LibrarySelectionManager over (name, genre) pairs whose key function picks the name.
 * Every selection change sends subscribers the number of selected items. The query list is empty
 * when everything is selected, matching the empty-means-unrestricted filters, and the available
 * list collapses duplicate names into sorted order.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Xunit;
using ZenraNia.UI;

namespace ZenraNia.Tests
{
    public class SelectionTests
    {
        [Fact]
        public void SelectionChangesReachSubscribersAndNarrowTheQuery()
        {
            var manager = new LibrarySelectionManager<Tuple<string, string>>(FSharpFunc<Tuple<string, string>, string>.FromConverter(t => t.Item1));
            var counts = new List<int>();
            manager.Subscribe(FSharpFunc<int, Unit>.FromConverter(n => { counts.Add(n); return null; }));
            // "a" appears twice with different genres, yet the available names below are only a, b
            // and c in sorted order.
            manager.SetAvailable(new[] { Tuple.Create("b", "Rock"), Tuple.Create("a", "Rock"), Tuple.Create("c", "Jazz"), Tuple.Create("a", "Jazz") });
            manager.SelectAll();
            Assert.True(manager.AreAllSelected());
            // When everything is selected, the query carries no names, so it places no
            // restriction.
            Assert.Empty(manager.GetQueryItems());
            manager.Deselect("b");
            Assert.False(manager.IsItemSelected("b"));
            Assert.Equal(new[] { "a", "c" }, manager.GetQueryItems());
            manager.Select("b");
            manager.SelectNone();
            // Notifications start at SelectAll (3); Deselect gives 2, Select gives 3 and
            // SelectNone gives 0, so SetAvailable sends none.
            Assert.Equal(new[] { 3, 2, 3, 0 }, counts);
            Assert.Equal(new[] { "a", "b", "c" }, manager.GetAvailableItems());
            // The predicate sees the whole pair, but only the matching names are returned.
            Assert.Equal(new[] { "a", "b" }, manager.GetAvailableItemsWith(FSharpFunc<Tuple<string, string>, bool>.FromConverter(t => t.Item2 == "Rock")));
            Assert.True(manager.IsItemAvailable("c"));
            Assert.False(manager.IsItemAvailable("d"));
        }
    }
}
