// SaveChanges of another generation of BatchProcessingProductMasterDetailHelper, moved here unchanged from
// BatchProcessingProductMasterDetailHelper.cs: it runs the product master updates in the client process through
// SharedFunctionExecutionManager.GetSharedFunction<IChangeProductMasterBatchProcessingSharedFunctionsExecutor>()
// .PerformProductMasterConfigurationUpdates(rows, unitConverter), with UnitConverter(services).PreloadUnitConversions(),
// a List.Split() and FunctionStoreType, none of which exist in the tree (no product master update executor exists to
// write them from). The compiled SaveChanges sends the rows with BatchProcessingProductMasterDetailSaveChangesArg
// (the first commit's argument for this save); this file is left out of the build.
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Dtos.BatchProcessing.ProductMasterDetail;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Norrorel.Framework.Frontend.Services;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ProductMasterDetail
{
    public partial class BatchProcessingProductMasterDetailHelper
    {
        public async Task<bool> SaveChanges(List<BatchProcessingProductMasterDetailRow> processingRows)
        {
            // Unit conversions are loaded once and shared by every chunk instead of once per call.
            var unitConverter = await new UnitConverter(_bestmixSharedBusinessServices).PreloadUnitConversions();
            var splittedRows = processingRows.Split();

            foreach (var list in splittedRows)
            {
                var responses = await _bestmixSharedBusinessServices.SharedFunctionExecutionManager.GetSharedFunction<IChangeProductMasterBatchProcessingSharedFunctionsExecutor>().PerformProductMasterConfigurationUpdates(list, unitConverter);
                // Saving stops at the first chunk that returns any in-memory response; chunks
                // already sent are not rolled back here, and later chunks are not attempted.
                if (responses.Where(r => r.Store == FunctionStoreType.InMemory).Any())
                    return false;
            }


            return true;
        }
    }
}
