/*
 * Builds the rows for a batch product refresh from a list of product master ids. Masters are read
 * from the list object cache. Each master with an active product gets a generate argument. Two
 * shared functions then run at the same time: one returns the latest stored version per code, site
 * and customer, and the other flags active products that are multilevel or have no pricelist. Once
 * both finish, each requested master becomes one row, in the order of arg.ProductMasterIds.
 * Masters with an active product get a status and the next version number; the others get a row
 * built from the master alone.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using static Bestmix.Domain.NorrorelEnums.BestmixRefreshProductsStatus;

namespace Bestmix.Business.SharedFunctionExecutors.BatchProcessing
{
    /// <summary>
    /// Builds a <see cref="BatchProcessingRefreshProductRowCollection"/> from a collection of
    /// <see cref="ListProductMaster"/>.
    /// </summary>
    [ExecutesSharedFunction(nameof(BatchProcessingBuildRefreshProductRows))]
    public class BatchProcessingBuildRefreshProductRows : BestmixSharedFunctionExecutor<Configuration>
    {
        /// <inheritdoc />
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var arg = args.Json.FromJson<BatchProcessingBuildRefreshProductRowsArg>();

            // Retrieves product masters from cache
            var productMastersById = BusinessServices.ListObjectCache
                .Get<ListProductMaster>(arg.ProductMasterIds)
                .ToDictionary(x => x.Id);

            // Generates a list of product generation arguments
            var generateArgs = new List<GenerateProductArg>();
            // Only masters that have an active product get a generate argument. Masters without
            // one skip both function calls and are handled in the else branch below.
            foreach (var (productMasterId, activeProduct) in arg.ActiveProductByProductMasterId)
            {
                var productMaster = productMastersById.GetValueForKey(productMasterId);
                // A master without a recipe is passed recipe id 0. The activation type is fixed to
                // No and the last argument is null.
                var generateArg = new GenerateProductArg(
                    activeProduct.GetTypedId(),
                    productMaster.RecipeId ?? 0,
                    false,
                    productMasterId,
                    true,
                    false,
                    BestmixProductActivationType.No.Name,
                    null);

                generateArgs.Add(generateArg);
            }

            // Sends all API calls in parallel:
            // get product masters and versions
            var getProductVersionsTask =
                ExecuteFunction(
                    ApiFunction.FormulaGetProductMastersAndVersions,
                    new Product(),
                    new FunctionArgument()
                        .WithJsonObject(generateArgs));

            // get products with 'multilevel_flag'
            var getProductValidationsTask =
                ExecuteFunction(ApiFunction.ProductBatchProcessingGeneralValidation,
                    new Configuration(),
                    new FunctionArgument()
                        .WithIntList(arg.ActiveProductByProductMasterId.Values.Select(x => x.Id)));

            // Awaiting both tasks together lets the two calls overlap, and .Result below then
            // returns without blocking. A missing ProductVersions list gives an empty lookup.
            // ToDictionary throws if two versions share the same code, site and customer key.
            await Task.WhenAll(getProductVersionsTask, getProductValidationsTask);

            // Applies API logic: gets existing versions per product code
            var dictProductVersion =
                getProductVersionsTask.Result.Result.Json.FromJson<FormulaGetProductMastersAndVersionsResult>()
                    .ProductVersions?.ToDictionary(
                        x => (x.Code, x.SiteId, x.CustomerId),
                        x => x.Version)
                ?? new Dictionary<(string, int, int), int>();

            // Get products which need to be disregarded
            var productValidations =
                getProductValidationsTask.Result.Result.Json.FromJson<ProductBatchProcessingGeneralValidationResult>();

            // Hash sets keep the per-row membership checks cheap in the loop below.
            var productsIdsWithMultilevelFlag = productValidations.ProductIdsWithMultilevel.ToHashSet();
            var productsIdsWithNoPricelist = productValidations.ProductIdsWithNoPricelist.ToHashSet();

            // Applies logic and arguments into product rows
            var rows = new BatchProcessingRefreshProductRowCollection();
            // Looping over arg.ProductMasterIds instead of the active-product map also emits rows
            // for masters that have no active product.
            foreach (int productMasterId in arg.ProductMasterIds)
            {
                if (arg.ActiveProductByProductMasterId.TryGetValue(productMasterId, out var activeProduct))
                {
                    // The multilevel flag takes precedence over the pricelist check. The pricelist
                    // check only counts when no pricelist was selected. For example, a product in
                    // both sets gets MultilevelProduct, and a product only in the no-pricelist set
                    // gets Refresh when HasPricelistSelected is true.
                    var status =
                        productsIdsWithMultilevelFlag.Contains(activeProduct.Id) ? MultilevelProduct :
                        !arg.HasPricelistSelected && productsIdsWithNoPricelist.Contains(activeProduct.Id) ? NoPricelist :
                        Refresh;
                    // The lookup holds the latest stored version, so adding one gives the version
                    // the refresh creates. For example, a latest version of 3 gives a row with
                    // version 4.
                    var version = dictProductVersion.GetValueForKey((activeProduct.Code, activeProduct.SiteId, activeProduct.CustomerId)) + 1; // API returns the latest version
                    rows.Add(new BatchProcessingRefreshProductRow(activeProduct, status, version));
                }
                else
                {
                    // A master without an active product gets a row with no status or version
                    // passed in.
                    var row = new BatchProcessingRefreshProductRow(productMastersById.GetValueForKey(productMasterId));
                    rows.Add(row);
                }
            }

            return FunctionResponse.Ok(rows);
        }
    }
}
