/*
 * Multiblend recipe project record for import-export. It holds project identity and audit fields,
 * forecast limits, and price totals and averages. It also holds a global dimension, per-dimension
 * data, and the units for weight, price and consumption. Only the project code is required when
 * Newtonsoft reads it.
 */
using System;
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportRecipeMultiblend : IImportExport, IHasImportExportAuditFields
{
	[JsonProperty(Required = Required.Always)]
	public string RecipeMultiblendProjectCode { get; set; }
	public string RecipeMultiblendProjectCustomerCode { get; set; }
	public string FolderCode { get; set; }
	public List<ImportExportTranslation> Description { get; set; }
	public List<ImportExportTranslation> DescriptionExtended { get; set; }
	public string CreatedBy { get; set; }
	public DateTime? CreatedOn { get; set; }
	public string ModifiedBy { get; set; }
	public DateTime? ModifiedOn { get; set; }
	public string RecipeProjectTemplateCode { get; set; }
    public string RecipeMultiblendProjectSiteCode { get; set; }
    public string DomainSubTypeName { get; set; }
    public string ProjectTypeName { get; set; }
    public string Memo { get; set; }
    public double? BatchWeight { get; set; }
    /// <summary>
    /// This is a plain bool, so it is false when the input omits it.
    /// </summary>
    public bool UseLocalIntegerRestrictions { get; set; }
    public double? MinimumForecast { get; set; }
    public string MinimumForecastAction { get; set; }
    /// <summary>
    /// The totals and averages come in singleblend, production and difference variants, all
    /// nullable. This type stores them and computes none.
    /// </summary>
    public double? TotalForecast { get; set; }
    public double? TotalPrice { get; set; }
    public double? TotalPriceSingleblend { get; set; }
    public double? TotalPriceDiffSingleblend { get; set; }
    public double? TotalPriceProduction { get; set; }
    public double? TotalPriceDiffProduction { get; set; }
    public double? AveragePrice { get; set; }
    public double? AveragePriceSingleblend { get; set; }
    public double? AveragePriceDiffSingleblend { get; set; }
    public double? AveragePriceProduction { get; set; }
    public double? AveragePriceDiffProduction { get; set; }
    /// <summary>
    /// GlobalDimension holds one dimension's data, and Dimensions holds a list of the same type.
    /// </summary>
    public ImportExportFormulaProjectDataForDimension GlobalDimension { get; set; }
    public List<ImportExportFormulaProjectDataForDimension> Dimensions { get; set; }
    public string WeightUnitCode { get; set; }
    public string PriceUnitCode { get; set; }
    public string PriceWeightUnitCode { get; set; }
    public string ConsumptionWeightUnitCode { get; set; }
}
