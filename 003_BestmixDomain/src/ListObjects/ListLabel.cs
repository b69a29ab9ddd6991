/*
 * A label is identified by the combination of code, site, customer, label definition, version,
 * language and product master. It is secured by folder, label definition, site and customer.
 * Customer, site, language, label definition and product master are looked up from their ids
 * whenever they are read. The CustomerId value also picks the customer permission version name,
 * which PermissionVersionName passes through unchanged. Each setter notifies the derived members
 * that read its field, and then the property itself.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    [Serializable]
    public class ListLabel : ListObjectWithCodeDescFolder<Label>, IHasSite, IHasCustomer, IHasVersion, IHasPermissionVersion
    {
        private int customerId;
        /// <summary>
        /// -1: general
        /// 0: empty
        /// else customer
        /// </summary>
        public int CustomerId
        {
            get
            {
                return customerId;
            }

            set
            {
                if (customerId == value) return;

                customerId = value;
                // CustomerId feeds the key, the security key, the display text, the customer
                // description and both permission version names, so all of them are notified here.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(CustomerDescription));
                NotifyOfPropertyChange(nameof(CustomerPermissionVersionName));
                NotifyOfPropertyChange(nameof(CustomerPermissionVersion));
                NotifyOfPropertyChange(nameof(PermissionVersionName));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }
        [JsonIgnore]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);
        [JsonIgnore]
        public string CustomerDescription => CustomerId != -1 ? Customer?.DescriptionOrNoDescription ?? "" : "";

        private int siteId;
        public int SiteId
        {
            get
            {
                return siteId;
            }

            set
            {
                if (siteId == value) return;

                siteId = value;
                // SiteId is part of the key, the security key and the display text, so each of
                // them is notified.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }
        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        private int version;
        public int Version
        {
            get
            {
                return version;
            }

            set
            {
                if (version == value) return;

                version = value;
                // Version appears in the key and the display text; DisplayVersion passes it
                // through as a nullable int.
                NotifyOfPropertyChange(nameof(DisplayVersion));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(Version));
            }
        }
        [JsonIgnore]
        public int? DisplayVersion => Version;

        private int laguageId;
        public int LanguageId
        {
            get
            {
                return laguageId;
            }

            set
            {
                if (laguageId == value) return;

                laguageId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Language));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(LanguageId));
            }
        }
        [JsonIgnore]
        public ListDataLanguage Language => GetListObject<ListDataLanguage>(LanguageId);

        private int labelDefinitionId;
        public int LabelDefinitionId
        {
            get
            {
                return labelDefinitionId;
            }

            set
            {
                if (labelDefinitionId == value) return;

                labelDefinitionId = value;
                // The label definition id is part of the key and the security key, and its
                // description is shown in DisplayValue.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(LabelDefinition));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(LabelDefinitionId));
            }
        }
        [JsonIgnore]
        public ListLabelDefinition LabelDefinition => GetListObject<ListLabelDefinition>(LabelDefinitionId);

        private int productId;
        public int ProductId
        {
            get
            {
                return productId;
            }

            set
            {
                if (productId == value) return;

                productId = value;
                // ProductId is in no key or derived value, so only its own notification is raised;
                // ProductMasterId, not ProductId, is part of DomainKey.
                NotifyOfPropertyChange(nameof(ProductId));
            }
        }

        private int productMasterId;
        public int ProductMasterId
        {
            get
            {
                return productMasterId;
            }

            set
            {
                if (productMasterId == value) return;

                productMasterId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ProductMaster));
                NotifyOfPropertyChange(nameof(ProductMasterId));
            }
        }
        [JsonIgnore]
        public ListProductMaster ProductMaster => GetListObject<ListProductMaster>(ProductMasterId);

        private int productVersion;
        public int ProductVersion
        {
            get
            {
                return productVersion;
            }

            set
            {
                if (productVersion == value) return;

                productVersion = value;
                // Like ProductId, ProductVersion stays out of the key, so labels that differ only
                // in this value share a DomainKey.
                NotifyOfPropertyChange(nameof(ProductVersion));
            }
        }

        private bool isActiveProductLabel;
        public bool IsActiveProductLabel
        {
            get
            {
                return isActiveProductLabel;
            }

            set
            {
                if (isActiveProductLabel == value) return;

                isActiveProductLabel = value;
                NotifyOfPropertyChange(nameof(IsActiveProductLabel));
            }
        }

        [JsonIgnore]
        [PermissionVersionProperty(0, typeof(HasCustomerPermissionVersion))]
        [AlwaysAvailableField]
        public string CustomerPermissionVersionName => CustomerId == 0 ? (string)null : (CustomerId == -1 ? HasCustomerPermissionVersion.General.Name : HasCustomerPermissionVersion.Customer.Name);
        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);
        [JsonIgnore]
        public string PermissionVersionName => CustomerPermissionVersionName;


        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, SiteId, CustomerId, LabelDefinitionId, Version, LanguageId, ProductMasterId);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, LabelDefinitionId, SiteId, CustomerId);
        [JsonIgnore]
        public override string DisplayValue => $"{Code} - {DescriptionOrNoDescription} - {NorrorelTranslateToken.Field_Version.TokenTranslatedValue} {Version}{(Site == null ? "" : " - " + BestmixToken.Field_Site.TokenTranslatedValue + " " + Site?.DescriptionOrNoDescription)}{(CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription)}{(LabelDefinition == null ? "" : " - " + LabelDefinition?.DescriptionOrNoDescription)}{(Language == null ? "" : " - " + Language?.DescriptionOrNoDescription)}";
    }
}
