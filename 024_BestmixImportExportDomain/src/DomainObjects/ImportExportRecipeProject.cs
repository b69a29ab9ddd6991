/*
 * Recipe project that extends the formula project with its codes and formula list. Only the
 * project code is required.
 */
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportRecipeProject : ImportExportFormulaProject
{
    [JsonProperty(Required = Required.Always)]
    public string RecipeProjectCode { get; set; }

    public string RecipeProjectCustomerCode { get; set; }

    public string RecipeProjectTemplateCode { get; set; }

    public List<ImportExportRecipeProjectFormula> Formulas { get; set; }
}
