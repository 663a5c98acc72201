/*
 * Computes the differences between two fact lists, or between two instances' facts, as lists of
 * item and tuple diff records. Items are paired by name and context reference, then reported as
 * deleted, added or changed in value. Tuples are grouped by name and matched by comparing their
 * child facts through the same Compare entry point, so nested tuples are compared recursively.
 * Each diff holds the old and new fact, with one side null for a deletion or addition, and derives
 * its kind from which sides are present. The static methods keep no shared state, and each call
 * builds fresh lists.
 */
using System.Collections.Generic;
using System.Linq;

namespace XBRLKernel
{
    public class XbrlComparer
    {
        public class XbrlDifferences
        {
            public List<ItemDiff> ItemDiffs { get; set; }
            public List<TupleDiff> TupleDiffs { get; set; }
        }

        public class ItemDiff
        {
            public ItemDiff(Item oldValue, Item newValue)
            {
                OldValue = oldValue;
                NewValue = newValue;
            }
            public Item OldValue { get; private set; }
            public Item NewValue { get; private set; }

            /// <summary>
            /// When both sides are null, the first test fails and OldValue == null holds, so the
            /// result is Add.
            /// </summary>
            public DiffType DiffType
            {
                get
                {
                    if (OldValue != null && NewValue != null)
                    {
                        return DiffType.Modify;
                    }
                    else if (OldValue == null)
                    {
                        return DiffType.Add;
                    }
                    else if (NewValue == null)
                    {
                        return DiffType.Del;
                    }
                    else
                    {
                        return DiffType.Modify;
                    }
                }
            }
        }

        public class TupleDiff
        {
            public TupleDiff(Tuple oldValue, Tuple newValue)
            {
                OldValue = oldValue;
                NewValue = newValue;
            }
            public Tuple OldValue { get; private set; }
            public Tuple NewValue { get; private set; }

            /// <summary>
            /// Follows the same rules as ItemDiff.DiffType.
            /// </summary>
            public DiffType DiffType
            {
                get
                {
                    if (OldValue != null && NewValue != null)
                    {
                        return DiffType.Modify;
                    }
                    else if (OldValue == null)
                    {
                        return DiffType.Add;
                    }
                    else if (NewValue == null)
                    {
                        return DiffType.Del;
                    }
                    else
                    {
                        return DiffType.Modify;
                    }
                }
            }
        }

        /// <summary>
        /// The aliases share the numeric values of the first three members, so NewFound == Add, and
        /// a switch cannot list both an alias and its base name as separate cases.
        /// </summary>
        public enum DiffType
        {
            Add,
            Del,
            Modify,
            // The names the add-in's compare panel uses for the same three kinds.
            NewFound = Add,
            MissingReference = Del,
            FoundDifference = Modify
        }

        public static XbrlDifferences Compare(XbrlInstance thisInstance, XbrlInstance thatInstance)
        {
            // Compares the two instances' Facts lists only; nothing else in the instances is
            // looked at.
            return Compare(thisInstance.Facts, thatInstance.Facts);
        }

        public static XbrlDifferences Compare(List<Fact> thisFacts, List<Fact> thatFacts)
        {
            XbrlDifferences diffs = new XbrlDifferences
            {
                TupleDiffs = new List<TupleDiff>(),
                ItemDiffs = new List<ItemDiff>()
            };

            // Extract items and tuples from thisFacts and thatFacts
            var thisItems = thisFacts.Where(f => f is Item).Select(f => f as Item);
            // These are deferred LINQ queries, so each FirstOrDefault over them in CompareItems
            // scans the original fact list again.
            var thatItems = thatFacts.Where(f => f is Item).Select(f => f as Item);
            var thisTuples = thisFacts.Where(f => f is Tuple).Select(f => f as Tuple);
            var thatTuples = thatFacts.Where(f => f is Tuple).Select(f => f as Tuple);

            CompareItems(thisItems, thatItems, diffs.ItemDiffs);
            // Items and tuples go into separate lists, so an item never pairs with a tuple of the
            // same name.
            CompareTuples(thisTuples, thatTuples, diffs.TupleDiffs);

            return diffs;
        }

        /// <summary>
        /// The first pass pairs each old item with the first new item that has the same Name and
        /// ContextRefName. The second pass reports new items that were left unpaired and have no
        /// old counterpart.
        /// </summary>
        private static void CompareItems(IEnumerable<Item> thisItems, IEnumerable<Item> thatItems, List<ItemDiff> diffs)
        {
            List<Item> comparedItems = new List<Item>();
            foreach (Item thisItem in thisItems)
            {
                // Only the first match is used, so when several new items share a name and
                // context, the extra ones stay unpaired until the second pass.
                Item thatItem = thatItems.FirstOrDefault(
                    i => i.Name == thisItem.Name
                      && i.ContextRefName == thisItem.ContextRefName);
                if (thatItem == null)
                {
                    var diff = new ItemDiff(thisItem, null);
                    diffs.Add(diff);
                }
                else
                {
                    comparedItems.Add(thatItem);
                    // Equal values on a matched pair add nothing, so identical inputs give an
                    // empty list.
                    if (thisItem.Value != thatItem.Value)
                    {
                        var diff = new ItemDiff(thisItem, thatItem);
                        diffs.Add(diff);
                    }
                }
            }
            // Example: old facts {A/c1} and new facts {A/c1, A/c1 duplicate, B/c1}. The duplicate
            // is skipped here because the old list has an A/c1 match, and only B/c1 is reported as
            // Add.
            foreach (Item thatItem in thatItems.Where(i => !comparedItems.Contains(i)))
            {
                Item thisItem = thisItems.FirstOrDefault(
                    i => i.Name == thatItem.Name
                      && i.ContextRefName == thatItem.ContextRefName);
                if (thisItem == null)
                {
                    var diff = new ItemDiff(null, thatItem);
                    diffs.Add(diff);
                }
            }
        }

        private static void CompareTuples(IEnumerable<Tuple> thisTuples, IEnumerable<Tuple> thatTuples, List<TupleDiff> diffs)
        {
            // Group tuples in this instance and that instance by name respectively
            var thisGroundTuples = GenerateGroupedTuple(thisTuples);
            var thatGroundTuples = GenerateGroupedTuple(thatTuples);

            // Names present on both sides are matched tuple by tuple, and every tuple under a name
            // that exists only in the old facts becomes a Del diff.
            foreach (var kvp in thisGroundTuples)
            {
                IEnumerable<Tuple> thatValues;
                thatGroundTuples.TryGetValue(kvp.Key, out thatValues);
                if (thatValues != null)
                {
                    CompareGroupedTuples(kvp.Value, thatValues, diffs);
                }
                else
                {
                    foreach (var thisTuple in kvp.Value)
                    {
                        var diff = new TupleDiff(thisTuple, null);
                        diffs.Add(diff);
                    }
                }
            }

            // Names found only in the new facts produce an Add diff for each tuple under them.
            foreach (var kvp in thatGroundTuples)
            {
                if (!thisGroundTuples.ContainsKey(kvp.Key))
                {
                    foreach (var thatTuple in kvp.Value)
                    {
                        TupleDiff diff = new TupleDiff(null, thatTuple);
                        diffs.Add(diff);
                    }
                }
            }
        }

        private static Dictionary<string, IEnumerable<Tuple>> GenerateGroupedTuple(IEnumerable<Tuple> tuples)
        {
            Dictionary<string, IEnumerable<Tuple>> groupedTuples = new Dictionary<string, IEnumerable<Tuple>>();

            // GroupBy yields each name once, so Add never meets a duplicate key, and ToList fixes
            // each group so it is not enumerated again.
            foreach (var tuplesWithTheSameName in tuples.GroupBy(t => t.Name))
            {
                groupedTuples.Add(tuplesWithTheSameName.Key, tuplesWithTheSameName.ToList());
            }

            return groupedTuples;
        }

        /// <summary>
        /// Tuples with the same name are treated as equal when their child facts compare with no
        /// differences, and unmatched tuples on both sides are then paired into Modify diffs.
        /// </summary>
        private static void CompareGroupedTuples(IEnumerable<Tuple> thisTuples, IEnumerable<Tuple> thatTuples, List<TupleDiff> diffs)
        {
            List<Tuple> comparedTuples = new List<Tuple>();
            List<Tuple> compareTargets = thatTuples.ToList();
            List<TupleDiff> modificationTargets = new List<TupleDiff>();
            List<TupleDiff> additionalTargets = new List<TupleDiff>();

            foreach (var thisTuple in thisTuples)
            {
                // Matches against the remaining candidates only, so each new tuple can satisfy at
                // most one old tuple.
                var thatTuple = compareTargets.FirstOrDefault(t => TupleEquals(thisTuple, t));

                if (thatTuple == null)
                {
                    // if this tuple instance doesn't has the same value as any tuple instance in that tuples, put the tuple to modification targets.
                    TupleDiff diff = new TupleDiff(thisTuple, null);
                    modificationTargets.Add(diff);
                }
                else
                {
                    comparedTuples.Add(thatTuple);
                    // Removing the matched tuple keeps a later identical old tuple from reusing
                    // it, so it must go to the leftovers instead.
                    compareTargets.Remove(thatTuple);
                }
            }

            // if that tuple instance doesn't has the same value as any tuple instance in this tuples, put the tuple to add targets.
            foreach (var thatTuple in compareTargets)
            {
                TupleDiff diff = new TupleDiff(null, thatTuple);
                additionalTargets.Add(diff);
            }

            // merge the result of comparison into diffs
            int count = System.Math.Min(modificationTargets.Count(), additionalTargets.Count());
            for (int i = 0; i < count; i++)
            {
                TupleDiff diff = new TupleDiff(modificationTargets[i].OldValue, additionalTargets[i].NewValue);
                diffs.Add(diff);
            }
            diffs.AddRange(modificationTargets.Skip(count));
            diffs.AddRange(additionalTargets.Skip(count));
        }

        private static void CompareGroupedTuples2(IEnumerable<Tuple> thisTuples, IEnumerable<Tuple> thatTuples, List<TupleDiff> diffs)
        {
            List<Tuple> comparedTuples = new List<Tuple>();
            List<Tuple> compareTargets = thatTuples.ToList();

            foreach (Tuple thisTuple in thisTuples)
            {
                var thatTuple = compareTargets.FirstOrDefault(t => TupleEquals(thisTuple, t));

                if (thatTuple == null)
                {
                    var diff = new TupleDiff(thisTuple, null);
                    diffs.Add(diff);
                }
                else
                {
                    comparedTuples.Add(thatTuple);
                    compareTargets.Remove(thatTuple);
                }
            }
            foreach (Tuple thatTuple in compareTargets)
            {
                TupleDiff diff = new TupleDiff(null, thatTuple);
                diffs.Add(diff);
            }
        }

        private static bool TupleEquals(Tuple thisTuple, Tuple thatTuple)
        {
            // Runs the full Compare over both tuples' child facts, which recurses again for nested
            // tuples, so the work grows with both nesting depth and the number of candidates.
            XbrlDifferences result = Compare(thisTuple.Facts, thatTuple.Facts);
            return result.ItemDiffs.Count == 0 && result.TupleDiffs.Count == 0;
        }
    }
}
