/*
 * Combines label print settings with a chosen product master and product, given by id, their
 * read-only list objects, and a settable list of possible versions.
 */
namespace Bestmix.Domain.Blobs.Labels;

public interface IPreviewSettings : ILabelPrintSettings, IHasLabelLanguages
{
    int ProductMasterId { get; set; }
    int ProductId { get; set; }
    ListObjects.ListProductMaster ProductMaster { get; }
    List<ListObjects.Formulas.ListProduct> PossibleVersions { get; set; }
    ListObjects.Formulas.ListProduct Product { get; }
}
