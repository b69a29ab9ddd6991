/*
 * Supplier contact contract made entirely of strings: four address lines, city, state, country,
 * zip code, phone numbers, email, website and representative details.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasSupplier
    {
        string Address1 { get; set; }

        string Address2 { get; set; }

        string Address3 { get; set; }

        string Address4 { get; set; }

        /// <summary>
        /// FullAddress is the only get-only member, so implementers produce its value themselves;
        /// it cannot be assigned through this contract the way the four address lines can.
        /// </summary>
        string FullAddress { get; }

        string City { get; set; }

        string State { get; set; }

        string Country { get; set; }

        string ZipCode { get; set; }

        string PhoneNumber { get; set; }

        string MobilePhoneNumber { get; set; }

        string Email { get; set; }

        string Website { get; set; }

        string RepresentativeName { get; set; }

        string RepresentativeEmail { get; set; }

        string RepresentativePhoneNumber { get; set; }
    }
}
