/*
 * Collection of lot overlay analyses keyed by LotId, backed by an observable map; the base
 * collection reaches the map through GetObservableCollectionMap, and the lookup methods query it
 * directly.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Bestmix.Domain.Blobs
{
	public class ProductionOrderLotOverlayAnalysisCollection : BlobValueCollection<int, ProductionOrderLotOverlayAnalysis>
	{
		/// <summary>
		/// Keyed by LotId; the lookup methods and GetObservableCollectionMap read it.
		/// </summary>
		private readonly ObservableCollectionMap<int, ProductionOrderLotOverlayAnalysis> _lotIdMap;

		public ProductionOrderLotOverlayAnalysisCollection()
		{
			_lotIdMap = new ObservableCollectionMap<int, ProductionOrderLotOverlayAnalysis>(x => x.LotId, this);
		}

		public ProductionOrderLotOverlayAnalysisCollection(IEnumerable<CoefficientValue> content)
			: this()
		{
			AddRange((IEnumerable)content);
		}

		/// <summary>
		/// Must agree with the map's key selector; both read LotId.
		/// </summary>
		protected override int GetKey(ProductionOrderLotOverlayAnalysis value)
		{
			return value.LotId;
		}

		public ProductionOrderLotOverlayAnalysis GetByNutrientId(int lotId)
		{
			return _lotIdMap.GetValue(lotId);
		}

		/// <summary>
		/// Queries the same map as GetByNutrientId but returns whether the lot was found.
		/// </summary>
		public bool TryGetByLotId(int lotId, out ProductionOrderLotOverlayAnalysis value)
		{
			return _lotIdMap.TryGetValue(lotId, out value);
		}

		/// <summary>
		/// Domain keys arrive as strings, so "12" maps to lot 12, and Convert.ToInt32 throws
		/// FormatException for non-numeric text.
		/// </summary>
		protected override int ConvertDomainKeyToKey(string domainKey) { return Convert.ToInt32(domainKey); }

        protected override ObservableCollectionMap<int, ProductionOrderLotOverlayAnalysis> GetObservableCollectionMap() => _lotIdMap;

	}
}
