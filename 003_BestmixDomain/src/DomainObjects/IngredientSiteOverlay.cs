/*
 * Holds analysis overlay values for one site. The structure mirrors the price-list site overlay:
 * SiteId feeds the security key, and the interface-typed ParentOverlays and OverlayAnalysisValues
 * read through fields typed as OverlayAnalysisValues<IngredientSiteOverlay>. The constructor
 * initializes the parent overlays, this overlay's own analysis values and an empty merged analysis
 * collection. An ApplicableForSites id list is kept alongside, and the mapped domain type depends
 * on whether the overlay is a mock or has neither a site nor a customer.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class IngredientSiteOverlay : IngredientOverlay, IHasDryMatterOverlay
    {
        private int _siteId;
        private OverlayAnalysisValues<IngredientSiteOverlay> _parentSiteOverlays;
        private List<int> _applicableForSites;
        private OverlayAnalysisValues<IngredientSiteOverlay> _siteAnalysisValues;

        public IngredientSiteOverlay()
        {
            InitializeParentOverlays();
            InitializeOverlayAnalysisValues();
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
                if (_siteId == value) return;

                _siteId = value;

                // SecurityKey is computed from SiteId, so it is raised together with the id.
                this.NotifyOfPropertyChange(nameof(SecurityKey));
                this.NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        public override void InitializeParentOverlays()
        {
            // Goes through the interface setter, which stores the new collection because the
            // getter still returns null at construction.
            ParentOverlays = new OverlayAnalysisValues<IngredientSiteOverlay>();
        }
        
        public override void InitializeOverlayAnalysisValues()
        {
            OverlayAnalysisValues = new OverlayAnalysisValues<IngredientSiteOverlay>();
            // Besides the overlay values, this also replaces MergedAnalysis with an empty
            // collection, so calling it again discards any merged results.
            MergedAnalysis = new AnalysisValueCollection();
        }

        /// <summary>
        /// Use the fitting populated object directly to ensure that the object gets the right type and protected fields after deserialization
        /// </summary>
        [JsonIgnore]
        public override IOverlayAnalysisValues ParentOverlays
        {
            get { return ParentSiteOverlays; }
            set
            {
                if (Equals(ParentOverlays, value))
                {
                    return;
                }
                // A null value or one of another IOverlayAnalysisValues type is not stored, but
                // the notification below still fires.
                var overlayValue = value as OverlayAnalysisValues<IngredientSiteOverlay>;
                if (overlayValue != null)
                {
                    ParentSiteOverlays = overlayValue;
                }

                this.NotifyOfPropertyChange(nameof(ParentOverlays));
            }
        }

        [DoNotSendToClient]
        public OverlayAnalysisValues<IngredientSiteOverlay> ParentSiteOverlays
        {
            get { return _parentSiteOverlays; }
            set
            {
                if (Equals(_parentSiteOverlays, value))
                {
                    return;
                }

                _parentSiteOverlays = value;

                // ParentOverlays reads this field, so both property names are raised.
                this.NotifyOfPropertyChange(nameof(ParentOverlays));
                this.NotifyOfPropertyChange(nameof(ParentSiteOverlays));
            }
        }

        [DoNotSendToClient]
        public List<int> ApplicableForSites
        {
            get { return _applicableForSites; }
            set
            {
                // Equals on a List<int> compares references, so a new list with the same ids still
                // replaces the old one and notifies, while changing the current list in place
                // raises nothing.
                if (Equals(_applicableForSites, value))
                {
                    return;
                }

                _applicableForSites = value;

                this.NotifyOfPropertyChange(nameof(ApplicableForSites));
            }
        }


        /// <summary>
        /// Use the fitting populated object directly to ensure that the object gets the right type and protected fields after deserialization
        /// </summary>
        [JsonIgnore]
        public override IOverlayAnalysisValues OverlayAnalysisValues
        {
            get { return SiteAnalysisValues; }
            set
            {
                if (Equals(OverlayAnalysisValues, value))
                {
                    return;
                }
                // Only a collection of the matching generic type reaches SiteAnalysisValues;
                // anything else leaves the stored collection unchanged.
                var overlayValue = value as OverlayAnalysisValues<IngredientSiteOverlay>;
                if (overlayValue != null)
                {
                    SiteAnalysisValues = overlayValue;
                }

                this.NotifyOfPropertyChange(nameof(OverlayAnalysisValues));
            }
        }

        public OverlayAnalysisValues<IngredientSiteOverlay> SiteAnalysisValues
        {
            get { return _siteAnalysisValues; }
            set
            {
                if (Equals(_siteAnalysisValues, value))
                {
                    return;
                }

                _siteAnalysisValues = value;

                // OverlayAnalysisValues returns this field, so it is raised with the typed name.
                this.NotifyOfPropertyChange(nameof(OverlayAnalysisValues));
                this.NotifyOfPropertyChange(nameof(SiteAnalysisValues));
            }
        }

        public override NorrorelDomainType GetMappedDomainType()
        {
            // With SiteId 0 and CustomerId 0 this returns the site overlay type; with SiteId 5 and
            // CustomerId 0 it defers to the base mapping unless the overlay is a mock.
            if (IsMockOverlay || (SiteId == 0 && CustomerId == 0))
            {
                return BestmixDomainType.IngredientSiteOverlay;
            }

            return base.GetMappedDomainType();
        }

        public bool HasAnalysis()
        {
            // The answer comes from the framework's IsNotNullOrEmpty check on Analysis, not from
            // the overlay or merged collections.
            return Analysis.IsNotNullOrEmpty();
        }
    }
}
