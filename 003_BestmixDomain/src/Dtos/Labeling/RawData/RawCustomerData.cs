/*
 * Converts customer data between its raw form and CustomerExportData in both directions, copying
 * identity, description, address and contact fields one to one. The nested template and
 * responsible records go through the matching mappers of RawCustomerTemplateData and
 * RawCustomerResponsibleData. Because of that, adding a field means changing the mapper pair in
 * each class involved. A null argument yields a new default-filled object instead of null.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Dtos.Labeling.ExportData;

namespace Bestmix.Domain.Dtos.Labeling.RawData
{
    public class RawCustomerData
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public LabelLocaleValues Description { get; set; }
        public LabelLocaleValues ExtendedDescription { get; set; }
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
        /// Named TemplateData here but Template on CustomerExportData; the mappers connect the two
        /// names, and likewise ResponsibleData and Responsible.
        /// </summary>
        public RawCustomerTemplateData TemplateData { get; set; }
        public RawCustomerResponsibleData ResponsibleData { get; set; }

        /// <summary>
        /// When labelData is not null, both nested members are always set, because the nested
        /// mappers return an empty object for a null source instead of null. Example: a customer
        /// whose Template is null gets a TemplateData with Id 0 and Code null, and mapping back
        /// yields a non-null Template with Id 0.
        /// </summary>
        public static RawCustomerData MapFromLabelData(CustomerExportData labelData)
        {
            RawCustomerData rawData = new RawCustomerData();
            if (labelData == null)
            {
                return rawData;
            }
            rawData.Id = labelData.Id;
            rawData.Code = labelData.Code;
            rawData.Description = labelData.Description;
            rawData.ExtendedDescription = labelData.ExtendedDescription;
            rawData.Address = labelData.Address;
            rawData.Address1 = labelData.Address1;
            rawData.Address2 = labelData.Address2;
            rawData.Address3 = labelData.Address3;
            rawData.Address4 = labelData.Address4;
            rawData.City = labelData.City;
            rawData.Country = labelData.Country;
            rawData.Email = labelData.Email;
            rawData.MobilePhoneNumber = labelData.MobilePhoneNumber;
            rawData.PhoneNumber = labelData.PhoneNumber;
            rawData.RepresentativeEmail = labelData.RepresentativeEmail;
            rawData.RepresentativeName = labelData.RepresentativeName;
            rawData.RepresentativePhoneNumber = labelData.RepresentativePhoneNumber;
            rawData.State = labelData.State;
            rawData.Website = labelData.Website;
            rawData.ZipCode = labelData.ZipCode;
            rawData.TemplateData = RawCustomerTemplateData.MapFromLabelData(labelData.Template);
            rawData.ResponsibleData = RawCustomerResponsibleData.MapFromLabelData(labelData.Responsible);
            return rawData;
        }

        /// <summary>
        /// Same field list as MapFromLabelData in the opposite direction. Keep both in step so a
        /// round trip loses no field.
        /// </summary>
        public static CustomerExportData MapToLabelData(RawCustomerData rawData)
        {
            CustomerExportData labelData = new CustomerExportData();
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
            labelData.RepresentativeEmail = rawData.RepresentativeEmail;
            labelData.RepresentativeName = rawData.RepresentativeName;
            labelData.RepresentativePhoneNumber = rawData.RepresentativePhoneNumber;
            labelData.State = rawData.State;
            labelData.Website = rawData.Website;
            labelData.ZipCode = rawData.ZipCode;
            labelData.Template = RawCustomerTemplateData.MapToLabelData(rawData.TemplateData);
            labelData.Responsible = RawCustomerResponsibleData.MapToLabelData(rawData.ResponsibleData);
            return labelData;
        }
    }
}
