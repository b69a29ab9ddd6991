/*
 * Carries a calculated ingredient price list with its customer, site and ingredient ids; customer
 * and site start at -1.
 */
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Calculation;

public class PriceListCalculationResult
{
    public IngredientPricelist PriceList { get; set; }
    public int CustomerId { get; set; } = -1;
    public int SiteId { get; set; } = -1;

    public HashSet<int> IngredientIds { get; set; } = new HashSet<int>();
}
