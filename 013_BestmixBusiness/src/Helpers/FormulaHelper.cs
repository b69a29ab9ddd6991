using Norrorel.Framework.NorrorelEnums;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers;

public sealed partial class FormulaHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;

    public FormulaHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    // Returns IsMainformula according to extra criterium concentrate
    public static bool IsMainFormula(Formula mainFormula, Formula formula)
    {
        // The object casts force a reference comparison, so an equal but distinct formula instance
        // does not count as the main formula.
        return (object)formula == (object)mainFormula || formula.IsConcentrate;
    }
    // Returns IsConcentrateLinkedToCompound according to extra criterium formulate as concentrate
    public static bool IsConcentrateLinkedToCompound(Formula mainFormula)
    {
        return mainFormula.FormulateAsConcentrate && mainFormula.ConcentrateRecipeId.HasValue;
    }
    // Returns IsConcentrateLinkedToCompound according to extra criterium formulate as concentrate
    public static bool IsConcentrateLinkedToCompound(Formula mainFormula, Formula formula)
    {
        return IsConcentrateLinkedToCompound(mainFormula) && formula.IsConcentrate;
    }
    // Returns true if any fixed or non-zero free ingredients present in the recipe
    public static bool HasFixedWithFreeFormula(Formula mainFormula, bool hadFixed = false, HashSet<int> hash = null)
    {
        return HasFixedWithFreeFormula(mainFormula, mainFormula, hadFixed, hash);
    }

    // Returns true if any fixed or non-zero free ingredients present in the formula, explicitly use recursivity for subformula. Before this method we perform DetectUsedMaterialsAndMaterialGroups to include latest subformulas and jump we should avoid duplicated material constraints.
    public static bool HasFixedWithFreeFormula(Formula mainFormula, Formula formula, bool hadFixed = false, HashSet<int> hash = null)
    {
        bool hasFixedWithFreeFormula = false;
        // The filter stops the loop as soon as a result is true. When a set is given, hash.Add
        // skips an ingredient id already visited in this fixed branch, so a shared sub-recipe is
        // checked once.
        foreach (MaterialConstraint ingredient in formula.MaterialConstraints.Where(x => !hasFixedWithFreeFormula && x.Use && x.IsRecipeBase && (hash == null || hash.Add(x.Id))))
        {
            RecipeBase subFormula = mainFormula.GetSubFormula(ingredient.MaterialTypedId);

            // Blocked recipes here, will not affect calculation, because it has no left overs so those will not be mixed as a fixed compound. Besides that do not reset same ingredients wihtin the hash, for the lost check.
            // The connected product does not make sense in nutrition formulation because it is more like a post processing material, which will appear after the formulation has end procedure.
            if (!subFormula.BlockedRecipe && subFormula is not Product)
            {
                var isFixedFormula = subFormula.CompositionStateIncName != null && subFormula.CompositionStateIncName != BestmixFormulaCompositionState.Free.Name;
                // A free sub-recipe reached below a fixed one gives true. Otherwise recurse,
                // carrying the fixed flag down. The first fixed level starts a new id set, deeper
                // fixed levels share it, and free levels pass null so their ingredients are not
                // deduplicated.
                hasFixedWithFreeFormula = (hadFixed && !isFixedFormula) || HasFixedWithFreeFormula(mainFormula, subFormula, hadFixed: hadFixed || isFixedFormula, isFixedFormula ? (hadFixed ? hash : new HashSet<int>()) : null);
            }
        }
        return hasFixedWithFreeFormula;
    }

    public async Task SetEvaporationFactor(Formula mainFormula, Formula formula, FormulaCache formulaCache, bool adjustComposition = true, bool keepNonEvaporatedAmounts = true)
    {
        // Composition analyses are only computed when this formula or an included sub-formula has
        // evaporation. Otherwise analyses stays null.
        List<IngredientAnalysisValues> analyses = formula.HasEvaporationTill || mainFormula.IncludedSubFormulas.Any(x => x.HasEvaporationTill) ? await new FormulaCalculateCompositionAmountsHelper(_businessServices, this).GetIngredientAnalysisFromComposition(mainFormula, formulaCache, false, false, false) : null;
        // The dry matter nutrient id is only read when analyses exist. With null analyses it is
        // null as well.
        int? systemNutrientDryMatterId = analyses == null ? null : new ApplicationSettings(_businessServices.Context).SystemNutrientDryMatterId;
        await CalculateEvaporationFactor(mainFormula, formula, analyses, systemNutrientDryMatterId, adjustComposition, keepNonEvaporatedAmounts);

        // Net batch weight only applies to formulas that implement IHasNetBatchWeight.
        if (formula is IHasNetBatchWeight recipe)
        {
            BatchWeightHelper batchWeightHelper = new BatchWeightHelper(_businessServices);
            // A batch weight override takes precedence over the stored batch weight.
            await batchWeightHelper.CalculateNetBatchWeight(recipe, formula.BatchWeightOverride ?? formula.BatchWeight, false);
            await batchWeightHelper.VisualizeNetBatchWeight(recipe);
        }
        if (formula is RecipeBase recipeBase)
        {
            List<Formula> formulas = new() { recipeBase };
            // List objects for scrap materials are cached before material weights are calculated,
            // so that calculation can read them.
            await HydrateListObjectCacheForScrapMaterials(formulas);

            MaterialWeightHelper materialWeightHelper = new MaterialWeightHelper(_businessServices);
            await materialWeightHelper.CalculateAndVisualizeMaterialWeight(recipeBase);
        }


    }

    private async Task HydrateListObjectCacheForScrapMaterials(List<Formula> mainFormulas)
    {
        // Scrap values are grouped by material type so each list object type is cached in one
        // call.
        var scrapMaterialGroups = mainFormulas.SelectMany(x => x.MaterialScrapValues).GroupBy(x => x.MaterialType);

        foreach (var group in scrapMaterialGroups)
        {
            // Cloned scrap values are cached under the id they were cloned from. Others use their
            // own id.
            IEnumerable<int> ids = group.Select(x => x.CloneFromId ?? x.Id);
            await _businessServices.ListObjectCache.CacheListObjects(group.Key.ListObjectType, ids);
        }
    }

    internal async Task UpdateDeclarationData(Formula mainFormula)
    {
        await new DeclarationOptimizationHelper(_businessServices).UpdateDeclarationData(
            mainFormula.ListIngredientsSettingValuesForOptimization(),
            mainFormula.FormulaRelatedData.DeclarationIngredientsByIdByDeclarationSetId,
            mainFormula.FormulaRelatedData.DeclarationCategoriesByIdByDeclarationSetId,
            mainFormula.FormulaRelatedData.DeclarationSetsById,
            mainFormula.FormulaRelatedData.LayoutComponentsById);
    }

    public void PreInitializeFormulas(List<Formula> formulas, int? overrideIngredientPricelistId = null, int? overrideUnitSystemId = null, int? concentrateIngredientPricelistIdOverride = null, int? overrideDimensionId = null, bool formulaOpenedFromProject = false)
    {
        SharedFormulaHelper.PreInitializeFormulas(formulas, overrideIngredientPricelistId, overrideUnitSystemId, concentrateIngredientPricelistIdOverride, _businessServices.WorkingDataSet, false, formulaOpenedFromProject);
        // Runs after the shared pre-initialization, so internal lists are built on the initialized
        // formulas.
        foreach (Formula formula in formulas)
        {
            formula.InitializeInternalListsAfterInitialize();
            // Formulas opened as included sub-formulas keep their current optimization status.
            // Only the others are marked as Loaded.
            if (!formula.IsOpenedAsIncludedSubFormula)
            {
                formula.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name;
            }
        }
    }
}
