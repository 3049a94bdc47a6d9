/*
 * Closures and a lazy sequence that filter a selection manager's items. SelectionCountClosure
 * passes a stored count to whatever callback it receives. ItemMatchPredicate tests whether an
 * item's extracted string equals a given string, ignoring case. SelectableItemSequence walks the
 * manager's availableItems and yields each item the predicate accepts. For each item the predicate
 * rejects, it removes that item's extracted key from the manager's selectedItems.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Selection
{

    internal static partial class SelectionFilters
    {

        [global::System.Serializable]
        internal class SelectionCountClosure : FSharpFunc<FSharpFunc<int, Unit>, Unit>
        {

            public int selectionCount;

            internal SelectionCountClosure(int selectionCount)
            {
                this.selectionCount = selectionCount;
            }
            /// <summary>
            /// Hands the count captured at construction to the callback and returns the callback's
            /// Unit result.
            /// </summary>
            public override Unit Invoke(FSharpFunc<int, Unit> fn) { return fn.Invoke(selectionCount); }
        }

        [global::System.Serializable]
        internal class ItemMatchPredicate<T> : FSharpFunc<T, bool>
        {

            public ZenraNia.UI.LibrarySelectionManager<T> @this;
            public string item;
            /// <summary>
            /// Both sides are lowercased before comparing, so an extracted "Rock" matches an item
            /// value of "rock".
            /// </summary>
            public override bool Invoke(T f) { return string.Equals(this.@this.extractFn.Invoke(f).ToLower(), item.ToLower()); }
        }

        internal sealed partial class SelectableItemSequence<T> : global::Microsoft.FSharp.Core.CompilerServices.GeneratedSequenceBase<T>
        {

            public ZenraNia.UI.LibrarySelectionManager<T> @this;
            public FSharpFunc<T, bool> Predicate;
            /// <summary>
            /// Holds the element currently being examined; it is reset to default once that element
            /// is rejected or the consumer resumes after it was yielded.
            /// </summary>
            public T item;

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::System.Collections.Generic.IEnumerator<T> @enum;

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public int StateIndex;

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public T current;

            public SelectableItemSequence(ZenraNia.UI.LibrarySelectionManager<T> @this, FSharpFunc<T, bool> predicate, T item, IEnumerator<T> @enum, int stateIndex, T current)
            {
                this.@this = @this;
                this.Predicate = predicate;
                this.item = item;
                this.@enum = @enum;
                this.StateIndex = stateIndex;
                this.current = current;
            }

            /// <summary>
            /// Example: with availableItems a, b, c and a predicate accepting a and c, the first
            /// call yields a and returns 1. The second call removes b's key from selectedItems and
            /// then yields c. The third call ends the loop, disposes the enumerator and returns 0.
            /// StateIndex 0 is fresh, 1 is iterating, 2 is just after a yield, and 3 is finished.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<T> next)
            {
                bool resume = true;
                switch (this.StateIndex)
                {
                    case 1:
                        resume = false;
                        break;
                    case 2:
                        this.item = default(T);
                        break;
                    case 3:
                        this.current = default(T);
                        return 0;
                    default:
                        // The enumerator is fetched only on the first call, so each fresh
                        // enumeration reads availableItems as it stands at that moment.
                        this.@enum = this.@this.availableItems.GetEnumerator();
                        this.StateIndex = 1;
                        break;
                }

                if (resume)
                {
                    while (this.@enum.MoveNext())
                    {
                        this.item = this.@enum.Current;
                        if (this.Predicate.Invoke(this.item))
                        {
                            this.StateIndex = 2;
                            this.current = this.item;
                            return 1;
                        }
                        // Pruning happens lazily, only for elements actually reached. A consumer
                        // that stops early leaves the keys of later rejected items in
                        // selectedItems.
                        this.@this.selectedItems = Microsoft.FSharp.Collections.SetModule.Remove(this.@this.extractFn.Invoke(this.item), this.@this.selectedItems);
                        this.item = default(T);
                    }
                }

                this.StateIndex = 3;
                // Once the source is exhausted, the enumerator is disposed and cleared so that
                // Close has nothing left to release.
                LanguagePrimitives.IntrinsicFunctions.Dispose(this.@enum);
                this.@enum = default(IEnumerator<T>);
                this.StateIndex = 3;
                this.current = default(T);
                return 0;
            }

            /// <summary>
            /// Close loops until the state is 3. A disposal exception is captured, unwrapped from
            /// RuntimeWrappedException, and rethrown only after the state has been forced to
            /// finished.
            /// </summary>
            public override void Close()
            {
                Exception error = null;
                while (this.StateIndex != 3)
                {
                    try
                    {
                        if (this.StateIndex != 0)
                        {
                            this.StateIndex = 3;
                            LanguagePrimitives.IntrinsicFunctions.Dispose(this.@enum);
                        }
                        this.StateIndex = 3;
                        this.current = default(T);
                    }
                    catch (Exception exn)
                    {
                        object wrapped = exn is global::System.Runtime.CompilerServices.RuntimeWrappedException ? ((global::System.Runtime.CompilerServices.RuntimeWrappedException)exn).WrappedException : exn;
                        error = (Exception)wrapped;
                    }
                }
                if (error != null)
                {
                    throw error;
                }
            }

            public override bool CheckClose
            {
                get
                {
                    // Close is needed only in states 1 and 2, where an enumerator is still held. A
                    // fresh or finished sequence owns no resource.
                    switch (this.StateIndex)
                    {
                        case 0:
                        case 3:
                            return false;
                        default:
                            return true;
                    }
                }
            }

            public override T LastGenerated
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
                get { return this.current; }
            }

            /// <summary>
            /// Each enumeration gets a new instance in state 0 that shares the same manager and
            /// predicate, so iterating twice runs the filter, and the pruning, again.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public override global::System.Collections.Generic.IEnumerator<T> GetFreshEnumerator() { return new SelectableItemSequence<T>(this.@this, this.Predicate, default(T), default(global::System.Collections.Generic.IEnumerator<T>), 0, default(T)); }
        }
    }
}
