/*
 * Writes one edited field of a global contract-stock constraint into the optimizer state. The
 * "Use" field is handled like other global material edits, through SetGlobalMaterialUse on
 * material and site. Any other field becomes a nullable bound, which the awaited
 * SetGlobalMaterialContractStockConstraint stores against Entity.MaterialStockConstraints for the
 * given dimension.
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
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeGlobalMaterialContractStockConstraint", false)]
    public class RecipeMultiblendOptimizeChangeGlobalMaterialContractStockConstraint : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialContractStockConstraint requires RecipeMultiblendSharedState");

            var arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeGlobalMaterialContractStockConstraintArg>();

            // The cast assumes the pass-through object is the shared state that the NotNull guard
            // above has already confirmed is present.
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState);

            var materialTypedId = arg.MaterialTypedId;
            var isConcentrate = arg.IsConcentrate;
            int siteId = arg.SiteId;
            int dimensionId = arg.DimensionId;
            string fieldName = arg.FieldName;
            double? boundValue = null;
            bool use = false;

            if (fieldName == "Use")
            {
                // Only the material and site reach the toggle, and NewValue must unbox to bool or
                // the cast throws.
                use = (bool)arg.NewValue!;
                optimizer.SetGlobalMaterialUse(materialTypedId, siteId, use);
            }
            else
            {
                // A negative entry such as "-3" converts to -3.0 under the invariant culture. A
                // null NewValue is kept as null and is not converted to 0.
                boundValue = arg.NewValue != null ? Convert.ToDouble(arg.NewValue, CultureInfo.InvariantCulture) : null;
                await optimizer.SetGlobalMaterialContractStockConstraint(Entity.MaterialStockConstraints, materialTypedId, siteId, dimensionId, fieldName, boundValue);
            }
            return FunctionResponse.Ok();
        }
    }
}
