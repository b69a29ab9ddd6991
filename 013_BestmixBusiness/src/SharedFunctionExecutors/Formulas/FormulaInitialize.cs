/*
 * Reads a FormulaInitializeArg from the JSON argument and forwards its options to
 * FormulaHelper.InitializeFormulas. The entity is passed as a one-element list, together with its
 * current formula cache. Whatever the helper returns is sent back unchanged in an Ok response.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[Norrorel.Framework.Attributes.ExecutesSharedFunctionAttribute("FormulaInitialize", false)]
public class FormulaInitialize : BestmixSharedFunctionExecutor<Formula>
{
    #region Execution methods

    public override async Task<Norrorel.Framework.Core.FunctionResponse> Execute(Norrorel.Framework.Core.FunctionArgument args)
    {
        // args.Json must hold a serialized FormulaInitializeArg, because every field below is read
        // from it.
        FormulaInitializeArg input =  args.Json.FromJson<FormulaInitializeArg>();
        FormulaHelper formulaHelper = new FormulaHelper(BusinessServices);
        // The options are passed positionally, so their order must match the parameter order of
        // InitializeFormulas.
        object initializedFormulas = await formulaHelper.InitializeFormulas(
                    new List<Formula>() { Entity },
                    Entity.FormulaRelatedData.FormulaCache, 
                    input.EntityFullyInitialized,
                    input.CalculateAnalysisOnEndProduct,
                    input.UpdateConstraintsOptionName,
                    input.FormulaSetSnapshot,
                    input.RemoveFormulaMaterialsWithoutPermission,
                    input.FormulaOpenedFromProject,
                    input.AvoidPriceCalculation,
                    input.RecalculateProductAnalysis,
                    input.RefreshFormulaRelatedData);
        return Norrorel.Framework.Core.FunctionResponse.Ok(initializedFormulas);
    }

    #endregion
}
