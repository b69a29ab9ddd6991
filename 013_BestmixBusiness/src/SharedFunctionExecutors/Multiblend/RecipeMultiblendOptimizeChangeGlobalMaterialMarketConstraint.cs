/*
 * Applies one edited field of a global material market constraint to the client-side optimizer. A
 * MultiblendOptimizer is built over the entity and the pass-through shared state. A "Use" edit
 * then toggles the material at the site with SetGlobalMaterialUse. Any other field is converted to
 * a nullable double and stored through the awaited SetGlobalMaterialMarketConstraint into
 * Entity.MaterialMarketConstraints.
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
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeGlobalMaterialMarketConstraint", false)]
    public class RecipeMultiblendOptimizeChangeGlobalMaterialMarketConstraint : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // This executor is registered as a shared function and depends on an in-memory
            // pass-through object, so both guards must hold before any argument is read.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialMarketConstraint requires RecipeMultiblendSharedState");

            var arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeGlobalMaterialMarketConstraintArg>();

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
                // The toggle takes no dimension, and NewValue must be a boxed bool or the cast
                // throws.
                use = (bool)arg.NewValue!;
                optimizer.SetGlobalMaterialUse(materialTypedId, siteId, use);
            }
            else
            {
                boundValue = arg.NewValue != null ? Convert.ToDouble(arg.NewValue, CultureInfo.InvariantCulture) : null;
                await optimizer.SetGlobalMaterialMarketConstraint(Entity.MaterialMarketConstraints, materialTypedId, siteId, dimensionId, fieldName, boundValue);
            }
            return FunctionResponse.Ok();
        }
    }
}
