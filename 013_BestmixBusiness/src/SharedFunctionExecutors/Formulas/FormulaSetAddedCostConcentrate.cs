/*
 * Follows the same flow as the plain added-cost function but for the concentrate cost. The visual
 * value is stored and converted to base, the base value is copied onto an included concentrate sub
 * formula when there is one, and then the price-change follow-up runs.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;
using System.Linq;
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
[ExecutesSharedFunction("FormulaSetAddedCostConcentrate")]
public class FormulaSetAddedCostConcentrate : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        double? visualAddedCost = args.Double;
        bool executeFinancialEquation = args.Bool ?? true;
        Entity.VisualAddedCostConcentrate = visualAddedCost;

        FormulaCalculatePricesHelper helper = new(BusinessServices);
        Entity.AddedCostConcentrate = await helper.ConvertVisualCost2Base(visualAddedCost);
        // Only the first included sub formula flagged as concentrate receives the cost; without
        // one, the value stays on the formula alone.
        var concentrateRecipe = Entity.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
        if (concentrateRecipe is not null)
        {
            concentrateRecipe.AddedCost = Entity.AddedCostConcentrate;
        }

        // Called last, so the follow-up sees the cost on both the formula and its concentrate sub
        // formula.
        await helper.AfterPriceChange(Entity, executeFinancialEquation);
        return FunctionResponse.Ok();
    }
}
