/*
 * Has the same shape as the general nutrient control response and reuses
 * NutrientControlCompositionAnalysisValue for the per-formula list. The consolidated entries,
 * however, are identified by lot id instead of material id.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.NutrientControl {
    public sealed class ProductionOrderCalculateNutrientControlResponse {
        public ProductionOrderCalculateNutrientControlResponse(List<NutrientControlCompositionAnalysisValue> compositionContributions, List<ProductionOrderNutrientControlConsolidatedCompositionAnalysisValue> consolidatedCompositionContributions) {
            CompositionContributions = compositionContributions;
            ConsolidatedCompositionContributions = consolidatedCompositionContributions;
        }

        public List<NutrientControlCompositionAnalysisValue> CompositionContributions { get; }

        public List<ProductionOrderNutrientControlConsolidatedCompositionAnalysisValue> ConsolidatedCompositionContributions { get; }
    }

    public sealed class ProductionOrderNutrientControlConsolidatedCompositionAnalysisValue {
        /// <summary>
        /// Non-nullable here, unlike the optional LotId on the per-formula type, so each
        /// consolidated entry holds exactly one lot id.
        /// </summary>
        public int LotId { get; set; }

        public List<NutrientControlNutrientValue> Analysis { get; set; }
    }
}
