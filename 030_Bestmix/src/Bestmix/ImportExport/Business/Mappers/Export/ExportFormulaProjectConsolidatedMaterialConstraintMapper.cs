/*
 * Converts one consolidated material constraint, for a single site or for the global entry, into
 * its export form. The result holds a site code when the constraint belongs to a real site, plus
 * the visual consumption, minimum and maximum. ExportFormulaProjectConsolidatedMaterialMapper
 * calls it for the global entry and for each site.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.Dtos;

namespace Bestmix.ImportExport.Business.Mappers.Export;

public static class ExportFormulaProjectConsolidatedMaterialConstraintMapper
{
    public static async Task<ImportExportFormulaProjectConsolidatedMaterialForSite?> Map(
        FormulaProjectConsolidatedMaterialConstraint consolidatedMaterialConstraint, Configuration configuration, ExportHelper exportHelper, Func<CodeInfo, bool> isValidAndLog)
    {
        var exportConsolidatedMaterialForSite = new ImportExportFormulaProjectConsolidatedMaterialForSite();

        // A SiteId of -1 marks the global entry, which gets no site code. For any other site, a
        // failed SetCode returns null and no figures are copied.
        if (consolidatedMaterialConstraint.SiteId != -1)
        {
            if (!await exportHelper.SetCode<ListSite>(code => exportConsolidatedMaterialForSite.SiteCode = code,
                    consolidatedMaterialConstraint.SiteId, isValidAndLog, configuration.Settings))
                return null;
        }

        exportConsolidatedMaterialForSite.Consumption = consolidatedMaterialConstraint.VisualConsumption;
        exportConsolidatedMaterialForSite.Minimum = consolidatedMaterialConstraint.VisualMinimum;
        exportConsolidatedMaterialForSite.Maximum = consolidatedMaterialConstraint.VisualMaximum;

        return exportConsolidatedMaterialForSite;
    }
}
