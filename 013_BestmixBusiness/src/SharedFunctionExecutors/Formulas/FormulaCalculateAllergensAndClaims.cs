/*
 * Recalculates a recipe's allergen and claim values from its ingredients. The recipe lists are
 * first completed from the cached list objects. If either list then has entries, the ingredients
 * are loaded and each allergen and claim is computed from them. Allergen display values are then
 * refreshed through another shared function for the recipe's allergen ids.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.FormulaCalculateAllergensAndClaims))]
public class FormulaCalculateAllergensAndClaims : BestmixSharedFunctionExecutor<RecipeBase>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Unlike the control reports, this executor does not load the lists first; it uses
        // whatever the cache already holds.
        var allAllergens = BusinessServices.ListObjectCache.Get<ListAllergen>();
        var allClaims = BusinessServices.ListObjectCache.Get<ListClaim>();

        var allergenHelper = new AllergenHelper(allAllergens);
        var claimHelper = new ClaimHelper(allClaims);

        var formulaAllergenAndClaimHelper = new RecipeBaseAllergenAndClaimHelper(Entity, BusinessServices);

        allergenHelper.FillMissingAllergensInOrder(Entity.AllergenValues);
        claimHelper.FillMissingClaimsInOrder(Entity.ClaimValues);

        // If both lists are null or empty after filling, the calculation and the display refresh
        // are skipped.
        if (Entity.AllergenValues.IsNotNullOrEmpty() || Entity.ClaimValues.IsNotNullOrEmpty())
        {
            await CalculateAllergenAndClaimsValues(formulaAllergenAndClaimHelper, allergenHelper, claimHelper);

            await ExecuteSharedFunction(SharedFunction.CalculateAllergenDisplayValues, Entity,
                new FunctionArgument().WithIntList(Entity.AllergenValues.Select(x => x.AllergenId)));
        }
        return FunctionResponse.Ok();
    }

    private async Task CalculateAllergenAndClaimsValues(RecipeBaseAllergenAndClaimHelper formulaAllergenAndClaimHelper,
        AllergenHelper allergenHelper, ClaimHelper claimHelper)
    {
        var composition = formulaAllergenAndClaimHelper.GetComposition();
        var ingredients = await formulaAllergenAndClaimHelper.GetIngredients(composition);
        var ingredientToPercentage = formulaAllergenAndClaimHelper.GetPercentages(composition);

        // Each ingredient's lists are completed with initialized statuses before any recipe value
        // is calculated from them.
        ingredients.ForEach(x =>
        {
            allergenHelper.FillMissingAllergensInOrder(x.AllergenValues, initializeStatuses: true);
            claimHelper.FillMissingClaimsInOrder(x.ClaimValues, initializeStatuses: true);
        });

        // Allergens are awaited one at a time and use the ingredient percentages; claims use only
        // the ingredients and run synchronously.
        foreach (var allergen in Entity.AllergenValues)
            await formulaAllergenAndClaimHelper.CalculateAllergen(allergen, ingredients, ingredientToPercentage);

        foreach (var claim in Entity.ClaimValues)
            formulaAllergenAndClaimHelper.CalculateClaim(claim, ingredients);
    }
}
