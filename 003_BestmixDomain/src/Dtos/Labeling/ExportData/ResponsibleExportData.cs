/*
 * Copies a user's identity and contact details into a flat object for label export. The
 * constructor reads each value once, so later changes to the user are not reflected here. The
 * parameterless constructor leaves every property at its default.
 */
namespace Bestmix.Domain.Dtos.Labeling.ExportData;

using Bestmix.Domain.DomainObjects;

public class ResponsibleExportData
{
    public ResponsibleExportData() { }
    
    /// <summary>
    /// Requires a non-null user, since every property is read directly from it.
    /// </summary>
    public ResponsibleExportData(User user)
    {
        Name = user.Name;
        // The login name comes from the user's Code.
        LoginName = user.Code;
        Organisation = user.Organisation;
        Id = user.Id;
        // Address takes the user's combined FullAddress, while Address1 to Address4 keep the
        // separate lines.
        Address = user.FullAddress;
        Address1 = user.Address1;
        Address2 = user.Address2;
        Address3 = user.Address3;
        Address4 = user.Address4;
        City = user.City;
        Country = user.Country;
        Email = user.Email;
        MobilePhoneNumber = user.MobilePhoneNumber;
        PhoneNumber = user.PhoneNumber;
        RepresentativeEmail = user.RepresentativeEmail;
        RepresentativeName = user.RepresentativeName;
        RepresentativePhoneNumber = user.RepresentativePhoneNumber;
        State = user.State;
        Website = user.Website;
        ZipCode = user.ZipCode;
    }
    
    public string Name { get; set; }
    public string LoginName { get; set; }
    public string Organisation { get; set; }
    public int Id { get; set; }
    public string Address { get; set; }
    public string Address1 { get; set; }
    public string Address2 { get; set; }
    public string Address3 { get; set; }
    public string Address4 { get; set; }
    public string City { get; set; }
    public string Country { get; set; }
    public string Email { get; set; }
    public string MobilePhoneNumber { get; set; }
    public string PhoneNumber { get; set; }
    public string RepresentativeEmail { get; set; }
    public string RepresentativeName { get; set; }
    public string RepresentativePhoneNumber { get; set; }
    public string State { get; set; }
    public string Website { get; set; }
    public string ZipCode { get; set; }
}
