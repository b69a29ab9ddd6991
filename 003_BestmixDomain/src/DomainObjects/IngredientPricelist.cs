using Norrorel.Framework;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// An ingredient pricelist. This contains prices per unit, per customer.
    /// This might overlap with overlay prices.
    /// </summary>
    public sealed class IngredientPricelist : DomainObjectWithCodeDescFolder, IHasCustomer, IHasCustomerId, IHasIngredientPrices, IHasUnit, ICloneable, IHasPermissionVersion, IHasEquationCode, IParentDomainObject
    {
        /// <summary>
        /// Backing field for CustomerId. 0 means the customer is not yet known and -1 means a
        /// general pricelist, so both values steer the keys, texts and permission version below.
        /// </summary>
        private int _customerId;

        public IngredientPricelist()
        {
            // Start with an empty collection so the MarkChildDomainObjects methods can enumerate
            // without a null check on a new pricelist.
            IngredientPriceValues = new IngredientPriceValueCollection();
        }

        /// <summary>
        /// The key combines Code and CustomerId, so two pricelists may share a code when they
        /// belong to different customers or one is general.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, CustomerId);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, CustomerId);

        /// <summary>
        /// Gets the customer id for the pricelist. 0 if not yet known. -1 means general.
        /// </summary>
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [DomainKeyField(2)]
        [RequiredField]
        [ExcludeForPermissionVersion("General")]
        [AuthorizeValueForVersionExclude(-1, "General")]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        [DatabaseField]
        [AlwaysAvailableField]
        public int CustomerId
        {
            get { return _customerId; }
            set
            {
                // The guard stops repeated change notifications when the same value is set again.
                if (_customerId == value) return;
                _customerId = value;
                // Every member derived from CustomerId is notified, so bound views refresh keys,
                // texts and permission version together. A new member that reads CustomerId
                // belongs in this list.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => Customer);
                NotifyOfPropertyChange(() => CustomerForReport);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => EquationCode);
                NotifyOfPropertyChange(() => CustomerPermissionVersionName);
                NotifyOfPropertyChange(() => CustomerPermissionVersion);
                NotifyOfPropertyChange(() => PermissionVersionName);
                NotifyOfPropertyChange(() => CustomerId);
            }
        }

        /// <summary>
        /// Gets the customer object
        /// </summary>
        [JsonIgnore]
        [LookupEditField(11, "DescriptionOrNoDescription")]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        [OverviewField(11, "DescriptionOrNoDescription")]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

        /// <summary>
        /// Not serialized; rebuilt from Customer each time it is read.
        /// </summary>
        [JsonIgnore]
        [AlwaysAvailableField] 
        public ListCustomer CustomerForReport => DomainReportHelper.GetCustomerForReport(Customer);

        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Unit))]
        public int UnitId
        {
            get { return _unitId; }
            set
            {
                // Changing the unit also changes Unit and UnitDescription, which are notified
                // next.
                if (_unitId == value) return;
                _unitId = value;
                NotifyOfPropertyChange(() => Unit);
                NotifyOfPropertyChange(() => UnitDescription);
                NotifyOfPropertyChange(() => UnitId);
            }
        }

        /// <summary>
        /// Gets the unit object.
        /// </summary>
        [JsonIgnore]
        [OverviewField(12, "DescriptionOrNoDescription")]
        [LookupEditField(12, "DescriptionOrNoDescription")]
        [FieldToken(nameof(BestmixToken.Field_Currency))]
        [ReportProperty("Currency", ReportPropertyAttribute.ShowReportProperty.ForAllLib)]
        public ListUnit Unit => GetListObject<ListUnit>(UnitId);

        /// <summary>
        /// Reads Unit without a null check, so it assumes UnitId resolves to a list object.
        /// </summary>
        [JsonIgnore]
        public string UnitDescription => Unit.DescriptionOrNoDescription;

        private int _unitId;

        private IngredientPriceValueCollection _ingredientPriceValues;
        /// <summary>
        /// Gets the collection of <see cref="IngredientPriceValue"></see> objects for this pricelist.
        /// </summary>
        [DatabaseField]
        [RefMapIgnore]
        public IngredientPriceValueCollection IngredientPriceValues
        {
            get { return _ingredientPriceValues; }
            set
            {
                // Equals compares the collection references, so assigning the same instance raises
                // no notification.
                if (Equals(_ingredientPriceValues, value)) return;
                _ingredientPriceValues = value;
                NotifyOfPropertyChange(() => IngredientPriceValues);
            }
        }

        /// <summary>
        /// Display a generated string that should be descriptive enough to search for.
        /// This is *not* the field table which picklists may use.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue =>
            this.Code + " - " + this.DescriptionOrNoDescription +
            (CustomerId == -1
                ? ""
                : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);

        [JsonIgnore]
        public int IngredientPricelistId => Id;

        /// <summary>
        /// Clones this object.
        /// Important!!! This clone does not have an ID because it's new!
        /// </summary>
        /// <returns></returns>
        public IngredientPricelist Clone()
        {
            // The copy keeps Id unset, so saving it creates a new record instead of overwriting
            // this one.
            var priceList = new IngredientPricelist();
            CloneProperties(priceList);
            priceList.CustomerId = CustomerId;
            priceList.UnitId = UnitId;
            // The price values are cloned rather than shared, so edits to the copy leave this
            // pricelist alone. A null collection stays null.
            priceList.IngredientPriceValues = IngredientPriceValues?.Clone();
            priceList.SavePriceAsNutrientId = SavePriceAsNutrientId;
            return priceList;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        [JsonIgnore]
        [PermissionVersionProperty(0, typeof(HasCustomerPermissionVersion))]
        [AlwaysAvailableField]
        public string CustomerPermissionVersionName
        {
            get
            {
                // No permission version while the customer is unknown (0). A general list (-1)
                // maps to General, and any other id maps to Customer.
                if (CustomerId == 0) return null;
                return CustomerId == -1
                    ? HasCustomerPermissionVersion.General.Name
                    : HasCustomerPermissionVersion.Customer.Name;
            }
        }

        /// <summary>
        /// Returns null when CustomerPermissionVersionName is null, so PermissionVersionName is
        /// null as well.
        /// </summary>
        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);
        [JsonIgnore]
        public string PermissionVersionName => CustomerPermissionVersion?.Name;

        // General price lists have no customer, so EquationCode uses only Code
        // Other pricelists also need customer code, that's why we overwrite it here.
        [JsonIgnore]
        public string EquationCode => CustomerId == -1
            ? Code
            : string.Join(Constants.EQUATIONKEYSEPARATOR, [Code, Customer?.Code]);

        #region Markeer objecten als saved / not saved

        /// <summary>
        /// After committing, mark all child objects as saved.
        /// This method is needed to make this object eligible for saving again next time.
        /// </summary>
        public void MarkChildDomainObjectsAsSaved()
        {
            // Each child is marked with this pricelist's Id, so it should run only after saving
            // has assigned that Id.
            foreach (var ingredientPriceValue in IngredientPriceValues)
                ingredientPriceValue.MarkAsSaved(Id);
        }

        /// <summary>
        /// Mark child objects as new. We might need this for duplication.
        /// </summary>
        public void MarkChildDomainObjectsAsNew()
        {
            foreach (var ingredientPriceValue in IngredientPriceValues)
                ingredientPriceValue.MarkAsNew();
        }

        #endregion

        private int? _savePriceAsNutrientId;

        [FieldToken(nameof(BestmixToken.Field_SavePriceAsNutrient))]
        [DatabaseField]
        public int? SavePriceAsNutrientId
        {
            get { return _savePriceAsNutrientId; }
            set
            {
                if (_savePriceAsNutrientId == value) return;
                _savePriceAsNutrientId = value;
                NotifyOfPropertyChange(() => SavePriceAsNutrient);
                NotifyOfPropertyChange(() => SavePriceAsNutrientId);
            }
        }

        [JsonIgnore]
        public ListNutrient SavePriceAsNutrient => GetListObject<ListNutrient>(SavePriceAsNutrientId);
    }
}
