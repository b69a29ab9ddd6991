/*
 * Static helpers for customer price overlays keyed by customer id, where key -1 holds the base
 * entry. AddMissingOverlays gives the base and each requested customer an entry, creating new ones
 * with only the customer id set. ApplyOverlayInheritance then copies the base BaseValue into
 * customers that have none, so it must run after the base entry exists.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;

namespace Bestmix.Business.Helpers.IngredientPricelistOverlays;

public class CustomerOverlayPricesCalculator
{
    /// <summary>
    /// Duplicate customer ids are harmless because each one is checked with ContainsKey before it
    /// is added.
    /// </summary>
    public static void AddMissingOverlays(Dictionary<int, CustomerPriceOverlayValue> overlaysByCustomerId, List<int> customerIds)
    {
        if (!overlaysByCustomerId.ContainsKey(-1))
        {
            overlaysByCustomerId.Add(-1, new CustomerPriceOverlayValue { CustomerId = -1 });
        }

        foreach (int customerId in customerIds)
        {
            if (!overlaysByCustomerId.ContainsKey(customerId))
            {
                overlaysByCustomerId.Add(customerId, new CustomerPriceOverlayValue { CustomerId = customerId });
            }
        }
    }

    public static void AddMissingOverlays(
        Dictionary<int, CustomerPriceOverlayValue> overlaysByCustomerId,
        int customerId)
    {
        if (!overlaysByCustomerId.ContainsKey(-1))
        {
            overlaysByCustomerId.Add(-1, new CustomerPriceOverlayValue { CustomerId = -1 });
        }

        if (!overlaysByCustomerId.ContainsKey(customerId))
        {
            overlaysByCustomerId.Add(customerId, new CustomerPriceOverlayValue { CustomerId = customerId });
        }
    }

    public static void ApplyOverlayInheritance(Dictionary<int, CustomerPriceOverlayValue> overlaysByCustomerId)
    {
        // Relies on the -1 entry that AddMissingOverlays guarantees.
        double? baseValue = overlaysByCustomerId.GetValueForKey(-1).BaseValue;
    
        // A customer with its own value keeps it. For example, with base 10, customer 5 holding
        // null becomes 10 with InheritedFromCustomerId -1, while customer 7 holding 12 stays 12.
        foreach (var overlay in overlaysByCustomerId.Where(kvp => kvp.Key != -1).ToList()) // Skip base
        {
            if (overlay.Value.BaseValue == null && baseValue != null)
            {
                overlay.Value.BaseValue = baseValue;
                overlay.Value.InheritedFromCustomerId = -1;
            }
        }
    }
}
