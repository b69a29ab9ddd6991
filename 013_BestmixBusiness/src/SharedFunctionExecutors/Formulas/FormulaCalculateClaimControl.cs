/*
 * Builds a claim control report for a recipe. Claims are loaded into the cache, and the recipe's
 * and each ingredient's claim lists are completed from them. Every claim of each ingredient is
 * then reported with the translated text of its displayed calculated status, giving one payload
 * entry per ingredient.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.ClaimControl;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.FormulaCalculateClaimControl))]
public class FormulaCalculateClaimControl : BestmixSharedFunctionExecutor<RecipeBase>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        await BusinessServices.ListObjectCache.CacheListObjects<ListClaim>();
        var allClaims = BusinessServices.ListObjectCache.Get<ListClaim>();

        var bestmixSharedBusinessServices = new BestmixSharedBusinessServices(BusinessServices);
        var formulaAllergenAndClaimHelper = new RecipeBaseAllergenAndClaimHelper(Entity, bestmixSharedBusinessServices);
        var claimHelper = new ClaimHelper(allClaims);

        // The recipe's own list is completed without initializing statuses, while the ingredient
        // lists below are initialized.
        claimHelper.FillMissingClaimsInOrder(Entity.ClaimValues, false);

        // Both calls pass true, as in the allergen control report, and the ingredients are derived
        // from this same composition.
        var composition = formulaAllergenAndClaimHelper.GetComposition(true);
        var ingredients = await formulaAllergenAndClaimHelper.GetIngredients(composition, true);

        ingredients.ForEach(x => claimHelper.FillMissingClaimsInOrder(x.ClaimValues, initializeStatuses: true));
        var result = new List<ClaimControlConsCompClaimValue>();
        foreach (var ingredient in ingredients)
        {
            var claimValue = new ClaimControlConsCompClaimValue { IngredientId = ingredient.Id };

            // Every claim in the ingredient's list, including any added by the fill, gets an
            // entry.
            foreach (var claim in ingredient.ClaimValues)
            {
                var claimControlClaimValue = new ClaimControlClaimValue
                {
                    ClaimId = claim.ClaimId,
                    Status = claim.DisplayCalculatedStatus.TranslateToken.TokenTranslatedValue,
                };

                claimValue.Claims.Add(claimControlClaimValue);
            }

            result.Add(claimValue);
        }

        return FunctionResponse.Ok(result);
    }
}
