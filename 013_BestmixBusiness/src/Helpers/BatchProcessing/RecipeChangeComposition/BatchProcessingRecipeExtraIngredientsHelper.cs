/*
 * Recipe-specific part of the extra-ingredients handling. It computes ingredient analyses with the
 * extra ingredients temporarily included in the recipe. It also numbers newly added material
 * constraints after the recipe's existing ones. Both overrides work on the formula, services and
 * extra ingredient values held by the base class.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Business.Helpers.BatchProcessing.RecipeChangeComposition;

public class BatchProcessingRecipeExtraIngredientsHelper(
    IBestmixSharedBusinessServices businessServices,
    string defaultConstraintTypeName,
    Recipe recipe,
    ExtraIngredientValueCollection extraIngredientValueCollection
    ) : ExtraIngredientsHelperBase<Recipe>(
        businessServices,
        defaultConstraintTypeName,
        recipe,
        extraIngredientValueCollection
        )
{
    /// <summary>
    /// Extra ingredients are matched as non-concentrate ingredients, so any already present in that
    /// form are not added a second time.
    /// </summary>
    protected override async Task<List<IngredientAnalysisValues>> GetIngredientAnalysis()
    {
        // As for products: the extra ingredients not yet in the composition are added for the
        // analysis only and removed again afterwards.
        List<CompositionValue> addComposition =
            _extraIngredientValueCollection.Select(
                    x => new CompositionValue(BestmixDomainType.Ingredient.Name, x.Id, false))
                .Where(x => _formula.Composition.Find(x.MaterialTypedId, x.IsConcentrate) == null).ToList();

        FormulaHelper formulaHelper = new FormulaHelper(_businessServices);
        // Related data is refreshed only when the composition actually grew, so the formula cache
        // covers the added ingredients before the analysis reads it.
        if (addComposition.Any())
        {
            _formula.Composition.AddRange(addComposition);
            await formulaHelper.RefreshFormulaRelatedData(_formula, true, false, false, false);
        }

        CompositionAnalysisCalculator compositionAnalysisCalculator = new CompositionAnalysisCalculator(_businessServices);
        // The unmixed composition is restricted to entries belonging to the recipe's own site and
        // customer.
        List<CompositionValueWithCustomerSite> unmixComposition =
            formulaHelper.UnmixComposition(_formula, _formula, true, null, null, null, false).Where(x => x.SiteId == _formula.SiteId &&
                x.CustomerId == _formula.CustomerId).ToList();

        List<IngredientAnalysisValues> result = await compositionAnalysisCalculator.GetIngredientAnalysis(unmixComposition, _formula.FormulaRelatedData.FormulaCache, null, false, false, false, 1d, _formula.ReferenceNutrientId, _formula.ReferenceNutrientBase, _formula.Density, _formula.IngredientOverlays, true, true, true, true, true);

        // Only the entries added above are removed, so ingredients that were already in the
        // composition stay.
        _formula.Composition.RemoveRange(addComposition);

        return result;
    }

    protected override void AddMaterials(List<MaterialConstraint> addedMaterialConstraints)
    {
        // DefaultIfEmpty makes the start 0 for a recipe without constraints; with existing
        // sequences 1, 2 and 5, two added constraints get 6 and 7.
        var sequence = _formula.FormulaMaterialConstraints.Select(x => x.Sequence).DefaultIfEmpty().Max();

        foreach (var addedMaterialConstraint in addedMaterialConstraints)
        {
            addedMaterialConstraint.Sequence = ++sequence;
        }
    }
}
