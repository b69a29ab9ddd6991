/*
 * Holds one nutrient's analysis line in a multiblend recipe. It carries the nutrient's value,
 * whether it is used, minimum and maximum, and cost figures. It also carries a target with lower
 * and upper limits and a swing minimum and maximum. NutrientCode and UnitCode are required on
 * read, while every numeric field is nullable.
 */
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos
{
    public class ImportExportRecipeMultiblendAnalysisValue
    {
        [JsonProperty(Required = Required.Always)]
        public string NutrientCode { get; set; }
        public string NutrientDescription { get; set; }
        [JsonProperty(Required = Required.Always)]
        public string UnitCode { get; set; }
        public string NutrientType { get; set; }
        public double? Value { get; set; }
        /// <summary>
        /// Nullable bool, so an unset flag stays distinct from false.
        /// </summary>
        public bool? Use { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public double? CostUnit { get; set; }
        public double? StdCostUnit { get; set; }
        public double? CostFrom { get; set; }
        public double? CostTill { get; set; }
        public double? Target { get; set; }
        public double? LowerLimit { get; set; }
        public double? UpperLimit { get; set; }
        public double? SwingMin { get; set; }
        public double? SwingMax { get; set; }
    }
}
