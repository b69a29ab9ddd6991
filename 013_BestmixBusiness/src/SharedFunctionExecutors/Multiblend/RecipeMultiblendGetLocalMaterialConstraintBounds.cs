/*
 * Returns the four visual bounds (minimum, maximum, root minimum, root maximum) of one material's
 * constraint inside one main formula of the current dimension. The shared state is handed over in
 * process as the pass-through object, and the JSON argument names the main formula and the
 * material. The state is synchronized first, then the constraint is looked up and its bounds are
 * copied into the result object.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendGetLocalMaterialConstraintBounds")]
public class RecipeMultiblendGetLocalMaterialConstraintBounds : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The pass-through object only exists in the local process, so the cast to the shared
        // state below would have nothing to work on in any other context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendGetLocalMaterialConstraintBounds requires RecipeMultiblendSharedState");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;

        var getBoundsArg = args.Json.FromJson<RecipeMultiblendGetLocalMaterialConstraintBoundsArg>();
        Ensure.That(getBoundsArg is not null, "SharedFunction RecipeMultiblendGetLocalMaterialConstraintBounds requires RecipeMultiblendGetLocalMaterialConstraintBoundsArg");

        // Awaited before the dimension data is read, so the constraint list below is taken from
        // the state after this sync step.
        await sharedState.SyncDataForOptimization();
        var constraints = (await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId)).Formulas.GetValueForKey(getBoundsArg.MainFormulaTypedId).MaterialConstraints;
        MaterialConstraint constraint = constraints.Find(getBoundsArg.MaterialTypedId);

        // The result takes its arguments in this order: visual minimum, visual maximum, visual
        // root minimum, visual root maximum.
        return FunctionResponse.Ok(new RecipeMultiblendGetLocalMaterialConstraintBoundsResult(constraint.VisualMinimum, constraint.VisualMaximum, constraint.VisualRootMinimum, constraint.VisualRootMaximum));
    }

}
