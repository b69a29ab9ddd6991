/*
 * Recalculates the visual amount percentages of a recipe's active product and reports through a
 * bool whether it did so. It returns false without calculating when the recipe has no active
 * product master, the UseProducts feature is off, or no active product is found. Otherwise
 * ProductVisualAmountPercentageHelper updates the recipe and true is returned.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(CalculateProductsVisualAmountPercentage))]
public class CalculateProductsVisualAmountPercentage : BestmixSharedFunctionExecutor<Recipe>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        if (Entity.ActiveProductProductMasterId.HasValue == false)
        {
            return FunctionResponse.Ok(new FunctionArgument().WithBool(false));
        }

        if (BusinessServices.Context.Permissions.HasFeature(BestmixFeature.UseProducts) == false)
        {
            return FunctionResponse.Ok(new FunctionArgument().WithBool(false));
        }

        // Products are determined over the recipe's included sub-recipes together with the recipe
        // itself, which is appended last.
        var loadRecipes = Entity.IncludedSubRecipes.Cast<Formula>().Append(Entity).ToList();
        var formulaHelper = new FormulaHelper(BusinessServices);
        var productsTuple = await formulaHelper.DetermineActiveProducts(loadRecipes, true, true);
        var products = productsTuple.Item2;
        var applicationSettings = new ApplicationSettings(BusinessServices.Context);
        // The active product is picked from the determined products by the recipe's active product
        // master and id, taking the UseRecipeVersions setting into account.
        var activeProduct = SharedFormulaHelper.GetActiveProductForRecipe(products, Entity.ActiveProductProductMasterId, Entity.Id, applicationSettings.UseRecipeVersions);
        if (activeProduct == null)
        {
            return FunctionResponse.Ok(new FunctionArgument().WithBool(false));
        }

        var helper = new ProductVisualAmountPercentageHelper(BusinessServices);
        await helper.CalculateVisualAmountPercentage(Entity, activeProduct);
        return FunctionResponse.Ok(new FunctionArgument().WithBool(true));
    }
}
