using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;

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
    protected override void AddMaterials(List<MaterialConstraint> addedMaterialConstraints)
    {
        // DefaultIfEmpty makes the start 0 for a formula with no constraints, so added materials
        // are numbered 1, 2, 3 and so on.
        var sequence = _formula.FormulaMaterialConstraints.Select(x => x.Sequence).DefaultIfEmpty().Max();

        foreach (var addedMaterialConstraint in addedMaterialConstraints)
        {
            // Continues past the current highest sequence; with an existing maximum of 5, two
            // added materials get 6 and 7.
            addedMaterialConstraint.Sequence = ++sequence;
        }
    }
}
