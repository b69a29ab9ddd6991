/*
 * Ration project that extends the formula project with project codes, concentrate pricelist links
 * and its list of formulas. No property here is marked required.
 */
namespace Bestmix.ImportExport.Domain.DomainObjects;

using System.Collections.Generic;
using Bestmix.ImportExport.Domain.Dtos;

public class ImportExportRationProject : ImportExportFormulaProject
{
	public string RationProjectCode { get; set; }
	public string RationProjectCustomerCode { get; set; }
	public string RationProjectTemplateCode { get; set; }
	public string ConcentrateIngredientPricelistCode { get; set; }
	public string ConcentrateIngredientPricelistCustomerCode { get; set; }
	public List<ImportExportRationProjectFormula> Formulas { get; set; }
}
