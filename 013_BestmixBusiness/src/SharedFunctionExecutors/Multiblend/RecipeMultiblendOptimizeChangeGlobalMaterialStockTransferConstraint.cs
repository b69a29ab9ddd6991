/*
 * Applies one edit to a global stock-material transfer constraint between a from-dimension and a
 * to-dimension at a site. Once the client-context and shared-state guards pass, the edit is
 * deserialized and a new MultiblendOptimizer is built over Entity and that state. A "Use" field
 * sets the transfer's use flag, and any other field sets a numeric constraint value. Both branches
 * carry the StockMaterial data type.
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
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeGlobalMaterialStockTransferConstraint")]
    public class RecipeMultiblendOptimizeChangeGlobalMaterialStockTransferConstraint : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        /// <summary>
        /// Executes the shared function for updating a global transfer material stock constraint.
        /// </summary>
        /// <param name="args">SharedFunction arguments, containing constraint data and RecipeMultiblendSharedState</param>
        /// <returns></returns>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // PassThroughObject is the only route for the shared state, so a server-side context
            // or a missing object stops the call before any work.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialStockTransferConstraint requires RecipeMultiblendSharedState");

            RecipeMultiblendOptimizeChangeGlobalMaterialStockTransferConstraintArg arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeGlobalMaterialStockTransferConstraintArg>();
            // A PassThroughObject of any other type throws here.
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
            // StockMaterial is the only thing that sets this executor apart from the market
            // transfer one, which passes MarketMaterial to the same two calls.
            const MultiblendOptimizerGlobalConsumptionMaterialDataType dataType = MultiblendOptimizerGlobalConsumptionMaterialDataType.StockMaterial;

            // This is an ordinal, case-sensitive string match; "use" or a null field name goes to
            // the numeric branch.
            if (fieldName == nameof(Bestmix.Domain.Blobs.FormulaProjectMaterialStockTransferConstraint.Use))
            {
                // A null or non-bool NewValue makes this cast throw.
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
                // Parsing with invariant culture turns "3.5" into 3.5 regardless of locale. A null
                // NewValue is forwarded as null.
                dValue = arg.NewValue != null
                    ? Convert.ToDouble(arg.NewValue, CultureInfo.InvariantCulture)
                    : (double?)null;

                // The field name goes along with the value, so the optimizer decides which bound
                // of the transfer constraint to set.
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
