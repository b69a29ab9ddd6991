/*
 * Builds editable detail rows for a batch change of selected product masters and saves them back
 * in chunks. GetProductMasterDetailRows loads the selected product masters from the list-object
 * cache and fills each row field with the configured new value when that field's change flag is
 * on, otherwise with the product's current value. It then flags the rows the current user may not
 * update. SaveChanges skips the flagged rows and sends the rest through the shared function
 * executor, so the NoUpdateRights values set by the first method decide which rows the second one
 * sends.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.FunctionArguments.BatchProcessing.ProductMasterDetail;
using Bestmix.Domain.Dtos.BatchProcessing.ProductMasterDetail;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ProductMasterDetail
{
    public class BatchProcessingProductMasterDetailHelper
    {
        private readonly ISharedConfiguration _sharedState;
        private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;

        public BatchProcessingProductMasterDetailHelper(ISharedBusinessServices sharedBusinessServices, ISharedConfiguration sharedState)
        {
            _sharedState = sharedState;
            // The passed services are wrapped once here, and both the permission checks and the
            // save calls go through this wrapper.
            _bestmixSharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
        }

        public async Task<List<BatchProcessingProductMasterDetailRow>> GetProductMasterDetailRows(Configuration configuration)
        {
            // Nothing else is awaited, so all of the method's work runs synchronously.
            await Task.CompletedTask;

            var ingredientPriceIds = configuration.Selections.ObjectCollection1.EntityIds;
            // The ids from the first object collection of the selections are looked up as
            // ListProductMaster entries, and one row is built for each entry returned.
            var products = _bestmixSharedBusinessServices.ListObjectCache.Get<Domain.ListObjects.ListProductMaster>(ingredientPriceIds);
            var rows = new List<BatchProcessingProductMasterDetailRow>();

            // Each override is null when its flag is off, so the ?? operators below fall back to
            // the product's own value. For example, with DoChangeBatchWeight on and BatchWeight
            // 500, every row gets 500, but with the flag off each row keeps its product's batch
            // weight.
            var changeTemplateId = configuration.Settings.DoChangeTemplate ? configuration.Settings.ChangeProductMasterTemplateId : null;
            var changePrefId = configuration.Settings.DoChangeIngredientPriceList ? configuration.Settings.ChangeIngredientPriceListId : null;
        
            var changeBatchWeight = configuration.Settings.DoChangeBatchWeight ? configuration.Settings.BatchWeight : null;
            var usePriceOptionName = configuration.Settings.DoChangeUseHistoricalRecalculatedPrice ? configuration.Settings.UseHistoricalRecalculatedPrice : null;
            // The analysis option is gated by its own historical-recalculated-analysis flag, so it
            // can be changed independently of the price option.
            var useAnalysisOptionName = configuration.Settings.DoChangeUseHistoricalRecalculatedAnalysis ? configuration.Settings.UseHistoricalRecalculatedAnalysis : null;

            var changePPConfigurationMainRecipeId = configuration.Settings.DoChangePPConfigurationMainRecipe ? configuration.Settings.PostProcessingConfigurationMainRecipeId : null;
            var changePPConfigurationSubRecipeId = configuration.Settings.DoChangePPConfigurationSubRecipe ? configuration.Settings.PostProcessingConfigurationSubRecipeId : null;


            foreach (var ip in products)
            {
                // With no template override, the product's TemplateId must have a value because
                // .Value is read. StatusId follows the same override-or-keep rule, written inline:
                // it also keeps the product's status when the flag is on but ChangeStatusId is
                // null.
                var row = new BatchProcessingProductMasterDetailRow()
                {
                    ProductMasterId = ip.Id,
                    TemplateId = changeTemplateId ?? ip.TemplateId.Value,
                    PriceListId = changePrefId ?? ip.IngredientPricelistId,
                    BatchWeight = changeBatchWeight ?? ip.BatchWeight,
                    ActivateNewProduct = ip.ActivateNewProduct,
                    UsePriceOptionName = usePriceOptionName ?? ip.UsePriceOptionName,
                    UseAnalysisOptionName = useAnalysisOptionName ?? ip.UseAnalysisOptionName,
                    PerformGhsClassification = ip.PerformGhsClassification,
                    ProductMasterConfigurationMainId = changePPConfigurationMainRecipeId ?? ip.ProductMasterConfigurationMainId,
                    ProductMasterConfigurationSubId = changePPConfigurationSubRecipeId ?? ip.ProductMasterConfigurationSubId,
                    StatusId = configuration.Settings.DoChangeStatus ? (configuration.Settings.ChangeStatusId ?? ip.StatusId) : (int?)ip.StatusId
                };

                rows.Add(row);
            }

            // Rights are checked only after the overrides are applied, so the check sees the new
            // template id, not the product's old one.
            DetermineProductMasterUpdateRights(rows);

            return rows;
        }

        private void DetermineProductMasterUpdateRights(List<BatchProcessingProductMasterDetailRow> rows)
        {
            rows.ForEach((r) => {

                // A throwaway ProductMaster combines the row's possibly overridden template with
                // the folder, customer, site and animal type of the row's ProductMaster.
                // AnimalTypeId must have a value here.
                var productMaster = new ProductMaster() { FolderId = r.ProductMaster.FolderId , TemplateId = r.TemplateId, CustomerId = r.ProductMaster.CustomerId, SiteId = r.ProductMaster.SiteId, AnimalTypeId = r.ProductMaster.AnimalTypeId.Value };
                // A row is marked when the data permission check denies Update for that
                // combination.
                r.NoUpdateRights = !_bestmixSharedBusinessServices.Context.Permissions.HasDataPermission(productMaster, EntityPermission.Update);
            });
        }

        /// <summary>
        /// Sends the rows with the save-changes argument.
        /// </summary>
        public async Task<bool> SaveChanges(List<BatchProcessingProductMasterDetailRow> processingRows)
        {
            // Rows the user may not update are not sent; the rest go in groups of 100 rows.
            var splittedRows = processingRows.Where(r => !r.NoUpdateRights).ChunkList(100).ToList();

            // For example, 250 sendable rows split into chunks of 100, 100 and 50, which makes
            // three calls in order.
            foreach (var list in splittedRows)
            {
                // Saving stops at the first chunk whose call fails; chunks already sent are not
                // rolled back here, and later chunks are not attempted.
                var response = await _bestmixSharedBusinessServices.ExecuteFunction(
                    ApiFunction.BatchProcessingProductMasterDetailSaveChanges,
                    new Domain.DomainObjects.Configuration(),
                    new BatchProcessingProductMasterDetailSaveChangesArg { Rows = list });
                if (!response.Success)
                    return false;
            }


            // The method also returns true when nothing was sent, which happens when the list is
            // empty or every row lacks update rights.
            return true;
        }
    }
}
