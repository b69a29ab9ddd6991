/*
 * Stores consumption values of consolidated materials from a previous solution, nested by
 * dimension id, then site id, then material typed id. A value may be null.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class RecipeMultiblendPreviousSolutionConsolidatedMaterials
    {
        public RecipeMultiblendPreviousSolutionConsolidatedMaterials()
        {
            ConsolidatedMaterialsConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId = new Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, double?>>>();
        }

        public Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, double?>>> ConsolidatedMaterialsConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId { get; }


        public void Clear()
        {
            ConsolidatedMaterialsConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId.Clear();
        }

        /// <summary>
        /// True as soon as any dimension entry exists, even if its inner dictionaries are empty.
        /// Clear makes it false.
        /// </summary>
        public bool HasPreviousSolutionData => ConsolidatedMaterialsConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId.Count != 0;
    }
}
