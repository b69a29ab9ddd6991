/*
 * Grid sort handler that orders rows by their nullable DisplaySequence. It swaps a missing value
 * for an extreme int so that nulls group at one end. If either row has no display sequence, the
 * result is left unhandled for the grid's default sort.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Grid;

namespace Bestmix.Frontend.ViewModels.Common.GridSortHandlers
{
	public class BestmixCustomSortBySequenceHandler : INorrorelGridSortHandler
		{
			/// <summary>
			/// Larger is the default. The mode decides which int extreme stands in for a null.
			/// </summary>
			public NullValuesSortMode NullValuesSortMode { get; protected set; }

			public BestmixCustomSortBySequenceHandler(NullValuesSortMode nullValuesSortMode = NullValuesSortMode.Larger)
			{
				this.NullValuesSortMode = nullValuesSortMode;
			}

			public NorrorelGridSortResult HandleSort(object row1, object row2, ListSortDirection sortDirection, string columnName)
			{
				NorrorelGridSortResult result = new NorrorelGridSortResult();

				NullValuesSortMode nullValuesSortMode = this.NullValuesSortMode;
				if (row1 is IHasDisplaySequence left)
				{
					if (row2 is IHasDisplaySequence right)
					{
						double? leftValue = left.DisplaySequence;
						double? rightValue = right.DisplaySequence;
						switch (nullValuesSortMode)
						{
							case NullValuesSortMode.Smaller:
								// Example: in Smaller mode, ascending, with left null and right 5,
								// Int32.MinValue is compared to 5, giving -1. Descending uses
								// Int32.MaxValue instead. The comparison itself is not negated for
								// direction.
								if (!leftValue.HasValue) leftValue = (sortDirection == ListSortDirection.Ascending ? Int32.MinValue : Int32.MaxValue);
								if (!rightValue.HasValue) rightValue = (sortDirection == ListSortDirection.Ascending ? Int32.MinValue : Int32.MaxValue);
								result.SortResult = leftValue.Value.CompareTo(rightValue.Value);
								result.Handled = true;
								break;

							case NullValuesSortMode.Larger:
								if (!leftValue.HasValue) leftValue = (sortDirection == ListSortDirection.Ascending ? Int32.MaxValue : Int32.MinValue);
								if (!rightValue.HasValue) rightValue = (sortDirection == ListSortDirection.Ascending ? Int32.MaxValue : Int32.MinValue);
								result.SortResult = leftValue.Value.CompareTo(rightValue.Value);
								result.Handled = true;
								break;

							default:
								// Reached only for a mode other than Smaller or Larger, and only
								// when both rows carry a display sequence.
								throw new ArgumentOutOfRangeException();
						}

					}
				}

				return result;
			}
		}
}
