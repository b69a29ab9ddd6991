/*
 * Holds a price list of material price values tied to a customer and a unit. It also has an
 * optional nutrient to save prices as and a "set prices for" choice stored by name. CustomerId
 * drives most derived state: the domain and security keys, the customer lookups, the equation code
 * and the permission version. For the permission version, 0 yields none, -1 the General version
 * and any other id the Customer version. Setters skip equal values and otherwise notify each
 * property derived from the changed field. The two child-marking methods forward save or new state
 * to every price value in the collection.
 */
#region Using directives

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;

#endregion

namespace Bestmix.Domain.DomainObjects
{
    public class MaterialPriceList : DomainObjectWithCodeDescFolder, IHasMaterialPrices, IHasUnit, IHasCustomer, IHasCustomerId, IHasPermissionVersion, IHasEquationCode, IParentDomainObject
    {
        private int _customerId;
        private int _unitId;
        private MaterialPriceValueCollection _materialPriceValues;
        private int? _savePriceAsNutrientId;
        private string _setPricesForName;

        public MaterialPriceList()
        {
            // Assigned through the setter so a new list starts with an empty, non-null price
            // collection and raises its notification.
            this.MaterialPriceValues = new MaterialPriceValueCollection();
        }

        [JsonIgnore]
        public override string DomainKey
        {
            // Combines Code and CustomerId, so one code used under two customers gives two
            // different keys.
            get { return CreateDomainKey(this.Code, this.CustomerId); }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            // Unlike the key of a folder-only object, this one also changes with the customer,
            // which is why CustomerId notifies SecurityKey.
            get { return CreateSecurityKey(this.FolderId, this.CustomerId); }
        }

        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [DomainKeyField(2)]
        [RequiredField]
        [ExcludeForPermissionVersion("General")]
        [AuthorizeValueForVersionExclude(-1, "General")]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Customer")]
        public int CustomerId
        {
            get { return this._customerId; }
            set
            {
                if (this._customerId == value)
                    return;
                // Every property shown that reads CustomerId is notified below: both keys, the
                // customer lookups, EquationCode and the three permission-version properties. A
                // new property derived from CustomerId must be added here, or bound views will
                // show stale values.
                this._customerId = value;                
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("SecurityKey");
                this.NotifyOfPropertyChange("Customer");
                this.NotifyOfPropertyChange("CustomerForReport");
                this.NotifyOfPropertyChange("EquationCode");
                this.NotifyOfPropertyChange("CustomerPermissionVersionName");
                this.NotifyOfPropertyChange("CustomerPermissionVersion");
                this.NotifyOfPropertyChange("PermissionVersionName");
                this.NotifyOfPropertyChange("CustomerId");
            }
        }

        [JsonIgnore]
        [LookupEditField(11, new[] { "DescriptionOrNoDescription" })]
        [FieldToken("Field_Customer")]
        [OverviewField(11, new[] { "DescriptionOrNoDescription" })]
        public ListCustomer Customer
        {
            get { return this.GetListObject<ListCustomer>(this.CustomerId, true); }
        }

        [JsonIgnore]
        [AlwaysAvailableField]
        public ListCustomer CustomerForReport
        {
            get { return DomainReportHelper.GetCustomerForReport(this.Customer); }
        }

        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Unit")]
        public int UnitId
        {
            get { return this._unitId; }
            set
            {
                if (this._unitId == value)
                    return;
                this._unitId = value;
                this.NotifyOfPropertyChange("Unit");
                // UnitDescription reads through Unit, so it is notified along with the lookup
                // whenever the unit id changes.
                this.NotifyOfPropertyChange("UnitDescription");
                this.NotifyOfPropertyChange("UnitId");
            }
        }

        [JsonIgnore]
        [OverviewField(12, new[] { "DescriptionOrNoDescription" })]
        [LookupEditField(12, new[] { "DescriptionOrNoDescription" })]
        [FieldToken("Field_Currency")]
        [ReportProperty("Currency", ReportPropertyAttribute.ShowReportProperty.CodeAndDesc)]
        public ListUnit Unit
        {
            get { return this.GetListObject<ListUnit>(this.UnitId, true); }
        }


        [JsonIgnore]
        public string UnitDescription
        {
            get { return this.Unit.DescriptionOrNoDescription; }
        }

        [DatabaseField]
        [RefMapIgnore]
        public MaterialPriceValueCollection MaterialPriceValues
        {
            get { return this._materialPriceValues; }
            set
            {
                if (Equals(this._materialPriceValues, value))
                    return;
                this._materialPriceValues = value;
                this.NotifyOfPropertyChange("MaterialPriceValues");
            }
        }

        [JsonIgnore]
        public int MaterialPriceListId
        {
            // Mirrors Id and has no setter or notification of its own.
            get { return this.Id; }
        }

        [FieldToken("Field_SavePriceAsNutrient")]
        [DatabaseField]
        public int? SavePriceAsNutrientId
        {
            get { return this._savePriceAsNutrientId; }
            set
            {
                if (Nullable.Equals(this._savePriceAsNutrientId, value))
                    return;
                this._savePriceAsNutrientId = value;
                this.NotifyOfPropertyChange("SavePriceAsNutrient");
                this.NotifyOfPropertyChange("SavePriceAsNutrientId");
            }
        }

        [JsonIgnore]
        public ListNutrient SavePriceAsNutrient
        {
            get { return this.GetListObject<ListNutrient>(this.SavePriceAsNutrientId, true); }
        }

        [JsonIgnore]
        [AlwaysAvailableField]
        [PermissionVersionProperty(0, typeof(HasCustomerPermissionVersion))]
        public string CustomerPermissionVersionName
        {
            get
            {
                // For example, 0 gives null, -1 gives General and 42 gives Customer.
                // PermissionVersionName passes through this same three-way split.
                if (this.CustomerId == 0)
                    return null;
                if (this.CustomerId == -1)
                    return HasCustomerPermissionVersion.General.Name;
                return HasCustomerPermissionVersion.Customer.Name;
            }
        }

        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion
        {
            get { return HasCustomerPermissionVersion.GetByName(this.CustomerPermissionVersionName); }
        }


        [JsonIgnore]
        public string PermissionVersionName
        {
            // Returns null when no version resolves, for example when CustomerId is 0 and the name
            // above is null.
            get { return this.CustomerPermissionVersion == null ? null : this.CustomerPermissionVersion.Name; }
        }

        [JsonIgnore]
        public string EquationCode
        {
            get
            {
                // A CustomerId of -1 yields the bare code. Otherwise code "P1" with customer code
                // "C7" gives "P1", the separator, then "C7". If Customer is null, the ?. gives
                // null, which string.Join writes as empty, leaving the code followed by the
                // separator.
                if (this.CustomerId == -1)
                    return this.Code;
                return string.Join(Norrorel.Framework.Constants.EQUATIONKEYSEPARATOR, this.Code, this.Customer?.Code);
            }
        }

        [DatabaseField]
        public string SetPricesForName
        {
            get { return _setPricesForName; }
            set
            {
                if (string.Equals(_setPricesForName, value, StringComparison.Ordinal))
                    return;
                _setPricesForName = value;
                this.NotifyOfPropertyChange("SetPricesFor");
                this.NotifyOfPropertyChange("SetPricesForName");
            }
        }

        [JsonIgnore]
        public BestmixSetPricesFor SetPricesFor
        {
            // Read-only and looked up from the stored name on each read, so it changes only
            // through SetPricesForName.
            get { return NorrorelEnum.GetByName<BestmixSetPricesFor>(SetPricesForName); }
        }

        public void MarkChildDomainObjectsAsSaved()
        {
            // Each price value receives the list's current Id. Calling this before the list has
            // its saved Id hands the children whatever Id holds at that moment.
            foreach (var materialPriceValue in this.MaterialPriceValues)
                materialPriceValue.MarkAsSaved(this.Id);
        }

        public void MarkChildDomainObjectsAsNew()
        {
            // Marks each price value in the collection as new, with no parent id passed.
            foreach (var materialPriceValue in this.MaterialPriceValues)
                materialPriceValue.MarkAsNew();
        }

    }
}
