/*
 * Builds an export DTO for one lot by resolving the lot, its site and its storage bin ids to codes
 * through ExportHelper.SetCode, copying the storage location, and then adding one analysis entry
 * for each selected nutrient that has a display value. If any code fails to resolve, Map returns
 * null, so a lot is either exported whole or not at all.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.Dtos;

namespace Bestmix.ImportExport.Business.Mappers.Export
{
    public static class ExportLotAnalysisMapper
    {
        public static async Task<ImportExportLotAnalysis?> Map(Lot lot, Configuration configuration, ExportHelper exportHelper, Func<CodeInfo, bool> isValidAndLog, List<Bestmix.Domain.Blobs.NutrientSelectionValue> selectedNutrients)
        {
            ImportExportLotAnalysis lotAnalysis = new();

            // Each SetCode writes its code through the lambda, and a false result abandons the
            // partly filled DTO.
            if (!await exportHelper.SetCode<ListLot>(code => lotAnalysis.LotCode = code, lot.Id, isValidAndLog, configuration.Settings)) return null;
            if (!await exportHelper.SetCode<ListSite>(code => lotAnalysis.LotSiteCode = code, lot.SiteId, isValidAndLog, configuration.Settings)) return null;
            if (!await exportHelper.SetCode<ListStorageBin>(code => lotAnalysis.StorageBin = code, lot.StorageBinId, isValidAndLog, configuration.Settings)) return null;
            lotAnalysis.StorageLocation = lot.StorageLocation;

            if (selectedNutrients.Count > 0)
            {
                // Only the last overlay entry's analysis is read, and Last() needs at least one
                // entry in OverlayAnalysisValues.
                var lotAnalysisValues = lot.OverlayAnalysisValues.Last().Analysis;
                // The inner join keeps the order of the lot's values and drops nutrients that are
                // not selected. A nutrient listed twice in selectedNutrients yields two entries.
                var lotAnalysisValuesForSelectedNutrients = lotAnalysisValues.Join(selectedNutrients, x => x.NutrientId, y => y.NutrientId, (x, y) => x)
                    .Where(x => x.DisplayValueOnProduct?.Value != null);

                foreach (var analysisValue in lotAnalysisValuesForSelectedNutrients)
                {
                    ImportExportAnalysisValue importExportAnalysisValue = new();
                    if (!await exportHelper.SetCode<ListNutrient>(code => importExportAnalysisValue.NutrientCode = code, analysisValue.NutrientId, isValidAndLog, configuration.Settings)) return null;
                    if (!await exportHelper.SetCode<ListUnit>(code => importExportAnalysisValue.UnitCode = code, analysisValue.NutrientDisplayFormatter?.WeightBaseUnitId, isValidAndLog, configuration.Settings)) return null;

                    importExportAnalysisValue.Value = analysisValue.DisplayValueOnProduct?.Value;
                    lotAnalysis.Analysis.Add(importExportAnalysisValue);
                }
            }
            return lotAnalysis;
        }
    }
}
