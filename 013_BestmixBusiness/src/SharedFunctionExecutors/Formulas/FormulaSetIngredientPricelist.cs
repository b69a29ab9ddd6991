/*
 * Assigns the formula's ingredient price list from the int argument, passes it on to the
 * concentrate when the formula is a ration, and reruns the after-price-change processing. The
 * financial equation runs only when the bool argument is true. If the relevant recipe has an
 * active product master, that master is set again through its shared function.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSetIngredientPricelist")]
public class FormulaSetIngredientPricelist : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var priceListId = args.Int;
        var executeFinancialEquation = args.Bool ?? false;
        var result = await SetForeignKey(x => x.FormulaIngredientPricelistId, priceListId);

        var helper = new FormulaHelper(BusinessServices);

        helper.SetIngredientPricelistForConcentrate(Entity as Ration);

        var formulaHelper = new FormulaCalculatePricesHelper(BusinessServices);
        await formulaHelper.AfterPriceChange(Entity, executeFinancialEquation);

        var recipe = Entity as Recipe;
        var ration = Entity as Ration;
        if (ration is not null && ration.FormulateAsConcentrate)
        {
            // For a ration formulated as a concentrate, the check uses the first included
            // sub-recipe marked as concentrate; if there is none, the active product step is
            // skipped.
            recipe = Entity.IncludedSubRecipes.FirstOrDefault(x => x.IsConcentrate);
        }

        if (recipe is not null && recipe.ActiveProductProductMasterId.HasValue)
        {
            await ExecuteSharedFunction(SharedFunction.FormulaSetActiveProductProductMaster, Entity, new FunctionArgument().WithInt(recipe.ActiveProductProductMasterId));
        }

        // The response comes from SetForeignKey alone; the outcome of the nested shared function
        // is discarded.
        return result;
    }
}
