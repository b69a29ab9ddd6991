/*
 * A product included in a production order, with its own quantities, approval data and composition
 * lists. Quantity unit, product code and product site code are required when Newtonsoft reads it.
 */
using System;
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public sealed class ImportExportProductionOrderInclude : IHasImportExportProductionOrderComposition
{
    public string PONumber { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string QuantityUnitCode { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string ProductCode { get; set; }

    public string SiteCode { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string ProductSiteCode { get; set; }

    public List<ImportExportTranslation> ProductDescription { get; set; }

    public int? ProductVersion { get; set; }

    public double? ProductBatchWeight { get; set; }

    public string ApprovedBy { get; set; }

    public DateTime? ApprovedOn { get; set; }

    /// <summary>
    /// Only creation data is kept and there are no modification fields, so this type does not
    /// implement the audit interface.
    /// </summary>
    public string CreatedBy { get; set; }

    public DateTime? CreatedOn { get; set; }

    /// <summary>
    /// Level is free text, and BasalQuantity is nullable.
    /// </summary>
    public string Level { get; set; }

    public double? BasalQuantity { get; set; }

    public List<ImportExportProductionOrderCompositionValue> ProductionOrderComposition { get; set; }

    public List<ImportExportProductionOrderIncludeCompositionValue> ProductionOrderIncludeComposition { get; set; }
}
