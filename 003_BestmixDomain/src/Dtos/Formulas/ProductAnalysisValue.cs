/*
 * Holds, for one nutrient id, nullable display values on five bases (absolute, product, dry
 * matter, reference nutrient, volume), each once as a plain value and once as a supply value, plus
 * a nullable SupplyFromEquation flag. Nothing is computed here; callers fill and read the
 * properties.
 */
namespace Bestmix.Domain.Dtos.Formulas
{
    /// <summary>
    /// Helper class used to find Value to display on Formula nutrient content tab.
    /// </summary>
    public class ProductAnalysisValue
    {
        public int NutrientId { get; set; }

        public double? DisplayValueAbsolute { get; set; }
        public double? DisplayValueOnProduct { get; set; }
        public double? DisplayValueOnDryMatter { get; set; }
        public double? DisplayValueOnReferenceNutrient { get; set; }
        public double? DisplayValueOnVolume { get; set; }
        public double? DisplaySupplyValueAbsolute { get; set; }
        public double? DisplaySupplyValueOnProduct { get; set; }
        public double? DisplaySupplyValueOnDryMatter { get; set; }
        public double? DisplaySupplyValueOnReferenceNutrient { get; set; }
        public double? DisplaySupplyValueOnVolume { get; set; }
        public bool? SupplyFromEquation { get; set; }
    }
}
