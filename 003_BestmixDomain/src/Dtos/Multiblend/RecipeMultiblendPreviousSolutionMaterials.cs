/*
 * Stores material consumption from a previous solution in five maps of the same shape: dimension
 * id, then site id, then typed id, mapping to a nullable value. Four maps cover overall, market,
 * stock and contract-stock consumption. The fifth map is named for contract typed ids. All five
 * are created in the constructor and have no setters, so they are filled and emptied in place.
 * Clear empties all five together, and HasPreviousSolutionData reports data when any of the five
 * has a dimension-level entry.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class RecipeMultiblendPreviousSolutionMaterials
    {
        public RecipeMultiblendPreviousSolutionMaterials()
        {
            MaterialsConsumptionValuesByMaterialTypedBySiteIdByDimensionId = new Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, double?>>>();
            MaterialsMarketConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId = new Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, double?>>>();
            MaterialsStockConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId = new Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, double?>>>();
            MaterialsContractStockConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId = new Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, double?>>>();
            MaterialsContractConsumptionValuesByContractTypedIdBySiteIdByDimensionId = new Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, double?>>>();
        }

        public Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, double?>>> MaterialsConsumptionValuesByMaterialTypedBySiteIdByDimensionId { get; }

        public Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, double?>>> MaterialsMarketConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId { get; }

        public Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, double?>>> MaterialsStockConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId { get; }

        public Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, double?>>> MaterialsContractStockConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId { get; }

        public Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, double?>>> MaterialsContractConsumptionValuesByContractTypedIdBySiteIdByDimensionId { get; }


        /// <summary>
        /// A map added to this class also has to be cleared here and checked in
        /// HasPreviousSolutionData. Otherwise its data would survive Clear or go unreported.
        /// </summary>
        public void Clear()
        {
            MaterialsConsumptionValuesByMaterialTypedBySiteIdByDimensionId.Clear();
            MaterialsMarketConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId.Clear();
            MaterialsStockConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId.Clear();
            MaterialsContractStockConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId.Clear();
            MaterialsContractConsumptionValuesByContractTypedIdBySiteIdByDimensionId.Clear();
        }

        /// <summary>
        /// Stops at the first non-empty map. A dimension entry whose inner maps are empty still
        /// counts as data.
        /// </summary>
        public bool HasPreviousSolutionData =>
            MaterialsConsumptionValuesByMaterialTypedBySiteIdByDimensionId.Count != 0 ||
            MaterialsMarketConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId.Count != 0 ||
            MaterialsStockConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId.Count != 0 ||
            MaterialsContractStockConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId.Count != 0 ||
            MaterialsContractConsumptionValuesByContractTypedIdBySiteIdByDimensionId.Count != 0;
    }
}
