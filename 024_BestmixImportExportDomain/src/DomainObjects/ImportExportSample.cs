/*
 * Sample record for import-export. It holds customer, ingredient, sampling and laboratory details,
 * a remark and a list of analysis values. Only the sample code is required; the dates are nullable
 * and stay null when absent.
 */
using System;
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportSample : IImportExport
{
	[JsonProperty(Required = Required.Always)] public string SampleCode { get; set; }
	public List<ImportExportTranslation> Description { get; set; }
	public List<ImportExportTranslation> DescriptionExtended { get; set; }
	public string FolderCode { get; set; }
	public string CustomerCode { get; set; }
	public string CustomerName { get; set; }
	public string IngredientCode { get; set; }
	public string IngredientName { get; set; }
	public string AdvisorEmail { get; set; }
	public DateTime? SamplingDate { get; set; }
	public string LabReference { get; set; }
	public DateTime? LabArrivalDate { get; set; }
	public DateTime? ReportDate { get; set; }
	public string Remark { get; set; }
	public string FarmId { get; set; }
	public string LabCode { get; set; }
	/// <summary>
	/// This uses the same value type as a production order's analysis list.
	/// </summary>
	public List<ImportExportAnalysisValue> Analysis { get; set; }
}
