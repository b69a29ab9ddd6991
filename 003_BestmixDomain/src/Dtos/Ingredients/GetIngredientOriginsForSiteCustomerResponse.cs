/*
 * Carries the customer-level and site-level ingredient origin lists back to a caller. The
 * parameterless constructor leaves both lists null until they are set. The other constructor
 * assigns the given lists directly.
 */
namespace Bestmix.Domain.Dtos.Ingredients;

using Bestmix.Domain.DomainObjects.Ingredients;
using System.Collections.Generic;

public class GetIngredientOriginsForSiteCustomerResponse
{
    public GetIngredientOriginsForSiteCustomerResponse() {}

    public GetIngredientOriginsForSiteCustomerResponse(List<IngredientCustomerOrigin> customerOrigins, List<IngredientSiteOrigin> siteOrigins)
    {
        CustomerOrigins = customerOrigins;
        SiteOrigins = siteOrigins;
    }
        
    public List<IngredientCustomerOrigin> CustomerOrigins { get; set; }
    public List<IngredientSiteOrigin> SiteOrigins { get; set; }
}
