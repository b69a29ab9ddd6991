/*
 * Shared base for recipes and products. It adds inclusion rates, evaporation settings, article and
 * save-as-ingredient codes, and ingredient list settings to the formula type.
 */
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.Dtos;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportRecipeBase : ImportExportFormula
{
	public double? InclusionRate { get; set; }
	public double? InclusionRateDM { get; set; }
	public double? Evaporation { get; set; }
	public double? EvaporationTill { get; set; }
	/// <summary>
	/// Unlike its neighbours this is not nullable, so absent input yields 0.
	/// </summary>
	public double EvaporationFactor { get; set; }
	public string EvaporationMethodName { get; set; }
	public string ArticleCode { get; set; }
	public string SaveAsIngredientCode { get; set; }
	public string SaveAsIngredientCustomerCode { get; set; }
	public List<ImportExportListIngredientsSettingValue> ListIngredientSettings { get; set; }
}
