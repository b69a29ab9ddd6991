/*
 * Groups nutrient conditions under one logical operator given by name, forming an analysis
 * filter's value.
 */
using System.Collections.Generic;

namespace Bestmix.ImportExport.Domain.Dtos.Filter;

public class ImportExportAnalysisFilterValue
{
    public string FilterLogicalOperatorName { get; set; }
    public List<ImportExportNutrientCondition> NutrientConditions { get; set; }
}
