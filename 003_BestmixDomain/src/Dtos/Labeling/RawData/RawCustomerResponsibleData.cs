/*
 * Converts the data of a customer's responsible party between its raw form and
 * ResponsibleExportData in both directions. It copies the address and contact fields plus Name,
 * LoginName and Organisation, and this record carries no code or description. Either direction
 * returns a new default-filled object when handed null. RawCustomerData relies on this, so its
 * ResponsibleData and Responsible members are never null for a non-null customer.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Dtos.Labeling.ExportData;

namespace Bestmix.Domain.Dtos.Labeling.RawData
{
    public class RawCustomerResponsibleData
    {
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
        public string Name { get; set; }
        public string LoginName { get; set; }
        public string Organisation { get; set; }

        /// <summary>
        /// Called from RawCustomerData.MapFromLabelData with the customer's Responsible member. A
        /// null Responsible produces an object with Id 0 and all strings null.
        /// </summary>
        public static RawCustomerResponsibleData MapFromLabelData(ResponsibleExportData labelData)
        {
            RawCustomerResponsibleData rawData = new RawCustomerResponsibleData();
            if (labelData == null)
            {
                return rawData;
            }
            rawData.Id = labelData.Id;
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
            // Name, LoginName and Organisation exist on this record only, not on the customer
            // record.
            rawData.Name = labelData.Name;
            rawData.LoginName = labelData.LoginName;
            rawData.Organisation = labelData.Organisation;
            return rawData;
        }

        /// <summary>
        /// Called from RawCustomerData.MapToLabelData. Its field list must stay the exact mirror of
        /// MapFromLabelData so that a round trip returns the same values.
        /// </summary>
        public static ResponsibleExportData MapToLabelData(RawCustomerResponsibleData rawData)
        {
            ResponsibleExportData labelData = new ResponsibleExportData();
            if (rawData == null)
            {
                return labelData;
            }
            labelData.Id = rawData.Id;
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
            labelData.Name = rawData.Name;
            labelData.LoginName = rawData.LoginName;
            labelData.Organisation = rawData.Organisation;
            return labelData;
        }
    }
}
