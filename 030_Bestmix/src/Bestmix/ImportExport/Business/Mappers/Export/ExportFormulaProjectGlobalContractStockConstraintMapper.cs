/*
 * Builds the per-site export record for a global contract stock constraint. An optional site-code
 * lookup runs first and can abort with null. It then copies the caller's contract stock price and
 * quantity plus the constraint's visible consumption, limits and cost range. The lower and upper
 * price bands are added only when prices are exported.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.Dtos;

namespace Bestmix.ImportExport.Business.Mappers.Export;

public static class ExportFormulaProjectGlobalContractStockConstraintMapper
{
    public static async Task<ImportExportFormulaProjectGlobalContractStockConstraintForSite> Map(FormulaProjectMaterialStockConstraint globalStockConstraint,
        double? contractStockPrice, double? contractStock, bool exportPrices, Configuration configuration, ExportHelper exportHelper,
        Func<CodeInfo, bool> isValidAndLog)
    {
        var exportContractStockMaterialForSite = new ImportExportFormulaProjectGlobalContractStockConstraintForSite();

        // SiteId -1 means no lookup and an unset SiteCode. Any other id must resolve through
        // SetCode, or the whole record is dropped by returning null.
        if (globalStockConstraint.SiteId != -1)
        {
            if (!await exportHelper.SetCode<ListSite>(x => exportContractStockMaterialForSite.SiteCode = x, globalStockConstraint.SiteId, isValidAndLog,
                configuration.Settings)) return null;
        }

        // Contract stock price and quantity come from the parameters, not from the constraint, and
        // are passed through even when null.
        exportContractStockMaterialForSite.ContractStockPrice = contractStockPrice;
        exportContractStockMaterialForSite.ContractStock = contractStock;
        exportContractStockMaterialForSite.Consumption = globalStockConstraint.VisualConsumption;
        exportContractStockMaterialForSite.Minimum = globalStockConstraint.VisualMinimum;
        exportContractStockMaterialForSite.Maximum = globalStockConstraint.VisualMaximum;
        exportContractStockMaterialForSite.CostUnit = globalStockConstraint.VisualCostUnit;
        exportContractStockMaterialForSite.CostFrom = globalStockConstraint.VisualCostFrom;
        exportContractStockMaterialForSite.CostTill = globalStockConstraint.VisualCostTill;
        // Unlike the consumption mapper, no market check applies here: exportPrices alone decides
        // whether the price bands are written.
        if (exportPrices)
        {
            exportContractStockMaterialForSite.LowerPrice = globalStockConstraint.VisualLowerPrice;
            exportContractStockMaterialForSite.UpperPrice = globalStockConstraint.VisualUpperPrice;
        }

        return exportContractStockMaterialForSite;
    }
}
