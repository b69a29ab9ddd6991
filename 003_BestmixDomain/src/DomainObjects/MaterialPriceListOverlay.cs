/*
 * The shared base for material price list overlays: an entity keyed by price list, site and
 * customer ids that carries a collection of material price values and derived lookups for the
 * price list, site, customer and unit. Each id setter raises notices for every property computed
 * from that id, so bound views refresh DomainKey, DisplayValue and the lookup objects. SiteId and
 * CustomerId are virtual, which lets the site and customer subclasses replace them with their own
 * fields. The typed parent and value overlay collections are left to subclasses through abstract
 * members.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.DomainObjects
{
    public abstract class MaterialPriceListOverlay : DomainObject, IMaterialPriceListOverlay
    {
        #region Properties

        /// <summary>
        /// Built from the three ids in the same order as their DomainKeyField positions. SiteId and
        /// CustomerId are read through the virtual properties, so a subclass override supplies the
        /// value used here.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(MaterialPriceListId, SiteId
                            , CustomerId);

        private int materialPriceListId;

        [DomainKeyField(1)]
        [RequiredField]
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Pricelist))]
        public int MaterialPriceListId
        {
            get => materialPriceListId;
            set
            {
                if (materialPriceListId == value)
                {
                    return;
                }

                // UnitId and Unit are notified too, because UnitId falls back to the price list's
                // unit when ParentUnitId is null.
                materialPriceListId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialPriceList));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(UnitId));
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(MaterialPriceListId));
            }
        }

        /// <summary>
        /// 銘柄マスタ情報
        /// </summary>
        [JsonIgnore] // 低速化対策.
        [FieldToken(nameof(BestmixToken.Field_Pricelist))]
        public ListMaterialPriceList MaterialPriceList => GetListObject<ListMaterialPriceList>(materialPriceListId);

        private int siteId;

        [DomainKeyField(2)]
        [RequiredField]
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        public virtual int SiteId
        {
            get => siteId;
            set
            {
                if (siteId == value)
                {
                    return;
                }

                siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        /// <summary>
        /// サイトマスタ情報
        /// </summary>
        [JsonIgnore] // 低速化対策
        [FieldToken(nameof(BestmixToken.Field_Site))]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        private int customerId;

        [DomainKeyField(3)]
        [RequiredField]
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        public virtual int CustomerId
        {
            get => customerId;
            set
            {
                if (customerId == value)
                {
                    return;
                }

                customerId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }

        /// <summary>
        /// カスタマーマスタ情報
        /// </summary>
        [JsonIgnore] // 低速化対策.
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

        /// <summary>
        /// Starts as an empty collection, so the mark-as-saved and mark-as-new loops have a
        /// collection to walk on a new overlay.
        /// </summary>
        private MaterialPriceValueCollection materialPriceValues = new MaterialPriceValueCollection();

        [DatabaseField]
        [RefMapIgnore]
        public MaterialPriceValueCollection MaterialPriceValues
        {
            get => materialPriceValues;
            set
            {
                if (Equals(materialPriceValues, value))
                {
                    return;
                }

                materialPriceValues = value;
                NotifyOfPropertyChange(nameof(MaterialPriceValues));
            }
        }

        /// <summary>
        /// Joins the price list code and description, then the translated site label with the site
        /// description. Unless CustomerId is -1, it also appends the translated customer label with
        /// the customer description. With CustomerId -1 the text ends after the site part.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => $"{MaterialPriceList.Code} - {MaterialPriceList.DescriptionOrNoDescription} - {BestmixToken.Field_Site.TokenTranslatedValue} {Site?.DescriptionOrNoDescription}"
                        + (CustomerId == -1 ? "" : $" - {BestmixToken.Field_Customer.TokenTranslatedValue} {Customer?.DescriptionOrNoDescription}");

        [JsonIgnore]
        public int UnitId
        {
            get
            {
                // A set ParentUnitId wins over the price list's unit: ParentUnitId 7 gives 7,
                // while null gives MaterialPriceList.UnitId.
                return ParentUnitId ?? MaterialPriceList.UnitId;
            }
        }

        [JsonIgnore]
        public ListUnit Unit => GetListObject<ListUnit>(UnitId);

        [DoNotSendToClient]
        public string ParentPriceListDomainKey
        {
            get => parentPriceListDomainKey;
            set
            {
                // Compared ordinally, so a value that differs only by case counts as a change and
                // raises a notice.
                if (string.Equals(parentPriceListDomainKey, value, StringComparison.Ordinal))
                {
                    return;
                }

                parentPriceListDomainKey = value;
                NotifyOfPropertyChange(nameof(ParentPriceListDomainKey));
            }
        }

        private string parentPriceListDomainKey;
        /// <summary>
        /// UnitId and Unit depend on this value, so both are notified before the property itself.
        /// </summary>
        [DoNotSendToClient]
        public int? ParentUnitId
        {
            get => parentUnitId;
            set
            {
                if (Equals(parentUnitId, value))
                {
                    return;
                }

                parentUnitId = value;
                NotifyOfPropertyChange(nameof(UnitId));
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(ParentUnitId));
            }
        }

        private int? parentUnitId;


        #endregion

        #region Constructors

        /// <summary>
        /// Protected and empty; the site and customer overlays create their typed collections from
        /// their own constructors through the abstract initializers.
        /// </summary>
        protected MaterialPriceListOverlay()
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// Each child price value receives this overlay's Id in its MarkAsSaved call.
        /// </summary>
        public void MarkChildDomainObjectsAsSaved()
        {
            foreach (var materialPriceValue in MaterialPriceValues)
            {
                materialPriceValue.MarkAsSaved(Id);
            }
        }

        /// <summary>
        /// Marks the child material price values as new.
        /// </summary>
        public void MarkChildDomainObjectsAsNew()
        {
            foreach (var materialPriceValue in MaterialPriceValues)
            {
                materialPriceValue.MarkAsNew();
            }
        }

        /// <summary>
        /// Implementations assign a collection typed to their own overlay class; the site and
        /// customer overlays call this from their constructors.
        /// </summary>
        public abstract void InitializeParentOverlays();

        public abstract void InitializeOverlayPriceValues();

        /// <summary>
        /// Interface-typed views over each subclass's typed collections; the subclass setters store
        /// only a collection of their own overlay type.
        /// </summary>
        public abstract IMaterialOverlayPriceValues ParentOverlays { get; set; }

        public abstract IMaterialOverlayPriceValues OverlayPriceValues { get; set; }

        #endregion
    }
}
