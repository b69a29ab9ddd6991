/*
 * Base for pricelist overlays that sit on an ingredient pricelist for one site and customer,
 * identified by the pricelist id, site id and customer id joined into the domain key. It holds the
 * overlay's own price values and resolves the pricelist, site, customer and unit through
 * GetListObject. It leaves the typed overlay collections to subclasses through abstract members.
 * Each id setter raises change notices for the derived properties that read it, so displays tied
 * to DomainKey, DisplayValue or Unit refresh.
 */
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// Een prijslijst overlay is een overlay disclasseert over een <see cref="IngredientPricelist"/>.
    /// In deze overlay hoeven dus niet alle prijzen voorkomen.
    /// </summary>
    public abstract class IngredientPricelistOverlay : DomainObject, IIngredientPricelistOverlay, IHasIngredientPrices, IHasUnit, IHasCustomer, IHasCustomerId, IOverlay, IHasSite, IHasSiteId, IParentDomainObject
    {
        private int _ingredientPricelistId;

        /// <summary>
        /// First of the three domain key parts. A change also re-notifies UnitId and Unit, because
        /// UnitId falls back to this pricelist's unit.
        /// </summary>
        [ProtectedField]
        [DomainKeyField(1)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Pricelist))]
        public int IngredientPricelistId
        {
            get { return _ingredientPricelistId; }
            set
            {
                if (_ingredientPricelistId == value) return;
                _ingredientPricelistId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange(() => IngredientPricelist);
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange(() => UnitId);
                NotifyOfPropertyChange(() => Unit);
                NotifyOfPropertyChange(() => IngredientPricelistId);
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Pricelist))]
        public ListIngredientPricelist IngredientPricelist
            => GetListObject<ListIngredientPricelist>(IngredientPricelistId);

        private int _siteId;

        [ProtectedField]
        [DomainKeyField(2)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        public virtual int SiteId
        {
            get { return _siteId; }
            set
            {
                if (_siteId == value) return;
                _siteId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Site);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => SiteId);
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        public ListSite Site => GetListObject<ListSite>(SiteId);
        
        private int _customerId;

        [ProtectedField]
        [DomainKeyField(3)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        public virtual int CustomerId
        {
            get { return _customerId; }
            set
            {
                if (_customerId == value) return;
                _customerId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Customer);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => CustomerId);
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

        private IngredientPriceValueCollection _ingredientPriceValues;

        /// <summary>
        /// These are the overlay's own price values. The collection is created empty in the
        /// constructor, so the mark methods can loop over it without a null check.
        /// </summary>
        [DatabaseField]
        [RefMapIgnore]
        public IngredientPriceValueCollection IngredientPriceValues
        {
            get { return _ingredientPriceValues; }
            set
            {
                if (Equals(_ingredientPriceValues, value)) return;
                _ingredientPriceValues = value;
                NotifyOfPropertyChange(() => IngredientPriceValues);
            }
        }

        /// <summary>
        /// Joins the pricelist code and description, then the translated site label with the site
        /// description. For any customer id other than -1 it adds the translated customer label
        /// with the customer description, so CustomerId -1 drops the customer part entirely. A null
        /// Site or Customer gives an empty name.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => $"{IngredientPricelist.Code} - {IngredientPricelist.DescriptionOrNoDescription} - {BestmixToken.Field_Site.TokenTranslatedValue} {Site?.DescriptionOrNoDescription}" + (CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);

        /// <summary>
        /// A parent unit id wins over the pricelist's own unit. With ParentUnitId 7 the result is
        /// 7; with ParentUnitId null and a pricelist unit of 5 it is 5.
        /// </summary>
        [JsonIgnore]
        public int UnitId => ParentUnitId ?? IngredientPricelist.UnitId;

        [JsonIgnore]
        public ListUnit Unit => GetListObject<ListUnit>(UnitId);

        /// <summary>
        /// After committing, mark all child objects as saved.
        /// This method is needed to make this object eligible for saving again next time.
        /// </summary>
        public void MarkChildDomainObjectsAsSaved()
        {
            // Hands this overlay's Id to each child value as it is marked saved.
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

        private string _parentPriceListDomainKey;

        /// <summary>
        /// This is the domain key of the parent pricelist (or parent overlay pricelist).
        /// </summary>
        [DoNotSendToClient]
        public string ParentPriceListDomainKey
        {
            get { return _parentPriceListDomainKey; }
            set
            {
                // Uses an ordinal comparison, so keys that differ only in case count as different
                // and raise a change notice.
                if (string.Equals(_parentPriceListDomainKey, value, StringComparison.Ordinal)) return;
                _parentPriceListDomainKey = value;
                NotifyOfPropertyChange(() => ParentPriceListDomainKey);
            }
        }

        private int? _parentUnitId;

        /// <summary>
        /// This is the parent pricelist unit id
        /// </summary>
        [DoNotSendToClient]
        public int? ParentUnitId
        {
            get { return _parentUnitId; }
            set
            {
                // Notifies UnitId and Unit too, since both are computed from this value.
                if (_parentUnitId == value) return;
                _parentUnitId = value;
                NotifyOfPropertyChange(() => UnitId);
                NotifyOfPropertyChange(() => Unit);
                NotifyOfPropertyChange(() => ParentUnitId);
            }
        }


        /// <summary>
        /// A subclass such as IngredientPricelistCustomerOverlay assigns an empty typed collection
        /// to ParentOverlays here and calls this from its constructor.
        /// </summary>
        public abstract void InitializeParentOverlays();

        public abstract void InitializeOverlayPriceValues();
        /// <summary>
        /// Exposed through the interface type so this base class can work with any subclass's typed
        /// collection. Each subclass decides which values its setters accept.
        /// </summary>
        public abstract IOverlayPriceValues ParentOverlays { get; set; }
        public abstract IOverlayPriceValues OverlayPriceValues { get; set; }

        /// <summary>
        /// Runs before any subclass constructor, so IngredientPriceValues exists by the time a
        /// subclass initializes its overlay collections.
        /// </summary>
        protected IngredientPricelistOverlay()
        {
            IngredientPriceValues = new IngredientPriceValueCollection();
        }

        /// <summary>
        /// Key parts follow the DomainKeyField order: pricelist id, then site id, then customer id.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(IngredientPricelistId, SiteId, CustomerId);
    }
}
