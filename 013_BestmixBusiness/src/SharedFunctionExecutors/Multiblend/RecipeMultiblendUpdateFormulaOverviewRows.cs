/*
 * Fills in the formula overview rows sent by the client with status, prices, forecast and
 * production comparison values for the current dimension. It needs the client-side shared state as
 * the pass-through object, and the rows plus the dimension id in the JSON argument. After syncing
 * the state, it builds lookups keyed by recipe id: main formulas, each project formula's status
 * and optimization type, and, when comparing with production is allowed, the active or linked
 * product for each formula. Each row is then updated from these lookups, and the same row list is
 * returned.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(RecipeMultiblendUpdateFormulaOverviewRows))]
    public sealed class RecipeMultiblendUpdateFormulaOverviewRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and {nameof(FunctionArgument.PassThroughObject)} is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject,
                $"SharedFunction {nameof(RecipeMultiblendUpdateFormulaOverviewRows)} requires {nameof(RecipeMultiblendSharedState)}");
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            var arg = args.Json.FromJson<RecipeMultiblendUpdateFormulaOverviewRowsArg>();
            // A null deserialization result stops the call here instead of failing later on
            // arg.OverviewRows.
            Ensure.That(arg != null, $"SharedFunction {nameof(RecipeMultiblendUpdateFormulaOverviewRows)} requires {nameof(RecipeMultiblendUpdateFormulaOverviewRowsArg)}");
            var overviewRows = arg.OverviewRows;
            var currentDimensionId = arg.CurrentDimensionId;

            // This single sync comes before all lookups, since the later calls use the
            // WithoutSyncData variants.
            await sharedState.SyncDataForOptimization();

            var forecastList = (await sharedState.Dimensions.GetDimensionData(currentDimensionId)).ForecastList;
            // Forecast edits need both a forecast list and update permission on it. When there is
            // no list, every row is read-only and its forecast stays null.
            var allowedToUpdateForecast = forecastList != null &&
                                          Permissions.HasDataPermission((IDomainObject)forecastList, EntityPermission.Update);

            // Include all main formulas even the ones who are only consumed by a different dimension
            var mainFormulas = sharedState.Dimensions.GetMainFormulasWithoutSyncData(Entity, currentDimensionId)
                .ToDictionary(x => x.RecipeId);

            var helper = new RecipeMultiblendDimensionHelper(Entity);
            // This is null when the current dimension has no mapping, and the null is still passed
            // on to GetProjectFormulas.
            var mappedDimensionIdOrNull = helper.GetMappedDimensionId(currentDimensionId);

            // Batch projects default to the single-blend type and all other projects to the
            // multiblend type. The default fills in for formulas whose own type name is null.
            var defaultOptimizationTypeName = Entity.IsBatchProject
                ? BestmixMultiblendOptimizationType.Singleblend.Name
                : BestmixMultiblendOptimizationType.Multiblend.Name;

            // Each formula id maps to a (status, type) tuple. ToDictionary throws if an id occurs
            // twice.
            var formulaProjects = helper.GetProjectFormulas(mappedDimensionIdOrNull).ToDictionary(
                x => x.Id,
                x => (x.OptimizationStatusName, x.OptimizationTypeName ?? defaultOptimizationTypeName)
            );

            // Check if we should compare with production
            Dictionary<int, FormulaData> activeProductsOrLinkedProducts = null;
            // The product lookup stays null when the comparison is not allowed, so the
            // null-conditional reads below leave every product value null.
            if (RecipeMultiblendDataHelper.CheckCompareWithProduction(BusinessServices.Context.Permissions, Entity))
            {
                activeProductsOrLinkedProducts = new Dictionary<int, FormulaData>();
                foreach (var kv in mainFormulas)
                {
                    var formulaId = kv.Key;
                    // A formula that is itself a product is compared with itself. Otherwise its
                    // linked active product is used if there is one, and formulas with neither are
                    // left out.
                    if (kv.Value.IsProduct)
                    {
                        activeProductsOrLinkedProducts.Add(formulaId, kv.Value);
                    }
                    else
                    {
                        if (sharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(formulaId, currentDimensionId, out var linkedProduct))
                        {
                            activeProductsOrLinkedProducts.Add(formulaId, linkedProduct);
                        }
                    }
                }
            }

            foreach (var row in overviewRows)
            {
                // Process status, including the modified state logic
                var statusPair = formulaProjects.GetValueForKey(row.Id);
                row.SetOptimizationStatusTakingModifiedIntoAccount(statusPair.Item1, statusPair.Item2);

                // Get formula data
                var formula = mainFormulas.GetValueForKey(row.Id);
                var formulaProduct = activeProductsOrLinkedProducts?.GetValueForKey(row.Id);
                
                row.PriceMultiblend = formula?.VisualMultiblendPrice;
                row.PriceSingleBlend = formula?.VisualSingleblendPrice;
                // The nullable arithmetic gives null if the formula or either price is missing.
                // For example, 12 minus null is null.
                row.PriceMultiMinusSingle = formula?.VisualMultiblendPrice - formula?.VisualSingleblendPrice;
                // A missing forecast list or a missing entry for this recipe id leaves the
                // forecast null.
                row.Forecast = forecastList?.ForecastValues.Find(BestmixDomainType.Recipe.Name, row.Id)?.VisualValue;
                row.PriceProduct = formulaProduct?.VisualMultiblendPrice;
                // Batch projects compare the single-blend price with the product, and all others
                // compare the multiblend price. Only one of the two difference fields is set per
                // row.
                if (Entity.IsBatchProject)
                {
                    row.PriceSingleMinusProduct = formula?.VisualSingleblendPrice - row.PriceProduct;
                }
                else
                {
                    row.PriceMultiMinusProduct = formula?.VisualMultiblendPrice - row.PriceProduct;
                }
                // The creation time needs both the entity's compare flag and a product for this
                // row. It is read from the product's list object in the cache, by product id.
                row.ProductCreatedOn = Entity.CompareWithProduction && formulaProduct != null ? ((IListObjectRetriever)BusinessServices.ListObjectCache).Get<ListProduct>(formulaProduct.Id).CreatedOnLocalTime.ToString() : null;
                row.IsForecastReadonly = !allowedToUpdateForecast;

                // Process swing constraints taking the combination logic into account
                row.ApplySwingConstraints =
                    BestmixApplySwingConstraintsSetting.ApplySwingConstraintsToFormula(Entity.ApplySwingConstraintsSettingName, formula?.Model.ApplySwingConstraints);
            }

            // The same row objects, now filled in, are returned in the response.
            return FunctionResponse.Ok(overviewRows);
        }
    }
}
