/*
 * Mutable holder that groups a composition value with its ingredient, formula, weight and the
 * price inputs: whether the default price is selected, a base price and an overlay price.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class CompositionValueData
    {
        public CompositionValueWithCustomerSite CompositionValueWithCustomerSite { get; set; }

        public Ingredient Ingredient { get; set; }

        public Formula   Formula { get; set; }
        
        public double    Weight { get; set; }

        public bool      IsPriceDefaultSelected { get; set; }

        public double?   BasePrice { get; set; }

        public double?   OverlayPrice { get; set; }

        /// <summary>
        /// Starts at 1 rather than the default 0 when never assigned.
        /// </summary>
        public double    OverlayFactor { get; set; } = 1;

    }
}
