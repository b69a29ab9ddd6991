/*
 * Carries a forecast list for import/export: its required code, an optional customer code,
 * translated descriptions and the list of forecast values, with no folder or audit fields.
 */
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportForecastList : IImportExport
{
    [JsonProperty(Required = Required.Always)]
    public string ForecastListCode { get; set; }
    public string ForecastListCustomerCode { get; set; }
    public List<ImportExportTranslation> Description { get; set; }
    public List<ImportExportTranslation> DescriptionExtended { get; set; }
    public List<ImportExportForecastValue> ForecastValues { get; set; }
}
