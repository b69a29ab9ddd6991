/*
 * Applies one edit to a global market-material transfer constraint between two dimensions at a
 * site. After checking for a client context and an attached shared state, it reads the edit from
 * the JSON argument and builds a new MultiblendOptimizer over the business services, Entity and
 * that shared state. It then routes on the field name. A Use edit goes to
 * SetGlobalTransferMaterialUse, and every other field goes to the awaited
 * SetGlobalTransferMaterialConstraint.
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
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeGlobalMaterialMarketTransferConstraint")]
    public class RecipeMultiblendOptimizeChangeGlobalMaterialMarketTransferConstraint : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        /// <summary>
        /// Executes the shared function for updating a global transfer material Market constraint.
        /// </summary>
        /// <param name="args">SharedFunction arguments, containing constraint data and RecipeMultiblendSharedState</param>
        /// <returns></returns>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // Both guards run before anything is read, because the shared state arrives only
            // through PassThroughObject. Without a client context or an attached object, the call
            // stops here with a message instead of failing later inside the optimizer.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialMarketTransferConstraint requires RecipeMultiblendSharedState");

            RecipeMultiblendOptimizeChangeGlobalMaterialMarketTransferConstraintArg arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeGlobalMaterialMarketTransferConstraintArg>();
            // This is a direct cast, so a PassThroughObject of any other type throws
            // InvalidCastException.
            RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            MultiblendOptimizer optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState);

            NorrorelTypedId materialTypedId = arg.MaterialTypedId;
            bool isConcentrate = arg.IsConcentrate;
            int siteId = arg.SiteId;
            int fromDimensionId = arg.FromDimensionId;
            int toDimensionId = arg.ToDimensionId;
            string fieldName = arg.FieldName;
            double? dValue = null;
            bool isUsed = false;
            // MarketMaterial is the only thing that sets this executor apart from the stock
            // transfer one, which passes StockMaterial to the same two calls.
            const MultiblendOptimizerGlobalConsumptionMaterialDataType dataType = MultiblendOptimizerGlobalConsumptionMaterialDataType.MarketMaterial;

            // This is an ordinal, case-sensitive match against the literal "Use". A null name or a
            // different casing falls through to the numeric branch.
            if (fieldName == nameof(Bestmix.Domain.Blobs.FormulaProjectMaterialMarketTransferConstraint.Use))
            {
                // In this branch NewValue must hold a bool; a null or non-bool value makes the
                // cast throw.
                isUsed = (bool)arg.NewValue;

                optimizer.SetGlobalTransferMaterialUse(
                    dataType,
                    materialTypedId,
                    siteId,
                    fromDimensionId,
                    toDimensionId,
                    isUsed
                );
            }
            else
            {
                // Invariant culture fixes the decimal point, so "12.5" becomes 12.5 whatever the
                // user's locale. A null NewValue stays null and is passed on.
                dValue = arg.NewValue != null
                    ? Convert.ToDouble(arg.NewValue, CultureInfo.InvariantCulture)
                    : (double?)null;

                await optimizer.SetGlobalTransferMaterialConstraint(
                    dataType,
                    materialTypedId,
                    siteId,
                    fromDimensionId,
                    toDimensionId,
                    fieldName,
                    dValue
                );
            }

            return FunctionResponse.Ok();
        }
    }
}
