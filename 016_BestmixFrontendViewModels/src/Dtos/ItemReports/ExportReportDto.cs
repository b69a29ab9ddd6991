/*
 * Carries the result of a report export: the target path, the layout type name, the key of the
 * reported product and the stream with the content. ProcessProductReportKey identifies that
 * product by id, code, site, customer and version.
 */
namespace Bestmix.Frontend.ViewModels.Dtos.ItemReports;

public class ExportReportDto(string exportFilePath,
                             string exportFileLayoutTypeName,
                             ProcessProductReportKey processProductReportKey,
                             System.IO.MemoryStream memoryStream)
{
    /// <summary>
    /// These are initialised from the primary-constructor arguments but stay nullable and settable
    /// afterwards.
    /// </summary>
    public string? ExportFilePath { get; set; } = exportFilePath;
    public string? ExportFileLayoutTypeName { get; set; } = exportFileLayoutTypeName;
    public ProcessProductReportKey? ProcessProductReportKey { get; set; } = processProductReportKey;
    public System.IO.MemoryStream? MemoryStream { get; set; } = memoryStream;
}

public class ProcessProductReportKey
{
    public int    ProductId    { get; set; }
    public string ProductCode  { get; set; }
    public string SiteCode     { get; set; }
    public string CustomerCode { get; set; }
    public int    Version      { get; set; }
}
