/*
 * Swing deviation for one nutrient in a given unit and constraint type. NutrientCode and UnitCode
 * are required on read, both deviations are nullable, and Active defaults to false when missing.
 */
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos
{
    public class ImportExportSwingNutrientDeviations
    {
        [JsonProperty(Required = Required.Always)]
        public string NutrientCode { get; set; }
        public string NutrientDescription { get; set; }
        [JsonProperty(Required = Required.Always)]
        public string UnitCode { get; set; }
        public string ConstraintTypeName { get; set; }
        public double? LowerDeviation { get; set; }
        public double? UpperDeviation { get; set; }
        public string DeviationType { get; set; }
        public bool Active { get; set; }
    }
}
