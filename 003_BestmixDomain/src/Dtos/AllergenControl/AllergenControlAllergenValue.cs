/*
 * Carries one allergen's values. Presence and cross-contamination are strings; the display,
 * contribution and cross-contamination maximum figures are nullable doubles that may stay unset.
 */
namespace Bestmix.Domain.Dtos.AllergenControl
{
    public class AllergenControlAllergenValue
    {
        public int AllergenId  { get; set; }
        public string Present  { get; set; }
        public string CrossContamination  { get; set; }
        public double? DisplayValue  { get; set; }
        public double? DisplayMaxCcValue  { get; set; }
        public double? DisplayValueContributionAbsolute  { get; set; }
        public double? ValueContributionPercentage  { get; set; }
        public double? DisplayMaxCcValueContributionAbsolute  { get; set; }
        public double? MaxCcValueContributionPercentage  { get; set; }
    }
}
