/*
 * Carries the result of the CalveTix input-data lookup back to the caller: the CalveTix data,
 * customer-level and site-level ingredient origins, and the full origin set. The constructor
 * stores each reference as given, and all four properties are get-only, so none can be reassigned
 * afterwards.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Dtos.CalveTix;

namespace Bestmix.Domain.FunctionArguments.CalveTix;

public sealed class GetCalveTixInputDataResult : CustomFunctionArgument
{
    public GetCalveTixInputDataResult(CalveTixData calveTixData, 
        List<IngredientCustomerOrigin> customerOrigins, 
                List<IngredientSiteOrigin> siteOrigins,
                    IEnumerable<Origin> allOrigins)
    {
        CalveTixData = calveTixData;
        CustomerOrigins = customerOrigins;
        SiteOrigins = siteOrigins;
        AllOrigins = allOrigins;
    }
    
    public CalveTixData CalveTixData { get;  }
    public List<IngredientCustomerOrigin> CustomerOrigins { get; }    
    public List<IngredientSiteOrigin> SiteOrigins { get; }
    /// <summary>
    /// Typed as IEnumerable, so a deferred query passed in runs again on each enumeration.
    /// </summary>
    public IEnumerable<Origin> AllOrigins { get; }
}
