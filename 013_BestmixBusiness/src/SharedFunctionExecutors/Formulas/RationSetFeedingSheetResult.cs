/*
 * Recomputes a ration's feeding sheet result by running the ration template's feeding sheet
 * equation through FormulaExecuteEquation and reading FormulaFeedingSheetResult from the returned
 * JSON. The result is reset first and falls back to an empty collection, so the response never
 * carries null.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Equations;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(RationSetFeedingSheetResult), false)]
public class RationSetFeedingSheetResult : BestmixSharedFunctionExecutor<Ration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ration entity = Entity;
        entity.FeedingSheetResult = null;

        // Missing related data, template or equation id skips the equation, and the result ends up
        // empty.
        var feedingSheetEquationId = entity.FormulaRelatedData?.RationTemplate?.FeedingSheetEquationId;

        if (feedingSheetEquationId != null)
        {
            EquationContextMap equationContextMap = new EquationContextMap().AddEquationIdWithContext(entity?.FormulaRelatedData?.RationTemplate?.FeedingSheetEquationId, BestmixEquationContext.FeedingSheet.Name);
            FunctionResponse evaluateResult = await ExecuteSharedFunction(SharedFunction.FormulaExecuteEquation, Entity, new FormulaExecuteEquationArg(equationContextMap, true, true, Entity.RecalculateTotalTo100Percent));

            // JSON that deserializes to null, or a wrapper without a feeding sheet result, leaves
            // null here, which the check below turns into an empty collection.
            entity.FeedingSheetResult = evaluateResult.Result.Json.FromJson<FormulaEquationResultWrapper>()?.FormulaFeedingSheetResult;
        }

        if (entity.FeedingSheetResult == null)
        {
            entity.FeedingSheetResult = [];
        }

        return FunctionResponse.Ok(entity.FeedingSheetResult);
    }
}
