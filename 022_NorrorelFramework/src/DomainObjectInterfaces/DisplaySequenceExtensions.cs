using System;
using System.Collections.Generic;
using System.Linq;

using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.DomainObjectInterfaces
{
    public static class DisplaySequenceExtensions
    {
        /// <summary>
        /// The type of T must inherit IHasDisplaySequence. If that is not the case enumerable is returned unchanged.
        /// If descending == false ascending order will be achieved using OrderByDescending().ThenBy(), items without DisplaySequence come last; the desired ordering for items with the same DisplaySequence has to be achieved with subsequent ThenBy() after the call to OrderByDisplaySequence().
        /// If descending == true descending order will be achieved using OrderBy().ThenByDescending(), items without DisplaySequence come first; the desired ordering for items with the same DisplaySequence has to be achieved with subsequent ThenByDescending() after the call to OrderByDisplaySequence().
        /// </summary>
        public static IEnumerable<T> OrderByDisplaySequence<T>( this IEnumerable<T> enumerable, bool descending = false )
        {
            // For a T that does not implement IHasDisplaySequence the input is returned as is,
            // without sorting and without casting.
            if( !typeof( T ).Is<IHasDisplaySequence>() )
            {
                return enumerable;
            }

            // Sorting on HasValue first keeps items without a DisplaySequence together at one end;
            // a null enumerable gives null.
            return descending
                // if there is an inconsistency after at least two items with the same Display Sequence where one has a DisplaySequence set and one doesn't
                // the result will always put the Items with DisplaySequence NULL first respectively last
                // if desired that behavior can be changed by replacing the last OrderBy/ThenBy with OrderByDescending/ThenByDescending which will result in a final descending comparison by those values
                ? enumerable?.Cast<IHasDisplaySequence>().OrderBy( x => x.DisplaySequence.HasValue ).ThenByDescending( x => x.DisplaySequence ).Cast<T>()
                : enumerable?.Cast<IHasDisplaySequence>().OrderByDescending( x => x.DisplaySequence.HasValue ).ThenBy( x => x.DisplaySequence ).Cast<T>();
        }

        /// <summary>
        /// The DisplaySequence of every item will be set to its order inside the IEnumerable using its current order in the IEnumerable.
        /// </summary>
        public static void ResequenceAllByOrder<T>( this IEnumerable<T> enumerable ) where T : IHasDisplaySequence
        {
            int counter = 0;
            // Numbers follow enumeration order starting at 0; for collections that are already
            // sorted, call OrderByDisplaySequence first.
            enumerable.ForEach( delegate( T x ) { x.DisplaySequence = counter++; } );
        }

        /// <summary>
        /// Removes the moved items, then inserts them before the first remaining item whose
        /// DisplaySequence is at least insertionSequence, keeping their list order, and renumbers
        /// the whole collection from 0.
        /// </summary>
        public static void InsertItemsAtDisplaySequence<T>( this NorrorelObservableCollection<T> collection, double? insertionSequence, List<T> movedItems ) where T : IHasDisplaySequence
        {
            if( collection.IsNullOrEmpty() || movedItems.IsNullOrEmpty() )
            {
                return; // do nothing  
            }

            collection.RemoveRange( movedItems );
            // Null insertionSequence or null DisplaySequence makes the comparison false, so no
            // index is found and the moved items are appended at the end.
            int? insertionIndex = collection.Select( ( x, i ) => new { Item = x, Index = i } ).FirstOrDefault( x => x.Item.DisplaySequence >= insertionSequence )?.Index;

            if( insertionIndex.HasValue )
            {
                // Each insert shifts the slot by one so the moved items stay in their given order;
                // with index 2 and items A, B, A lands at 2 and B at 3.
                movedItems.ForEach( delegate( T item ) { collection.Insert( insertionIndex.GetValueOrDefault(), item ); insertionIndex++; } );
            }
            else
            {
                collection.AddRange( movedItems );
            }

            collection.ResequenceAllByOrder();
        }
    }
}
