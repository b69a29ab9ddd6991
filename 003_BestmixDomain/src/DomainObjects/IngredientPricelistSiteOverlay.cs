/*
 * Holds price-list overlay values for one site. SiteId drives the security key. The parent
 * overlays and this overlay's own price values live in fields typed as
 * OverlayPriceValues<IngredientPricelistSiteOverlay>, and the base class's interface-typed
 * properties read and write through them. The constructor fills both with empty collections
 * through the override initializers, which go through the interface setters. Those setters forward
 * a value only when it has the matching generic type, and every setter raises change notifications
 * under both the typed and the interface property names.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class IngredientPricelistSiteOverlay : IngredientPricelistOverlay
    {
        private int _siteId;
        private OverlayPriceValues<IngredientPricelistSiteOverlay> _parentSiteOverlays;
        private OverlayPriceValues<IngredientPricelistSiteOverlay> _siteOverlayPriceValues;

        public IngredientPricelistSiteOverlay()
        {
            InitializeParentOverlays();
            InitializeOverlayPriceValues();
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get { return CreateSecurityKey(SiteId); }
        }

        [ProtectedField]
        [DomainKeyField(2)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        public override int SiteId
        {
            get { return _siteId; }
            set
            {
                // Returning early on an unchanged id keeps repeated assignments from raising
                // notifications.
                if (_siteId == value) return;

                _siteId = value;

                // SecurityKey is computed from SiteId, so listeners bound to it must be told it
                // changed too.
                this.NotifyOfPropertyChange(nameof(SecurityKey));
                this.NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        public override void InitializeParentOverlays()
        {
            // Goes through the interface setter; during construction the getter still returns
            // null, so the new empty collection is never equal to it and is always stored.
            ParentOverlays = new OverlayPriceValues<IngredientPricelistSiteOverlay>();
        }
        
        public override void InitializeOverlayPriceValues()
        {
            OverlayPriceValues = new OverlayPriceValues<IngredientPricelistSiteOverlay>();
        }

        /// <summary>
        /// Use the fitting populated object directly to ensure that the object gets the right type and protected fields after deserialization
        /// </summary>
        [JsonIgnore]
        public override IOverlayPriceValues ParentOverlays
        {
            get { return ParentSiteOverlays; }
            set
            {
                // Compares against the typed field through the getter; two nulls or the same
                // reference return without any notification.
                if (Equals(ParentOverlays, value))
                {
                    return;
                }
                // A null value or one of another IOverlayPriceValues type fails the cast and
                // leaves the stored collection as it was, yet the notification below still fires.
                var overlayValue = value as OverlayPriceValues<IngredientPricelistSiteOverlay>;
                if (overlayValue != null)
                {
                    ParentSiteOverlays = overlayValue;
                }

                this.NotifyOfPropertyChange(nameof(ParentOverlays));
            }
        }

        [DoNotSendToClient]
        public OverlayPriceValues<IngredientPricelistSiteOverlay> ParentSiteOverlays
        {
            get { return _parentSiteOverlays; }
            set
            {
                if (Equals(_parentSiteOverlays, value))
                {
                    return;
                }

                _parentSiteOverlays = value;

                // ParentOverlays reads this same field, so both names are raised to keep bindings
                // on either property current.
                this.NotifyOfPropertyChange(nameof(ParentOverlays));
                this.NotifyOfPropertyChange(nameof(ParentSiteOverlays));
            }
        }

        /// <summary>
        /// Use the fitting populated object directly to ensure that the object gets the right type and protected fields after deserialization
        /// </summary>
        [JsonIgnore]
        public override IOverlayPriceValues OverlayPriceValues
        {
            get { return SiteOverlayPriceValues; }
            set
            {
                if (Equals(OverlayPriceValues, value))
                {
                    return;
                }
                var overlayValue = value as OverlayPriceValues<IngredientPricelistSiteOverlay>;
                if (overlayValue != null)
                {
                    SiteOverlayPriceValues = overlayValue;
                }

                this.NotifyOfPropertyChange(nameof(OverlayPriceValues));
            }
        }

        public OverlayPriceValues<IngredientPricelistSiteOverlay> SiteOverlayPriceValues
        {
            get { return _siteOverlayPriceValues; }
            set
            {
                if (Equals(_siteOverlayPriceValues, value))
                {
                    return;
                }

                _siteOverlayPriceValues = value;

                // OverlayPriceValues returns this field, so it is raised alongside the typed name.
                this.NotifyOfPropertyChange(nameof(OverlayPriceValues));
                this.NotifyOfPropertyChange(nameof(SiteOverlayPriceValues));
            }
        }

        public override NorrorelDomainType GetMappedDomainType()
        {
            // Unlike IngredientSiteOverlay, this class maps to its own domain type whatever its
            // SiteId or other state.
            return BestmixDomainType.IngredientPricelistSiteOverlay;
        }
    }
}
