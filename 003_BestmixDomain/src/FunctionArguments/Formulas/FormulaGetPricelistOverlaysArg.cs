/*
 * Carries three id lists (pricelists, sites and customers) for an overlay lookup. Each is
 * getter-only, set by the constructor and kept by reference, without null checks.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaGetPricelistOverlaysArg: CustomFunctionArgument
    {
        public FormulaGetPricelistOverlaysArg(List<int> priceListIds, List<int> siteIds, List<int> customerIds)
        {
            PriceListIds = priceListIds;
            SiteIds = siteIds;
            CustomerIds = customerIds;
        }

        public List<int> PriceListIds { get; }
        public List<int> SiteIds { get;  }
        public List<int> CustomerIds { get;  }
        
    }
}
