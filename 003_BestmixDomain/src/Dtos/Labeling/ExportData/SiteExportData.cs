/*
 * Builds label export data for a site, handling id, code and descriptions as for customer
 * templates and copying the site's contact and address fields unchanged. Descriptions become
 * LabelLocaleValues via printSettings.CreateMultiLanguage. They are also listed per language,
 * keeping only languages whose ids are in printSettings.GetLanguageIds(). The parameterless
 * constructor leaves every property at its default.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Dtos.Labeling.ExportData;

public class SiteExportData : IMetaModelObject
{
    public SiteExportData() {}

    public SiteExportData(Site site, LabelPrintSettings printSettings)
    {
        Id = site.Id;
        Code = site.Code;
        ExtendedDescription = printSettings.CreateMultiLanguage(site.ExtendedDescription);
        Description = printSettings.CreateMultiLanguage(site.Description);
        // Entries keep the site's order, and an entry whose language id is not printed is dropped.
        // For example, a site with texts in languages 1, 2 and 3, printed in 1 and 3, lists two
        // entries. Each kept entry needs its Language loaded to read the code.
        Descriptions = site.Description
            .Where(x => printSettings.GetLanguageIds().Contains(x.LanguageId))
            .Select(x => new ExportDataDescription
            {
                Id = x.LanguageId,
                LanguageCode = x.Language.Code,
                Description = x.Text
            })
            .ToList();
        // Built the same way from ExtendedDescription and filtered against the same language ids.
        ExtendedDescriptions = site.ExtendedDescription
            .Where(x => printSettings.GetLanguageIds().Contains(x.LanguageId))
            .Select(x => new ExportDataDescription
            {
                Id = x.LanguageId,
                LanguageCode = x.Language.Code,
                Description = x.Text
            })
            .ToList();
        // Address takes the combined FullAddress, while Address1 to Address4 keep the separate
        // lines.
        Address = site.FullAddress;
        Address1 = site.Address1;
        Address2 = site.Address2;
        Address3 = site.Address3;
        Address4 = site.Address4;
        City = site.City;
        Country = site.Country;
        Email = site.Email;
        MobilePhoneNumber = site.MobilePhoneNumber;
        PhoneNumber = site.PhoneNumber;
        RepresentativeEmail = site.RepresentativeEmail;
        RepresentativeName = site.RepresentativeName;
        RepresentativePhoneNumber = site.RepresentativePhoneNumber;
        State = site.State;
        Website = site.Website;
        ZipCode = site.ZipCode;
    }

    public int Id { get; set; }
    public string Code { get; set; }
    public LabelLocaleValues Description { get; set; }
    /// <summary>
    /// Each item's Id is a language id.
    /// </summary>
    public List<ExportDataDescription> Descriptions { get; set; }
    public LabelLocaleValues ExtendedDescription { get; set; }
    public List<ExportDataDescription> ExtendedDescriptions { get; set; }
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
