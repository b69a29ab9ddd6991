/*
 * A price list overlay keyed to one site. It overrides SiteId with its own field, derives
 * SecurityKey from the site, and keeps its parent and value overlays in site-typed collections.
 * The constructor fills both through the abstract ParentOverlays and OverlayPriceValues setters,
 * which store a value only when it is a site overlay collection. The typed and interface-typed
 * properties share one field each, so every setter notifies both names.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class MaterialPriceListSiteOverlay: MaterialPriceListOverlay
    {
        #region Properties

        /// <summary>
        /// Follows SiteId, which is why the SiteId setter notifies SecurityKey.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => OverwritableObject.CreateSecurityKey(SiteId);

        /// <summary>
        /// Replaces the base SiteId with a separate field, so the base's DomainKey, Site and
        /// DisplayValue notifications are raised from here.
        /// </summary>
        private int siteId;

        [DomainKeyField(2)]
        [RequiredField]
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        public override int SiteId
        {
            get => siteId;
            set
            {
                if (siteId == value)
                {
                    return;
                }

                siteId = value;
                // SecurityKey comes first here; the base SiteId setter raises no SecurityKey
                // notice.
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(SiteId));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(DisplayValue));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates empty site-typed collections through the overridden initializers, so a new
        /// overlay starts with both set.
        /// </summary>
        public MaterialPriceListSiteOverlay()
        {
            InitializeParentOverlays();
            InitializeOverlayPriceValues();
        }

        #endregion

        #region Methods

        public override void InitializeParentOverlays()
        {
            ParentOverlays = new MaterialOverlayPriceValues<MaterialPriceListSiteOverlay>();
        }

        public override void InitializeOverlayPriceValues()
        {
            OverlayPriceValues = new MaterialOverlayPriceValues<MaterialPriceListSiteOverlay>();
        }

        [JsonIgnore]
        public override IMaterialOverlayPriceValues ParentOverlays
        {
            get => ParentSiteOverlays;
            set
            {
                // The getter returns the typed collection, so re-assigning the current instance
                // returns without a notice.
                if (Equals(ParentOverlays, value))
                {
                    return;
                }

                // Anything other than a site overlay collection, including a customer one or null,
                // is not stored, while the notice below still fires.
                if (value is MaterialOverlayPriceValues<MaterialPriceListSiteOverlay> valueForParentMaterialOverlayPriceValues)
                {
                    ParentSiteOverlays = valueForParentMaterialOverlayPriceValues;
                }

                NotifyOfPropertyChange(nameof(ParentOverlays));
            }
        }

        /// <summary>
        /// Backing store for ParentOverlays and ParentSiteOverlays.
        /// </summary>
        private MaterialOverlayPriceValues<MaterialPriceListSiteOverlay> parentSiteOverlays;

        /// <summary>
        /// 上位サイトオーバーレイ情報
        /// </summary>
        [DoNotSendToClient]
        public MaterialOverlayPriceValues<MaterialPriceListSiteOverlay> ParentSiteOverlays
        {
            get => parentSiteOverlays;
            set
            {
                if (Equals(parentSiteOverlays, value))
                {
                    return;
                }

                parentSiteOverlays = value;
                // Raised for ParentOverlays too, since it reads this field.
                NotifyOfPropertyChange(nameof(ParentOverlays));
                NotifyOfPropertyChange(nameof(ParentSiteOverlays));
            }
        }

        [JsonIgnore]
        public override IMaterialOverlayPriceValues OverlayPriceValues
        {
            get => SiteOverlayPriceValues;
            set
            {
                // Same early return as ParentOverlays when the value matches the current typed
                // collection.
                if (Equals(OverlayPriceValues, value))
                {
                    return;
                }

                // Only site overlay collections are kept; any other value leaves
                // SiteOverlayPriceValues unchanged.
                if (value is MaterialOverlayPriceValues<MaterialPriceListSiteOverlay> valueForOverlayPriceValues)
                {
                    SiteOverlayPriceValues = valueForOverlayPriceValues;
                }

                NotifyOfPropertyChange(nameof(OverlayPriceValues));
            }
        }

        /// <summary>
        /// Backing store read by OverlayPriceValues and SiteOverlayPriceValues.
        /// </summary>
        private MaterialOverlayPriceValues<MaterialPriceListSiteOverlay> siteOverlayPriceValues;

        public MaterialOverlayPriceValues<MaterialPriceListSiteOverlay> SiteOverlayPriceValues
        {
            get => siteOverlayPriceValues;
            set
            {
                if (Equals(siteOverlayPriceValues, value))
                {
                    return;
                }

                siteOverlayPriceValues = value;
                // OverlayPriceValues is notified as well because its getter returns this field.
                NotifyOfPropertyChange(nameof(OverlayPriceValues));
                NotifyOfPropertyChange(nameof(SiteOverlayPriceValues));
            }
        }

        /// <summary>
        /// Maps this class to the site overlay domain type.
        /// </summary>
        public override NorrorelDomainType GetMappedDomainType()
        {
            return BestmixDomainType.MaterialPriceListSiteOverlay;
        }

        #endregion
    }
}
