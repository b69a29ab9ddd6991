/*
 * Immutable key pairing a customer id with a site id, with value equality so it can be compared
 * and used as a dictionary or set key. Newtonsoft.Json rebuilds it through the annotated
 * constructor, because the properties have no setters.
 */
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class CustomerWithSiteKey : IHasCustomerIdAndSiteId
    {
        [JsonConstructor]
        public CustomerWithSiteKey(int customerId, int siteId)
        {
            CustomerId = customerId;
            SiteId = siteId;
        }

        public int CustomerId { get; }
        public int SiteId { get; }

        protected bool Equals(CustomerWithSiteKey other)
        {
            return CustomerId == other.CustomerId && SiteId == other.SiteId;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so an instance of a derived type is never Equals
            // to a base instance, even with the same ids.
            if (obj.GetType() != GetType()) return false;
            return Equals((CustomerWithSiteKey) obj);
        }

        public static bool operator==(CustomerWithSiteKey a, CustomerWithSiteKey b)
        {
            // Null-propagation makes two null references equal and a null never equal to a
            // non-null key; unlike Equals, no type check is made here.
            return a?.CustomerId == b?.CustomerId && a?.SiteId == b?.SiteId;
        }

        public static bool operator!=(CustomerWithSiteKey a, CustomerWithSiteKey b)
        {
            return !(a == b);
        }
        
        public override int GetHashCode()
        {
            // The + binds tighter than ^, so this is (CustomerId + SiteId) ^ 11. For example, 3
            // and 4 give 7 ^ 11 = 12, and swapping the ids gives the same hash.
            return CustomerId.GetHashCode() + SiteId ^ 11;
        }
        public override string ToString()
        {
            return $"{CustomerId} SiteId:{SiteId}";
        }
    }
}
