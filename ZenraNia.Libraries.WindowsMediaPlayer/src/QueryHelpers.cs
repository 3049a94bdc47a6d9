/*
 * Turns lists of attribute values into the nested F# lists that a Windows Media Player query
 * takes, then feeds them to the query. Every clause is a three-string list of attribute, "Equals"
 * and a value, a group is a list of clauses, and a condition is a list of groups. The Build
 * methods make one group per value or per combination of values. AddParameters walks those groups
 * in order, calling addCondition for each clause and beginNextGroup between groups.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZenraNia.Libraries.WindowsMediaPlayer
{
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;

    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class QueryHelpers
    {
        /// <summary>
        /// The order is relied on: AddParameters reads index 0 as the attribute, 1 as the operator
        /// and 2 as the value.
        /// </summary>
        internal static FSharpList<string> Clause(string attribute, string value) =>
            FSharpList<string>.Cons(attribute, FSharpList<string>.Cons("Equals", FSharpList<string>.Cons(value, FSharpList<string>.Empty)));

        /// <summary>
        /// One group a value, each holding the one clause [attribute, "Equals", value]; no values
        /// give no groups.
        /// </summary>
        internal static FSharpList<FSharpList<FSharpList<string>>> BuildCondition(string attribute, IEnumerable<string> values)
        {
            // For example, values ["a"; "b"] give [[[attribute; "Equals"; "a"]]; [[attribute;
            // "Equals"; "b"]]], which is two groups of one clause each.
            return ListModule.Map(FuncConvert.ToFSharpFunc((string v) => FSharpList<FSharpList<string>>.Cons(Clause(attribute, v), FSharpList<FSharpList<string>>.Empty)),
                ListModule.OfSeq(values));
        }

        /// <summary>
        /// The Cartesian product of the two value lists, first values outermost, a group of two
        /// clauses each.
        /// </summary>
        internal static FSharpList<FSharpList<FSharpList<string>>> BuildDoubleCondition(string firstAttribute, IEnumerable<string> firstValues, string secondAttribute, IEnumerable<string> secondValues)
        {
            // Collect joins the per-first-value lists, so first ["x"; "y"] and second ["1"; "2"]
            // give four groups in the order x1, x2, y1, y2. An empty list on either side gives no
            // groups.
            return ListModule.Collect(FuncConvert.ToFSharpFunc((string v1) =>
                ListModule.Map(FuncConvert.ToFSharpFunc((string v2) =>
                    FSharpList<FSharpList<string>>.Cons(Clause(firstAttribute, v1), FSharpList<FSharpList<string>>.Cons(Clause(secondAttribute, v2), FSharpList<FSharpList<string>>.Empty))),
                    ListModule.OfSeq(secondValues))),
                ListModule.OfSeq(firstValues));
        }

        /// <summary>
        /// Each clause becomes a condition of the query; each group after the first starts with
        /// beginNextGroup, so clauses in a group must all hold and any group may.
        /// </summary>
        internal static void AddParameters(WMPLib.IWMPQuery query, FSharpList<FSharpList<FSharpList<string>>> groups)
        {
            // The flag keeps beginNextGroup from running before the first group, so it runs only
            // between groups.
            bool first = true;
            foreach (var group in groups)
            {
                if (!first)
                    query.beginNextGroup();
                first = false;
                // Each clause needs at least three items; the Build methods always give exactly
                // three.
                foreach (var clause in group)
                    query.addCondition(clause[0], clause[1], clause[2]);
            }
        }

        /// <summary>
        /// Groups hold three clauses, with first values outermost and third innermost. The group
        /// count is the product of the list lengths, so 2, 3 and 4 values give 24 groups, and any
        /// empty list gives none.
        /// </summary>
        internal static FSharpList<FSharpList<FSharpList<string>>> BuildTripleCondition(string firstAttribute, IEnumerable<string> firstValues, string secondAttribute, IEnumerable<string> secondValues, string thirdAttribute, IEnumerable<string> thirdValues)
        {
            var combinationsByFirstValue = Microsoft.FSharp.Collections.ListModule.Map(
            FuncConvert.ToFSharpFunc((string v1) =>
            {
                // Clauses here are built inline in the same shape Clause makes, giving one list
                // per second value, each holding one group per third value.
                var inner = Microsoft.FSharp.Collections.ListModule.Map(
                            FuncConvert.ToFSharpFunc((string v2) => Microsoft.FSharp.Collections.ListModule.Map(
                                FuncConvert.ToFSharpFunc((string v3) => FSharpList<FSharpList<string>>.Cons(FSharpList<string>.Cons(firstAttribute, FSharpList<string>.Cons("Equals", FSharpList<string>.Cons(v1, FSharpList<string>.Empty))), FSharpList<FSharpList<string>>.Cons(FSharpList<string>.Cons(secondAttribute, FSharpList<string>.Cons("Equals", FSharpList<string>.Cons(v2, FSharpList<string>.Empty))), FSharpList<FSharpList<string>>.Cons(FSharpList<string>.Cons(thirdAttribute, FSharpList<string>.Cons("Equals", FSharpList<string>.Cons(v3, FSharpList<string>.Empty))), FSharpList<FSharpList<string>>.Empty)))),
                                Microsoft.FSharp.Collections.ListModule.OfSeq<string>(thirdValues))),
                            Microsoft.FSharp.Collections.ListModule.OfSeq<string>(secondValues));
                // Flattens the per-second-value lists so that each first value yields one flat
                // list of groups.
                return ListModule.Concat(inner);
            }),
            Microsoft.FSharp.Collections.ListModule.OfSeq<string>(firstValues));
            // Joins the per-first-value lists in first-value order into the final list of groups.
            return ListModule.Concat(combinationsByFirstValue);
        }
    }
}
