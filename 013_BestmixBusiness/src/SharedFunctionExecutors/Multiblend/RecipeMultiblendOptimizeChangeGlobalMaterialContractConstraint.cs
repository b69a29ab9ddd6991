/*
 * Applies an edited field of a global material contract constraint through MultiblendOptimizer,
 * which is backed by the client-side shared state and the entity. A "Use" change calls
 * SetGlobalMaterialUse for the material and site. Any other field is converted to a nullable
 * double and written to Entity.ContractMaterialConstraints by the awaited
 * SetGlobalMaterialContractConstraint.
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
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeGlobalMaterialContractConstraint", false)]
    public class RecipeMultiblendOptimizeChangeGlobalMaterialContractConstraint : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The client-context check comes first, so a call outside the client is stopped before
            // the pass-through object is read.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialContractConstraint requires RecipeMultiblendSharedState");

            var arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeGlobalMaterialContractConstraintArg>();

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState);
            var materialTypedId = arg.MaterialTypedId;
            int siteId = arg.SiteId;
            int dimensionId = arg.DimensionId;
            string fieldName = arg.FieldName;
            double? boundValue = null;
            bool use = false;

            if (fieldName == "Use")
            {
                // NewValue has to be a boxed bool; null or a number here makes the unboxing cast
                // throw.
                use = (bool)arg.NewValue!;
                optimizer.SetGlobalMaterialUse(materialTypedId, siteId, use);
            }
            else
            {
                // For example, the string "7.25" becomes 7.25, and a null NewValue stays null
                // instead of becoming 0, so a cleared bound is not read as a zero bound.
                boundValue = arg.NewValue != null ? Convert.ToDouble(arg.NewValue, CultureInfo.InvariantCulture) : null;
                await optimizer.SetGlobalMaterialContractConstraint(Entity.ContractMaterialConstraints, materialTypedId, siteId, dimensionId, fieldName, boundValue);
            }
            return FunctionResponse.Ok();
        }
    }
}
