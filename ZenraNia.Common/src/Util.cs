/*
 * Small sequence and function helpers built on FSharp.Core types. SeqRevSortBy returns a reusable
 * sorting function that puts a sequence in descending key order by negating each key before an
 * ascending sort. EmptyOrCons splits a sequence into either empty or a head and tail, and tryTake
 * recurses on that split to keep at most n leading items. The rest are one-line helpers for pairs,
 * identity, negating predicates, converting bool to nullable, and dropping blank strings.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenraNia.Common
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Util
    {
        /// <summary>
        /// Only builds the sorter; nothing is sorted until the returned function is invoked. For
        /// example, keys 3, 1, 2 become -3, -1, -2, so the ascending sort yields the items with
        /// keys 3, 2, 1.
        /// </summary>
        public static FSharpFunc<IEnumerable<T>, IEnumerable<T>> SeqRevSortBy<T, Key>(FSharpFunc<T, Key> fn)
        {
            FSharpFunc<T, Key> f = new ReversedKey<T, Key>(fn);
            return new SortByProjection<T, Key>(f);
        }

        [Serializable]
        internal class ReversedKey<T, Key> : FSharpFunc<T, Key>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<T, Key> fn;
            internal ReversedKey(FSharpFunc<T, Key> fn) => this.fn = fn;

            public override Key Invoke(T x)
            {
                var key = fn.Invoke(x);
                // Negation is resolved at runtime for the key type, so keys must support unary
                // minus. Numeric keys work, while other key types fail when the sorter runs.
                return LanguagePrimitives.UnaryNegationDynamic<Key, Key>(key);
            }
        }

        [Serializable]
        internal class SortByProjection<T, Key> : FSharpFunc<IEnumerable<T>, IEnumerable<T>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<T, Key> projection;
            internal SortByProjection(FSharpFunc<T, Key> projection) => this.projection = projection;

            /// <summary>
            /// Seq.sortBy is a stable sort, so items with equal keys keep their input order.
            /// </summary>
            public override IEnumerable<T> Invoke(IEnumerable<T> source) => Microsoft.FSharp.Collections.SeqModule.SortBy<T, Key>(projection, source);
        }



        /// <summary>
        /// Choice1Of2 means the sequence is empty. Choice2Of2 carries the first item and a tail
        /// that skips it.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public static FSharpChoice<Unit, Tuple<T, IEnumerable<T>>> EmptyOrCons<T>(IEnumerable<T> xs)
            => Microsoft.FSharp.Collections.SeqModule.IsEmpty<T>(xs) ?
                    FSharpChoice<Unit, Tuple<T, IEnumerable<T>>>.NewChoice1Of2(null) :
            FSharpChoice<Unit, Tuple<T, IEnumerable<T>>>.NewChoice2Of2(
                new Tuple<T, IEnumerable<T>>(Microsoft.FSharp.Collections.SeqModule.Head<T>(xs),
                                             Microsoft.FSharp.Collections.SeqModule.Skip<T>(1, xs)));

        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static IEnumerable<T> tryTake<T>(int n, IEnumerable<T> xs)
        {
            // The split happens before n is checked, so the head of a non-empty input is read even
            // when n is zero or negative.
            var matchValue = EmptyOrCons(xs);

            if (matchValue.IsChoice1Of2)
            {
                return Microsoft.FSharp.Collections.SeqModule.Empty<T>();
            }

            var cons = (FSharpChoice<Unit, Tuple<T, IEnumerable<T>>>.Choice2Of2)matchValue;
            var t = cons.Item.Item2;
            var x = cons.Item.Item1;

            // Example: with n = 2 and a, b, c, this yields [a] + tryTake(1, b c), then [a] + [b] +
            // tryTake(0, c), which is empty, giving a, b. An input shorter than n is returned
            // whole.
            if (n > 0)
            {
                return Microsoft.FSharp.Collections.SeqModule.Append(
                    Microsoft.FSharp.Collections.SeqModule.Singleton(x), tryTake<T>(n - 1, t));
            }
            else
            {
                return Microsoft.FSharp.Collections.SeqModule.Empty<T>();
            }
        }

        public static K GetKey<K, V>(K k, V v) => k;

        public static V GetValue<K, V>(K k, V v) => v;

        public static T Identity<T>(T x) => x;

        /// <summary>
        /// Returns the opposite of the predicate's result for x, so it can serve as a filter that
        /// keeps the items f rejects.
        /// </summary>
        public static bool invert<T>(FSharpFunc<T, bool> f, T x) => !f.Invoke(x);

        public static bool? nullable(bool b) => b;

        /// <summary>
        /// Choice1Of2 when the list holds no non-blank string (empty, or blanks only); otherwise
        /// Choice2Of2 with the non-blank strings.
        /// </summary>
        public static FSharpChoice<Unit, IEnumerable<string>> isBlanks(IEnumerable<string> xs)
        {
            // Drops null, empty and whitespace-only entries. ToList evaluates the filter once, so
            // the count check and the returned values agree.
            var values = xs.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            return values.Count == 0 ?
                FSharpChoice<Unit, IEnumerable<string>>.NewChoice1Of2(null) :
                FSharpChoice<Unit, IEnumerable<string>>.NewChoice2Of2(values);
        }
    }
}
