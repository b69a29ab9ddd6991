/*
 * Builds a label-export snapshot of a customer. Descriptions are turned into LabelLocaleValues and
 * into per-language lists filtered to the print settings' languages. Address and contact fields
 * are copied as they are. Nested export records for the responsible user and the customer template
 * are attached when they are supplied. The template record is built with the same print settings,
 * so its texts use the same language selection as the customer's own.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Dtos.Labeling.ExportData;

public class CustomerExportData : IMetaModelObject
{
    public CustomerExportData() { }

    /// <summary>
    /// customer and printSettings are dereferenced directly and so must be non-null. user and
    /// template may be null.
    /// </summary>
    public CustomerExportData(Customer customer, LabelPrintSettings printSettings, DomainObjects.User user,
        CustomerTemplate template)
    {
        Id = customer.Id;
        Code = customer.Code;
        ExtendedDescription = printSettings.CreateMultiLanguage(customer.ExtendedDescription);
        Description = printSettings.CreateMultiLanguage(customer.Description);

        // The same language filter is applied to both description sets, so Descriptions and
        // ExtendedDescriptions cover the same languages. Each kept entry needs its Language loaded
        // for Language.Code.
        Descriptions = customer.Description.Where(x => printSettings.GetLanguageIds().Contains(x.LanguageId)).Select(x => new ExportDataDescription
        {
            Id = x.LanguageId,
            LanguageCode = x.Language.Code,
            Description = x.Text
        }).ToList();

        ExtendedDescriptions = customer.ExtendedDescription.Where(x => printSettings.GetLanguageIds().Contains(x.LanguageId)).Select(x => new ExportDataDescription
        {
            Id = x.LanguageId,
            LanguageCode = x.Language.Code,
            Description = x.Text
        }).ToList();

        // Address takes the customer's combined FullAddress, while Address1 to Address4 keep the
        // separate lines, so a label can use either form.
        Address = customer.FullAddress;
        Address1 = customer.Address1;
        Address2 = customer.Address2;
        Address3 = customer.Address3;
        Address4 = customer.Address4;
        City = customer.City;
        Country = customer.Country;
        Email = customer.Email;
        MobilePhoneNumber = customer.MobilePhoneNumber;
        PhoneNumber = customer.PhoneNumber;
        RepresentativeEmail = customer.RepresentativeEmail;
        RepresentativeName = customer.RepresentativeName;
        RepresentativePhoneNumber = customer.RepresentativePhoneNumber;
        State = customer.State;
        Website = customer.Website;
        ZipCode = customer.ZipCode;
        // A nested record is created only when user or template is non-null; otherwise the
        // property stays null.
        Responsible = user != null ? new ResponsibleExportData(user) : null;
        Template = template != null ? new CustomerTemplateExportData(template, printSettings) : null;
    }

    public int Id { get; set; }
    public string Code { get; set; }
    public LabelLocaleValues Description { get; set; }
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
    public ResponsibleExportData Responsible { get; set; }
    public CustomerTemplateExportData Template { get; set; }
}
