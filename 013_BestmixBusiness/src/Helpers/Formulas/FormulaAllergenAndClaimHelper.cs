/*
 * Works out allergen and claim values for a batch of recipes, one recipe at a time. The shared
 * AllergenHelper and ClaimHelper are built once from the allergen and claim lists and fill missing
 * entries, while a fresh RecipeBaseAllergenAndClaimHelper per recipe supplies its composition,
 * ingredients and percentages and does the calculation. Every asynchronous step is awaited in
 * turn, so each recipe is finished before the next starts.
 */
namespace Bestmix.Business.Helpers.Formulas;

using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq.Dynamic.Core;
using System;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

public class FormulaAllergenAndClaimHelper
{
    private readonly AllergenHelper _allergenHelper;
    private readonly ClaimHelper _claimHelper;
    private readonly IBestmixSharedBusinessServices _businessServices;
    public FormulaAllergenAndClaimHelper(IEnumerable<ListAllergen> allergens, IEnumerable<ListClaim> claims, IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
        _allergenHelper = new AllergenHelper(allergens);
        _claimHelper = new ClaimHelper(claims);
    }
    
    public async Task CalculateAllergensAndClaims(IReadOnlyCollection<RecipeBase> recipeBaseCollection)
    {
        foreach (var recipeBase in recipeBaseCollection)
        {
            _allergenHelper.FillMissingAllergensInOrder(recipeBase.AllergenValues, false);
            _claimHelper.FillMissingClaimsInOrder(recipeBase.ClaimValues, false);
            
            // A recipe left with no allergen and no claim values after the fill is skipped, so its
            // ingredients are never loaded.
            if (!recipeBase.AllergenValues.IsNullOrEmpty() || !recipeBase.ClaimValues.IsNullOrEmpty())
            {
                var formulaAllergenAndClaimHelper = new RecipeBaseAllergenAndClaimHelper(recipeBase, _businessServices);

                var composition = formulaAllergenAndClaimHelper.GetComposition(false);
                var ingredients = await formulaAllergenAndClaimHelper.GetIngredients(composition, false);
                var ingredientToPercentage = formulaAllergenAndClaimHelper.GetPercentages(composition);

                // Ingredients are filled with true rather than false, and their lists are complete
                // before any recipe value is calculated from them.
                ingredients.ForEach(x =>
                {
                    _allergenHelper.FillMissingAllergensInOrder(x.AllergenValues, true);
                    _claimHelper.FillMissingClaimsInOrder(x.ClaimValues, true);
                });
                
                foreach (var allergenValue in recipeBase.AllergenValues)
                {
                    await formulaAllergenAndClaimHelper.CalculateAllergen(allergenValue, ingredients,
                        ingredientToPercentage);
                }

                foreach (var claimValue in recipeBase.ClaimValues)
                {
                    formulaAllergenAndClaimHelper.CalculateClaim(claimValue, ingredients);
                }
            }
        }
    }
}
