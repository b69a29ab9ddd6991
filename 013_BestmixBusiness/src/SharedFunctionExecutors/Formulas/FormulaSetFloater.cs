/*
 * Sets a floater material on a formula or on a parent formula and returns what the floater helper
 * produced. The JSON argument is parsed and the target parent is resolved. The work is then handed
 * to FormulaSetFloaterHelper. Loading sheet composition weights are recalculated on the entity
 * when the target was not the entity itself.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjects;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Newtonsoft.Json;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(FormulaSetFloater))]
public class FormulaSetFloater : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var arg = args.Json.FromJson<FormulaSetFloaterArg>();
        // Without an explicit parent, the entity itself is the target.
        var parentFormulaTypedId = arg.ParentFormulaTypedId ?? Entity.GetTypedId();
        var floaterTypedId = arg.FloaterTypedId;
        var isConcentrate = arg.IsConcentrate;

        // A concentrate floater aimed at the entity is redirected to its first included sub
        // formula marked IsConcentrate; if there is none, the entity stays the target.
        if (isConcentrate && parentFormulaTypedId == Entity.GetTypedId())
        {
            var concentrateRecipeTypedId = Entity.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate)?.GetTypedId();
            if(concentrateRecipeTypedId != null)
            {
                parentFormulaTypedId = concentrateRecipeTypedId;
            }
        }

        var floaterCommands = new FormulaSetFloaterHelper(BusinessServices);
        var executedFormulaFunction = await floaterCommands.FormulaSetFloater(Entity, floaterTypedId, isConcentrate, parentFormulaTypedId);
        // Runs whenever the floater went to another formula, including the redirected concentrate
        // case, and recalculates the entity's loading sheet composition weights afterwards.
        if (parentFormulaTypedId != Entity.GetTypedId())
        {
            var parentFormula = new FormulaCalculateLoadingSheetCompositionWeightsHelper(BusinessServices);
            await parentFormula.CalculateLoadingSheetCompositionWeights(Entity);
        }
        return FunctionResponse.Ok(executedFormulaFunction);
    }
}
