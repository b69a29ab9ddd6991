/*
 * Outcome of sending products: the product-communication ids and the export results, each tagged
 * with its route.
 */
namespace Bestmix.ImportExport.Domain.ImportExportDtos;

public class SendProductsResult
{
    public List<int>? ProductCommunicationIds { get; set; }
    public List<ExportProductResult>? ExportResults { get; set; }
}
