/*
 * Swing deviation for one material, identified by a required code with optional description, site,
 * version and customer code. Lower and upper deviations are nullable, DeviationType is free text,
 * and Active defaults to false when missing.
 */
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos
{
    public class ImportExportSwingMaterialDeviations
    {
        [JsonProperty(Required = Required.Always)]
        public string MaterialCode { get; set; }
        public string MaterialDescription { get; set; }
        public string MaterialSiteCode { get; set; }
        public int? MaterialVersion { get; set; }
        public string MaterialCustomerCode { get; set; }
        public double? LowerDeviation { get; set; }
        public double? UpperDeviation { get; set; }
        public string DeviationType { get; set; }
        public bool Active { get; set; }
    }
}
