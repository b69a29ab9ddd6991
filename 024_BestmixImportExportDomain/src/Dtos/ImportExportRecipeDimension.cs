/*
 * Extends the formula dimension with recipe-only lists: concentrate ratio constraints and swing
 * deviations for materials, nutrients and external constraints.
 */
using System.Collections.Generic;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportRecipeDimension : ImportExportFormulaDimension
{
    public List<ImportExportConcentrateRatioConstraint> ConcentrateRatioConstraints { get; set; }
    public List<ImportExportSwingMaterialDeviations> SwingMaterialDeviations { get; set; }
    public List<ImportExportSwingNutrientDeviations> SwingNutrientDeviations { get; set; }
    public List<ImportExportSwingExternalMaterialDeviations> SwingExternalMaterialDeviations { get; set; }
}
