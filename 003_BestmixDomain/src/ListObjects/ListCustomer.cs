/*
 * Holds the list-level view of a customer: address and contact strings, location and animal-group
 * collections, and ids for the responsible user, template, currency and price weight unit. Those
 * ids are resolved to list objects on each read. Negative ids mark system customers. For id -1,
 * Description, ReportCode and DescriptionOrNoDescription read as blank. For any negative id,
 * DisplayValue is blank and FilterDisplayValue shows the Code. Setters store through private
 * SetProperty overloads that skip equal values and otherwise notify the property and its
 * dependents. ResponsibleId and TemplateId notify SecurityKey first, because it is built from
 * both.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// Customer object.
    /// </summary>
    public sealed class ListCustomer : ListObjectWithCodeDescFolder<Customer>, IHasSupplier, IShareable, IPermissionNoneAllowed, ICanBeBlockedBySecurity, IHasResponsible
    {
        #region Properties

        /// <summary>
        /// Domain key of customer
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Combines FolderId, ResponsibleId and TemplateId, so the setters of the last two notify
        /// it before anything else.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, ResponsibleId, TemplateId);

        public override MultiLanguageTextDto Description
        {
            get
            {
                var description = base.Description;
                // Only id -1 is blanked here; other negative ids keep their base description.
                if (Id == -1) return new MultiLanguageTextDto("");
                return description;
            }
            // Compares against this getter's result, so for id -1 the new value is checked against
            // the blank text, not the stored one. On change it writes base.Description and passes
            // no notifications of its own.
            set => SetProperty(Description, value,
                () => base.Description = value);
        }

        /// <summary>
        /// Empty for id -1, otherwise the Code.
        /// </summary>
        [JsonIgnore]
        public string ReportCode => Id == -1 ? "" : Code;

        private BlobValueWithCodeDescCollection _locations;
        public BlobValueWithCodeDescCollection Locations
        {
            get => _locations;
            // Replacing the collection notifies Locations; edits inside the collection go through
            // no setter here.
            set => SetProperty(ref _locations, value);
        }

        private CustomerAnimalGroupsValueCollection _animalGroups;
        public CustomerAnimalGroupsValueCollection AnimalGroups
        {
            get => _animalGroups;
            // Like Locations, only replacing the whole collection raises a notification.
            set => SetProperty(ref _animalGroups, value);
        }

        private int _responsibleId;
        public int ResponsibleId
        {
            get => _responsibleId;
            // The afterChange notifies SecurityKey right after storing. Then come Responsible, the
            // explicit IHasResponsible.Responsible member under its fully qualified name so
            // bindings through the interface refresh, and finally ResponsibleId.
            set => SetProperty(ref _responsibleId, value,
                () => NotifyOfPropertyChange(nameof(SecurityKey)),
                name => NotifyOfPropertyChange(nameof(Responsible)),
                name => NotifyOfPropertyChange("Norrorel.Framework.DomainObjects.Common.IHasResponsible.Responsible"),
                name => NotifyOfPropertyChange(nameof(ResponsibleId)));
        }

        /// <summary>
        /// Resolved on each read from ResponsibleId.
        /// </summary>
        [JsonIgnore]
        public ListUser Responsible => GetListObject<ListUser>(ResponsibleId);

        [JsonIgnore]
        IUser IHasResponsible.Responsible => Responsible;

        private int? _templateId;
        public int? TemplateId
        {
            get => _templateId;
            // The afterChange notifies SecurityKey before CustomerTemplate and TemplateId; null is
            // a valid id here.
            set => SetProperty(ref _templateId, value,
                () => NotifyOfPropertyChange(nameof(SecurityKey)),
                name => NotifyOfPropertyChange(nameof(CustomerTemplate)),
                name => NotifyOfPropertyChange(nameof(TemplateId)));
        }

        [JsonIgnore]
        public ListCustomerTemplate CustomerTemplate => GetListObject<ListCustomerTemplate>(TemplateId);

        [JsonIgnore]
        public bool SystemCustomer => Id < 0;

        [JsonIgnore]
        public override string DisplayValue => SystemCustomer ? "" : base.DisplayValue;

        [JsonIgnore]
        public string FilterDisplayValue => SystemCustomer ? Code : base.DisplayValue;

        private string _address1;
        public string Address1
        {
            get => _address1;
            set => SetProperty(ref _address1, value);
        }

        private string _address2;
        public string Address2
        {
            get => _address2;
            set => SetProperty(ref _address2, value);
        }

        private string _address3;
        public string Address3
        {
            get => _address3;
            set => SetProperty(ref _address3, value);
        }

        private string _address4;
        public string Address4
        {
            get => _address4;
            set => SetProperty(ref _address4, value);
        }

        [JsonIgnore]
        public string FullAddress => SupplierHelper.FullAddress(this);

        private string _city;
        public string City
        {
            get => _city;
            set => SetProperty(ref _city, value);
        }

        private string _state;
        public string State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        private string _country;
        public string Country
        {
            get => _country;
            set => SetProperty(ref _country, value);
        }

        private string _zipCode;
        public string ZipCode
        {
            get => _zipCode;
            set => SetProperty(ref _zipCode, value);
        }

        private string _phoneNumber;
        public string PhoneNumber
        {
            get => _phoneNumber;
            set => SetProperty(ref _phoneNumber, value);
        }

        private string _mobilePhoneNumber;
        public string MobilePhoneNumber
        {
            get => _mobilePhoneNumber;
            set => SetProperty(ref _mobilePhoneNumber, value);
        }

        private string _email;
        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        private string _website;
        public string Website
        {
            get => _website;
            set => SetProperty(ref _website, value);
        }

        private string _representativeName;
        public string RepresentativeName
        {
            get => _representativeName;
            set => SetProperty(ref _representativeName, value);
        }

        private string _representativeEmail;
        public string RepresentativeEmail
        {
            get => _representativeEmail;
            set => SetProperty(ref _representativeEmail, value);
        }

        private string _representativePhoneNumber;
        public string RepresentativePhoneNumber
        {
            get => _representativePhoneNumber;
            set => SetProperty(ref _representativePhoneNumber, value);
        }

        private string _recognitionNumber;
        public string RecognitionNumber
        {
            get => _recognitionNumber;
            set => SetProperty(ref _recognitionNumber, value);
        }

        private int? _currencyId;
        public int? CurrencyId
        {
            get => _currencyId;
            // Currency is looked up from this id, so it is notified with it.
            set => SetProperty(ref _currencyId, value,
                name => NotifyOfPropertyChange(nameof(Currency)),
                name => NotifyOfPropertyChange(nameof(CurrencyId)));
        }

        [JsonIgnore]
        public ListUnit Currency => GetListObject<ListUnit>(CurrencyId);

        private int? _priceWeightUnitId;
        public int? PriceWeightUnitId
        {
            get => _priceWeightUnitId;
            // PriceWeightUnit is looked up from this id, so it is notified with it.
            set => SetProperty(ref _priceWeightUnitId, value,
                name => NotifyOfPropertyChange(nameof(PriceWeightUnit)),
                name => NotifyOfPropertyChange(nameof(PriceWeightUnitId)));
        }

        [JsonIgnore]
        public ListUnit PriceWeightUnit => GetListObject<ListUnit>(PriceWeightUnitId);

        private int? _siteIdForOverlayValues;
        public int? SiteIdForOverlayValues
        {
            get => _siteIdForOverlayValues;
            // Stored and notified as a plain nullable id, with nothing derived from it here.
            set => SetProperty(ref _siteIdForOverlayValues, value);
        }

        /// <summary>
        /// The conditional binds looser than ??, so id -1 gives "", and otherwise a null base value
        /// also becomes "".
        /// </summary>
        [JsonIgnore]
        public override string DescriptionOrNoDescription => Id == -1 ? "" : base.DescriptionOrNoDescription ?? "";

        /// <summary>
        /// Same value as DescriptionOrNoDescription.
        /// </summary>
        [JsonIgnore]
        public string ListViewDescription => DescriptionOrNoDescription;

        #endregion

        #region Property setters

        /// <summary>
        /// Stores the value and notifies the calling property, unless the value is unchanged.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value)) return;
            field = value;
            NotifyOfPropertyChange(propertyName);
        }

        /// <summary>
        /// Stores the value and runs the given notifications in order, unless the value is
        /// unchanged.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, params Action<string>[] notifications)
        {
            SetProperty(ref field, value, null, notifications);
        }

        /// <summary>
        /// Stores the value, runs afterChange, then the given notifications in order, unless the
        /// value is unchanged.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, Action afterChange, params Action<string>[] notifications)
        {
            if (Equals(field, value)) return;
            field = value;
            // Runs between storing and the notifications, which is how SecurityKey is notified
            // ahead of the named properties.
            afterChange?.Invoke();
            foreach (var notification in notifications)
            {
                notification(null);
            }
        }

        /// <summary>
        /// For a property stored elsewhere: runs the setter, then the given notifications, unless
        /// the value equals the current one.
        /// </summary>
        private void SetProperty<T>(T currentValue, T value, Action setter, params Action[] notifications)
        {
            if (Equals(currentValue, value)) return;
            // Delegates the actual store to the setter, used here by Description to write the base
            // property.
            setter();
            foreach (var notification in notifications)
            {
                notification();
            }
        }

        #endregion
    }
}
