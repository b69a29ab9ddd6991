/*
 * Pairs a customer id with the site whose overlay values it uses.
 */
namespace Bestmix.Domain.Dtos.Customers
{
    public class CustomerOverlaySite
    {
        public int CustomerId { get; set; }

        public int SiteIdForOverlayValues { get; set; }
    }
}
