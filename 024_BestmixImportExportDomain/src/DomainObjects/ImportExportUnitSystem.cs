/*
 * Unit system record with descriptions, audit fields, the composition unit and the analysis weight
 * base. It also holds lists of parameter decimals and nutrient display formatters.
 */
using System;
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportUnitSystem : IImportExport, IHasImportExportAuditFields
{
	[JsonProperty(Required = Required.Always)]
	public string UnitSystemCode { get; set; }
	public string FolderCode { get; set; }
	public List<ImportExportTranslation> Description { get; set; }
	public List<ImportExportTranslation> DescriptionExtended { get; set; }
	public string CreatedBy { get; set; }
	public DateTime? CreatedOn { get; set; }
	public string ModifiedBy { get; set; }
	public DateTime? ModifiedOn { get; set; }
	/// <summary>
	/// This is required like the unit system code, so Newtonsoft fails if either is missing or
	/// null.
	/// </summary>
	[JsonProperty(Required = Required.Always)]
	public string CompositionUnitCode { get; set; }
	public string WeightBaseForAnalysisUnitCode { get; set; }
	public List<ImportExportParameterDecimalsValue> ParameterDecimalsValues { get; set; }
	public List<ImportExportNutrientDisplayFormatter> NutrientDisplayFormatters { get; set; }
}
