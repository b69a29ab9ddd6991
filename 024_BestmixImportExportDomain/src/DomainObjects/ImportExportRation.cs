/*
 * Ration record that extends the formula type. It adds ration identity, status, optimization
 * target, feeding sheet range, total balance limits and dimensions.
 */
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportRation : ImportExportFormula
{
    [JsonProperty(Required = Required.Always)]
    public string RationCode { get; set; }

    public string RationTemplateCode { get; set; }

    public string RationCustomerCode { get; set; }

	[JsonProperty(Required = Required.Always)]
	public string RationSiteCode { get; set; }

    /// <summary>
    /// This is a non-nullable int marked Required.Always, so input must supply a non-null version,
    /// unlike the nullable versions on other records.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public int RationVersion { get; set; }

    public string RationStatusCode { get; set; }

    public string OptimizationOnName { get; set; }

    public string FeedingSheetParameterCode { get; set; }

    /// <summary>
    /// The start, end and step of the feeding sheet parameter range are all nullable.
    /// </summary>
    public double? FeedingSheetFrom { get; set; }

    public double? FeedingSheetTill { get; set; }

    public double? FeedingSheetStep { get; set; }

    public string FeedingSheetParameterUnitCode { get; set; }

    public double? TotalBalancedMinimum { get; set; }

    public double? TotalBalancedMaximum { get; set; }

    public string TotalBalancedConstraintTypeName { get; set; }

    public List<ImportExportRationDimension> Dimensions { get; set; }
}
