/*
 * Routes one edited field of a global material consumption constraint into the multiblend
 * optimizer. The caller's shared state and the current entity back a new MultiblendOptimizer. A
 * "Use" edit toggles the material at the site through SetGlobalMaterialUse. Any other field is
 * read as a nullable bound and written into Entity.MaterialConstraints by the awaited
 * SetGlobalMaterialConsumptionConstraint.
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
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionConstraint", false)]
    public class RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionConstraint : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionConstraint requires RecipeMultiblendSharedState");

            var arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionConstraintArg>();

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            // The optimizer is created anew for each call and sees only the entity and shared
            // state given here.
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
                // The toggle call takes only a material and a site, not a dimension, and it needs
                // NewValue to be a boxed bool or the cast throws.
                use = (bool)arg.NewValue!;
                optimizer.SetGlobalMaterialUse(materialTypedId, siteId, use);
            }
            else
            {
                // For example, the string "3.5" becomes 3.5 under the invariant culture. A null
                // NewValue is passed on as a null bound rather than being converted to 0.
                boundValue = arg.NewValue != null ? Convert.ToDouble(arg.NewValue, CultureInfo.InvariantCulture) : null;
                await optimizer.SetGlobalMaterialConsumptionConstraint(Entity.MaterialConstraints, materialTypedId, siteId, dimensionId, fieldName, boundValue);
            }
            return FunctionResponse.Ok();
        }
    }
}
