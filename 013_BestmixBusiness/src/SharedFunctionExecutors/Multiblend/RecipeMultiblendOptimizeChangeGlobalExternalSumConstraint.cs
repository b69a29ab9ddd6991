/*
 * Applies one edited cell of a global external-sum constraint to the client-side multiblend
 * optimization state. It builds a MultiblendOptimizer over the current entity and the caller's
 * shared state, then branches on the edited field. A "Use" edit goes to SetGlobalExternalSumUse,
 * and any other field becomes a nullable bound for SetGlobalExternalSumConstraint.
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
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeGlobalExternalSumConstraint", false)]
    public class RecipeMultiblendOptimizeChangeGlobalExternalSumConstraint : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            // Both guards come before the cast below, because the shared state exists only as an
            // in-process object and is not carried in the Json payload.
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeGlobalExternalSumConstraint requires RecipeMultiblendSharedState");

            var arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeGlobalExternalSumConstraintArg>();

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState);

            int constraintId = arg.ConstraintId;
            int siteId = arg.SiteId;
            int dimensionId = arg.DimensionId;
            string fieldName = arg.FieldName;
            double? boundValue = null;
            bool use = false;

            if (fieldName == "Use")
            {
                // NewValue must hold a boxed bool here; null or any other type makes the unboxing
                // cast throw.
                use = (bool)arg.NewValue!;
                optimizer.SetGlobalExternalSumUse(constraintId, siteId, use);
            }
            else
            {
                boundValue = arg.NewValue != null ? Convert.ToDouble(arg.NewValue, CultureInfo.InvariantCulture) : null;
                optimizer.SetGlobalExternalSumConstraint(Entity.ExternalMaterialConstraints, constraintId, siteId, dimensionId, fieldName, boundValue);
            }
            // This is the method's only await and it completes at once, so Execute finishes
            // synchronously.
            await Task.CompletedTask;
            return FunctionResponse.Ok();
        }
    }
}
