#nullable enable

using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Ingredients
{
    /// <summary>
    /// Ingredient origin keyed by ingredient, site and customer; a value of -1 for SiteId or
    /// CustomerId marks that dimension as unused.
    /// </summary>
    public abstract class IngredientOrigin : DomainObject, IHasCustomer, IHasCustomerId
    {
        #region Constructor

        protected IngredientOrigin()
        {
            // Start with an empty collection so DisplayValue can enumerate a freshly created
            // object.
            OriginValues = new OriginValueCollection();
        }
        #endregion

        #region Functions

        public override NorrorelDomainType GetMappedDomainType()
        {
            // Exactly one of SiteId and CustomerId set (the other -1) selects the customer or site
            // type; both -1 or both set falls back to the base mapping.
            return SiteId == -1 && CustomerId != -1
                       ? BestmixDomainType.IngredientCustomerOrigin
                       : SiteId != -1 && CustomerId == -1
                           ? BestmixDomainType.IngredientSiteOrigin
                           : base.GetMappedDomainType();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Key order follows the DomainKeyField numbers: ingredient, site, customer. For example,
        /// ingredient 12 at site 3 with no customer is built from 12, 3, -1.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(IngredientId, SiteId, CustomerId);

        /// <summary>
        /// This key is used to persist security when the domain object is no longer available
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => Constants.SECURITYKEYNONE;


        #region IngredientId

        private int _ingredientId; //field for IngredientId

        [ProtectedField] //editable?
        [DomainKeyField(1)] //is domainkey ?
        [RequiredField] //is required ?
        [DatabaseField] //load from / save to DB
        [AlwaysAvailableField] //show this field always in GridView/FilterView, also when a query does not contain this field, for example DeriveParameter-queries
        [FieldToken("Field_Ingredient")] //resourcetoken for localization
        public int IngredientId
        {
            get { return _ingredientId; }

            set
            {
                if (_ingredientId == value)
                {
                    return;
                }

                _ingredientId = value;
                // DomainKey and Ingredient both derive from IngredientId, so bound views must
                // re-read them.
                NotifyOfPropertyChange("DomainKey"); //fields DomainKey are defined to change when the field IngredientId has changed
                NotifyOfPropertyChange("Ingredient"); //fields Ingredient are defined to change when the field IngredientId has changed
                NotifyOfPropertyChange("IngredientId"); //visually notify
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Ingredient")] //resourcetoken for localization
        public ListIngredient? Ingredient => GetListObject<ListIngredient>(IngredientId, true);

        #endregion


        #region SiteId

        private int _siteId; //field for SiteId

        [ProtectedField] //editable?
        [DomainKeyField(2)] //is domainkey ?
        [RequiredField] //is required ?
        [DatabaseField] //load from / save to DB
        [AlwaysAvailableField] //show this field always in GridView/FilterView, also when a query does not contain this field, for example DeriveParameter-queries
        [FieldToken("Field_Site")] //resourcetoken for localization
        public virtual int SiteId
        {
            get { return _siteId; }

            set
            {
                if (_siteId == value)
                {
                    return;
                }

                _siteId = value;
                // Changing SiteId changes both the domain key and the resolved Site lookup.
                NotifyOfPropertyChange("DomainKey"); //fields DomainKey are defined to change when the field SiteId has changed
                NotifyOfPropertyChange("Site"); //fields Site are defined to change when the field SiteId has changed
                NotifyOfPropertyChange("SiteId"); //visually notify
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Site")] //resourcetoken for localization
        public ListSite? Site => GetListObject<ListSite>(SiteId, true);

        #endregion


        #region CustomerId

        private int _customerId; //field for CustomerId

        [ProtectedField] //editable?
        [DomainKeyField(3)] //is domainkey ?
        [RequiredField] //is required ?
        [DatabaseField] //load from / save to DB
        [AlwaysAvailableField] //show this field always in GridView/FilterView, also when a query does not contain this field, for example DeriveParameter-queries
        [FieldToken("Field_Customer")] //resourcetoken for localization
        public virtual int CustomerId
        {
            get { return _customerId; }

            set
            {
                if (_customerId == value)
                {
                    return;
                }

                _customerId = value;
                // Changing CustomerId changes both the domain key and the resolved Customer
                // lookup.
                NotifyOfPropertyChange("DomainKey"); //fields DomainKey are defined to change when the field CustomerId has changed
                NotifyOfPropertyChange("Customer"); //fields Customer are defined to change when the field CustomerId has changed
                NotifyOfPropertyChange("CustomerId"); //visually notify
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Customer")] //resourcetoken for localization
        public ListCustomer? Customer => GetListObject<ListCustomer>(CustomerId, true);

        #endregion

        #region OriginValues

        private OriginValueCollection _originValues; //field for OriginValues

        [DatabaseField] //load from / save to DB
        [RefMapId(21)]
        public OriginValueCollection? OriginValues
        {
            get { return _originValues; }

            set
            {
                // Equals compares the references here, or uses the collection's own equality if it
                // overrides it, so assigning the same instance raises nothing.
                if (Equals(_originValues, value))
                {
                    return;
                }

                _originValues = value;
                // DisplayValue is built from OriginValues, so replacing the collection must
                // refresh it.
                NotifyOfPropertyChange("DisplayValue"); //fields DisplayValue are defined to change when the field OriginValues has changed
                NotifyOfPropertyChange("OriginValues"); //visually notify
            }
        }
        #endregion

        #region DisplayValue overrides
        /// <summary>
        /// Joins each origin value's DisplayValue with ", "; for example values shown as "A" and
        /// "B" give "A, B". An empty collection gives an empty string.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue
        {
            get
            {
                // OriginValues is nullable, so assigning null makes this Select throw.
                return string.Join(", ", OriginValues.Select(v => v.DisplayValue));
            }
        }

        #endregion
        #endregion
    }
}
