/*
 * A price list overlay keyed to one customer. It overrides CustomerId with its own field, derives
 * SecurityKey from it, and stores its parent and value overlays in customer-typed collections. The
 * constructor fills both collections through the abstract ParentOverlays and OverlayPriceValues
 * setters, which pass a value on to the typed properties only when it is a customer overlay
 * collection. The typed properties and the interface-typed ones read the same fields, so each
 * setter raises change notices for both names.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class MaterialPriceListCustomerOverlay : MaterialPriceListOverlay
    {
        #region Properties

        /// <summary>
        /// Depends on CustomerId, which is why the CustomerId setter raises a SecurityKey notice
        /// first.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => OverwritableObject.CreateSecurityKey(CustomerId);

        private int customerId;

        /// <summary>
        /// Hides the base property and keeps its own field, so setting it here never runs the base
        /// setter. DomainKey, Customer and DisplayValue are therefore notified from this class.
        /// </summary>
        [DomainKeyField(3)]
        [RequiredField]
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        public override int CustomerId
        {
            get => customerId;
            set
            {
                if (customerId == value)
                {
                    return;
                }

                customerId = value;
                // SecurityKey is notified on top of the names the base setter raises, since this
                // subclass derives its security key from the customer.
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(CustomerId));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(DisplayValue));
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Both calls go through the overridden initializers, so a new overlay starts with empty,
        /// non-null ParentOverlays and OverlayPriceValues.
        /// </summary>
        public MaterialPriceListCustomerOverlay()
        {
            InitializeParentOverlays();
            InitializeOverlayPriceValues();
        }

        #endregion

        #region Methods

        public override void InitializeParentOverlays()
        {
            ParentOverlays = new MaterialOverlayPriceValues<MaterialPriceListCustomerOverlay>();
        }

        public override void InitializeOverlayPriceValues()
        {
            OverlayPriceValues = new MaterialOverlayPriceValues<MaterialPriceListCustomerOverlay>();
        }

        [JsonIgnore]
        public override IMaterialOverlayPriceValues ParentOverlays
        {
            get => ParentCustomerOverlays;
            set
            {
                // Compares against the current typed collection via the getter, so assigning the
                // same instance does nothing.
                if (Equals(ParentOverlays, value))
                {
                    return;
                }

                // Only a customer-typed collection is stored. Any other
                // IMaterialOverlayPriceValues, or null, leaves ParentCustomerOverlays as it was,
                // though the change notice below is still raised.
                if (value is MaterialOverlayPriceValues<MaterialPriceListCustomerOverlay> valueForParentMaterialOverlayPriceValues)
                {
                    ParentCustomerOverlays = valueForParentMaterialOverlayPriceValues;
                }

                NotifyOfPropertyChange(nameof(ParentOverlays));
            }
        }

        /// <summary>
        /// Backing store shared by ParentOverlays and ParentCustomerOverlays.
        /// </summary>
        private MaterialOverlayPriceValues<MaterialPriceListCustomerOverlay> parentCustomerOverlays;

        /// <summary>
        /// 上位カスタマーオーバーレイ情報
        /// </summary>
        [DoNotSendToClient]
        public MaterialOverlayPriceValues<MaterialPriceListCustomerOverlay> ParentCustomerOverlays
        {
            get => parentCustomerOverlays;
            set
            {
                if (Equals(parentCustomerOverlays, value))
                {
                    return;
                }

                parentCustomerOverlays = value;
                // ParentOverlays reads this same field, so listeners bound to the interface-typed
                // property are told of the change as well.
                NotifyOfPropertyChange(nameof(ParentOverlays));
                NotifyOfPropertyChange(nameof(ParentCustomerOverlays));
            }
        }

        [JsonIgnore]
        public override IMaterialOverlayPriceValues OverlayPriceValues
        {
            get => CustomerOverlayPriceValues;
            set
            {
                if (Equals(OverlayPriceValues, value))
                {
                    return;
                }

                // Same type filter as ParentOverlays: a collection of another overlay type is not
                // stored.
                if (value is MaterialOverlayPriceValues<MaterialPriceListCustomerOverlay> valueForOverlayPriceValues)
                {
                    CustomerOverlayPriceValues = valueForOverlayPriceValues;
                }

                NotifyOfPropertyChange(nameof(OverlayPriceValues));
            }
        }

        /// <summary>
        /// Backing store read by both OverlayPriceValues and CustomerOverlayPriceValues.
        /// </summary>
        private MaterialOverlayPriceValues<MaterialPriceListCustomerOverlay> customerOverlayPriceValues;

        public MaterialOverlayPriceValues<MaterialPriceListCustomerOverlay> CustomerOverlayPriceValues
        {
            get => customerOverlayPriceValues;
            set
            {
                if (Equals(customerOverlayPriceValues, value))
                {
                    return;
                }

                customerOverlayPriceValues = value;
                NotifyOfPropertyChange(nameof(OverlayPriceValues));
                NotifyOfPropertyChange(nameof(CustomerOverlayPriceValues));
            }
        }

        /// <summary>
        /// Maps this class to its own domain type, distinct from the site overlay's.
        /// </summary>
        public override NorrorelDomainType GetMappedDomainType()
        {
            return BestmixDomainType.MaterialPriceListCustomerOverlay;
        }

        #endregion
    }
}
