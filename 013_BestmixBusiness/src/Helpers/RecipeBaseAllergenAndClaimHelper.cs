/*
 * Derives a recipe's allergen and claim statuses from the ingredients in its unmixed composition.
 * A caller first gets the composition, then the matching ingredients and per-material weight
 * ratios, and then passes these to CalculateAllergen and CalculateClaim. Those methods write their
 * results onto the AllergenValue and ClaimValue objects they are given. Ingredients come from the
 * recipe's formula cache when it is filled, and from the shared domain object cache otherwise.
 * Allergen status is chosen in the order Present, CrossContamination, Unknown, Absent, while a
 * claim is Yes only when every applicable ingredient claim is yes.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers;

public class RecipeBaseAllergenAndClaimHelper
{
    /// <summary>
    /// The recipe whose composition, formula cache and allergen portion drive every calculation.
    /// </summary>
    private readonly RecipeBase _recipeBase;
    /// <summary>
    /// Created in the constructor from the same business services, and used only to unmix the
    /// composition.
    /// </summary>
    private readonly FormulaHelper _formulaHelper;
    private readonly IBestmixSharedBusinessServices _businessServices;

    public RecipeBaseAllergenAndClaimHelper(RecipeBase recipeBase, IBestmixSharedBusinessServices businessServices)
    {
        _recipeBase = recipeBase;
        _formulaHelper = new FormulaHelper(businessServices);
        _businessServices = businessServices;
    }

    /// <summary>
    /// The recipe base is passed as both arguments, and alsoRejected is handed through unchanged.
    /// </summary>
    public List<CompositionValueWithCustomerSite> GetComposition(bool alsoRejected = false)
    {
        return _formulaHelper.UnmixComposition(_recipeBase, _recipeBase, alsoRejected);
    }

    /// <summary>
    /// Entries with Value 0 are skipped unless alsoRejected is set.
    /// </summary>
    public async Task<List<Ingredient>> GetIngredients(List<CompositionValueWithCustomerSite> composition, bool alsoRejected = false)
    {
        IEnumerable<Ingredient> ingredients;

        if (_recipeBase.FormulaRelatedData?.FormulaCache?.IngredientsById == null)
        {
            // Formula data is not cached, retrieving from database!
            ingredients = await _businessServices.DomainObjectCache.Cache<Ingredient>(composition.Where(x => x.Value != 0 || alsoRejected)
                                                                                                .Select(x => x.Id), true);
        }
        else
        {
            // Cached path: an inner join of cached ingredients to composition entries by typed
            // material id. A composition entry whose ingredient is not in the cache yields nothing
            // here.
            ingredients = _recipeBase.FormulaRelatedData.FormulaCache.IngredientsById.Values.Join(composition.Where(x => x.Value != 0 || alsoRejected),
                                                                                                  x => x.GetTypedId(),
                                                                                                  x => x.MaterialTypedId,
                                                                                                  (x, _) => x);
        }

        // The join gives one ingredient per matching entry, so an ingredient used in several
        // entries repeats until DistinctBy removes it.
        return ingredients.DistinctBy(x => x.Id)
                          .ToList();
    }

    /// <summary>
    /// Each material's summed Value is divided by the outgoing total of all entries. For example, A
    /// 30 and B 70 with ValueOutgoing totalling 100 give A 0.3 and B 0.7, keyed by the typed id's
    /// Id.
    /// </summary>
    public Dictionary<int, double?> GetPercentages(List<CompositionValueWithCustomerSite> composition)
    {
        var totalWeight = composition.Sum(x => x.ValueOutgoing);

        return composition.GroupBy(x => x.MaterialTypedId)
                          .ToDictionary(x => x.Key.Id, x => x.Sum(y => y.Value) / totalWeight);
    }

    /// <summary>
    /// Works on consolidated values keyed by IngredientId and drops entries with an IngoingWeight
    /// of 0.
    /// </summary>
    public async Task<List<Ingredient>> GetIngredients(ConsolidatedCompositionValueCollection consolidatedComposition)
    {
        var ingredientIds = consolidatedComposition.Where(x => x.IngoingWeight != 0)
                                                   .Select(x => x.IngredientId);

        IEnumerable<Ingredient> ingredients;

        if (_recipeBase.FormulaRelatedData?.FormulaCache?.IngredientsById == null)
        {
            // Formula data is not cached, retrieving from database!
            ingredients = await _businessServices.DomainObjectCache.Cache<Ingredient>(ingredientIds, true);
        }
        else
        {
            ingredients = _recipeBase.FormulaRelatedData.FormulaCache.IngredientsById.Values.Join(consolidatedComposition.Where(x => x.IngoingWeight != 0),
                                                                                                  x => x.Id,
                                                                                                  x => x.IngredientId, (x, _) => x);

            // Ids with weight that the formula cache lacks are fetched separately, so a partly
            // filled cache still returns every weighted ingredient.
            var missingIngredientIds = ingredientIds.Except(_recipeBase.FormulaRelatedData.FormulaCache.IngredientsById.Keys)
                                                    .ToList();

            if (missingIngredientIds.Count != 0)
            {
                ingredients = ingredients.Concat(await _businessServices.DomainObjectCache.Cache<Ingredient>(missingIngredientIds, true));
            }
        }

        return ingredients.DistinctBy(x => x.Id)
                          .ToList();
    }

    /// <summary>
    /// Allergens are handled one at a time, each awaited before the next.
    /// </summary>
    public async Task CalculateAllergen(AllergensCollection allergens, List<Ingredient> ingredients, Dictionary<int, double?> ingredientToPercentage)
    {
        foreach (var allergen in allergens)
        {
            await CalculateAllergen(allergen, ingredients, ingredientToPercentage);
        }
    }


    /// <summary>
    /// Status and values are worked out independently from the same ingredient data.
    /// </summary>
    public async Task CalculateAllergen(AllergenValue allergen, List<Ingredient> ingredients, Dictionary<int, double?> ingredientToPercentage)
    {
        CalculateAllergenStatus(allergen, ingredients);

        await CalculateAllergenValues(allergen, ingredients, ingredientToPercentage);
    }

    /// <summary>
    /// Checks run from most to least severe, and the first match wins. An ingredient with a present
    /// value for this allergen makes the result Present, even if others are cross-contaminated.
    /// </summary>
    private static void CalculateAllergenStatus(AllergenValue allergen, List<Ingredient> ingredients)
    {
        if (ingredients.Count == 0)
        {
            allergen.StatusName = BestmixAllergenStatus.Unknown.Name; // Not configured...
            return;
        }

        if (AnyAllergenInStateExist(allergen.AllergenId, ingredients, IsAllergenPresent))
        {
            allergen.StatusName = BestmixAllergenStatus.Present.Name; // Present
            return;
        }

        if (AnyAllergenInStateExist(allergen.AllergenId, ingredients, IsAllergenCrossContamination))
        {
            allergen.StatusName = BestmixAllergenStatus.CrossContamination.Name; // CrossContamination
            return;
        }

        if (AnyAllergenInStateExist(allergen.AllergenId, ingredients, IsAllergenUnknown))
        {
            allergen.StatusName = BestmixAllergenStatus.Unknown.Name; // Unknown
            return;
        }

        allergen.StatusName = BestmixAllergenStatus.Absent.Name; // Absent
    }

    /// <summary>
    /// Values are cleared first so results from an earlier run do not remain when no ingredient now
    /// matches. Present and cross-contamination are checked separately, so Value and MaxCcValue can
    /// both be set.
    /// </summary>
    private async Task CalculateAllergenValues(AllergenValue allergen, List<Ingredient> ingredients, Dictionary<int, double?> ingredientToPercentage)
    {
        allergen.Value = null;
        allergen.MaxCcValue = null;
        allergen.ParticulateValue = null;

        if (AnyAllergenInStateExist(allergen.AllergenId, ingredients, IsAllergenPresent))
        {
            var ingredientToAllergens = GetIngredientsWithAllergenInState(allergen.AllergenId, ingredients, IsAllergenPresent);

            allergen.Value = CalculateValue(ingredientToAllergens, ingredientToPercentage);
        }

        if (AnyAllergenInStateExist(allergen.AllergenId, ingredients, IsAllergenCrossContamination))
        {
            var ingredientToAllergens = GetIngredientsWithAllergenInState(allergen.AllergenId, ingredients, IsAllergenCrossContamination);

            allergen.MaxCcValue = CalculateMaxCCValue(ingredientToAllergens, ingredientToPercentage);
            allergen.ParticulateValue = await CalculateParticulateValue(ingredientToAllergens, ingredientToPercentage);
        }
    }

    /// <summary>
    /// Weighted sum of ingredient values times their ratio. Values 10 at 0.2 and 5 at 0.5 give 4.5.
    /// The result is null only when no ingredient has a value, and ingredients without a ratio are
    /// left out, so it can be 0.
    /// </summary>
    private static double? CalculateValue(Dictionary<int, AllergenValue> ingredientToAllergens, Dictionary<int, double?> ingredientToPercentage)
    {
        return ingredientToAllergens.Any(x => x.Value.Value.HasValue)
            ? ingredientToAllergens.Where(kvp => kvp.Value.Value.HasValue && ingredientToPercentage.TryGetValue(kvp.Key, out var percentage) && percentage.HasValue)
                                   .Sum(kvp => kvp.Value.Value * ingredientToPercentage[kvp.Key])
            : null;
    }

    /// <summary>
    /// Same weighting as CalculateValue, applied to the cross-contamination maximum.
    /// </summary>
    private static double? CalculateMaxCCValue(Dictionary<int, AllergenValue> ingredientToAllergens, Dictionary<int, double?> ingredientToPercentage)
    {
        return ingredientToAllergens.Any(x => x.Value.MaxCcValue.HasValue)
            ? ingredientToAllergens.Where(kvp => kvp.Value.MaxCcValue.HasValue && ingredientToPercentage.TryGetValue(kvp.Key, out var percentage) && percentage.HasValue)
                                   .Sum(kvp => kvp.Value.MaxCcValue * ingredientToPercentage[kvp.Key])
            : null;
    }

    /// <summary>
    /// Without a portion on the recipe, or without any particulate grams, the result is null.
    /// </summary>
    private async Task<double?> CalculateParticulateValue(Dictionary<int, AllergenValue> ingredientToAllergens, Dictionary<int, double?> ingredientToPercentage)
    {
        if (!_recipeBase.AllergenPortionId.HasValue)
        {
            return null;
        }

        if (!ingredientToAllergens.Any(x => x.Value.ParticulateValueInGram.HasValue))
        {
            return null;
        }

        var selectedPortion = await _businessServices.DomainObjectCache.Cache<Portion>(_recipeBase.AllergenPortionId.Value, true);

        var unit = _businessServices.ApplicationSettings.BaseUnitWeight;

        // The unit factor is applied here and again in each term below, so it cancels. Each term
        // works out to grams times ParticulatePercentage divided by the portion weight.
        var portionInGrams = await PortionHelper.GetPortionWeight(_businessServices, selectedPortion, _recipeBase, unit) * Norrorel.Framework.Constants.PARTICULATE_CONTAMINATION_UNIT_FACTOR;

        double? sum = 0;

        foreach (var (ingredientId, allergenValue) in ingredientToAllergens.Where(x => x.Value.ParticulateValueInGram.HasValue))
        {
            if (!ingredientToPercentage.TryGetValue(ingredientId, out var percentage))
            {
                continue;
            }

            if (!percentage.HasValue)
            {
                continue;
            }

            // For example, 2 grams at ParticulatePercentage 10 in a portion of 400 give 0.05. A
            // null ParticulatePercentage makes the term null, and the term is then skipped.
            var particulateValueInPercentage = allergenValue.ParticulateValueInGram * Norrorel.Framework.Constants.PARTICULATE_CONTAMINATION_UNIT_FACTOR * allergenValue.ParticulatePercentage / portionInGrams;

            // The ingredient's ratio only decides whether the term counts, and it must be non-zero
            // beyond 1e-6. The ratio does not scale the term.
            if (Math.Abs(percentage.Value) > 0.000001 && particulateValueInPercentage.HasValue)
            {
                sum = sum + particulateValueInPercentage;
            }
        }

        return sum;
    }

    private static bool AnyAllergenInStateExist(int allergenId, List<Ingredient> ingredients, Func<AllergenValue, bool> isAllergenInState)
    {
        return ingredients.Any(x => x.AllergenValues.Any(y => y.AllergenId == allergenId && isAllergenInState(y)));
    }

    /// <summary>
    /// The dictionary is keyed by ingredient Id, and ToDictionary throws on a repeated Id, so it
    /// relies on the de-duplicated lists from GetIngredients. The first allergen value in the state
    /// is used.
    /// </summary>
    private static Dictionary<int, AllergenValue> GetIngredientsWithAllergenInState(int allergenId, List<Ingredient> ingredients, Func<AllergenValue, bool> isAllergenInState)
    {
        return ingredients.Where(x => x.AllergenValues.Any(y => y.AllergenId == allergenId && isAllergenInState(y)))
                          .ToDictionary(x => x.Id, x => x.AllergenValues.FirstOrDefault(y => y.AllergenId == allergenId && isAllergenInState(y)));
    }

    /// <summary>
    /// Either the boolean flag or a matching status name counts, and the same holds for the two
    /// checks below.
    /// </summary>
    private static bool IsAllergenPresent(AllergenValue allergen)
    {
        return allergen.IsPresent || allergen.StatusName == BestmixAllergenStatus.Present.Name;
    }

    private static bool IsAllergenCrossContamination(AllergenValue allergen)
    {
        return allergen.IsCrossContamination || allergen.StatusName == BestmixAllergenStatus.CrossContamination.Name;
    }

    private static bool IsAllergenUnknown(AllergenValue allergen)
    {
        return allergen.IsUnknown || allergen.StatusName == BestmixAllergenStatus.Unknown.Name;
    }

    public void CalculateClaim(ClaimsCollection claims, List<Ingredient> ingredients)
    {
        foreach (var claim in claims)
        {
            CalculateClaim(claim, ingredients);
        }
    }

    /// <summary>
    /// A status set by an equation is left untouched. Otherwise an empty ingredient list gives
    /// Unknown.
    /// </summary>
    public void CalculateClaim(ClaimValue claim, List<Ingredient> ingredients)
    {
        if (claim.CalculatedStatusNameFromEquation != null)
        {
            // Equations has overruled automatic status
            return;
        }

        if (ingredients.Count == 0)
        {
            claim.StatusName = BestmixClaimStatus.Unknown.Name; // Unknown
            return;
        }

        // Yes needs every applicable claim value to be yes. A not-applicable value is ignored here
        // but can still make the claim No below.
        if (AllClaimsInState(claim.ClaimId, ingredients, IsClaimStatusYes))
        {
            claim.StatusName = BestmixClaimStatus.Yes.Name;
            return;
        }

        if (AnyClaimInState(claim.ClaimId, ingredients, IsClaimStatusNo))
        {
            claim.StatusName = BestmixClaimStatus.No.Name;
            return;
        }

        // Reached, for example, when applicable values mix yes with neither yes nor no, or when no
        // ingredient has an applicable value.
        claim.StatusName = BestmixClaimStatus.Unknown.Name;
    }

    private static bool AllClaimsInState(int claimId, List<Ingredient> ingredients, Func<ClaimValue, bool> isClaimInState)
    {
        var claims = ingredients.SelectMany(ingredient => ingredient.ClaimValues.Where(claimValue => claimValue.ClaimId == claimId && !claimValue.NotApplicable)).ToList();

        // This guard is needed because All would return true on an empty list and wrongly report
        // Yes.
        if (claims.IsNullOrEmpty())
        {
            return false;
        }

        return claims.All(isClaimInState);
    }

    private static bool AnyClaimInState(int claimId, List<Ingredient> ingredients, Func<ClaimValue, bool> isClaimInState)
    {
        return ingredients.Any(x => x.ClaimValues.Any(y => y.ClaimId == claimId && isClaimInState(y)));
    }

    private static bool IsClaimStatusYes(ClaimValue claim)
    {
        return claim.Yes;
    }

    private static bool IsClaimStatusNo(ClaimValue claim)
    {
        return claim.No;
    }
}
