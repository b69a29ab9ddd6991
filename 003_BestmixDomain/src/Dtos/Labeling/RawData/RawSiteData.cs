/*
 * Holds a site's identity, descriptions, address and contact fields in stored raw form and copies
 * them to and from SiteExportData. The same mapper is used for both the product-side site and the
 * deviating site. Both directions copy the same twenty fields by name. A null input gives an empty
 * object rather than null, so callers always get a site object back.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Dtos.Labeling.RawData;

public class RawSiteData
{
    public int Id { get; set; }
    public string Code { get; set; }
    public LabelLocaleValues Description { get; set; }
    public LabelLocaleValues ExtendedDescription { get; set; }
    /// <summary>
    /// Address carries the combined address, while Address1 to Address4 keep the separate lines.
    /// Both forms are stored.
    /// </summary>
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

    /// <summary>
    /// A null site gives an empty raw object with Id 0 and every string and description null. This
    /// happens, for example, when the deviating data has no site of its own.
    /// </summary>
    public static RawSiteData MapFromLabelData(ExportData.SiteExportData labelData)
    {
        var rawSiteData = new RawSiteData();

        if (labelData == null)
        {
            return rawSiteData;
        }

        rawSiteData.Id = labelData.Id;
        rawSiteData.Code = labelData.Code;
        // Description and ExtendedDescription keep the same LabelLocaleValues instances as the
        // export data, with no copy made.
        rawSiteData.Description = labelData.Description;
        rawSiteData.ExtendedDescription = labelData.ExtendedDescription;

        rawSiteData.Address = labelData.Address;
        rawSiteData.Address1 = labelData.Address1;
        rawSiteData.Address2 = labelData.Address2;
        rawSiteData.Address3 = labelData.Address3;
        rawSiteData.Address4 = labelData.Address4;
        rawSiteData.City = labelData.City;
        rawSiteData.Country = labelData.Country;
        rawSiteData.Email = labelData.Email;
        rawSiteData.MobilePhoneNumber = labelData.MobilePhoneNumber;
        rawSiteData.PhoneNumber = labelData.PhoneNumber;
        rawSiteData.RepresentativeName = labelData.RepresentativeName;
        rawSiteData.RepresentativeEmail = labelData.RepresentativeEmail;
        rawSiteData.RepresentativePhoneNumber = labelData.RepresentativePhoneNumber;
        rawSiteData.State = labelData.State;
        rawSiteData.Website = labelData.Website;
        rawSiteData.ZipCode = labelData.ZipCode;

        return rawSiteData;
    }

    /// <summary>
    /// Exact inverse of MapFromLabelData. A null rawData gives a new SiteExportData with default
    /// values, so a restored label always has a non-null SiteData.
    /// </summary>
    public static ExportData.SiteExportData MapToLabelData(RawSiteData rawData)
    {
        var labelData = new Bestmix.Domain.Dtos.Labeling.ExportData.SiteExportData();
        if (rawData == null)
        {
            return labelData;
        }

        labelData.Id = rawData.Id;
        labelData.Code = rawData.Code;
        labelData.Description = rawData.Description;
        labelData.ExtendedDescription = rawData.ExtendedDescription;

        labelData.Address = rawData.Address;
        labelData.Address1 = rawData.Address1;
        labelData.Address2 = rawData.Address2;
        labelData.Address3 = rawData.Address3;
        labelData.Address4 = rawData.Address4;
        labelData.City = rawData.City;
        labelData.Country = rawData.Country;
        labelData.Email = rawData.Email;
        labelData.MobilePhoneNumber = rawData.MobilePhoneNumber;
        labelData.PhoneNumber = rawData.PhoneNumber;
        labelData.RepresentativeName = rawData.RepresentativeName;
        labelData.RepresentativeEmail = rawData.RepresentativeEmail;
        labelData.RepresentativePhoneNumber = rawData.RepresentativePhoneNumber;
        labelData.State = rawData.State;
        labelData.Website = rawData.Website;
        labelData.ZipCode = rawData.ZipCode;

        return labelData;
    }
}
