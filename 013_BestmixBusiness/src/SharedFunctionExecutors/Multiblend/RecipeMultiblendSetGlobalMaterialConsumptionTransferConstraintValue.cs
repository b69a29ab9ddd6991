/*
 * Routes a transfer-constraint edit on a recipe multiblend to the shared function for its transfer
 * type. Execute parses the argument and checks the field name against the shared list. It then
 * repackages the material, concentrate flag, site, from and to dimensions, field and value into
 * the argument type for that transfer. Finally it runs the matching shared function on the same
 * entity. No unit conversion or dimension mapping happens here, and NewValue is passed on exactly
 * as received.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendSetGlobalMaterialConsumptionTransferConstraintValue))]
    public class RecipeMultiblendSetGlobalMaterialConsumptionTransferConstraintValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var functionArg = args.Json.FromJson<RecipeMultiblendSetGlobalMaterialConsumptionTransferConstraintValueArg>();
            Ensure.That(functionArg != null, "SharedFunction RecipeMultiblendSetGlobalMaterialConsumptionTransferConstraintValue requires RecipeMultiblendSetGlobalMaterialConsumptionTransferConstraintValueArg");
            // The field name is validated once here, before dispatch, against the same list the
            // non-transfer executors use.
            Ensure.That(RecipeMultiblendMaterialsHelper.GlobalMaterialConstraintSettableProperties.Contains(functionArg.FieldName), "Cannot set unsupported fieldName FieldName");

            var materialTypedId = functionArg.MaterialTypedId;
            var isConcentrate = functionArg.IsConcentrate;
            var transferTypeName = functionArg.TransferTypeName;
            var siteId = functionArg.SiteId;
            var fromDimensionId = functionArg.FromDimensionId;
            var toDimensionId = functionArg.ToDimensionId;
            var fieldName = functionArg.FieldName;
            var value = functionArg.NewValue;

            // Matching uses exact, case-sensitive strings. Any other name, including null, falls
            // to the default case and throws.
            switch (transferTypeName)
            {
                case "Market":
                    var setGlobalMaterialMarketTransferConstraintValueArg = new RecipeMultiblendSetGlobalMaterialMarketTransferConstraintValueArg(materialTypedId, isConcentrate, siteId, fromDimensionId, toDimensionId, fieldName, value);
                    // Awaited, so the edit on Entity has finished before this executor returns Ok.
                    await ExecuteSharedFunction(SharedFunction.RecipeMultiblendSetGlobalMaterialMarketTransferConstraintValue, Entity, setGlobalMaterialMarketTransferConstraintValueArg);
                    break;
                case "Stock":
                    // Stock and ContractStock both build the stock argument type. They differ only
                    // in which shared function receives it.
                    var setGlobalMaterialStockTransferConstraintValueArg = new RecipeMultiblendSetGlobalMaterialStockTransferConstraintValueArg(materialTypedId, isConcentrate, siteId, fromDimensionId, toDimensionId, fieldName, value);
                    await ExecuteSharedFunction(SharedFunction.RecipeMultiblendSetGlobalMaterialStockTransferConstraintValue, Entity, setGlobalMaterialStockTransferConstraintValueArg);
                    break;
                case "ContractStock":
                    var setGlobalMaterialContractStockTransferConstraintValueArg = new RecipeMultiblendSetGlobalMaterialStockTransferConstraintValueArg(materialTypedId, isConcentrate, siteId, fromDimensionId, toDimensionId, fieldName, value);
                    // The same entity is handed on, so the contract-stock function edits this
                    // recipe multiblend directly.
                    await ExecuteSharedFunction(SharedFunction.RecipeMultiblendSetGlobalMaterialContractStockTransferConstraintValue, Entity, setGlobalMaterialContractStockTransferConstraintValueArg);
                    break;
                default:
                    throw new Exception("Unsupported transfer type");
            }

            return FunctionResponse.Ok();
        }
    }
}
