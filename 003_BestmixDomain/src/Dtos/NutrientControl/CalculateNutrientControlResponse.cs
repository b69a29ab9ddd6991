/*
 * Shapes the result of a nutrient control calculation as two lists. One holds contributions per
 * formula and material, and the other holds contributions consolidated per material. Each entry
 * carries a list of per-nutrient values. The response's lists are get-only and are set once by the
 * constructor, which stores the caller's list instances.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Norrorel.Framework.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.NutrientControl {
    public class CalculateNutrientControlResponse {
        public CalculateNutrientControlResponse(List<NutrientControlCompositionAnalysisValue> compositionContributions, List<NutrientControlConsCompAnalysisValue> consolidatedCompositionContributions) {
            CompositionContributions = compositionContributions;
            ConsolidatedCompositionContributions = consolidatedCompositionContributions;
        }

        public List<NutrientControlCompositionAnalysisValue> CompositionContributions { get; }

        public List<NutrientControlConsCompAnalysisValue> ConsolidatedCompositionContributions { get; }
    }

    public sealed class NutrientControlCompositionAnalysisValue {

        public int FormulaId { get; set; }

        public string FormulaTypeName { get; set; }

        public string MaterialTypeName {get;set;}

        public int MaterialId { get; set; }

        /// <summary>
        /// Nullable, so a contribution may carry no lot.
        /// </summary>
        public int? LotId { get; set; }

        public bool IsConcentrate { get; set; }

        public List<NutrientControlNutrientValue> Analysis { get; set; }

        /// <summary>
        /// Rebuilt on every read from FormulaTypeName and FormulaId and left out of JSON, so only
        /// the two raw fields are serialized.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(FormulaTypeName, FormulaId);
        
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

        /// <summary>
        /// IsIngredient and IsRecipeBase classify the material by its type name through
        /// DomainTypeHelper. Both are computed on each read and are not serialized.
        /// </summary>
        [JsonIgnore] public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);
        
        [JsonIgnore] public bool IsRecipeBase => DomainTypeHelper.IsRecipeBase(MaterialTypeName);
    }

    /// <summary>
    /// Unlike the per-formula type, this carries only the material id and the concentrate flag,
    /// with no formula, type name or lot.
    /// </summary>
    public class NutrientControlConsCompAnalysisValue {
        public int MaterialId { get; set; }
        public bool IsConcentrate { get; set; }
        public List<NutrientControlNutrientValue> Analysis { get; set; }
    }

    public class NutrientControlNutrientValue {
        public int NutrientId { get; set; }

        public double? ValueOnProduct { get; set; }

        public double? DisplayValueAbsolute { get; set; }

        public double? DisplayValueOnProduct { get; set; }

        public double? DisplayValueOnDryMatter { get; set; }

        public double? DisplayValueOnReferenceNutrient { get; set; }

        public double? DisplayValueOnVolume { get; set; }

        public double? DisplayContributionAbsolute { get; set; }

        public double? ContributionPercentage { get; set; }

        public bool IsInfluencedByEnzyme { get; set; }
    }
}
