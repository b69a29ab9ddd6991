/*
 * Groups the per-site stocklist values, keyed by site id, with the change-tracking sets so one
 * instance can be shared. Reset clears both synchronously and returns an already completed task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Dtos.Stocklists
{
	public class StocklistSharedState
	{
		public StocklistSharedState()
		{
			StocklistSiteValuesBySiteId = new Dictionary<int, StocklistSiteValues>();
			ChangeManagement = new StocklistChangeManagement();
		}

		public Dictionary<int, StocklistSiteValues> StocklistSiteValuesBySiteId { get; }
		public StocklistChangeManagement ChangeManagement { get; }

		/// <summary>
		/// The dictionary is cleared in place, so anyone holding a reference to it sees it emptied.
		/// </summary>
		public Task Reset()
		{
			StocklistSiteValuesBySiteId.Clear();
			ChangeManagement.Reset();
			return Task.CompletedTask;
		}
	}
}
