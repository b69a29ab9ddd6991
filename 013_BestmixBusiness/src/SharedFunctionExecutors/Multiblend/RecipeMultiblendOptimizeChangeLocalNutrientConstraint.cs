/*
 * Handles an edit to a local nutrient constraint, identified by a formula, a nutrient id and a
 * constraint type name. After the client-context and shared-state guards, the field name sets the
 * optimization type for a new optimizer. Use edits go to SetLocalNutrientUse. The six visual bound
 * fields go to the awaited SetLocalNutrientConstraint with the optimize flag. Any other field
 * triggers a solver status rebuild.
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
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeLocalNutrientConstraint")]
    public class RecipeMultiblendOptimizeChangeLocalNutrientConstraint : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        /// <summary>
        /// Executes the shared function for updating a local nutrient constraint, e.g. changing the value of the constraint, the "Use" field.
        /// </summary>
        /// <param name="args">SharedFunction arguments, containing constraint data and RecipeMultiblendSharedState</param>
        /// <returns></returns>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state arrives only through PassThroughObject, so the call must run client
            // side with that object set before anything else happens.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeLocalNutrientConstraint requires RecipeMultiblendSharedState");

            RecipeMultiblendOptimizeChangeLocalNutrientConstraintArg arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeLocalNutrientConstraintArg>();
            // Any other PassThroughObject type throws at this cast.
            RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            NorrorelTypedId formulaTypedId = arg.FormulaTypedId;
            int nutrientId = arg.NutrientId;
            // The constraint type name is passed unchanged to both optimizer calls, together with
            // the formula and nutrient id, to pick the constraint.
            string constraintTypeName = arg.ConstraintTypeName;
            string fieldName = arg.FieldName;
            // Only the two root fields map to NutrientMinimalRoots. For example,
            // "VisualRootMinimum" gives NutrientMinimalRoots, while "VisualLowerLimit" gives Diet.
            OptimizationType optimizationType = fieldName == nameof(NutrientConstraint.VisualRootMaximum) || fieldName == nameof(NutrientConstraint.VisualRootMinimum)
                ? OptimizationType.NutrientMinimalRoots
                : OptimizationType.Diet;
            MultiblendOptimizer optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState, optimizationType);
            // Either flag alone enables optimization. For example, a batch project with
            // single-blend optimization off still gives true.
            bool optimize = Entity.ExecuteSingleBlendOptimization || Entity.IsBatchProject;

            switch (fieldName)
            {
                case nameof(NutrientConstraint.Use):
                    optimizer.SetLocalNutrientUse(formulaTypedId, nutrientId, constraintTypeName);
                    break;
                case nameof(NutrientConstraint.VisualMinimum):
                case nameof(NutrientConstraint.VisualMaximum):
                case nameof(NutrientConstraint.VisualLowerLimit):
                case nameof(NutrientConstraint.VisualUpperLimit):
                case nameof(NutrientConstraint.VisualRootMaximum):
                case nameof(NutrientConstraint.VisualRootMinimum):
                    await optimizer.SetLocalNutrientConstraint(formulaTypedId, nutrientId, constraintTypeName, optimize);
                    break;
                // Any other field name, including null, reaches this branch.
                default:
                    optimizer.EnsureSolverStatusRebuild();
                    break;
            }

            return FunctionResponse.Ok();
        }
    }
}
