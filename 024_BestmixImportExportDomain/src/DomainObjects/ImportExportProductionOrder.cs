/*
 * Production order record exchanged through import-export. It carries order and product identity,
 * planned quantities and batches, and reference nutrient settings. It also holds approval and
 * audit data and lists for composition, includes, analysis and lots. The four required properties
 * make Newtonsoft fail on input that lacks them; every other property may be absent and then keeps
 * its default.
 */
using System;
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

/// <summary>
/// Implementing the audit and composition interfaces lets code typed against those interfaces set
/// audit fields and read both composition lists.
/// </summary>
public sealed class ImportExportProductionOrder : IImportExport, IHasImportExportAuditFields,
	IHasImportExportProductionOrderComposition
{
	/// <summary>
	/// Deserialization throws if this code is missing or null. The same holds for the quantity
	/// unit, product code and product site code.
	/// </summary>
	[JsonProperty(Required = Required.Always)]
	public string ProductionOrderCode { get; set; }

	public string PONumber { get; set; }
	[JsonProperty(Required = Required.Always)] public string QuantityUnitCode { get; set; }
	[JsonProperty(Required = Required.Always)] public string ProductCode { get; set; }
	public List<ImportExportTranslation> ProductDescription { get; set; }
	public string FolderCode { get; set; }
	public string SiteCode { get; set; }
	public string DomainSubTypeName { get; set; }
	[JsonProperty(Required = Required.Always)] public string ProductSiteCode { get; set; }
	public string ProductCustomerCode { get; set; }
	public string TemplateCode { get; set; }
	public int? ProductVersion { get; set; }
	public double? ProductBatchWeight { get; set; }
	public string Memo { get; set; }
	public string ProductionLineCode { get; set; }
	public string IngredientPriceListCode { get; set; }
	public DateTime? ProductionDate { get; set; }
	public double? IngoingQuantity { get; set; }
	public double? NetQuantity { get; set; }
	public int? NumberOfBatches { get; set; }
	public string InternalReference { get; set; }
	public string OptimizationType { get; set; }
	public string ReferenceNutrientCode { get; set; }
	public string ReferenceNutrientUnitCode { get; set; }
	public double? ReferenceNutrientValue { get; set; }
	public string ApprovedBy { get; set; }
	public DateTime? ApprovedOn { get; set; }
	public int? Sequence { get; set; }
	/// <summary>
	/// These four properties satisfy the audit-fields interface.
	/// </summary>
	public string CreatedBy { get; set; }
	public DateTime? CreatedOn { get; set; }
	public string ModifiedBy { get; set; }
	public DateTime? ModifiedOn { get; set; }
	public List<ImportExportTranslation> Description { get; set; }
	public List<ImportExportTranslation> DescriptionExtended { get; set; }
	public List<ImportExportParameterValue> ParameterValues { get; set; }
	public List<ImportExportProductionOrderCompositionValue> ProductionOrderComposition { get; set; }
	public List<ImportExportProductionOrderIncludeCompositionValue> ProductionOrderIncludeComposition { get; set; }
	/// <summary>
	/// Each include carries its own composition lists, level and basal quantity.
	/// </summary>
	public List<ImportExportProductionOrderInclude> Includes { get; set; }
	public List<ImportExportAnalysisValue> ProductionOrderAnalysis { get; set; }
	public List<ImportExportLotAnalysis> LotAnalysis { get; set; }
}
