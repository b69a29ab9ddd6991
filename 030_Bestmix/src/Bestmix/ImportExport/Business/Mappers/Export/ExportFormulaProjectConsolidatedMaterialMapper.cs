/*
 * Builds the export record of one consolidated material in a formula project from its constraints,
 * one per site. In multi-site mode, the constraint with SiteId -1 supplies the material code,
 * customer code, description and global site figures, and it must exist. In single-site mode those
 * fields stay unset. Each constraint with another site id is mapped into Sites by
 * ExportFormulaProjectConsolidatedMaterialConstraintMapper.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.Dtos;

namespace Bestmix.ImportExport.Business.Mappers.Export;

public static class ExportFormulaProjectConsolidatedMaterialMapper
{
    public static async Task<ImportExportFormulaProjectConsolidatedMaterial?> Map(string? projectCode, List<FormulaProjectConsolidatedMaterialConstraint> consolidatedMaterialConstraints,
        Configuration configuration, ExportHelper exportHelper, Func<CodeInfo, bool> isValidAndLog, Action<string?, string, NorrorelTranslateToken> log, bool isMultiSite)
    {
        var exportConsolidatedMaterial = new ImportExportFormulaProjectConsolidatedMaterial();

        if (isMultiSite)
        {
            // SingleOrDefault throws if more than one constraint has SiteId -1 and returns null
            // when none does.
            var consolidatedMaterialConstraintForGlobalSite = consolidatedMaterialConstraints.SingleOrDefault(x => x.SiteId == -1);

            if (consolidatedMaterialConstraintForGlobalSite is null)
            {
                // Without a global constraint, the error is logged against the project code under
                // "RecipeMultiblend" and the whole material is dropped.
                log(projectCode, "RecipeMultiblend", BestmixToken.ErrMsg_MaterialsNotInSyncWithGlobalConstraints);
                return null;
            }

            if (!await exportHelper.SetCodeAndCustomerCode<ListIngredient>(code => exportConsolidatedMaterial.MaterialCode = code,
                    customerCode => exportConsolidatedMaterial.MaterialCustomerCode = customerCode, consolidatedMaterialConstraintForGlobalSite.Id, isValidAndLog, configuration.Settings))
                return null;

            exportConsolidatedMaterial.MaterialDescription = consolidatedMaterialConstraintForGlobalSite.Material.DescriptionText;
            exportConsolidatedMaterial.GlobalSite = await ExportFormulaProjectConsolidatedMaterialConstraintMapper.Map(consolidatedMaterialConstraintForGlobalSite, configuration, exportHelper, isValidAndLog);
        }

        // Sites is always created, so it is empty rather than null when there are no site-specific
        // constraints.
        exportConsolidatedMaterial.Sites = [];

        // Sites are mapped one after another in list order, each awaited before the next. The
        // global entry is left out here because it is held in GlobalSite.
        foreach (var consolidatedMaterialConstraint in consolidatedMaterialConstraints.Where(x => x.SiteId != -1))
        {
            var exportConsolidatedMaterialForSite = await ExportFormulaProjectConsolidatedMaterialConstraintMapper.Map(consolidatedMaterialConstraint, configuration, exportHelper, isValidAndLog);
            exportConsolidatedMaterial.Sites.Add(exportConsolidatedMaterialForSite);
        }

        return exportConsolidatedMaterial;
    }
}
