/*
 * Grid sort handler for rows with a nullable DisplaySequence. Negative sequences come first, then
 * nulls, then zero and positive values, and the whole comparison is flipped when sorting
 * descending. Two null sequences, or a row without the interface, leave the result unhandled.
 */
using System.ComponentModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Grid;

namespace Bestmix.Frontend.ViewModels.Common.GridSortHandlers
{
	public class BestmixFixedItemsSortHandler : INorrorelGridSortHandler
		{
			public NorrorelGridSortResult HandleSort(object row1, object row2, ListSortDirection sortDirection, string columnName)
			{
				NorrorelGridSortResult result = new NorrorelGridSortResult();

				if (row1 is IHasDisplaySequence left)
				{
					if (row2 is IHasDisplaySequence right)
					{

						var l = left.DisplaySequence;
						var r = right.DisplaySequence;

						if (l == null && r != null)
						{
							// A null sorts after a negative sequence and before zero or a positive
							// one. Zero counts as non-negative here.
							result.SortResult = r < 0 ? 1 : -1;
							result.Handled = true;
						}
						else if (l != null && r == null)
						{
							result.SortResult = l < 0 ? -1 : 1;
							result.Handled = true;
						}
						else if (l != null && r != null)
						{
							result.SortResult = l.Value.CompareTo(r.Value);

							// Two negatives compare in reverse order. For example, -1 against -3
							// gives 1, which is negated to -1, so -1 comes before -3.
							if (result.SortResult != 0 && l < 0 && r < 0)
							{
								result.SortResult = -result.SortResult;
							}

							result.Handled = true;
						}

						// In case list sort descending, invert the result
						if (result.Handled && result.SortResult != 0 && sortDirection == ListSortDirection.Descending)
						{
							result.SortResult *= -1;
						}
					}
				}

				return result;
			}
		}
}
