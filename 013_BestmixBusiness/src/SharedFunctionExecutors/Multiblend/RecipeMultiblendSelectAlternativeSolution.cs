/*
 * Selects one of the multiblend optimizer's alternative solutions and returns the optimization
 * result to the caller as JSON. The executor takes the solution index and an optional singleblend
 * objective value from the JSON argument, and the multiblend shared state from the pass-through
 * object, which limits it to a client context. When the result has no global result, or its token
 * is one of five listed error, infeasible or suboptimal tokens, it reloads the current dimension's
 * data and re-visualizes all materials before returning.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{

    [ExecutesSharedFunctionAttribute("RecipeMultiblendSelectAlternativeSolution")]
    public class RecipeMultiblendSelectAlternativeSolution : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {

        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendSelectAlternativeSolution requires RecipeMultiblendSharedState");
            var arg = args.Json.FromJson<RecipeMultiblendSelectAlternativeSolutionArg>();
            Ensure.That(arg != null, "SharedFunction RecipeMultiblendSelectAlternativeSolution requires RecipeMultiblendSelectAlternativeSolutionArg");
            // A direct cast, not `as`: a pass-through object of another type throws
            // InvalidCastException here instead of becoming null.
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            int solutionIndex = arg.SolutionIndex;
            double? singleblendObjectiveValue = arg.SingleblendObjectiveValue;

            var optimizer = new MultiblendOptimizer(BusinessServices, this.Entity, sharedState);
            // The index and the nullable objective value are passed unchanged; a null objective
            // value reaches the optimizer as null.
            RecipeMultiblendOptimizationResult multiblendResult = await optimizer.SelectAlternativeSolution(solutionIndex, singleblendObjectiveValue);

            // The refresh runs when GlobalResult is null or its token equals one of the five token
            // names; any other token skips it and the result is returned as is.
            if (multiblendResult.GlobalResult == null
                || multiblendResult.GlobalResult.Token == BestmixToken.ErrMsg_Multiblend_OptimizeSingleblendInfeasible.Name
                || multiblendResult.GlobalResult.Token == BestmixToken.ErrMsg_OptimizeSingleblend.Name
                || multiblendResult.GlobalResult.Token == BestmixToken.ErrMsg_OptimizeSingleblendInfeasible2.Name
                || multiblendResult.GlobalResult.Token == BestmixToken.ErrMsg_Multiblend_OptimizeInfeasible.Name
                || multiblendResult.GlobalResult.Token == BestmixToken.ErrMsg_OptimizeSubOptimal.Name)
            {
                var dimensionId = sharedState.CurrentDimensionId;
                // Awaited before the materials helper runs, so the current dimension's data is
                // requested ahead of visualization.
                await sharedState.Dimensions.GetDimensionData(dimensionId);
                var mappedDimensionId = new RecipeMultiblendDimensionHelper(this.Entity).GetMappedDimensionId(dimensionId);
                var dataHelper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, this.Entity);
                // VisualizeAllData works from the shared state and entity given to the helper.
                await dataHelper.VisualizeAllData();
            }

            // The whole result is returned with Ok even in the error cases, so the caller reads
            // the outcome from GlobalResult and its token.
            return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(multiblendResult));
        }

    }

}
