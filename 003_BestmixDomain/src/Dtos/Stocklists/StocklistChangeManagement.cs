using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Stocklists
{
	/// <summary>
	/// Tracks which sites are selected, shown, persisted and changed for the stock tab. The four
	/// sets are created once and never replaced.
	/// </summary>
	public class StocklistChangeManagement
	{
		public StocklistChangeManagement()
		{
			SelectedSiteIds = new HashSet<int>();
			ShownSiteIds = new HashSet<int>();
			PersistedStocklistSiteIds = new HashSet<int>();
			ChangedStocklistSiteIds = new HashSet<int>();
		}

		/// <summary>
		/// Site IDs, for which the rows in StockTabContent were last updated.
		/// New sites are added immediately, while removed sites are only removed from this list if there are no changes, when Commit() is called.
		/// </summary>
		public HashSet<int> SelectedSiteIds { get; }

		/// <summary>
		/// Site IDs, for which the columns are currently built.
		/// Identical to SelectedSiteIds at commit.
		/// </summary>
		public HashSet<int> ShownSiteIds { get; }

		/// <summary>
		/// The selected sites that are already persisted.
		/// </summary>
		public HashSet<int> PersistedStocklistSiteIds { get; }

		/// <summary>
		/// Site IDs, for which the stocks have been changed when called Commit().
		/// </summary>
		public HashSet<int> ChangedStocklistSiteIds { get; }

		/// <summary>
		/// HashSet has no defined order, so the ids are sorted ascending to give a stable column
		/// order.
		/// </summary>
		public List<int> GetOrderedSelectedSiteIds() => Enumerable.OrderBy(SelectedSiteIds, id => id).ToList();

		/// <summary>
		/// Clears the sets in place, because the properties are get-only and other holders keep
		/// references to them.
		/// </summary>
		public void Reset()
		{
			SelectedSiteIds.Clear();
			ShownSiteIds.Clear();
			PersistedStocklistSiteIds.Clear();
			ChangedStocklistSiteIds.Clear();
		}
	}
}
