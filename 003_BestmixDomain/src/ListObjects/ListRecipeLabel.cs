/*
 * Holds the list-level record of a recipe label. The label is identified by its code together with
 * its site, customer, label definition, dimension, language, product master and recipe ids. Each
 * id setter ignores an unchanged value, stores the new one and raises change notifications for
 * every derived property that reads it, such as DomainKey, DisplayValue and the related object
 * resolved through GetListObject. The display text is built from the resolved related objects and
 * translated field captions, and leaves out a segment when its object or id is absent. The
 * customer id also drives the permission-version properties: 0 gives no version, -1 the general
 * version and any other id the customer version.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// The JsonIgnore members are all computed from the stored ids, so only the ids and plain
    /// values go into JSON.
    /// </summary>
    [Serializable]
    public class ListRecipeLabel:ListObjectWithCodeDesc<ListRecipeLabel>, IHasSite, IHasCustomer, IHasVersion, IHasPermissionVersion, IPermissionNoneAllowed, ICanBeBlockedBySecurity
    {
        /// <summary>
        /// Nullable mirror of Version, which is why the Version setter also notifies
        /// DisplayVersion.
        /// </summary>
        [JsonIgnore]
        public int? DisplayVersion => Version;

#region DomainKey, SecurityKey, DisplayValue

        /// <inheritdoc />
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, SiteId, CustomerId, LabelDefinitionId,
            DimensionId, LanguageId,ProductMasterId, RecipeId);

        /// <inheritdoc />
        [JsonIgnore]
        public override string SecurityKey => Constants.SECURITYKEYNONE;

        /// <inheritdoc />
        [JsonIgnore]
        public override string DisplayValue
        {
            get
            {
                // The site and label-definition segments depend on whether the object resolves,
                // but the customer segment depends on the id sentinel -1. A customer id that does
                // not resolve therefore still adds the caption with an empty description. For
                // example, with code L1, description Std, version 3, a resolved site, CustomerId
                // -1 and no label definition or language, the result is "L1 - Std - <version
                // caption> 3 - <site caption> <site description>".
                return $"{Code} - {DescriptionOrNoDescription} - "
                    + $"{NorrorelTranslateToken.Field_Version.TokenTranslatedValue} {Version}"
                    + (Site == null ? "" : " - " + Bestmix.Domain.TranslateTokens.BestmixToken.Field_Site.TokenTranslatedValue 
                        + " " + Site?.DescriptionOrNoDescription)
                    + (CustomerId == -1 ? "" : " - " 
                       + Bestmix.Domain.TranslateTokens.BestmixToken.Field_Customer.TokenTranslatedValue + " " + 
                       Customer?.DescriptionOrNoDescription)
					 + (LabelDefinition == null ? "" : " - " + LabelDefinition?.DescriptionOrNoDescription)
                     + (Language == null ? "" : " - " + Language?.DescriptionOrNoDescription);
            }
        }

#endregion

		#region CustomerId
		/// <summary>
		/// The code treats -1 as "no specific customer": the display text omits the customer,
		/// CustomerDescription is empty and the permission version is General.
		/// </summary>
		public int CustomerId
		{
			get => _customerId;
			set
			{
				if (_customerId == value)
				{
					return;
				}
				// Besides the key and display text, the permission-version properties are notified
				// because all of them derive from CustomerId.
				_customerId = value;
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => DisplayValue);

				NotifyOfPropertyChange(() => Customer);
				NotifyOfPropertyChange(() => CustomerDescription);
				NotifyOfPropertyChange(() => CustomerPermissionVersionName);
				NotifyOfPropertyChange(() => CustomerPermissionVersion);
				NotifyOfPropertyChange(() => PermissionVersionName);
				// The id itself is announced last, after everything computed from it.
				NotifyOfPropertyChange(() => CustomerId);
			}
		}

		private int _customerId;

		[JsonIgnore]
		public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

		[JsonIgnore]
		public string CustomerDescription => CustomerId == -1 ? "" : Customer?.DescriptionOrNoDescription ?? "";
		#endregion

		#region ISite

		/// <inheritdoc />
		public int SiteId
		{
			get => _siteId;
			set
			{
				if (_siteId == value)
				{
					return;
				}

				// SiteId feeds DomainKey, Site and the site segment of DisplayValue, so all three
				// are notified with it.
				_siteId = value;
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => Site);
				NotifyOfPropertyChange(() => DisplayValue);
				NotifyOfPropertyChange(() => SiteId);
			}
		}

		private int _siteId;

		/// <inheritdoc />
		[JsonIgnore]
		public ListSite Site => GetListObject<ListSite>(SiteId);

		#endregion

        

       #region Version

        /// <summary>
        /// Version appears in DisplayValue and DisplayVersion but not in DomainKey, so its setter
        /// does not notify the key.
        /// </summary>
        public int Version
        {
            get => _version;
            set
            {
                if (_version == value)
                {
                    return;
                }
                _version = value;
                NotifyOfPropertyChange(() => DisplayVersion);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => Version);

            }
        }

        private int _version;

        #endregion

        #region LanguageId

        public int LanguageId
        {
            get => _languageId;
            set
            {
                if (_languageId == value)
                {
                    return;
                }

                _languageId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Language);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => LanguageId);
            }
        }

        private int _languageId;

        /// <inheritdoc />
        [JsonIgnore]
        public ListDataLanguage Language => GetListObject<ListDataLanguage>(LanguageId);

        #endregion

        #region LabelDefinitionId

        public int LabelDefinitionId
        {
            get => _labelDefinitionId;
            set
            {
                if (_labelDefinitionId == value)
                {
                    return;
                }

                _labelDefinitionId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => LabelDefinition);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => LabelDefinitionId);
            }
        }

        private int _labelDefinitionId;

        /// <inheritdoc />
        [JsonIgnore]
        public ListLabelDefinition LabelDefinition => GetListObject<ListLabelDefinition>(LabelDefinitionId);

        #endregion

        #region DimensionId

        /// <inheritdoc />
        public int? DimensionId
        {
            get => _dimensionId;
            set
            {
                // Nullable.Equals treats two nulls as equal and null against a value as unequal,
                // so setting null over null is a no-op.
                if (Nullable.Equals(_dimensionId, value))
                {
                    return;
                }

                // The dimension is part of DomainKey but not of DisplayValue, so the display text
                // is not notified here.
                _dimensionId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Dimension);
                NotifyOfPropertyChange(() => DimensionId);
            }
        }

        private int? _dimensionId;

        /// <inheritdoc />
        [JsonIgnore]
        public ListDimension Dimension => GetListObject<ListDimension>(DimensionId);

        #endregion

        #region ProductMaster

        public int ProductMasterId
        {
            get => _productMasterId;
            set
            {
                if (_productMasterId == value)
                {
                    return;
                }

                // ProductMasterId and RecipeId take part in DomainKey only, so their setters
                // notify the key and the resolved object but leave DisplayValue alone.
                _productMasterId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => ProductMaster);
                NotifyOfPropertyChange(() => ProductMasterId);
            }

        }

        private int _productMasterId;

        [JsonIgnore]
        public ListProductMaster ProductMaster => GetListObject<ListProductMaster>(ProductMasterId);

        #endregion

        #region Recipe

        public int RecipeId
        {
            get => _recipeId;
            set
            {
                if(_recipeId == value)
                {
                    return;
                }

                _recipeId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Recipe);
                NotifyOfPropertyChange(() => RecipeId);
            }
        }

        private int _recipeId;

        [JsonIgnore]
        public ListRecipe Recipe => GetListObject<ListRecipe>(RecipeId);

        #endregion

        #region ProductVersion

        /// <summary>
        /// ProductVersion and IsActiveProductLabel are plain stored values outside the key and
        /// display text, so they only notify themselves.
        /// </summary>
        public int ProductVersion
        {
            get => _productVersion;
            set
            {
                if (_productVersion == value)
                {
                    return;
                }
                _productVersion = value;
                NotifyOfPropertyChange(() => ProductVersion);
            }
        }

        private  int _productVersion;

        #endregion

        #region IsActiveProductLabel

        public bool IsActiveProductLabel
        {
            get => _isActiveProductLabel;
            set
            {
                if (_isActiveProductLabel == value)
                {
                    return;
                }
                _isActiveProductLabel = value;
                NotifyOfPropertyChange(() => IsActiveProductLabel);
            }
        }

        private bool _isActiveProductLabel;

        #endregion


        #region ICanBeBlockedBySecurity

        /// <inheritdoc />
        [JsonIgnore]
        [PermissionVersionProperty(0, typeof(HasCustomerPermissionVersion))]
        [AlwaysAvailableField]
        public string CustomerPermissionVersionName
        {
            get
            {
                // Three cases by customer id: 0 gives null (no permission version), -1 gives the
                // General name, and any other value such as 42 gives the Customer name.
                return CustomerId == 0
                    ? null
                    : CustomerId == -1 ? HasCustomerPermissionVersion.General.Name : HasCustomerPermissionVersion.Customer.Name;
            }
        }


        /// <inheritdoc />
        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

        /// <inheritdoc />
        [JsonIgnore]
        public string PermissionVersionName
        {
            // Same value as CustomerPermissionVersionName, so it follows the same 0 / -1 / other
            // rule, and the CustomerId setter notifies it too.
            get { return CustomerPermissionVersionName; }
        }

        #endregion
    }
}
