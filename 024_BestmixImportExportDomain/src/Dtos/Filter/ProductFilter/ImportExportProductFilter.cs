/*
 * Holds the root group of a product filter; deeper nesting happens through that group's switches.
 */
namespace Bestmix.ImportExport.Domain.Dtos.Filter.ProductFilter;

public class ImportExportProductFilter
{
    public ImportExportProductFilterGroup FilterGroup{ get; set; }
}
