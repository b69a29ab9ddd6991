/*
 * Serializable product record. It extends the recipe base with product identity, a recipe link,
 * validity dates, and lists of nutrition, allergen, claim, library and tag data, plus GHS and
 * packaging objects. Newtonsoft attributes set the JSON shape: Key is left out of the output, and
 * product code and site code must be present on reading.
 */
using System;
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportProduct : ImportExportRecipeBase
{
	/// <summary>
	/// Nulls interpolate as empty text, so code P1 with no customer, site S1 and no version gives
	/// P1||S1|.
	/// </summary>
	[JsonIgnore] public override string Key => $"{ProductCode}|{ProductCustomerCode}|{ProductSiteCode}|{ProductVersion}";

	[JsonProperty(Required = Required.Always)] public string ProductCode { get; set; }
	public string ProductTemplateCode { get; set; }
	public string ProductCustomerCode { get; set; }

	[JsonProperty(Required = Required.Always)] public string ProductSiteCode { get; set; }
	public int? ProductVersion { get; set; }
	/// <summary>
	/// This is not nullable, so missing JSON leaves it at 0. The same holds for RecipeVersion.
	/// </summary>
	public int ProductId { get; set; }
	public string RecipeCode { get; set; }
	public string RecipeCustomerCode { get; set; }
	public string RecipeSiteCode { get; set; }
	public int RecipeVersion { get; set; }
	public string DimensionCode { get; set; }
	public List<ImportExportTranslation> VersionInformation { get; set; }
	public DateTime? ValidFrom { get; set; }
	public DateTime? ValidTill { get; set; }
	public string ProductStatusCode { get; set; }
	public string SentBy { get; set; }
	public DateTime? SentOn { get; set; }
	public List<ImportExportIngredientParameterValue> IngredientParameterValues { get; set; }
	public List<ImportExportConsolidatedCompositionValue> ConsolidatedComposition { get; set; }
	public List<ImportExportAllergenValue> Allergens { get; set; }
	public List<ImportExportFormulaClaimValue> Claims { get; set; }
	public List<ImportExportLibrary> Libraries { get; set; }
	public List<ImportExportTag> Tags { get; set; }
	public ImportExportGHS GHS { get; set; }
	public ImportExportPackaging Packaging { get; set; }
}
