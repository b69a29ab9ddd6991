/*
 * Grid sort handler that compares two rows by their UnformattedTextValue using CompareTo, ignoring
 * sort direction and column name. If either row lacks the interface, the result stays unhandled
 * and the grid sorts that pair normally.
 */
using Bestmix.Domain.DomainInterfaces;
using System.ComponentModel;
using Norrorel.Framework.Frontend.Classes.Grid;

namespace Bestmix.Frontend.ViewModels.Common.GridSortHandlers
{
	public class BestmixCustomSortForFormattedDescription : INorrorelGridSortHandler
	{
		public NorrorelGridSortResult HandleSort(object row1, object row2, ListSortDirection sortDirection, string columnName)
		{
			NorrorelGridSortResult result = new NorrorelGridSortResult();

			if (row1 is IHasFormattedTextValue left && row2 is IHasFormattedTextValue right)
			{
				var leftValue = left.UnformattedTextValue;
				var rightValue = right.UnformattedTextValue;
				result.SortResult = leftValue.CompareTo(rightValue);
				result.Handled = true;
			}

			return result;
		}
	}
}
