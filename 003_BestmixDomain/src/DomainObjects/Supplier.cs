/*
 * Holds a supplier's contact record: four address lines, city, state, country, postal code, phone
 * numbers, e-mail, website, and a representative's name, e-mail and phone. Code, description and
 * folder come from the DomainObjectWithCodeDescFolder base. This type builds its domain key from
 * Code and its security key from FolderId. Every stored property follows the same pattern: an
 * ordinal comparison skips writes that change nothing, and otherwise the backing field is replaced
 * and a change notification naming only that property is raised. Besides the two keys, FullAddress
 * is the only computed value, and SupplierHelper produces it on each read rather than storing it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using System;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using Bestmix.Domain.TranslateTokens;


namespace Bestmix.Domain.DomainObjects
{
    public sealed class Supplier : DomainObjectWithCodeDescFolder, IHasSupplier
    {
        #region Properties
        /// <summary>
        /// The key depends only on Code. Newtonsoft's JsonIgnore leaves it out of serialized JSON,
        /// and it is recomputed on every read.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Depends only on FolderId, so moving the supplier to another folder changes this key.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        private string _address1;
        [DatabaseField][FieldToken(nameof(BestmixToken.Field_Address))]
        public string Address1
        {
            get { return _address1; }
            set
            {
                // The ordinal comparison is exact and case-sensitive. Changing "main st" to "Main
                // St" counts as a change and notifies. Writing null over null, or the same text
                // again, returns without notifying.
                if (string.Equals(_address1, value, StringComparison.Ordinal))
                    return;
                _address1 = value;
                NotifyOfPropertyChange(nameof(Address1));
            }
        }

        private string _address2;
        /// <summary>
        /// All four address lines share the same Field_Address token, so only the property name
        /// tells them apart.
        /// </summary>
        [DatabaseField][FieldToken(nameof(BestmixToken.Field_Address))]
        public string Address2
        {
            get { return _address2; }
            set
            {
                // Null and an empty string are not equal here, so clearing a line from null to ""
                // still raises a notification.
                if (string.Equals(_address2, value, StringComparison.Ordinal))
                    return;
                _address2 = value;
                NotifyOfPropertyChange(nameof(Address2));
            }
        }

        private string _address3;
        [DatabaseField][FieldToken(nameof(BestmixToken.Field_Address))]
        public string Address3
        {
            get { return _address3; }
            set
            {
                if (string.Equals(_address3, value, StringComparison.Ordinal))
                    return;
                _address3 = value;
                NotifyOfPropertyChange(nameof(Address3));
            }
        }

        private string _address4;
        [DatabaseField][FieldToken(nameof(BestmixToken.Field_Address))]
        public string Address4
        {
            get { return _address4; }
            set
            {
                if (string.Equals(_address4, value, StringComparison.Ordinal))
                    return;
                _address4 = value;
                NotifyOfPropertyChange(nameof(Address4));
            }
        }

        /// <summary>
        /// Computed from this supplier by SupplierHelper on every read and left out of JSON. The
        /// address setters above notify only their own property names, never FullAddress.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Address))]
        public string FullAddress => SupplierHelper.FullAddress(this);

        private string _city;
        /// <summary>
        /// City, State, Country and ZipCode each carry their own token, unlike the four address
        /// lines.
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_City))]
        public string City
        {
            get { return _city; }
            set
            {
                if (string.Equals(_city, value, StringComparison.Ordinal))
                    return;
                _city = value;
                NotifyOfPropertyChange(nameof(City));
            }
        }

        private string _state;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_State))]
        public string State
        {
            get { return _state; }
            set
            {
                if (string.Equals(_state, value, StringComparison.Ordinal))
                    return;
                _state = value;
                NotifyOfPropertyChange(nameof(State));
            }
        }

        private string _country;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Country))]
        public string Country
        {
            get { return _country; }
            set
            {
                if (string.Equals(_country, value, StringComparison.Ordinal))
                    return;
                _country = value;
                NotifyOfPropertyChange(nameof(Country));
            }
        }

        private string _zipCode;
        /// <summary>
        /// Kept as text rather than a number, so a value such as "01234" keeps its leading zero. It
        /// is compared ordinally like the others.
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ZipCode))]
        public string ZipCode
        {
            get { return _zipCode; }
            set
            {
                if (string.Equals(_zipCode, value, StringComparison.Ordinal))
                    return;
                _zipCode = value;
                NotifyOfPropertyChange(nameof(ZipCode));
            }
        }

        private string _phoneNumber;
        /// <summary>
        /// Phone, mobile, e-mail and website values are free text. The setters accept any string,
        /// including null, and apply only the no-change check.
        /// </summary>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_PhoneNumber))]
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                if (string.Equals(_phoneNumber, value, StringComparison.Ordinal))
                    return;
                _phoneNumber = value;
                NotifyOfPropertyChange(nameof(PhoneNumber));
            }
        }

        private string _mobilePhoneNumber;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_MobilePhoneNumber))]
        public string MobilePhoneNumber
        {
            get { return _mobilePhoneNumber; }
            set
            {
                if (string.Equals(_mobilePhoneNumber, value, StringComparison.Ordinal))
                    return;
                _mobilePhoneNumber = value;
                NotifyOfPropertyChange(nameof(MobilePhoneNumber));
            }
        }

        private string _email;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Email))]
        public string Email
        {
            get { return _email; }
            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal))
                    return;
                _email = value;
                NotifyOfPropertyChange(nameof(Email));
            }
        }

        private string _website;
        [DatabaseField][FieldToken(nameof(BestmixToken.Field_Website))]
        public string Website
        {
            get { return _website; }
            set
            {
                if (string.Equals(_website, value, StringComparison.Ordinal))
                    return;
                _website = value;
                NotifyOfPropertyChange(nameof(Website));
            }
        }

        private string _representativeName;
        /// <summary>
        /// The three representative properties are stored independently of the supplier's own phone
        /// and e-mail fields, each with its own token.
        /// </summary>
        [DatabaseField][FieldToken(nameof(BestmixToken.Field_RepresentativeName))]
        public string RepresentativeName
        {
            get { return _representativeName; }
            set
            {
                if (string.Equals(_representativeName, value, StringComparison.Ordinal))
                    return;
                _representativeName = value;
                NotifyOfPropertyChange(nameof(RepresentativeName));
            }
        }

        private string _representativeEmail;
        [DatabaseField][FieldToken(nameof(BestmixToken.Field_RepresentativeEmail))]
        public string RepresentativeEmail
        {
            get { return _representativeEmail; }
            set
            {
                if (string.Equals(_representativeEmail, value, StringComparison.Ordinal))
                    return;
                _representativeEmail = value;
                NotifyOfPropertyChange(nameof(RepresentativeEmail));
            }
        }

        private string _representativePhoneNumber;
        [DatabaseField][FieldToken(nameof(BestmixToken.Field_RepresentativePhoneNumber))]
        public string RepresentativePhoneNumber
        {
            get { return _representativePhoneNumber; }
            set
            {
                if (string.Equals(_representativePhoneNumber, value, StringComparison.Ordinal))
                    return;
                _representativePhoneNumber = value;
                // The notification is raised after the field is assigned, so a listener reading
                // RepresentativePhoneNumber inside its handler sees the new value.
                NotifyOfPropertyChange(nameof(RepresentativePhoneNumber));
            }
        }
        #endregion
    }
}
