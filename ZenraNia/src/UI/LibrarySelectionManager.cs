/*
 * Tracks which string keys are chosen from a changing collection of items. extractFn turns each
 * item into its key, and the selection is kept as an immutable F# set of keys rather than items.
 * SetAvailable replaces the items without touching the selection, so keys of items that are gone
 * stay selected until deselected or cleared. Every selection change, and every call to
 * GetAvailableItemsWith, passes the current count of selected keys to each subscriber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace ZenraNia.UI
{
    [Serializable]
    public partial class LibrarySelectionManager<T>
    {
        internal FSharpFunc<T, string> extractFn;
        internal IEnumerable<T> availableItems;
        /// <summary>
        /// A set of keys, so selecting the same key twice keeps one entry and leaves the count
        /// unchanged.
        /// </summary>
        internal FSharpSet<string> selectedItems;
        internal FSharpSet<T> selectableItems;
        // the length of selectedItems
        internal FSharpList<FSharpFunc<int, Unit>> subscriptions;

        public LibrarySelectionManager(FSharpFunc<T, string> extractFn)
        {
            this.extractFn = extractFn;

            availableItems = SeqModule.Empty<T>();
            selectedItems = SetModule.Empty<string>();
            selectableItems = SetModule.Empty<T>();

            subscriptions = FSharpList<FSharpFunc<int, Unit>>.Empty;
        }

        internal void Notify()
        {
            // Counted once before the loop so every subscriber receives the same value, e.g.
            // selected keys {"a","b"} give 2 to each.
            int selectedLength = SetModule.Count(selectedItems);
            ListModule.Iterate(
                FSharpFunc<FSharpFunc<int, Unit>, Unit>.FromConverter(
                    new Converter<FSharpFunc<int, Unit>, Unit>(subscriber => subscriber.Invoke(selectedLength))),
                subscriptions);
        }

        /// <summary>
        /// Determines if items of type string are contained with availableItems.
        /// </summary>
        /// <param name="item">Item of type string to check if it is part of available items.</param>
        public bool IsItemAvailable(string item)
        {
            FSharpOption<T> res = SeqModule.TryFind(
                FSharpFunc<T, bool>.FromConverter(new Converter<T, bool>(v => extractFn.Invoke(v) == item)),
                availableItems);
            // An F# None option is represented as null, so a non-null result means some available
            // item's extracted key equals the argument.
            return (res != null);
        }

        public FSharpList<string> GetQueryItems()
        {
            // With no available items ForAll is true, so the empty list is returned here even if
            // keys are selected.
            if (AreAllSelected())
            {
                return FSharpList<string>.Empty;
            }
            else
            {
                return SetModule.ToList<string>(selectedItems);
            }
        }

        public void SetAvailable(IEnumerable<T> items)
        {
            availableItems = items;
        }

        /// <summary>
        /// The sorted distinct keys of the available items.
        /// </summary>
        public FSharpList<string> GetAvailableItems()
        {
            // Passing through a set drops duplicate keys and orders them, e.g. keys b, a, b give
            // [a; b].
            return SetModule.ToList(SetModule.OfSeq(SeqModule.Map(extractFn, availableItems)));
        }

        public void SelectAll()
        {
            selectedItems = SetModule.OfSeq(SeqModule.Map(extractFn, availableItems));
            Notify();
        }

        public void SelectNone()
        {
            selectedItems = SetModule.Empty<string>();
            Notify();
        }

        public void Select(string key)
        {
            selectedItems = SetModule.Add(key, selectedItems);
            Notify();
        }

        public void Deselect(string key)
        {
            selectedItems = SetModule.Remove(key, selectedItems);
            Notify();
        }

        public bool IsItemSelected(string key)
        {
            return SetModule.Contains(key, selectedItems);
        }

        /// <summary>
        /// True when the key of every available item is selected.
        /// </summary>
        public bool AreAllSelected()
        {
            return SeqModule.ForAll(FSharpFunc<T, bool>.FromConverter(v => IsItemSelected(extractFn.Invoke(v))), availableItems);
        }

        public void Subscribe(FSharpFunc<int, Unit> fn)
        {
            // Cons puts the newest subscriber at the head, so Notify invokes subscribers in
            // reverse order of subscription.
            subscriptions = FSharpList<FSharpFunc<int, Unit>>.Cons(fn, subscriptions);
        }

        public FSharpList<string> GetAvailableItemsWith(FSharpFunc<T, bool> fn)
        {
            // The filtered items replace the previous selectableItems, then their keys are mapped,
            // deduplicated by the set and sorted for the result.
            selectableItems = SetModule.OfList<T>(SeqModule.ToList<T>(
                SeqModule.Filter<T>(fn, availableItems)
            ));
            Notify();

            return ListModule.Sort<string>(
                SetModule.ToList<string>(SetModule.Map<T, string>(extractFn, selectableItems)));
        }
    }
}
