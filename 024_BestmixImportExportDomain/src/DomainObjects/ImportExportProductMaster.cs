/*
 * Product master record for import-export. It holds codes, batch weight, descriptions, parameter
 * values and links to a recipe, pricelist, animal type and product group.
 */
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportProductMaster : IImportExport
{
	/// <summary>
	/// Required.Always makes Newtonsoft reject input where this code or the site code is missing or
	/// null.
	/// </summary>
	[JsonProperty(Required = Required.Always)] public string ProductMasterCode { get; set; }
	/// <summary>
	/// This is nullable, so an absent weight stays null rather than zero.
	/// </summary>
	public double? BatchWeight { get; set; }
	[JsonProperty(Required = Required.Always)] public string ProductMasterSiteCode { get; set; }
	public string ProductTemplateCode { get; set; }
	public string FolderCode { get; set; }
	public List<ImportExportTranslation> Description { get; set; }
	public List<ImportExportTranslation> DescriptionExtended { get; set; }
	public List<ImportExportParameterValue> ParameterValues { get; set; }
	public string ProductMasterCustomerCode { get; set; }
	public string RecipeCode { get; set; }
	public string RecipeSiteCode { get; set; }
	public string RecipeCustomerCode { get; set; }
	public string AnimalTypeCode { get; set; }
	public string ProductGroupCode { get; set; }
	public string IngredientPricelistCode { get; set; }
	public string IngredientPricelistCustomerCode { get; set; }
	public string Memo { get; set; }
}
