/*
 * Applies one edit to a global material stock constraint for a material at a site. It guards for a
 * client context and a shared state, then deserializes the edit and creates a new
 * MultiblendOptimizer over Entity and the shared state. A Use edit toggles the material at site
 * level through SetGlobalMaterialUse. Any other field is converted to a nullable double and
 * awaited through SetGlobalMaterialStockConstraint against Entity.MaterialStockConstraints.
 */
using System;
using System.Globalization;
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

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeGlobalMaterialStockConstraint")]
    public class RecipeMultiblendOptimizeChangeGlobalMaterialStockConstraint : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        /// <summary>
        /// Executes the shared function for updating a global material stock constraint
        /// </summary>
        /// <param name="args">SharedFunction arguments, containing MaterialStockConstraint data and RecipeMultiblendSharedState</param>
        /// <returns></returns>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state can only arrive as a PassThroughObject, so the call stops here
            // unless it runs client side with that object attached.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialStockConstraint requires RecipeMultiblendSharedState");

            RecipeMultiblendOptimizeChangeGlobalMaterialStockConstraintArg arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeGlobalMaterialStockConstraintArg>();
            // A PassThroughObject of another type makes this cast throw.
            RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            MultiblendOptimizer optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState);

            NorrorelTypedId materialTypedId = arg.MaterialTypedId;
            bool isConcentrate = arg.IsConcentrate;
            int siteId = arg.SiteId;
            int dimensionId = arg.DimensionId;
            string fieldName = arg.FieldName;
            double? dValue = null;
            bool isUsed = false;

            // The comparison is exact and case-sensitive, so only "Use" takes this branch; null or
            // any other name is treated as a numeric field.
            if (fieldName == nameof(Bestmix.Domain.Blobs.FormulaProjectMaterialStockConstraint.Use))
            {
                // A null or non-bool NewValue makes this cast throw.
                isUsed = (bool)arg.NewValue;

                // Only the material and site are passed, so dimensionId plays no part in a Use
                // change.
                optimizer.SetGlobalMaterialUse(
                    materialTypedId,
                    siteId,
                    isUsed
                );
            }
            else
            {
                // With invariant culture, "0.75" reads as 0.75 in every locale; null is kept as
                // null rather than turned into zero.
                dValue = arg.NewValue != null
                    ? Convert.ToDouble(arg.NewValue, CultureInfo.InvariantCulture)
                    : (double?)null;

                // The constraint collection comes from Entity, while the dimension and field name
                // select which value the optimizer sets.
                await optimizer.SetGlobalMaterialStockConstraint(
                        Entity.MaterialStockConstraints,
                        materialTypedId,
                        siteId,
                        dimensionId,
                        fieldName,
                        dValue
                    );
            }

            return FunctionResponse.Ok();
        }
    }
}
