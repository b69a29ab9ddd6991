/*
 * Handles an edit to a local consolidated material constraint, identified by a main formula and a
 * material. After the client-context and shared-state guards, the field name chooses the
 * optimization type for the new optimizer and then one of three routes. Use edits go to
 * SetLocalConsolidatedMaterialUse. The six visual bound fields go to the awaited
 * SetLocalConsolidatedMaterialConstraint. Any other field only asks for a solver status rebuild.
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
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeLocalConsolidatedMaterialConstraint")]
    public class RecipeMultiblendOptimizeChangeLocalConsolidatedMaterialConstraint : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        /// <summary>
        /// Executes the shared function for updating a local consolidated material constraint, e.g. changing the value of the constraint, the "Use" field, link to an optimizer material etc.
        /// </summary>
        /// <param name="args">SharedFunction arguments, containing constraint data and RecipeMultiblendSharedState</param>
        /// <returns></returns>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state reaches this code only as a PassThroughObject, so these checks must
            // pass before anything is read.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeLocalConsolidatedMaterialConstraint requires RecipeMultiblendSharedState");

            RecipeMultiblendOptimizeChangeLocalConsolidatedMaterialConstraintArg arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeLocalConsolidatedMaterialConstraintArg>();
            // Any other PassThroughObject type throws InvalidCastException here.
            RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            NorrorelTypedId mainFormulaTypedId = arg.MainFormulaTypedId;
            NorrorelTypedId materialTypedId = arg.MaterialTypedId;
            bool isConcentrate = arg.IsConcentrate;
            string fieldName = arg.FieldName;
            // Only the two root fields pick NutrientMinimalRoots. For example, "VisualRootMinimum"
            // gives NutrientMinimalRoots, while "VisualMinimum" or "Use" gives Diet.
            OptimizationType optimizationType = fieldName == nameof(ConsolidatedMaterialConstraint.VisualRootMaximum) || fieldName == nameof(ConsolidatedMaterialConstraint.VisualRootMinimum)
                ? OptimizationType.NutrientMinimalRoots
                : OptimizationType.Diet;
            // The optimizer is created after the field name is read, because its optimization type
            // depends on the field being edited.
            MultiblendOptimizer optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState, optimizationType);
            // Optimization is requested when either flag is set. For example, a batch project
            // without single-blend optimization still gives true.
            bool optimize = Entity.ExecuteSingleBlendOptimization || Entity.IsBatchProject;
            switch (fieldName)
            {
                // The Use route passes only the two ids; no new value is taken from the argument.
                case nameof(ConsolidatedMaterialConstraint.Use):
                    optimizer.SetLocalConsolidatedMaterialUse(mainFormulaTypedId, materialTypedId);
                    break;
                case nameof(ConsolidatedMaterialConstraint.VisualMinimum):
                case nameof(ConsolidatedMaterialConstraint.VisualMaximum):
                case nameof(ConsolidatedMaterialConstraint.VisualLowerLimit):
                case nameof(ConsolidatedMaterialConstraint.VisualUpperLimit):
                case nameof(ConsolidatedMaterialConstraint.VisualRootMaximum):
                case nameof(ConsolidatedMaterialConstraint.VisualRootMinimum):
                    await optimizer.SetLocalConsolidatedMaterialConstraint(mainFormulaTypedId, materialTypedId, optimize);
                    break;
                // A null field name also lands here, since a switch over constant strings sends
                // null to default.
                default:
                    optimizer.EnsureSolverStatusRebuild();
                    break;
            }

            return FunctionResponse.Ok();
        }
    }
}
