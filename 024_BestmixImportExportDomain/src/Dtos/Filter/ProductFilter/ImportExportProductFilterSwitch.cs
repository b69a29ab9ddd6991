/*
 * One entry in a filter group, holding a nested group, an analysis filter or a parameter field
 * list filter; this type puts no limit on how many are set.
 */
using Bestmix.ImportExport.Domain.Dtos.Filter;

namespace Bestmix.ImportExport.Domain.Dtos.Filter.ProductFilter;

public class ImportExportProductFilterSwitch
{
    /// <summary>
    /// Makes the filter tree recursive, since a switch can hold a further group.
    /// </summary>
    public ImportExportProductFilterGroup FilterGroup { get; set; }
    public ImportExportFormulaAnalysisFilter AnalysisFilter { get; set; }
    public ImportExportParametersFieldListFilter ParametersFieldListFilter { get; set; }
}
