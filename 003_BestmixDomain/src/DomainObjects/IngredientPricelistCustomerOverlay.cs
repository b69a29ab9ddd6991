/*
 * Specializes the pricelist overlay for one customer. The constructor fills both overlay
 * collections with empty collections typed for customer overlays. The interface-typed
 * ParentOverlays and OverlayPriceValues properties read and write those typed properties, and
 * setting either typed property also raises a change notice for its interface-typed twin, so
 * listeners bound to either name update. The security key here depends only on the customer id.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// A pricelist overlaying a <see cref="IngredientPricelist"/>. This is done per customer.
    /// </summary>
    public sealed class IngredientPricelistCustomerOverlay : IngredientPricelistOverlay
    {
        /// <summary>
        /// Runs after the base constructor has set IngredientPriceValues. Both initializers go
        /// through the interface setters, which store the new empty collections in the typed
        /// properties.
        /// </summary>
        public IngredientPricelistCustomerOverlay()
        {
            InitializeParentOverlays();
            InitializeOverlayPriceValues();
        }

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(CustomerId);

        private int _customerId;

        /// <summary>
        /// Overrides the base property with its own backing field, so the base setter and its
        /// DomainKey, Customer and DisplayValue notices are not run here. Base members that read
        /// CustomerId still see this value because the property is virtual.
        /// </summary>
        [ProtectedField]
        [DomainKeyField(3)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        public override int CustomerId
        {
            get { return _customerId; }
            set
            {
                if (_customerId == value) return;
                _customerId = value;
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => CustomerId);
            }
        }

        public override void InitializeParentOverlays()
        {
            ParentOverlays = new OverlayPriceValues<IngredientPricelistCustomerOverlay>();
        }

        public override void InitializeOverlayPriceValues()
        {
            OverlayPriceValues = new OverlayPriceValues<IngredientPricelistCustomerOverlay>();
        }

        [JsonIgnore]
        public override IOverlayPriceValues ParentOverlays
        {
            get => ParentCustomerOverlays;
            set
            {
                // Compares against the current typed collection; an equal value changes nothing
                // and raises no notice.
                if (Equals(ParentOverlays, value)) return;
                // Only a collection typed for customer overlays is stored. Any other
                // IOverlayPriceValues leaves the current collection as it is, though the notice
                // below is still raised.
                if (value is OverlayPriceValues<IngredientPricelistCustomerOverlay> x)
                {
                    ParentCustomerOverlays = x;
                }
                NotifyOfPropertyChange(nameof(ParentOverlays));
            }
        }

        private OverlayPriceValues<IngredientPricelistCustomerOverlay> _parentCustomerOverlays;

        /// <summary>
        /// This is a collection of <see cref="IngredientPricelistCustomerOverlay"/> parent overlays.
        /// </summary>
        [DoNotSendToClient]
        public OverlayPriceValues<IngredientPricelistCustomerOverlay> ParentCustomerOverlays
        {
            get { return _parentCustomerOverlays; }
            set
            {
                if (Equals(_parentCustomerOverlays, value)) return;
                _parentCustomerOverlays = value;
                NotifyOfPropertyChange(nameof(ParentOverlays));
                NotifyOfPropertyChange(nameof(ParentCustomerOverlays));
            }
        }

        [JsonIgnore]
        public override IOverlayPriceValues OverlayPriceValues
        {
            get => CustomerOverlayPriceValues;
            set
            {
                // Same rule as ParentOverlays: an equal value is ignored, and only a
                // customer-typed collection replaces the current one.
                if (Equals(OverlayPriceValues, value)) return;
                if (value is OverlayPriceValues<IngredientPricelistCustomerOverlay> x)
                {
                    CustomerOverlayPriceValues = x;
                }
                NotifyOfPropertyChange(nameof(OverlayPriceValues));
            }
        }

        private OverlayPriceValues<IngredientPricelistCustomerOverlay> _customerOverlayPriceValues;

        public OverlayPriceValues<IngredientPricelistCustomerOverlay> CustomerOverlayPriceValues
        {
            get { return _customerOverlayPriceValues; }
            set
            {
                if (Equals(_customerOverlayPriceValues, value)) return;
                _customerOverlayPriceValues = value;
                NotifyOfPropertyChange(nameof(OverlayPriceValues));
                NotifyOfPropertyChange(nameof(CustomerOverlayPriceValues));
            }
        }

        public override NorrorelDomainType GetMappedDomainType()
            => BestmixDomainType.IngredientPricelistCustomerOverlay;
    }
}
