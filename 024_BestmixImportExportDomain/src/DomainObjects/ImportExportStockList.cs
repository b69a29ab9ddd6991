/*
 * Stock list record with a required code, an optional customer code, descriptions and a list of
 * stock list site values. Only the code is checked on input.
 */
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportStockList : IImportExport
{
	[JsonProperty(Required = Required.Always)] public string StockListCode { get; set; }
	public string StockListCustomerCode { get; set; }
	public List<ImportExportTranslation> Description { get; set; }
	public List<ImportExportTranslation> DescriptionExtended { get; set; }
	public List<ImportExportStocklistSiteValue> StocklistSiteValues { get; set; }
}
