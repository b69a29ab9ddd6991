/*
 * Grid sort handler that compares two rows by their ExtraUnformattedTextValue using CompareTo,
 * ignoring sort direction and column name. If either row lacks the interface, the result stays
 * unhandled and the grid sorts that pair normally.
 */
using Bestmix.Domain.DomainInterfaces;
using System.ComponentModel;
using Norrorel.Framework.Frontend.Classes.Grid;

namespace Bestmix.Frontend.ViewModels.Common.GridSortHandlers
{
	public class BestmixCustomSortForExtraFormattedDescription : INorrorelGridSortHandler
	{
		public NorrorelGridSortResult HandleSort(object row1, object row2, ListSortDirection sortDirection, string columnName)
		{
			NorrorelGridSortResult result = new NorrorelGridSortResult();

			if (row1 is IHasExtraFormattedTextValue left && row2 is IHasExtraFormattedTextValue right)
			{
				var leftValue = left.ExtraUnformattedTextValue;
				var rightValue = right.ExtraUnformattedTextValue;
				result.SortResult = leftValue.CompareTo(rightValue);
				result.Handled = true;
			}

			return result;
		}
	}
}
