/*
 * Returns the Sustell data together with the ingredient customer origins and site origins. All
 * three are set once in the constructor and exposed read-only, though the lists themselves stay
 * mutable.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Sustell;
using Bestmix.Domain.DomainObjects.Ingredients;

namespace Bestmix.Domain.FunctionArguments.Sustell
{
    public class GetSustellInputDataResult : CustomFunctionArgument
    {
        public GetSustellInputDataResult(SustellData sustellData, List<IngredientCustomerOrigin> customerOrigins, List<IngredientSiteOrigin> siteOrigins)
        {
            SustellData = sustellData;
            CustomerOrigins = customerOrigins;
            SiteOrigins = siteOrigins;
        }

        public SustellData SustellData { get; }
        public List<IngredientCustomerOrigin> CustomerOrigins { get; }
        public List<IngredientSiteOrigin> SiteOrigins { get; }
    }
}
