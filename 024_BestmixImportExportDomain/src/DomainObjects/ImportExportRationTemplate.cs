/*
 * Ration template that extends the formula template. Only the template code is required, and its
 * three bool flags default to false when the input omits them.
 */
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportRationTemplate : ImportExportFormulaTemplate
{
	[JsonProperty(Required = Required.Always)]
	public string RationTemplateCode { get; set; }
	public bool FormulateRationsAsConcentrates { get; set; }
	public bool UseProduct { get; set; }
	public bool ApplyFactor100ToComposition { get; set; }
	public string OptimizationOnName { get; set; }
	public string CompositionViewName { get; set; }
	public string AnalysisViewName { get; set; }
	public ImportExportRationTemplateSettings TemplateSettings { get; set; }
}
