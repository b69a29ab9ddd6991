/*
 * Holds the customer-level ingredient overlay. Its parent overlays and its own analysis values are
 * stored in collections typed to this class, and the base class reaches them through the untyped
 * IOverlayAnalysisValues properties. The constructor fills both collections after the base
 * constructor has set Analysis and Changes. Each untyped setter stores a value only when it is the
 * typed collection, and passes it on to the typed property, which raises the notices for both
 * names.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class IngredientCustomerOverlay : IngredientOverlay, IHasDryMatterOverlay
    {
        private OverlayAnalysisValues<IngredientCustomerOverlay> _parentCustomerOverlays;
        private OverlayAnalysisValues<IngredientCustomerOverlay> _customerAnalysisValues;

        public IngredientCustomerOverlay()
        {
            InitializeParentOverlays();
            InitializeOverlayAnalysisValues();
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            // The security key depends only on CustomerId, which is why the CustomerId setter also
            // raises a change notice for SecurityKey.
            get => CreateSecurityKey(CustomerId);
        }

        private int _customerId;
        [ProtectedField]
        [DomainKeyField(3)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Customer")]
        public override int CustomerId
        {
            get => _customerId;
            set
            {
                if (_customerId == value)
                {
                    return;
                }
                // Writes this class's own field rather than the base one, so only the SecurityKey
                // and CustomerId notices below are raised here.
                _customerId = value;
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }

        public override void InitializeParentOverlays()
        {
            ParentOverlays = new OverlayAnalysisValues<IngredientCustomerOverlay>();
        }

        public override void InitializeOverlayAnalysisValues()
        {
            OverlayAnalysisValues = new OverlayAnalysisValues<IngredientCustomerOverlay>();
            MergedAnalysis = new AnalysisValueCollection();
        }

        [JsonIgnore]
        public override IOverlayAnalysisValues ParentOverlays 
        {
            get => ParentCustomerOverlays;
            set
            {
                if (Equals(ParentOverlays, value))
                {
                    return;
                }

                // A null or differently typed value is not stored: the old collection stays and
                // only the notice below fires. A typed value goes through ParentCustomerOverlays,
                // whose setter already notifies ParentOverlays, so that notice is raised twice.
                if (value is OverlayAnalysisValues<IngredientCustomerOverlay> valuesOverlay)
                {
                    ParentCustomerOverlays = valuesOverlay;
                }

                NotifyOfPropertyChange(nameof(ParentOverlays));
            }
        }

        [DoNotSendToClient]
        public OverlayAnalysisValues<IngredientCustomerOverlay> ParentCustomerOverlays
        {
            get => _parentCustomerOverlays;
            set
            {
                if (Equals(_parentCustomerOverlays, value))
                {
                    return;
                }
                _parentCustomerOverlays = value;
                NotifyOfPropertyChange(nameof(ParentOverlays));
                NotifyOfPropertyChange(nameof(ParentCustomerOverlays));
            }
        }

        /// <summary>
        /// Ignored by JSON; the same collection is written through CustomerAnalysisValues, which
        /// carries no JsonIgnore.
        /// </summary>
        [JsonIgnore]
        public override IOverlayAnalysisValues OverlayAnalysisValues
        {
            get => CustomerAnalysisValues;
            set
            {
                if (Equals(OverlayAnalysisValues, value))
                {
                    return;
                }

                if (value is OverlayAnalysisValues<IngredientCustomerOverlay> valuesOverlay)
                {
                    CustomerAnalysisValues = valuesOverlay;
                }

                NotifyOfPropertyChange(nameof(OverlayAnalysisValues));
            }
        }

        public OverlayAnalysisValues<IngredientCustomerOverlay> CustomerAnalysisValues
        {
            get => _customerAnalysisValues;
            set
            {
                if (Equals(_customerAnalysisValues, value))
                {
                    return;
                }
                _customerAnalysisValues = value;
                NotifyOfPropertyChange(nameof(OverlayAnalysisValues));
                NotifyOfPropertyChange(nameof(CustomerAnalysisValues));
            }
        }

        public override NorrorelDomainType GetMappedDomainType()
        {
            // A new overlay whose keys are both still 0 maps to the customer overlay type.
            // Otherwise the base rules on -1 apply, e.g. SiteId -1 with CustomerId 12 also maps to
            // the customer overlay.
            if (SiteId == 0 && CustomerId == 0)
            {
                return BestmixDomainType.IngredientCustomerOverlay;
            }

            return base.GetMappedDomainType();
        }

        public bool HasAnalysis()
        {
            return Analysis.IsNotNullOrEmpty();
        }
    }
}
