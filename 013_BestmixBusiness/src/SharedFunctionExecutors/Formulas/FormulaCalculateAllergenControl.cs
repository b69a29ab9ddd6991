/*
 * Builds an allergen control report for a recipe. For each ingredient it lists every allergen with
 * translated presence and cross-contamination texts, display values, and the ingredient's
 * contribution to the recipe value, both absolute and as a percentage. Allergens are loaded into
 * the cache first, and the recipe and ingredient lists are filled from them. Each ingredient's
 * display values are recalculated through another shared function before they are read.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.AllergenControl;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.FormulaCalculateAllergenControl))]
public class FormulaCalculateAllergenControl : BestmixSharedFunctionExecutor<RecipeBase>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        await BusinessServices.ListObjectCache.CacheListObjects<ListAllergen>();
        var allAllergens = BusinessServices.ListObjectCache.Get<ListAllergen>();
        var allAllergenIds = allAllergens.Select(x => x.Id);

        var bestmixSharedBusinessServices = new BestmixSharedBusinessServices(BusinessServices);
        var allergenAndClaimHelper = new RecipeBaseAllergenAndClaimHelper(Entity, bestmixSharedBusinessServices);
        var allergenHelper = new AllergenHelper(allAllergens);

        // The recipe list is completed from the cached allergens so that the First lookup in the
        // inner loop finds an entry; First throws when nothing matches.
        allergenHelper.FillMissingAllergensInOrder(Entity.AllergenValues, false);

        var composition = allergenAndClaimHelper.GetComposition(true);
        var ingredients = await allergenAndClaimHelper.GetIngredients(composition, true);

        // Weights are summed per material id because one material can appear on several
        // composition lines; for example, lines of 30 and 20 give 50.
        var ingredientsToIngoingWeight = composition.GroupBy(x => x.MaterialTypedId).ToDictionary(x => x.Key.Id, x => x.Sum(y => y.Value));
        var totalWeight = composition.Sum(x => x.Value);
        // The recipe total divides the composition weight by the evaporation factor; for example,
        // 100 with a factor of 0.8 gives 125.
        var totalWeightRecipe = totalWeight / Entity.EvaporationFactor;

        ingredients.ForEach(x => allergenHelper.FillMissingAllergensInOrder(x.AllergenValues, initializeStatuses: true));
        var result = new List<AllergenControlConsCompAllergenValue>();
        foreach (var ingredient in ingredients)
        {
            // Display values are recalculated for every cached allergen id before they are copied
            // below.
            await ExecuteSharedFunction(SharedFunction.CalculateAllergenDisplayValues, ingredient,
                new FunctionArgument().WithIntList(allAllergenIds));

            var ingredientValue = new AllergenControlConsCompAllergenValue { IngredientId = ingredient.Id };

            // An ingredient without composition weight keeps the default of 0, which makes its
            // absolute contributions 0.
            ingredientsToIngoingWeight.TryGetValue(ingredient.Id, out var ingredientWeight);

            foreach (var allergen in ingredient.AllergenValues)
            {
                var allergenValue = new AllergenControlAllergenValue
                {
                    AllergenId = allergen.AllergenId,
                    Present = allergen.Present.TranslateToken.TokenTranslatedValue,
                    CrossContamination = allergen.CrossContamination.TranslateToken.TokenTranslatedValue,
                    DisplayValue = allergen.DisplayConcentrationValue,
                    DisplayMaxCcValue = allergen.DisplayMaxCcValue,
                };

                var allergenNotNull = Entity.AllergenValues.First(x => x.AllergenId == allergen.AllergenId);

                // Weight times concentration, divided by the recipe total; for example, 50 times 2
                // over 125 gives 0.8.
                allergenValue.DisplayValueContributionAbsolute =
                    ingredientWeight * allergen.DisplayConcentrationValue / totalWeightRecipe;
                // Percentage of the recipe's own value; e.g. 0.8 of a recipe value of 4 is 20
                // percent. A recipe value of 0 gives a percentage of 0.
                allergenValue.ValueContributionPercentage = allergenNotNull.DisplayConcentrationValue == 0
                    ? 0
                    : allergenValue.DisplayValueContributionAbsolute / allergenNotNull.DisplayConcentrationValue * 100;

                // The max Cc value uses the same formula and the same zero guard as the
                // concentration.
                allergenValue.DisplayMaxCcValueContributionAbsolute =
                    ingredientWeight * allergen.DisplayMaxCcValue / totalWeightRecipe;
                allergenValue.MaxCcValueContributionPercentage = allergenNotNull.DisplayMaxCcValue == 0
                    ? 0
                    : allergenValue.DisplayMaxCcValueContributionAbsolute / allergenNotNull.DisplayMaxCcValue * 100;

                ingredientValue.Allergens.Add(allergenValue);
            }

            result.Add(ingredientValue);
        }

        return FunctionResponse.Ok(result);
    }
}
