/*
 * Forwards an edited bound of a global consolidated-material constraint to the optimizer that
 * works on the client-side shared state. The constraint is keyed by material typed id, site and
 * dimension. The bound is written into the entity's ConsolidatedMaterialConstraints by
 * SetGlobalConsolidatedMaterialConstraint, which is awaited before Ok is returned.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeGlobalMaterialConsolidatedConstraint", false)]
    public class RecipeMultiblendOptimizeChangeGlobalMaterialConsolidatedConstraint : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialConsolidatedConstraint requires RecipeMultiblendSharedState");

            var arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeGlobalMaterialConsolidatedConstraintArg>();

            // The pass-through object must be a RecipeMultiblendSharedState; any other type makes
            // the cast throw InvalidCastException.
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState);

            var materialTypedId = arg.MaterialTypedId;
            var isConcentrate = arg.IsConcentrate;
            int siteId = arg.SiteId;
            int dimensionId = arg.DimensionId;
            string fieldName = arg.FieldName;
            double? boundValue = null;

            // Any field other than "Use" is read as a numeric bound. For example, an integer
            // NewValue of 40 becomes 40.0, and a null NewValue stays null instead of turning into
            // 0.
            if (fieldName != "Use")
            {
                boundValue = arg.NewValue != null ? Convert.ToDouble(arg.NewValue, CultureInfo.InvariantCulture) : null;
                await optimizer.SetGlobalConsolidatedMaterialConstraint(Entity.ConsolidatedMaterialConstraints, materialTypedId, siteId, dimensionId, fieldName, boundValue);
            }
            return FunctionResponse.Ok();
        }
    }
}
