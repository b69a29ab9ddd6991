/*
 * Builds the per-site export record for a global consumption constraint from any object that
 * carries consumption, limits, site and price bands. The generic constraint lets one method serve
 * several constraint types. A site lookup runs first and can abort the mapping. After it, the
 * single price goes into one of two fields, and the visible values and the optional price bands
 * are copied.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.Dtos;

namespace Bestmix.ImportExport.Business.Mappers.Export;

public static class ExportFormulaProjectGlobalConsumptionConstraintMapper
{
    public static async Task<ImportExportFormulaProjectGlobalConsumptionConstraintForSite> Map<T>(T globalMaterialConstraint, double? price, bool isMarket, bool exportPrices,
        Configuration configuration, ExportHelper exportHelper, Func<CodeInfo, bool> isValidAndLog) where T : IHasConsumption, IHasUseMinMaxLowerUpperLimit, IHasSite,
        IHasVisualMinMax, IHasRestrictionSensitivity, IHasLowerUpperPrice
    {
        var exportConsumptionMaterialForSite = new ImportExportFormulaProjectGlobalConsumptionConstraintForSite();

        // A SiteId of -1 skips the lookup and leaves SiteCode unset. For any other id, a false
        // result from SetCode makes the method return null rather than a partly filled record, so
        // callers must handle null.
        if (globalMaterialConstraint.SiteId != -1)
        {
            if (!await exportHelper.SetCode<ListSite>(x => exportConsumptionMaterialForSite.SiteCode = x, globalMaterialConstraint.SiteId, isValidAndLog,
                configuration.Settings)) return null;
        }

        // The price lands in Price for market materials and in AveragePrice otherwise, leaving the
        // other field at its default.
        if (isMarket)
            exportConsumptionMaterialForSite.Price = price;
        else
            exportConsumptionMaterialForSite.AveragePrice = price;

        exportConsumptionMaterialForSite.Consumption = globalMaterialConstraint.VisualConsumption;
        exportConsumptionMaterialForSite.Minimum = globalMaterialConstraint.VisualMinimum;
        exportConsumptionMaterialForSite.Maximum = globalMaterialConstraint.VisualMaximum;
        exportConsumptionMaterialForSite.CostUnit = globalMaterialConstraint.VisualCostUnit;
        exportConsumptionMaterialForSite.CostFrom = globalMaterialConstraint.VisualCostFrom;
        exportConsumptionMaterialForSite.CostTill = globalMaterialConstraint.VisualCostTill;
        // Price bands are written only when the material is a market one and prices are exported;
        // if either flag is false, both bands keep their defaults.
        if (isMarket && exportPrices)
        {
            exportConsumptionMaterialForSite.LowerPrice = globalMaterialConstraint.VisualLowerPrice;
            exportConsumptionMaterialForSite.UpperPrice = globalMaterialConstraint.VisualUpperPrice;
        }

        return exportConsumptionMaterialForSite;
    }
}
