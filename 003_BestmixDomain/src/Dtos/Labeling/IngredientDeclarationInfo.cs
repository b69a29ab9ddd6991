/*
 * Accumulates an ingredient's total amount and rehydration factor, with amount and dry matter
 * tracked per site in a dictionary keyed by site id.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Labeling
{
    public class IngredientDeclarationInfo
    {
        /// <summary>
        /// The total and the dictionary start at zero and empty rather than null, so callers can
        /// add to them directly. RehydrationFactor starts null.
        /// </summary>
        public IngredientDeclarationInfo()
        {
            IngredientAmountTotal = 0.0;
            IngredientInfoBySiteId = new Dictionary<int, InfoPerSite>();
        }
        public double? IngredientAmountTotal { get; set; }
        public double? RehydrationFactor { get; set; }
        public Dictionary<int, InfoPerSite> IngredientInfoBySiteId { get; set; }
        public class InfoPerSite
        {
            public InfoPerSite()
            {
                // Both per-site values start at 0.0 so they can be summed without a null check.
                IngredientAmountOnSite = 0.0;
                DryMatterValue = 0.0;
            }
            public double? IngredientAmountOnSite { get; set; }
            public double? DryMatterValue { get; set; }
        }
    }
}
