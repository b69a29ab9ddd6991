/*
 * Loads the lookup data that recipe audit trail records need for display. The first method groups
 * the ingredient category changes by declaration set and makes one server call per set to fetch
 * its ingredient declaration values. The second collects layout component ids and alternative-set
 * material ids from list-of-ingredients settings changes. It loads them through the shared domain
 * object cache and packs the QUID rules and overlay data into
 * AuditTrailListOfIngredientsRelatedData.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.AuditTrail.Records;
using Bestmix.Domain.Dtos.AuditTrail.Records.Recipe;
using Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Helpers.AuditTrail
{
    public class RecipeAuditTrailAdditionalDataHelper
    {
        /// <summary>
        /// Supplies both the server function execution and the shared domain object cache used
        /// below.
        /// </summary>
        private readonly ViewModelBase _viewModelBase;

        public RecipeAuditTrailAdditionalDataHelper(ViewModelBase viewModelBase)
        {
            this._viewModelBase = viewModelBase;
        }

        public async Task<Dictionary<int, Dictionary<int, List<IngredientDeclarationValue>>>> InitializeIngredientDeclarationSetData(List<AuditRecord<AuditRecipeChanges>> auditRecords)
        {
            // Example: changes for (set 3, material 10), (set 3, material 11) and (set 5, material
            // 10) give {3: [10, 11], 5: [10]}; material ids are not made distinct, so a material
            // changed twice in one set appears twice.
            var ingredientPerDeclarationSetId = auditRecords.SelectMany(x => x.Changes.DeclarationChanges).Where(x => x.MaterialTypeName == BestmixDomainType.Ingredient.Name && x.FieldName == AuditRecipeDeclarationChangeField.DeclarationIngredientCategory.Name).GroupBy(x => x.DeclarationSetId).ToDictionary(x => x.Key, x => x.Select(a => a.MaterialId).ToList());

            var declarationSetDataBySetId = new Dictionary<int, Dictionary<int, List<IngredientDeclarationValue>>>();
            foreach (var kvp in ingredientPerDeclarationSetId)
            {
                // The argument carries the set id first, then its material id list.
                var declarationSetArgs = new FunctionArgument().WithInt(kvp.Key).WithIntList(kvp.Value);
                // An empty Recipe is passed as the target object, and the JSON result is
                // deserialized into int-keyed lists of declaration values.
                var declarationSetData = (await _viewModelBase.ExecuteFunction(ApiFunction.RecipeLoadDeclarationSetData, new Recipe(), declarationSetArgs)).Result.Json.FromJson<Dictionary<int, List<IngredientDeclarationValue>>>();

                // Keys come from GroupBy, so they are unique and TryAdd always succeeds here.
                declarationSetDataBySetId.TryAdd(kvp.Key, declarationSetData);
            }

            return declarationSetDataBySetId;
        }

        public async Task<AuditTrailListOfIngredientsRelatedData> InitializeListOfIngredientsData(List<AuditRecord<AuditRecipeChanges>> auditRecords)
        {
            // The query is deferred, so the SelectMany runs again at each of the later queries
            // that enumerate it.
            var listOfIngredientChanges = auditRecords.SelectMany(x => x.Changes.ListIngredientsSettingsChanges);

            var idsLayoutSetting = listOfIngredientChanges.Where(x => x.LayoutComponentId.HasValue).Select(x => x.LayoutComponentId!.Value).Distinct().ToList();
            var layoutSettings = await _viewModelBase.SharedBusinessServices.DomainObjectCache.Cache<Bestmix.Domain.DomainObjects.LayoutComponent>(idsLayoutSetting, true);
            // ToDictionary throws if the cache returns two layout components with the same Id.
            var quidRulesByLayoutComponentId = layoutSettings.ToDictionary(x => x.Id, x => x.LayoutSettingsComposition.QuidRule);

            var idsAlternativeSet = listOfIngredientChanges.Where(x => x.AlternativeSetId.HasValue);
            // MaterialId!.Value requires every change with an alternative set id to also carry a
            // material id; a null there throws.
            var declarationCategoryDeclarationIds = idsAlternativeSet.Where(x => x.MaterialTypeName == BestmixDomainType.DeclarationCategory.Name).Select(x => x.MaterialId!.Value).ToList();
            var declarationIngredientIds = idsAlternativeSet.Where(x => x.MaterialTypeName == BestmixDomainType.DeclarationIngredient.Name).Select(x => x.MaterialId!.Value).ToList();
            // These maps stay null when there are no ids of that type, which skips a cache call
            // with an empty list; consumers must handle null.
            Dictionary<int, (AlternativeSetOverlaysCollection data, bool highlight)>? altSetOverlaysByDeclarationCategoryId = null;
            Dictionary<int, (AlternativeSetOverlaysCollection data, bool highlight)>? altSetOvlsByDeclarationIngredientId = null;
            if (declarationCategoryDeclarationIds.Count != 0)
            {
                var declarationCategories = await _viewModelBase.SharedBusinessServices.DomainObjectCache.Cache<Bestmix.Domain.DomainObjects.DeclarationCategory>(declarationCategoryDeclarationIds, true);
                altSetOverlaysByDeclarationCategoryId = declarationCategories.ToDictionary(x => x.Id, x => (x.AlternativeSetOverlays, x.FullAllergenHighlight));
            }
            if (declarationIngredientIds.Count != 0)
            {
                var declarationIngredients = await _viewModelBase.SharedBusinessServices.DomainObjectCache.Cache<Bestmix.Domain.DomainObjects.DeclarationIngredient>(declarationIngredientIds, true);
                altSetOvlsByDeclarationIngredientId = declarationIngredients.ToDictionary(x => x.Id, x => (x.AlternativeSetOverlays, x.FullAllergenHighlight));
            }

            return new AuditTrailListOfIngredientsRelatedData(quidRulesByLayoutComponentId, altSetOverlaysByDeclarationCategoryId, altSetOvlsByDeclarationIngredientId);
        }
    }

    /// <summary>
    /// Holds the loaded lookups read-only; either overlay map is null when no matching
    /// alternative-set changes existed.
    /// </summary>
    public class AuditTrailListOfIngredientsRelatedData
    {
        public Dictionary<int, string> QuidRulesByLayoutComponentId { get; }
        public Dictionary<int, (AlternativeSetOverlaysCollection data, bool highlight)>? AltSetOverlaysByDeclarationCategoryId { get; }
        public Dictionary<int, (AlternativeSetOverlaysCollection data, bool highlight)>? AltSetOvlsByDeclarationIngredientId { get; }

        public AuditTrailListOfIngredientsRelatedData(Dictionary<int, string> quidRulesByLayoutComponentId, Dictionary<int, (AlternativeSetOverlaysCollection data, bool highlight)>? altSetOverlaysByDeclarationCategoryId, Dictionary<int, (AlternativeSetOverlaysCollection data, bool highlight)>? altSetOvlsByDeclarationIngredientId)
        {
            QuidRulesByLayoutComponentId = quidRulesByLayoutComponentId;
            AltSetOverlaysByDeclarationCategoryId = altSetOverlaysByDeclarationCategoryId;
            AltSetOvlsByDeclarationIngredientId = altSetOvlsByDeclarationIngredientId;
        }
    }
}
