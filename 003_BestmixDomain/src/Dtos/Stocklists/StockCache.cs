/*
 * Caches one stocklist together with its per-site values, keyed by site id, and a collection of
 * materials. The stocklist constructor refuses a null stocklist and starts both collections empty.
 * The parameterless constructor leaves all three properties null. Clear returns the cache to the
 * no-stocklist state.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Stocklists
{
	public class StockCache : IMetaModelObject
	{
		public StockCache() { }

		/// <summary>
		/// Only this constructor creates the dictionary and the collection; the parameterless one
		/// leaves them null.
		/// </summary>
		public StockCache(Stocklist stocklist)
		{
			Stocklist = stocklist ?? throw new ArgumentNullException(nameof(stocklist));
			StocklistSiteValuesBySiteId = new Dictionary<int, StocklistSiteValues>();
			Materials = new FormulaProjectMaterialCollection();
		}

		public Stocklist Stocklist { get; set; }
		public Dictionary<int, StocklistSiteValues> StocklistSiteValuesBySiteId { get; set; }
		public FormulaProjectMaterialCollection Materials { get; set; }

		/// <summary>
		/// This is derived from Stocklist on each read, so it is not serialized; Clear makes it
		/// false.
		/// </summary>
		[JsonIgnore]
		public bool HasStocklist => Stocklist != null;

		/// <summary>
		/// The collections are emptied in place, so the same instances are kept. The
		/// null-conditional calls allow for a cache built by the parameterless constructor.
		/// </summary>
		public void Clear()
		{
			Stocklist = null;
			StocklistSiteValuesBySiteId?.Clear();
			Materials?.Clear();
		}
	}
}
