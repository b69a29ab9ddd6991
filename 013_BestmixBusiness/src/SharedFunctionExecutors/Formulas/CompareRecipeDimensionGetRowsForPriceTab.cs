/*
 * Builds the price tab's single comparison row for the source formula and the target dimension
 * formulas, with prices recalculated against the ingredient pricelist in the shared state. The
 * source is cloned first, so the pricelist override and the recalculation change only the copy,
 * while the target formulas are recalculated in place. The source is recalculated only when its
 * own pricelist differs from the chosen one.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("CompareRecipeDimensionGetRowsForPriceTab")]
public class CompareRecipeDimensionGetRowsForPriceTab : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "CompareRecipeSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction CompareRecipeDimensionGetRowsForPriceTab requires CompareRecipeSharedState");

        var sharedState = (CompareRecipeSharedState)args.PassThroughObject;

        var mainFormulas = new List<Formula>();

        var sourceFormula = NorrorelCloner.Clone(sharedState.SourceFormula);
        // When the pricelist ids match, the clone keeps the prices it already has.
        if (sourceFormula.IngredientPricelistId != sharedState.IngredientPricelist.Id)
        {
            mainFormulas.Add(sourceFormula);
        }

        foreach (var targetDimensionFormula in sharedState.TargetDimensionFormulas)
        {
            mainFormulas.Add(targetDimensionFormula);
        }

        // The list is empty only when there are no targets and the source already uses the chosen
        // pricelist.
        if (mainFormulas.Any())
        {
            await RecalculatePrices(mainFormulas, sharedState.IngredientPricelist);
        }

        var result = new CompareRecipeDimensionPriceRowCollection
        {
            new CompareRecipeDimensionPriceRow(sourceFormula, sharedState.TargetDimensionFormulas)
        };
        return FunctionResponse.Ok(result);
    }

    /// <summary>
    /// Each formula gets the pricelist override before its price data is updated, one formula at a
    /// time. CalculatePrices then runs once over the whole list.
    /// </summary>
    private async Task RecalculatePrices(List<Formula> mainFormulas, ListIngredientPricelist ingredientPricelist)
    {
        var formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(BusinessServices);
        foreach (var mainFormula in mainFormulas)
        {
            mainFormula.IngredientPricelistIdOverride = ingredientPricelist.Id;
            await formulaCalculatePricesHelper.UpdatePriceData(mainFormula);
        }
        await formulaCalculatePricesHelper.CalculatePrices(mainFormulas);
    }
}
