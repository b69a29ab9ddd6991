/*
 * Combines filter switches under one logical operator named by string.
 */
using System.Collections.Generic;

namespace Bestmix.ImportExport.Domain.Dtos.Filter.ProductFilter;

public class ImportExportProductFilterGroup
{
    public string FilterLogicalOperatorName{ get; set; }
    /// <summary>
    /// Starts as an empty list, so a group read from JSON without a Filters property has an empty
    /// list rather than a null one.
    /// </summary>
    public List<ImportExportProductFilterSwitch> Filters{ get; set; } = [];
}
