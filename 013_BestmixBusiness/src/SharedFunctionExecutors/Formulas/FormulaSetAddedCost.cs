/*
 * Stores a user-entered added cost on a formula in both visual and base form, then has
 * FormulaCalculatePricesHelper run the steps that follow a price change.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;
using System.Threading.Tasks;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Attributes;
using Bestmix.Business.Calculation;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Dtos;

/// <summary>
/// The formula is 'priced' only so no 'input on' formula.
/// </summary>
[ExecutesSharedFunction("FormulaSetAddedCost")]
public class FormulaSetAddedCost : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        double? visualAddedCost = args.Double;
        // When the caller sends no flag, the financial equation runs after the price change.
        bool executeFinancialEquation = args.Bool ?? true;
        Entity.VisualAddedCost = visualAddedCost;

        FormulaCalculatePricesHelper helper = new(BusinessServices);
        // The base value is derived from the visual one by the helper, and a null visual cost is
        // handed to it unchanged.
        Entity.AddedCost = await helper.ConvertVisualCost2Base(visualAddedCost);
        // Runs only after both cost fields are set, so the follow-up price work sees the new
        // AddedCost.
        await helper.AfterPriceChange(Entity, executeFinancialEquation);
        return FunctionResponse.Ok();
    }
}
