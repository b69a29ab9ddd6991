/*
 * Handles an edit to a local material constraint, identified by its parent formula and its
 * material. After the client-context and shared-state guards, the field name sets the optimization
 * type of the new optimizer and then picks a route. Use goes to SetLocalMaterialUse. The six
 * visual bound fields go to the awaited SetLocalMaterialConstraint. Any other field requests a
 * solver status rebuild.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Blobs;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeLocalMaterialConstraint")]
    public class RecipeMultiblendOptimizeChangeLocalMaterialConstraint : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        /// <summary>
        /// Executes the shared function for updating a local material constraint, e.g. changing the value of the constraint, the "Use" field, link to an optimizer material etc.
        /// </summary>
        /// <param name="args">SharedFunction arguments, containing constraint data and RecipeMultiblendSharedState</param>
        /// <returns></returns>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state travels only as a PassThroughObject, so these guards come before
            // the argument is read or the state is cast.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeLocalMaterialConstraint requires RecipeMultiblendSharedState");

            RecipeMultiblendOptimizeChangeLocalMaterialConstraintArg arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeLocalMaterialConstraintArg>();
            // A PassThroughObject of another type makes this cast throw.
            RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            NorrorelTypedId materialParentFormulaTypedId = arg.MaterialParentFormulaTypedId;
            NorrorelTypedId materialTypedId = arg.MaterialTypedId;
            bool isConcentrate = arg.IsConcentrate;
            string fieldName = arg.FieldName;
            // Root fields select NutrientMinimalRoots and all others select Diet. For example,
            // "VisualRootMaximum" gives NutrientMinimalRoots, while "VisualUpperLimit" gives Diet.
            OptimizationType optimizationType = fieldName == nameof(MaterialConstraint.VisualRootMaximum) || fieldName == nameof(MaterialConstraint.VisualRootMinimum)
                ? OptimizationType.NutrientMinimalRoots
                : OptimizationType.Diet;
            // Construction waits for the field name, because the optimization type is passed into
            // the optimizer.
            MultiblendOptimizer optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState, optimizationType);
            // This is true when either flag is set. For example, single-blend optimization on in a
            // non-batch project gives true.
            bool optimize = Entity.ExecuteSingleBlendOptimization || Entity.IsBatchProject;
            switch (fieldName)
            {
                // Only the two ids are passed for Use; no new value is read from the argument.
                case nameof(MaterialConstraint.Use):
                    optimizer.SetLocalMaterialUse(materialParentFormulaTypedId, materialTypedId);
                    break;
                case nameof(MaterialConstraint.VisualMinimum):
                case nameof(MaterialConstraint.VisualMaximum):
                case nameof(MaterialConstraint.VisualLowerLimit):
                case nameof(MaterialConstraint.VisualUpperLimit):
                case nameof(MaterialConstraint.VisualRootMaximum):
                case nameof(MaterialConstraint.VisualRootMinimum):
                    await optimizer.SetLocalMaterialConstraint(materialParentFormulaTypedId, materialTypedId, optimize);
                    break;
                // Unmatched names, including null, land here, since a switch over constant strings
                // sends null to default.
                default:
                    optimizer.EnsureSolverStatusRebuild();
                    break;
            }

            return FunctionResponse.Ok();
        }
    }
}
