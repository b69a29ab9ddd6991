/*
 * Sorts composition grid rows so newly added rows are kept apart from existing ones and ordered
 * among themselves by insertion position. When the sequence column is sorted, existing rows are
 * ordered by the sequence handler.
 */
using System.ComponentModel;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
  public class FormulaCompositionCustomSortHandler : INorrorelGridSortHandler
  {
    public NorrorelGridSortResult HandleSort(object row1, object row2, ListSortDirection sortDirection, string columnName)
    {
      var result = new NorrorelGridSortResult();
      if (row1 is CompositionRow dtoRow1 && row2 is CompositionRow dtoRow2)
      {
        if (dtoRow1.IsNewlyAdded != dtoRow2.IsNewlyAdded)
        {
          // bool.CompareTo puts false before true, so an existing row compared with a new one
          // gives -1 and existing rows come first when ascending.
          result.SortResult = dtoRow1.IsNewlyAdded.CompareTo(dtoRow2.IsNewlyAdded);
          result.Handled = true;
        }
        else if (dtoRow1.IsNewlyAdded && dtoRow2.IsNewlyAdded)
        {
          result.SortResult = dtoRow1.NewItemPosition.CompareTo(dtoRow2.NewItemPosition);
          result.Handled = true;
        }
        else if (columnName == nameof(CompositionRow.DisplaySequence) && dtoRow1.IsNewlyAdded == dtoRow2.IsNewlyAdded)
        {
          var seqComparer = new BestmixCustomSortBySequenceHandler(NullValuesSortMode.NullValuesFirst);
          // Returned at once, so the descending inversion below is not applied a second time.
          result = seqComparer.HandleSort(row1, row2, sortDirection, columnName);
          return result;
        }
      }

      if (result.Handled)
      {
        if (result.SortResult != 0)
        {
          // Descending flips handled results, so new rows then come first and NewItemPosition runs
          // from high to low.
          if (sortDirection == ListSortDirection.Descending)
          {
            result.SortResult *= -1;
          }
        }
      }

      return result;
    }
  }
}
