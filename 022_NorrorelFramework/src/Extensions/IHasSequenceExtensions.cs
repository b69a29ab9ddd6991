/*
 * Keeps the Sequence numbers of an ObservableCollection's items as a 0-based run and moves one
 * item to a new slot. ResequenceItem expects each item's Sequence to equal its index, renumbers
 * every item, then moves the item in the collection so the visible order matches the new numbers.
 */
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.DynamicQueries;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Norrorel.Framework.Extensions
{
    public static class IHasSequenceExtensions
    {
        public static int MapToSequence(this IHasSequence row)
        {
            return row.Sequence;
        }

        public static void ResequenceAllByOrder<T>(this ObservableCollection<T> collection) where T : class, IHasSequence
        {
            int counter = 0;
            // The captured counter numbers the items 0, 1, 2 and so on in current collection
            // order.
            collection.ForEach(x => x.Sequence = counter++);
        }

        public static INorrorelSequencer CreateSequencer<T>(this ObservableCollection<T> collection) where T : class, IHasSequence
        {
            var sequences = collection.Select(row => row.MapToSequence()).ToList();
            return new NorrorelSequencer<T, int>(row => row.Sequence, sequences, null, true);
        }

        public static void ResequenceItem<T>(this ObservableCollection<T> collection, T item, int newSequence) where T : class, IHasSequence
        {
            if (collection == null || item == null)
            {
                throw new ArgumentNullException();
            }

            var currentSequence = item.Sequence;

            // Moving down adds one so the cut falls after the target: moving item 1 to 3 in 0..4
            // puts the others 0,2,3 below 4 and 4 above, so the item is renumbered 3 and moved
            // from index 1 to 3.
            if(item.Sequence < newSequence)
            {
                newSequence++;
            }

            // get items below sequence level there should remain unchanged
            (List<T> LowerOrEqualSequence, List<T> HigherSequence) = collection.Where(x => x != item).OrderBy(x => x.Sequence).Partition(x => x.Sequence < newSequence);

            IEnumerable<T> resequencedOrderedCollection = LowerOrEqualSequence.Append(item).Concat(HigherSequence);

            int counter = 0;
            resequencedOrderedCollection.ForEach(x => x.Sequence = counter++);

            collection.Move(currentSequence, item.Sequence);
        }
    }
}
