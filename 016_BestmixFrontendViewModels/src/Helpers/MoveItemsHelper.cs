/*
 * Moves a contiguous block of selected grid rows one step up or down in a sequence-numbered
 * collection. It does this by resequencing only the single neighbour row just outside the block to
 * the block's far side. Both move methods first require IsAdjacent to accept the selection. Once a
 * move is made, they clear user sorting on the grid contexts. The work runs synchronously, and a
 * completed task is returned.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class MoveItemsHelper
{
    public static Task MoveItemsUp<T>(NorrorelGridContext<T> itemsContext, NorrorelObservableCollection<T> sequenceCollection, params NorrorelGridContext<T>[] additionalContextsForRefresh) where T : class, IHasSequence
    {
        var selectedItems = itemsContext?.SelectedItems;

        if (IsAdjacent(selectedItems))
        {
            // Example: a selection at sequences 3, 4 and 5 gives swapSequence 2, and the row at 2
            // is then resequenced to 2 + 3 = 5, just past the block.
            var swapSequence = selectedItems.Select(MapToSequence).Min() - 1;

            // A block that already starts at sequence 0 has no row above it, so nothing changes.
            if (swapSequence >= 0)
            {
                // LINQ First throws if no row carries swapSequence, so the collection's numbering
                // must have no gaps.
                var firstItem = sequenceCollection.First(row => row.Sequence == swapSequence);
                var newSequence = firstItem.Sequence + selectedItems.Count;
                sequenceCollection.ResequenceItem(firstItem, newSequence);

                SyncSequencers(itemsContext, additionalContextsForRefresh);
            }
        }

        return Task.CompletedTask;
    }

    public static Task MoveItemsDown<T>(NorrorelGridContext<T> itemsContext, NorrorelObservableCollection<T> sequenceCollection, params NorrorelGridContext<T>[] additionalContextsForRefresh) 
        where T : class, IHasSequence
    {
        var selectedItems = itemsContext?.SelectedItems;

        if (IsAdjacent(selectedItems))
        {
            var swapSequence = selectedItems.Select(MapToSequence).Max() + 1;

            // This bound relies on the collection's last row holding the highest sequence. A block
            // ending at that row leaves no neighbour below.
            if (sequenceCollection.Last().Sequence >= swapSequence)
            {
                var firstItem = sequenceCollection.First(row => row.Sequence == swapSequence);
                var newSequence = firstItem.Sequence - selectedItems.Count;
                sequenceCollection.ResequenceItem(firstItem, newSequence);

                SyncSequencers(itemsContext, additionalContextsForRefresh);
            }
        }

        return Task.CompletedTask;
    }

    public static bool IsAdjacent<T>(System.Collections.Generic.IList<T> rows) where T : class, IHasSequence
    {
        if (rows.IsNullOrEmpty())
            return false;

        var orderSequences = rows.Select(MapToSequence).OrderBy(x => x).ToList();

        // Sorted sequences 4, 5 and 7 give 4 + 3 - 1 = 6, not 7, so they are not adjacent.
        // Duplicates such as 4, 4 also fail, because 4 + 1 ≠ 4.
        return orderSequences.First() + orderSequences.Count - 1 == orderSequences.Last();
    }

    private static int MapToSequence(IHasSequence row)
    {
        return row.Sequence;
    }

    public static void SyncSequencers<T>(NorrorelGridContext<T> context, params NorrorelGridContext<T>[] additionalContextsForRefresh) where T : class, IHasSequence
    {
        context.ClearUserSorting();
        foreach (var additionalContext in additionalContextsForRefresh)
        {
            additionalContext.ClearUserSorting();
        }
    }
}
