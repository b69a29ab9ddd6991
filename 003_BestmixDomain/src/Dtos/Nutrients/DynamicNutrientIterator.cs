/*
 * Precomputes, from a nutrient selection, which nutrient ids are chosen, which are ratios and
 * which are dry-matter independent. Later calculations can then query each id through Contains,
 * IsNotRatio and RecalculateDryMatter. It also builds a result dictionary with one null slot per
 * selected id. Two static helpers choose an ingredient's analysis value by its analysis base and
 * filter a selection by read permission.
 */
using Norrorel.Framework.Enums;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Dtos.Nutrients {
    public class DynamicNutrientIterator {
        private readonly List<int> _nutrientIds;
        private readonly List<int> _ratioNutrientIds;
        private readonly List<int> _dmIndependentNutrientIds;

        /// <summary>
        /// Leaves the id lists null, which HasDynamicNutrients and ContainsRatio treat as empty.
        /// </summary>
        public DynamicNutrientIterator() { }

        public DynamicNutrientIterator(IEnumerable<NutrientSelectionValue> nutrientSelectionValues, BestmixAnalysisBase analysisBase) {
            _nutrientIds = nutrientSelectionValues.Select(x => x.NutrientId).ToList();
            _ratioNutrientIds = nutrientSelectionValues.Where(x => x.Nutrient.IsRatio).Select(x => x.NutrientId).ToList();
            _dmIndependentNutrientIds = nutrientSelectionValues.Where(x => !x.Nutrient.RecalculateDryMatter).Select(x => x.NutrientId).ToList();
            this.AnalysisBase = analysisBase;
            ContainsSum = nutrientSelectionValues.Any(x => x.Nutrient.IsSum);
        }

        public bool HasDynamicNutrients => _nutrientIds.IsNotNullOrEmpty();
        public IEnumerable<int> NutrientIds => _nutrientIds;
        public BestmixAnalysisBase AnalysisBase { get; }
        public bool ContainsRatio => _ratioNutrientIds.IsNotNullOrEmpty();
        public bool ContainsSum { get; }

        public Dictionary<int, double?> CreateAnalysisDictionaryForCalculation() {
            var analysis = new Dictionary<int, double?>();

            // Dictionary.Add throws on a duplicate key, so the selection must not list any
            // nutrient id twice.
            if(this.HasDynamicNutrients)
                foreach(var validNutrientId in this.NutrientIds)
                    analysis.Add(validNutrientId, null);
            return analysis;
        }

        public bool Contains(int nutrientId) => _nutrientIds.Contains(nutrientId);

        /// <summary>
        /// Also returns true for ids outside the selection, since only listed ratio ids give false.
        /// </summary>
        public bool IsNotRatio(int nutrientId) => !_ratioNutrientIds.Contains(nutrientId);

        /// <summary>
        /// Returns true for any id not marked as dry-matter independent, including ids that are not
        /// selected at all.
        /// </summary>
        public bool RecalculateDryMatter(int nutrientId) => !_dmIndependentNutrientIds.Contains(nutrientId);
        
        public static double? EnsureIngredientAnalysisBaseOnProduct(AnalysisValue analysis, int ingredientId, Dictionary<int, Ingredient> ingredientsById) {
            // An ingredient on a dry-matter base returns ValueOnProduct, and any other base
            // returns PersistedValue. A missing ingredientId throws KeyNotFoundException.
            if(ingredientsById[ingredientId].AnalysisBaseName != BestmixAnalysisBase.OnDryMatter.Name)
                return analysis.PersistedValue;
            return analysis.ValueOnProduct;
        }

        public static IEnumerable<NutrientSelectionValue> FilterNutrientSelectionValues(NutrientSelectionValueCollection nutrientSelectionValues, PermissionSet permissions) {
            // Deferred: the permission check runs only when the result is enumerated.
            return nutrientSelectionValues.Where(x => permissions.HasDataPermission(x.Nutrient, EntityPermission.Read));
        }
    }
}
