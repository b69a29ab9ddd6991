/*
 * Handles an edit to a local external material constraint, identified by its parent formula and a
 * constraint id. The code guards for a client context and a shared state, then builds a new
 * optimizer over Entity and that state. The four visual bound fields go to
 * SetLocalExternalMaterialConstraint, and everything else triggers a solver status rebuild. Unlike
 * the other local executors, it has no Use route and no root fields.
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
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeLocalExternalMaterialConstraint")]
    public class RecipeMultiblendOptimizeChangeLocalExternalMaterialConstraint : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        /// <summary>
        /// Executes the shared function for updating a local external material constraint.
        /// </summary>
        /// <param name="args">SharedFunction arguments and PassThroughObject containins a shared state containing latest data known to caller.</param>
        /// <returns></returns>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state exists only as a PassThroughObject, so the call is stopped here
            // unless it runs client side with that object present.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeLocalExternalMaterialConstraint requires RecipeMultiblendSharedState");

            RecipeMultiblendOptimizeChangeLocalExternalMaterialConstraintArg arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeLocalExternalMaterialConstraintArg>();
            // Any other PassThroughObject type throws at this cast.
            RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            MultiblendOptimizer optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState);

            NorrorelTypedId materialParentFormulaTypedId = arg.MaterialParentFormulaTypedId;
            // This constraint is addressed by its id rather than by a material id, which the other
            // local material executors use.
            int constraintId = arg.ConstraintId;
            string fieldName = arg.FieldName;

            // "Use", the root fields and null all fall to the default branch here.
            switch (fieldName)
            {
                case nameof(MaterialConstraint.VisualMinimum):
                case nameof(MaterialConstraint.VisualMaximum):
                case nameof(MaterialConstraint.VisualLowerLimit):
                case nameof(MaterialConstraint.VisualUpperLimit):
                    optimizer.SetLocalExternalMaterialConstraint(
                        materialParentFormulaTypedId,
                        constraintId,
                        Entity.ExecuteSingleBlendOptimization || Entity.IsBatchProject
                    );
                    break;
                default:
                    // Clean local solver status, since it might have become invalid due to this change
                    optimizer.EnsureSolverStatusRebuild();
                    break;
            }

            // This await completes at once; none of the work above is asynchronous.
            await Task.CompletedTask;

            return FunctionResponse.Ok();
        }
    }
}
