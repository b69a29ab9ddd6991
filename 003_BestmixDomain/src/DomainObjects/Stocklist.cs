/*
 * Models a stock list tied either to one customer or to none. A CustomerId of -1 maps to the
 * General permission version and leaves the customer out of the display text. CustomerId feeds the
 * domain key (with Code), the security key (with FolderId), the customer lookup, the display
 * string and the permission version name, so its setter raises a notice for each of these.
 * StockValues and PersistedSiteIds start empty in the constructor.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class Stocklist : DomainObjectWithCodeDescFolder, IHasCustomer,
        Norrorel.Framework.DomainObjectInterfaces.IHasCustomerId,
        Norrorel.Framework.DomainObjectInterfaces.IHasPermissionVersion
	{

		/// <summary>
		/// Both collections start empty, so a new instance reads empty collections rather than
		/// null.
		/// </summary>
		public Stocklist()
		{
			this.StockValues = new StockValueCollection();
			this.PersistedSiteIds = new List<int>();
		}

		#region NorrorelInternal Members
        [JsonIgnore]
		public override string DomainKey
		{
			get
			{
				return CreateDomainKey(Code, CustomerId);
			}
		}
        [JsonIgnore]
		public override string SecurityKey
		{
			get
			{
				return CreateSecurityKey(FolderId, CustomerId);
			}
		}
		#endregion

        private int _customerId;
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [DomainKeyField(2)]
        [ExcludeForPermissionVersion("General")]
        [AuthorizeValueForVersionExclude(-1, "General")]
        [AlwaysAvailableField]
        [ReadOnlyForExistingEntity]
        public int CustomerId
        {
            get { return this._customerId; }
            set
            {
                // Returning on an equal value avoids eight dependent notices plus the field's own
                // when nothing changed.
                if (this._customerId == value)
                    return;

                this._customerId = value;

                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.SecurityKey));
                this.NotifyOfPropertyChange(nameof(this.Customer));
                this.NotifyOfPropertyChange(nameof(this.CustomerForReport));
                this.NotifyOfPropertyChange(nameof(this.DisplayValue));

                this.NotifyOfPropertyChange(nameof(this.CustomerPermissionVersionName));
                this.NotifyOfPropertyChange(nameof(this.CustomerPermissionVersion));
                this.NotifyOfPropertyChange(nameof(this.PermissionVersionName));
                this.NotifyOfPropertyChange("CustomerId");
            }
        }
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        [OverviewField(12, "DescriptionOrNoDescription")]
        [LookupEditField(11, "DescriptionOrNoDescription")]
        public ListObjects.ListCustomer Customer
        {
            // Resolves the customer list object for the current CustomerId on each read. Because
            // nothing is cached here, the CustomerId setter notifies this property.
            get { return this.GetListObject<ListObjects.ListCustomer>(this.CustomerId, true); }
        }
        [JsonIgnore]
        [AlwaysAvailableField]
        public ListObjects.ListCustomer CustomerForReport
        {
            get { return Helpers.DomainReportHelper.GetCustomerForReport(this.Customer); }
        }

        private StockValueCollection _stockValues;

        public StockValueCollection StockValues
        {
            get { return this._stockValues; }
            set
            {
                if (object.Equals(this._stockValues, value))
                    return;

                this._stockValues = value;
                this.NotifyOfPropertyChange("StockValues");
            }
        }

        private List<int> _persistedSiteIds;
        public List<int> PersistedSiteIds
        {
            get { return _persistedSiteIds; }
            set
            {
                // List<int> does not override Equals, so this compares references. Adding ids to
                // or removing them from the existing list raises no notice; only assigning a
                // different list does.
                if (object.Equals(this._persistedSiteIds, value)) { return; }

                this._persistedSiteIds = value;
                this.NotifyOfPropertyChange(nameof(this.PersistedSiteIds));
            }
        }

        #region Helper Methods
        [JsonIgnore]
        public override string DisplayValue
        {
            get
            {
                // The customer part appears only when CustomerId is not -1. Code "SL1",
                // description "Main" and customer description "North" give "SL1 - Main - "
                // followed by the translated Customer token, a space and "North". A null Customer
                // leaves the token followed by a trailing space.
                return this.Code + " - " + this.DescriptionOrNoDescription
                    + (this.CustomerId == -1 ? string.Empty : " - "
                    + BestmixToken.Field_Customer.TokenTranslatedValue
                    + " " + this.Customer?.DescriptionOrNoDescription)
                    ;
            }
        }

        [JsonIgnore]
        [AlwaysAvailableField]
        [PermissionVersionProperty(0, typeof(HasCustomerPermissionVersion))]
        public string CustomerPermissionVersionName
        {
            get
            {
                // There are three cases: 0 gives null, -1 gives General, and any other id, such as
                // 42, gives Customer. The attributes on CustomerId pair -1 with "General" in the
                // same way.
                if (this.CustomerId == 0)
                {
                    return null;
                }
                else if (this.CustomerId == -1)
                {
                    return HasCustomerPermissionVersion.General.Name;
                }
                else
                {
                    return HasCustomerPermissionVersion.Customer.Name;
                }
            }
        }
        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion
        {
            // Looks the version up by name on each read; for a CustomerId of 0 the name passed in
            // is null.
            get { return HasCustomerPermissionVersion.GetByName(this.CustomerPermissionVersionName); }
        }
        [JsonIgnore]
        public string PermissionVersionName
        {
            get
            {
                // The null-conditional keeps this null when no version object is resolved.
                return CustomerPermissionVersion?.Name;
            }
        }
        #endregion
    }
}
