/*
 * Holds one customer record: its code, address and contact strings, responsible user and template
 * ids, optional currency, price weight unit and overlay site ids, and several blob collections for
 * locations, animal groups, parameter values, production properties, own materials, livestock data
 * and discounts. Each setter returns early when the new value equals the stored one. Otherwise it
 * stores the value and raises change notifications for the property and for any computed property
 * read from it. Computed properties such as SecurityKey, DomainKey, the unit, site, user and
 * template lookups and the display values are recalculated on each read from the stored ids and
 * code. A negative Id marks a system customer, which changes how the display values are produced.
 */
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Blobs;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Security;

namespace Bestmix.Domain.DomainObjects
{
    using Norrorel.Framework.Core;
    using Bestmix.Domain.Blobs.Customer;
    using Bestmix.Domain.Helpers;
    using Bestmix.Domain.ListObjects;
    using Newtonsoft.Json;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;

    /// <summary>
    /// Part of the interfaces is implemented explicitly: IHasResponsible.Responsible returns the
    /// same ListUser lookup as the public Responsible property, typed as IUser.
    /// </summary>
    public sealed class Customer : DomainObjectWithCodeDescFolder, IHasSupplier, IHasResponsible, IHasParameterValues, IHasTemplate, IShareable
    {
        /// <summary>
        /// Backing field for Locations; like the other collection and blob fields below, it is
        /// first filled by the constructor through its property setter.
        /// </summary>
        private BlobValueWithCodeDescCollection locations;
        private CustomerAnimalGroupsValueCollection animalGroups;
        private ParameterValueCollection parameterValues;
        private CodedParameterValueListCollection locationsParameterValues;
        private CustomerAnimalGroupsParameterValuesCollection animalGroupsParameterValues;
        /// <summary>
        /// Both ids feed SecurityKey together with FolderId, so their setters raise SecurityKey;
        /// each stays 0 until assigned.
        /// </summary>
        private int responsibleId;
        private int templateId;
        private MaterialProductionPropertiesCollection materialProductionProperties;
        private string address1;
        private string address2;
        private string address3;
        private string address4;
        private string city;
        private string state;
        private string country;
        private string zipCode;
        private string phoneNumber;
        private string mobilePhoneNumber;
        private string email;
        private string website;
        private string representativeName;
        private string representativeEmail;
        private string representativePhoneNumber;
        private string recognitionNumber;
        /// <summary>
        /// Nullable ids that are null when no currency, price weight unit or overlay site is set;
        /// the matching lookup properties pass the nullable id straight to GetListObject.
        /// </summary>
        private int? currencyId;
        private int? priceWeightUnitId;
        private int? siteIdForOverlayValues;
        private EntityIdBlobCollection ownMaterials;
        private CustomerLiveStockData livestockData;
        /// <summary>
        /// The constructor does not create this list, so it stays null unless a value is assigned,
        /// for example when read from JSON under the SCTR name.
        /// </summary>
        private List<SharedCustomer> sharedCustomersToRemove;
        private MaterialDiscountsCollection materialDiscounts;

        /// <summary>
        /// Gives every persisted collection and the livestock data a fresh empty instance by going
        /// through the setters; each field is still null at that point, so Equals(null,
        /// newInstance) is false, and each setter stores the value and raises its notification.
        /// </summary>
        public Customer()
        {
            Locations = new BlobValueWithCodeDescCollection();
            AnimalGroups = new CustomerAnimalGroupsValueCollection();
            ParameterValues = new ParameterValueCollection();
            LocationsParameterValues = new CodedParameterValueListCollection();
            AnimalGroupsParameterValues = new CustomerAnimalGroupsParameterValuesCollection();
            MaterialProductionProperties = new MaterialProductionPropertiesCollection();
            // The own materials collection is constructed with BestmixDomainType.Ingredient, so
            // its entries are tied to that domain type from the start.
            OwnMaterials = new EntityIdBlobCollection(BestmixDomainType.Ingredient);
            LivestockData = new CustomerLiveStockData();
            MaterialDiscounts = new MaterialDiscountsCollection();
        }

        /// <summary>
        /// Hides the base Code but keeps its storage, so the setter can raise notifications for the
        /// values derived from Code; MaxLength caps it at 20 characters.
        /// </summary>
        [DomainKeyField(1)]
        [RequiredField]
        [MaxLength(20)]
        [DatabaseField]
        [OverviewField(1)]
        [LookupEditField(1)]
        [ListviewField(1)]
        [AlwaysAvailableField]
        [FieldToken("Field_Code")]
        public new string Code
        {
            get => base.Code;
            set
            {
                // Ordinal comparison, so a change in case alone, such as "abc" to "ABC", counts as
                // a change and is stored and notified.
                if (String.Equals(Code, value, StringComparison.Ordinal)) return;
                // The base value is written before the notifications, so listeners that read
                // ReportCode, DomainKey or FilterDisplayValue already see the new code.
                base.Code = value;
                NotifyOfPropertyChange(() => ReportCode);
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => FilterDisplayValue);
                NotifyOfPropertyChange(() => Code);
            }
        }

        /// <summary>
        /// Only Id -1 hides the code. Id -1 gives an empty string, and Id 7 with Code "C01" gives
        /// "C01". Another negative Id such as -2 still returns the code, even though SystemCustomer
        /// is true for it.
        /// </summary>
        [JsonIgnore]
        [AlwaysAvailableField]
        public string ReportCode => Id != -1 ? Code : "";

        /// <summary>
        /// Built from Code on each read, which is why the Code setter raises DomainKey.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Combines FolderId, ResponsibleId and TemplateId; the ResponsibleId and TemplateId
        /// setters raise it, so anything bound to the key refreshes when either id changes.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, ResponsibleId, TemplateId);

        [DatabaseField, RefMapId(44)]
        [AlwaysAvailableField]
        public BlobValueWithCodeDescCollection Locations
        {
            get => locations;
            set
            {
                // Uses object.Equals, which is reference equality unless the collection type
                // overrides Equals. Assigning the same instance back does nothing, while a
                // different instance is stored and notified.
                if (Equals(locations, value)) return;
                locations = value;
                NotifyOfPropertyChange(() => Locations);
            }
        }

        [DatabaseField, RefMapId(45)]
        [AlwaysAvailableField]
        public CustomerAnimalGroupsValueCollection AnimalGroups
        {
            get => animalGroups;
            set
            {
                if (Equals(animalGroups, value)) return;
                animalGroups = value;
                NotifyOfPropertyChange(() => AnimalGroups);
            }
        }

        [DatabaseField, RefMapId(16)]
        public ParameterValueCollection ParameterValues
        {
            get => parameterValues;
            set
            {
                if (Equals(parameterValues, value)) return;
                parameterValues = value;
                NotifyOfPropertyChange(() => ParameterValues);
            }
        }

        /// <summary>
        /// Constant true, so the parameter unit field is shown for every customer whatever its
        /// state.
        /// </summary>
        [JsonIgnore]
        public bool ShowParameterUnitField => true;

        [DatabaseField, RefMapId(46)]
        public CodedParameterValueListCollection LocationsParameterValues
        {
            get => locationsParameterValues;
            set
            {
                if (Equals(locationsParameterValues, value)) return;
                locationsParameterValues = value;
                NotifyOfPropertyChange(() => LocationsParameterValues);
            }
        }

        [DatabaseField, RefMapId(47)]
        public CustomerAnimalGroupsParameterValuesCollection AnimalGroupsParameterValues
        {
            get => animalGroupsParameterValues;
            set
            {
                if (Equals(animalGroupsParameterValues, value)) return;
                animalGroupsParameterValues = value;
                NotifyOfPropertyChange(() => AnimalGroupsParameterValues);
            }
        }

        /// <summary>
        /// Finds a location in Locations by its code through GetByDomainKey; the null-conditional
        /// returns null instead of throwing when Locations has been set to null.
        /// </summary>
        public BlobValueWithCodeDesc GetLocationByCode(string locationCode)
        {
            return Locations?.GetByDomainKey(locationCode);
        }

        /// <summary>
        /// Any negative Id counts, so both -1 and -2 are system customers, while 0 and positive ids
        /// are not.
        /// </summary>
        [JsonIgnore]
        public bool SystemCustomer => Id < 0;

        /// <summary>
        /// A system customer shows an empty display value; every other customer falls back to the
        /// base display value.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => SystemCustomer ? "" : base.DisplayValue;

        /// <summary>
        /// For filtering, a system customer shows its Code instead of the empty DisplayValue, so it
        /// stays identifiable. Others use base.DisplayValue, which for them matches DisplayValue.
        /// Because the system case reads Code, the Code setter raises this property.
        /// </summary>
        [JsonIgnore]
        public string FilterDisplayValue => SystemCustomer ? Code : base.DisplayValue;

        #region Customer settings

        /// <summary>
        /// Responsible 
        /// </summary>
        [DataMember]
        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Responsible")]
        public int ResponsibleId
        {
            get => responsibleId;
            set
            {
                // Plain int comparison, so assigning the same id again, for example 12 over 12,
                // raises nothing.
                if (responsibleId == value) return;
                responsibleId = value;
                // SecurityKey is raised first because it is built from this id, then both views of
                // the responsible user, then the id itself.
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => Responsible);
                // Raised by its qualified interface member name, the name under which the explicit
                // IHasResponsible.Responsible implementation is known, so bindings made through
                // the interface also refresh.
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjects.Common.IHasResponsible.Responsible");
                NotifyOfPropertyChange(() => ResponsibleId);
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Responsible")]
        [OverviewField(10, "Name")]
        public ListUser Responsible => GetListObject<ListUser>(ResponsibleId);

        [JsonIgnore]
        IUser IHasResponsible.Responsible => Responsible;
            
        /// <summary>
        /// Template Id
        /// </summary>
        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Template")]
        public int TemplateId
        {
            get => templateId;
            set
            {
                if (templateId == value) return;
                templateId = value;
                // Raises SecurityKey because TemplateId is one of its three inputs, then the
                // template lookup, then the id.
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => CustomerTemplate);
                NotifyOfPropertyChange(() => TemplateId);
            }
        }

        [JsonIgnore]
        [OverviewField(13, "DescriptionOrNoDescription")]
        [FieldToken("Field_Template")]
        public ListCustomerTemplate CustomerTemplate => GetListObject<ListCustomerTemplate>(TemplateId);


        #endregion

        [DatabaseField, RefMapId(48)]
        public MaterialProductionPropertiesCollection MaterialProductionProperties
        {
            get => materialProductionProperties;
            set
            {
                if (Equals(materialProductionProperties, value)) return;
                materialProductionProperties = value;
                NotifyOfPropertyChange(() => MaterialProductionProperties);
            }
        }

        [DatabaseField]
        [FieldToken("Field_Address")]
        [AlwaysAvailableField]
        public string Address1
        {
            get => address1;
            set
            {
                // Ordinal comparison, as for the other text fields: a change in case alone is
                // treated as a change.
                if (String.Equals(address1, value, StringComparison.Ordinal)) return;
                address1 = value;
                NotifyOfPropertyChange(() => Address1);
            }
        }

        /// <summary>
        /// Address Line 2
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_Address")]
        [AlwaysAvailableField]
        public string Address2
        {
            get => address2;
            set
            {
                if (String.Equals(address2, value, StringComparison.Ordinal)) return;
                address2 = value;
                NotifyOfPropertyChange(() => Address2);
            }
        }

        /// <summary>
        /// Address Line 3
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_Address")]
        [AlwaysAvailableField]
        public string Address3
        {
            get => address3;
            set
            {
                if (String.Equals(address3, value, StringComparison.Ordinal)) return;
                address3 = value;
                NotifyOfPropertyChange(() => Address3);
            }
        }

        /// <summary>
        /// Address Line 4
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_Address")]
        [AlwaysAvailableField]
        public string Address4
        {
            get => address4;
            set
            {
                if (String.Equals(address4, value, StringComparison.Ordinal)) return;
                address4 = value;
                NotifyOfPropertyChange(() => Address4);
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Address")]
        [AlwaysAvailableField]
        public string FullAddress => SupplierHelper.FullAddress(this);

        [DatabaseField]
        [FieldToken("Field_City")]
        [AlwaysAvailableField]
        public string City
        {
            get => city;
            set
            {
                if (String.Equals(city, value, StringComparison.Ordinal)) return;
                city = value;
                NotifyOfPropertyChange(() => City);
            }
        }

        [DatabaseField]
        [FieldToken("Field_State")]
        [AlwaysAvailableField]
        public string State
        {
            get => state;
            set
            {
                if (String.Equals(state, value, StringComparison.Ordinal)) return;
                state = value;
                NotifyOfPropertyChange(() => State);
            }
        }

        [DatabaseField]
        [FieldToken("Field_Country")]
        [AlwaysAvailableField]
        public string Country
        {
            get => country;
            set
            {
                if (String.Equals(country, value, StringComparison.Ordinal)) return;
                country = value;
                NotifyOfPropertyChange(() => Country);
            }
        }

        [DatabaseField]
        [FieldToken("Field_ZipCode")]
        [AlwaysAvailableField]
        public string ZipCode
        {
            get => zipCode;
            set
            {
                if (String.Equals(zipCode, value, StringComparison.Ordinal)) return;
                zipCode = value;
                NotifyOfPropertyChange(() => ZipCode);
            }
        }

        [DatabaseField]
        [FieldToken("Field_PhoneNumber")]
        [AlwaysAvailableField]
        public string PhoneNumber
        {
            get => phoneNumber;
            set
            {
                if (String.Equals(phoneNumber, value, StringComparison.Ordinal)) return;
                phoneNumber = value;
                NotifyOfPropertyChange(() => PhoneNumber);
            }
        }

        [DatabaseField]
        [FieldToken("Field_MobilePhoneNumber")]
        [AlwaysAvailableField]
        public string MobilePhoneNumber
        {
            get => mobilePhoneNumber;
            set
            {
                if (String.Equals(mobilePhoneNumber, value, StringComparison.Ordinal)) return;
                mobilePhoneNumber = value;
                NotifyOfPropertyChange(() => MobilePhoneNumber);
            }
        }

        [DatabaseField]
        [FieldToken("Field_Email")]
        [AlwaysAvailableField]
        public string Email
        {
            get => email;
            set
            {
                if (String.Equals(email, value, StringComparison.Ordinal)) return;
                email = value;
                NotifyOfPropertyChange(() => Email);
            }
        }

        [DatabaseField]
        [FieldToken("Field_Website")]
        [AlwaysAvailableField]
        public string Website
        {
            get => website;
            set
            {
                if (String.Equals(website, value, StringComparison.Ordinal)) return;
                website = value;
                NotifyOfPropertyChange(() => Website);
            }
        }

        [DatabaseField]
        [FieldToken("Field_RepresentativeName")]
        [AlwaysAvailableField]
        public string RepresentativeName
        {
            get => representativeName;
            set
            {
                if (String.Equals(representativeName, value, StringComparison.Ordinal)) return;
                representativeName = value;
                NotifyOfPropertyChange(() => RepresentativeName);
            }
        }

        [DatabaseField]
        [FieldToken("Field_RepresentativeEmail")]
        [AlwaysAvailableField]
        public string RepresentativeEmail
        {
            get => representativeEmail;
            set
            {
                if (String.Equals(representativeEmail, value, StringComparison.Ordinal)) return;
                representativeEmail = value;
                NotifyOfPropertyChange(() => RepresentativeEmail);
            }
        }

        [DatabaseField]
        [FieldToken("Field_RepresentativePhoneNumber")]
        [AlwaysAvailableField]
        public string RepresentativePhoneNumber
        {
            get => representativePhoneNumber;
            set
            {
                if (String.Equals(representativePhoneNumber, value, StringComparison.Ordinal)) return;
                representativePhoneNumber = value;
                NotifyOfPropertyChange(() => RepresentativePhoneNumber);
            }
        }

        /// <summary>
        /// Enhedsnummer
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_RecognitionNumber")]
        [AlwaysAvailableField]
        public string RecognitionNumber
        {
            get => recognitionNumber;
            set
            {
                if (String.Equals(recognitionNumber, value, StringComparison.Ordinal)) return;
                recognitionNumber = value;
                NotifyOfPropertyChange(() => RecognitionNumber);
            }
        }

        [DatabaseField]
        [FieldToken("Field_Currency")]
        public int? CurrencyId
        {
            get => currencyId;
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus a value as different.
                // So null to 3 stores the value and notifies, while null to null returns early.
                if (Nullable.Equals(currencyId, value)) return;
                currencyId = value;
                // Currency is computed from this id, so it is raised together with the id.
                NotifyOfPropertyChange(() => Currency);
                NotifyOfPropertyChange(() => CurrencyId);
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Currency")]
        public ListUnit Currency => GetListObject<ListUnit>(CurrencyId);

        [DatabaseField]
        [FieldToken("Field_PriceWeightUnit")]
        public int? PriceWeightUnitId
        {
            get => priceWeightUnitId;
            set
            {
                if (Nullable.Equals(priceWeightUnitId, value)) return;
                priceWeightUnitId = value;
                NotifyOfPropertyChange(() => PriceWeightUnit);
                NotifyOfPropertyChange(() => PriceWeightUnitId);
            }
        }

        [JsonIgnore]
        [FieldToken("Field_PriceWeightUnit")]
        public ListUnit PriceWeightUnit => GetListObject<ListUnit>(PriceWeightUnitId);

        [DatabaseField]
        [FieldToken("Field_SiteForOverlayValues")]
        [AlwaysAvailableField]
        public int? SiteIdForOverlayValues
        {
            get => siteIdForOverlayValues;
            set
            {
                if (Nullable.Equals(siteIdForOverlayValues, value)) return;
                siteIdForOverlayValues = value;
                NotifyOfPropertyChange(() => SiteForOverlayValues);
                NotifyOfPropertyChange(() => SiteIdForOverlayValues);
            }
        }

        [JsonIgnore]
        [FieldToken("Field_SiteForOverlayValues")]
        public ListSite SiteForOverlayValues => GetListObject<ListSite>(SiteIdForOverlayValues);

        [DatabaseField, RefMapId(49)]
        public EntityIdBlobCollection OwnMaterials
        {
            get => ownMaterials;
            set
            {
                if (Equals(ownMaterials, value)) return;
                ownMaterials = value;
                NotifyOfPropertyChange(() => OwnMaterials);
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Customer")]
        public string ListViewDescription => DescriptionOrNoDescription;

        [DatabaseField, RefMapId(50)]
        public CustomerLiveStockData LivestockData
        {
            get => livestockData;
            set
            {
                // LivestockData is a single blob object rather than a collection, but it uses the
                // same Equals guard and notification as the collection setters.
                if (Equals(livestockData, value)) return;
                livestockData = value;
                NotifyOfPropertyChange(() => LivestockData);
            }
        }

        /// <summary>
        /// Only used in the json so the client can remove newly removed share customer links as the client
        /// does not keep track of the deleted shared customers from the database (as they are not sent to the client)
        /// </summary>
        [JsonProperty("SCTR")]
        [DoNotSendToClient]
        public List<SharedCustomer> SharedCustomersToRemove
        {
            get => sharedCustomersToRemove;
            set
            {
                // List<T> equality is by reference, so replacing the list with a new one that
                // holds the same entries still stores it and notifies.
                if (Equals(sharedCustomersToRemove, value)) return;
                sharedCustomersToRemove = value;
                NotifyOfPropertyChange(() => SharedCustomersToRemove);
            }
        }

        [DatabaseField, RefMapId(214)]
        public MaterialDiscountsCollection MaterialDiscounts
        {
            get => materialDiscounts;
            set
            {
                // Same guard as the other collection setters; MaterialDiscounts starts as the
                // empty collection the constructor creates.
                if (Equals(materialDiscounts, value)) return;
                materialDiscounts = value;
                NotifyOfPropertyChange(() => MaterialDiscounts);
            }
        }

    }
}
