/*
 * Produces the single price-comparison row for the recipe comparison, first making sure both
 * formulas are priced against the pricelist chosen in the shared state. A formula whose
 * IngredientPricelistIdOverride differs from that list is collected and recalculated. The target
 * is skipped when it has the same typed id as the source, so one formula is not processed twice.
 * The row is then built from the two formulas with their updated prices.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("CompareFormulaGetRowsForPriceTab")]
public class CompareFormulaGetRowsForPriceTab : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "CompareRecipeSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction CompareFormulaGetRowsForPriceTab requires CompareRecipeSharedState");
        var sharedState = (CompareRecipeSharedState)args.PassThroughObject!;

        var recalibrateFormulas = new List<Formula>();

        if (sharedState.SourceFormula.IngredientPricelistIdOverride != sharedState.IngredientPricelist.Id)
        {
            recalibrateFormulas.Add(sharedState.SourceFormula);
        }

        if (sharedState.TargetFormula.IngredientPricelistIdOverride != sharedState.IngredientPricelist.Id
            && sharedState.TargetFormula.GetTypedId() != sharedState.SourceFormula.GetTypedId())
        {
            recalibrateFormulas.Add(sharedState.TargetFormula);
        }

        // With both formulas already on the chosen pricelist, nothing is recalculated and the row
        // uses the prices they carry.
        if (recalibrateFormulas.Any())
        {
            await RecalculatePrices(recalibrateFormulas, sharedState.IngredientPricelist);
        }

        var rows = new CompareRecipePriceRowCollection { new CompareRecipePriceRow(sharedState.SourceFormula, sharedState.TargetFormula) };

        return FunctionResponse.Ok(rows);
    }

    /// <summary>
    /// Sets the override on each formula before the helper runs, so UpdatePriceData and
    /// CalculatePrices work from the new list. This also changes the shared-state formulas in
    /// place, so a later call with the same pricelist finds the ids equal and recalculates nothing.
    /// </summary>
    private async Task RecalculatePrices(List<Formula> mainFormulas, ListIngredientPricelist ingredientPricelist)
    {
        var formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(BusinessServices);
        foreach (var recipe in mainFormulas)
        {
            recipe.IngredientPricelistIdOverride = ingredientPricelist.Id;
        }

        await formulaCalculatePricesHelper.UpdatePriceData(mainFormulas, true, true, null);

        await formulaCalculatePricesHelper.CalculatePrices(mainFormulas, true, true, false, true, true);
    }
}
