/*
 * Recipe record that extends the recipe base. It adds recipe identity, status, product master
 * settings, production parameters, dimensions and swing deviation lists. Code and site code are
 * required on deserialization.
 */
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportRecipe : ImportExportRecipeBase
{
	/// <summary>
	/// A missing version counts as 1, so code R1 with no customer and site S1 gives R1||S1|1.
	/// </summary>
	[JsonIgnore] public override string Key => $"{RecipeCode}|{RecipeCustomerCode}|{RecipeSiteCode}|{RecipeVersion ?? 1}";

	[JsonProperty(Required = Required.Always)] public string RecipeCode { get; set; }
	public string RecipeTemplateCode { get; set; }
	public string RecipeCustomerCode { get; set; }

	[JsonProperty(Required = Required.Always)] public string RecipeSiteCode { get; set; }
	/// <summary>
	/// A null version stays null when serialized; only Key substitutes 1.
	/// </summary>
	public int? RecipeVersion { get; set; }
	public string RecipeStatusCode { get; set; }
	public string ProductMasterTemplateCode { get; set; }
	public string ProductMasterFolderCode { get; set; }
	public string ProductMasterConfigurationCode { get; set; }
	public string CompositionStateIncName { get; set; }
	public List<ImportExportRecipeProductionParameter> ProductionParameters { get; set; }
	public List<ImportExportRecipeDimension> Dimensions { get; set; }
	public List<ImportExportSwingMaterialDeviations> SwingMaterialDeviations { get; set; }
	public List<ImportExportSwingNutrientDeviations> SwingNutrientDeviations { get; set; }
	public List<ImportExportSwingExternalMaterialDeviations> SwingExternalMaterialDeviations { get; set; }
}
