/*
 * Contract for an object with a unit and customer that exposes a read-only material price list id
 * and its price values.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasMaterialPrices : IHasUnit, IHasCustomer, IHasCustomerId
    {
        int MaterialPriceListId { get; } 

        MaterialPriceValueCollection MaterialPriceValues { get; set; }
    }
}
