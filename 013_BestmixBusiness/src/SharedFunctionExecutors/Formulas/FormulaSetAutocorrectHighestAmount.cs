/*
 * Switches the formula's autocorrect-highest-amount option. When the formula has a cache, it also
 * corrects composition amounts to 100 percent, recalculates rounded weights and returns the
 * correction result as JSON.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;

[ExecutesSharedFunction("FormulaSetAutocorrectHighestAmount")]
public class FormulaSetAutocorrectHighestAmount : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // A missing argument turns the option off.
        bool autocorrectHighestAmount = args.Bool ?? false;
        this.Entity.AutocorrectHighestAmount = autocorrectHighestAmount;

        FormulaCalculateCompositionAmountsHelper calculateCompositionAmountsHelper = new(this.BusinessServices, null);
        FunctionResponse response = FunctionResponse.Ok();
        // Without FormulaRelatedData or its FormulaCache, only the flag is saved and a plain Ok is
        // returned.
        if (this.Entity.FormulaRelatedData?.FormulaCache is not null)
        {
            // The correction runs before the rounded weights are recalculated, so the rounding
            // works on the corrected amounts.
            ExecutedFormulaFunctionResult? executedFormulaFunctionResult = await calculateCompositionAmountsHelper.Correct100Percent(this.Entity, this.Entity, true);
            FormulaCalculateProductionPropertiesHelper helper = new FormulaCalculateProductionPropertiesHelper(
                this.BusinessServices, this.Entity, this.Entity);
            // Only a RecipeBase supplies ApplyProductionParameters; any other formula passes null.
            await helper.CalculateRoundedWeights((this.Entity as RecipeBase)?.ApplyProductionParameters);
            response.WithJsonObject(executedFormulaFunctionResult);
        }

        return response;
    }
}
