/*
 * Carries what a merged product export over one communication route needs: the file path, the
 * product and product-communication ids, the merged ImportExportProducts payload, and the format
 * options. ConfigurationSettings is rebuilt from the format properties on every read and is kept
 * out of JSON, so only the underlying properties travel when this object is serialized.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.ImportExport.Domain.ImportExportData;

public class MergedSendProductDispatchData
{
    public string? ExportFilePath { get; set; }
    public List<int> ProductCommunicationIds { get; set; } = [];
    public List<int> ProductIds { get; set; } = [];
    public int CommunicationRouteId { get; set; }
    public string? DataLanguageCode { get; set; }
    public ImportExportProducts? MergedSendProductData { get; set; }
    public string? CommunicationRouteCode { get; set; }
    public string? DelimiterName { get; set; }
    public string? DecimalSignName { get; set; }
    public string? ThousandSeparatorName { get; set; }
    public int? NumberOfDecimals { get; set; }
    public int? LanguageCrossReferenceTableId { get; set; }
    public string? FileLayoutName { get; set; }
    public string? CommunicationRouteDomainSubTypeName { get; set; }
    public bool OnlyExportWithReferences { get; set; }

    /// <summary>
    /// Each read returns a new instance, so changes made to it do not flow back into the properties
    /// here.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public ConfigurationSettings ConfigurationSettings => new()
    {
        ImportExportDelimiter = DelimiterName,
        ImportExportDecimalSign = DecimalSignName,
        ImportExportThousandSeparator = ThousandSeparatorName,
        NumberOfDecimals = NumberOfDecimals,
        DataLanguageCrossReferenceTableId = LanguageCrossReferenceTableId,
        OnlyImportExportWithReferences = OnlyExportWithReferences
    };

    public string? FileActionName { get; set; }
    public string? CommunicationRouteDisplayValue { get; set; }
}
