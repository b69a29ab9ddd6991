/*
 * Merges an edited subrecipe, passed in as JSON, back into the formula being worked on. The
 * matching subrecipe in the formula is overwritten from the edited one, but it keeps its own
 * generic save data and product data. Each other included subrecipe is then added if it is new, or
 * merged the same way if it already exists. Afterwards the prices are taken from the subrecipe,
 * cache entries the formula lacks are added, and unused materials are cleaned up.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

/// <summary>
/// Updates a main recipe from an open subrecipe.
/// Only the data of the segments that are changeable in the open subformula are copied.
/// </summary>
[ExecutesSharedFunction("FormulaUpdateMainFromSubRecipe")]
public class FormulaUpdateMainFromSubRecipe : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Formulas.Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var subRecipe = args.Json.FromJson<Recipe>();
        // Stops with this message when the JSON gives no recipe, because everything below assumes
        // that subRecipe is not null.
        RequireCondition(subRecipe != null, "a recipe must be provided");

        var formulaHelper = new FormulaHelper(BusinessServices);

        var existingSubRecipe = Entity.GetSubFormula(subRecipe.GetTypedId()) as Recipe;
        // The existing product data is set aside here and put back after the overwrite and
        // InitializeInternalLists, so the edited copy never replaces it.
        var oldProductData = existingSubRecipe.FormulaRelatedData.ProductData;
        // This runs before the recipe-level copy, so that copy takes its composition from the
        // result of this merge rather than from the raw incoming one.
        subRecipe.Composition.OverwriteFrom(existingSubRecipe.Composition);
        OverwiteFrom(existingSubRecipe, subRecipe);
        existingSubRecipe.InitializeInternalLists();
        existingSubRecipe.FormulaRelatedData.ProductData = oldProductData;

        // Amounts are converted only after all copying is done.
        formulaHelper.ConvertAmount2AmountRecipe(existingSubRecipe);

        var existingSubRecipesById = Entity.IncludedSubRecipes.ToDictionary(x => x.Id);
        foreach (var newSubRecipe in subRecipe.IncludedSubRecipes)
        {
            // The opened subrecipe may list itself among its included subrecipes, but it has
            // already been merged above.
            if (newSubRecipe.Id != subRecipe.Id)
            {
                formulaHelper.ConvertAmount2AmountRecipe(newSubRecipe);

                var existingSubRecipe2 = existingSubRecipesById.GetValueForKey(newSubRecipe.Id);
                if (existingSubRecipe2 == null)
                {
                    Entity.IncludedSubRecipes.Add(newSubRecipe);
                }
                else
                {
                    newSubRecipe.Composition.OverwriteFrom(existingSubRecipe2.Composition);
                    oldProductData = existingSubRecipe2.FormulaRelatedData.ProductData;
                    OverwiteFrom(existingSubRecipe2, newSubRecipe);
                    existingSubRecipe2.FormulaRelatedData.ProductData = oldProductData;
                }
            }
        }

        Entity.SetChangedSubFormula(subRecipe.GetTypedId(), true);
        Entity.SetChangedSubFormulas(subRecipe.SubFormulaChanges.SubRecipesToSave, true);

        // Update the price data list
        var oldPriceData = Entity.Prices;

        // The prices are replaced by a clone of the subrecipe's prices. HasAcceptedMissingPrice is
        // carried over from an old price that has the same DomainKey, and a price with no such
        // match keeps its cloned flag.
        Entity.Prices = subRecipe.Prices.Clone();
        Entity.Prices.Join(oldPriceData, x => x.DomainKey, x => x.DomainKey, (x, y) => new { x, y })
            .ForEach(x => x.x.HasAcceptedMissingPrice = x.y.HasAcceptedMissingPrice);

        Entity.RemovedPrices = subRecipe.RemovedPrices.Clone();

        // Update the cache if new ingredients, overlays have been found
        var ingredientsById = subRecipe.FormulaRelatedData.FormulaCache.IngredientsById.Where(x => !Entity.FormulaRelatedData.FormulaCache.IngredientsById.ContainsKey(x.Key)).ToList();

        var customerOverlaysById = subRecipe.FormulaRelatedData.FormulaCache.CustomerOverlayByCustomerId
            .Where(x => !Entity.FormulaRelatedData.FormulaCache.CustomerOverlayByCustomerId.ContainsKey(x.Key)).ToList();

        var siteOverlaysById = subRecipe.FormulaRelatedData.FormulaCache.SiteOverlayBySiteId
            .Where(x => !Entity.FormulaRelatedData.FormulaCache.SiteOverlayBySiteId.ContainsKey(x.Key)).ToList();
        
        // Only keys that are missing from the formula's cache are added, so existing entries are
        // kept. IngredientsCache is cleared only when at least one entry was added.
        if (ingredientsById.Any() || customerOverlaysById.Any() || siteOverlaysById.Any())
        {
            Entity.FormulaRelatedData.FormulaCache.IngredientsById.AddRange(ingredientsById);

            Entity.FormulaRelatedData.FormulaCache.CustomerOverlayByCustomerId.AddRange(customerOverlaysById);

            Entity.FormulaRelatedData.FormulaCache.SiteOverlayBySiteId.AddRange(siteOverlaysById);
            Entity.IngredientsCache = null; // Clear the ingredient cache so that it will be calculated.
        }        

        SharedFormulaHelper.CleanupUnusedMaterials(Entity, true);

        await Task.FromResult(true); // https://stackoverflow.com/questions/11264133/make-method-async-when-its-impossible

        return FunctionResponse.Ok();
    }

    /// <summary>
    /// The generic save data is captured before the full overwrite and restored after it, so those
    /// values stay those of the existing recipe.
    /// </summary>
    private void OverwiteFrom(Recipe existingSubRecipe, Recipe editedSubRecipe)
    {
        var saveData = existingSubRecipe.GetGenericSaveData();
        existingSubRecipe.OverwriteFrom(editedSubRecipe);
        existingSubRecipe.RestoreSaveData(saveData);
        existingSubRecipe.IsOpenedAsIncludedSubFormula = false;
    }
}
