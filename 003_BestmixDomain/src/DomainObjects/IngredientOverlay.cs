/*
 * Shared base for ingredient overlays that hold site- or customer-level values such as analysis,
 * density, reference nutrient and dry matter for one ingredient. Identity is the triple
 * IngredientId, SiteId, CustomerId, which builds DomainKey. A -1 in SiteId or CustomerId marks
 * that level as absent and drives both DisplayValue and GetMappedDomainType. Ingredient, Site,
 * Customer and Equation are looked up from their ids on every read, so each id setter raises
 * change notices for the properties derived from it. Subclasses supply the typed storage behind
 * ParentOverlays and OverlayAnalysisValues.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Ingredient;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public abstract class IngredientOverlay : DomainObject, IIngredientOverlay
    {
        /// <summary>
        /// Created in the constructor, so Changes is non-null on a new overlay until a caller
        /// replaces it.
        /// </summary>
        private IngredientOverlayChangesTracker _changes;
        private int? _referenceNutrientId;
        private double? _referenceNutrientValue;
        private double? _visualReferenceNutrientValue;
        private double? _density;
        private double? _visualDensity;
        private int _ingredientId;
        private int _siteId;
        private int _customerId;
        private AnalysisValueCollection _analysis;
        private double? _dryMatterValue;
        private bool _isMockOverlay;
        private string _overlayDescription;
        private AnalysisValueCollection _mergedAnalysis;
        private string _reasonForChange;
        private string _parentIngredientDomainKey;
        public IngredientOverlayChangesTracker Changes
        {
            get => _changes;
            set
            {
                if (Equals(_changes, value))
                {
                    return;
                }
                _changes = value;
                NotifyOfPropertyChange(nameof(Changes));
            }
        }

        protected IngredientOverlay()
        {
            // Runs before the derived constructor, so Analysis and Changes exist before a subclass
            // builds its overlay collections; both go through their setters and raise change
            // notices.
            Analysis = new AnalysisValueCollection();
            Changes = new IngredientOverlayChangesTracker(); 
        }

        [JsonIgnore]
        public override string DomainKey
        {
            // Joins the three key fields in their DomainKeyField order 1, 2, 3; a change to any of
            // them raises a DomainKey notice.
            get => CreateDomainKey(IngredientId, SiteId, CustomerId);
        }

        /// <summary>
        /// Fixed values: analysis is always per base unit and there is no separate base value.
        /// </summary>
        [JsonIgnore]
        public bool PerBaseForAnalysisUnit => true;

        [JsonIgnore]
        public double? AnalysisBaseValue => null;

        /// <summary>
        /// The reference nutrient of ReferenceNutrientId (IHasReferenceNutrient), looked up on read.
        /// </summary>
        [JsonIgnore]
        public ListNutrient ReferenceNutrient => GetListObject<ListNutrient>(ReferenceNutrientId);

        [JsonIgnore]
        public int? ReferenceNutrientId
        {
            get => _referenceNutrientId;
            set
            {
                // Equals(object, object) boxes the nullables and compares by value, so setting the
                // same number, or null over null, returns early without a notice.
                if (Equals(_referenceNutrientId, value))
                {
                    return;
                }
                _referenceNutrientId = value;
                NotifyOfPropertyChange(nameof(ReferenceNutrientId));
            }
        }

        [JsonIgnore]
        public double? ReferenceNutrientValue
        {
            get => _referenceNutrientValue;
            set
            {
                if (Equals(_referenceNutrientValue, value))
                {
                    return;
                }
                _referenceNutrientValue = value;
                NotifyOfPropertyChange(nameof(ReferenceNutrientValue));
            }
        }

        [JsonIgnore]
        public double? VisualReferenceNutrientValue
        {
            get => _visualReferenceNutrientValue;
            set
            {
                if (Equals(_visualReferenceNutrientValue, value))
                {
                    return;
                }
                _visualReferenceNutrientValue = value;
                NotifyOfPropertyChange(nameof(VisualReferenceNutrientValue));
            }
        }

        /// <summary>
        /// Always null for overlays, like AnalysisBaseValue.
        /// </summary>
        [JsonIgnore]
        public double? ReferenceNutrientBase => null;

        public double? Density
        {
            get => _density;
            set
            {
                if (Equals(_density, value))
                {
                    return;
                }
                _density = value;
                NotifyOfPropertyChange(nameof(Density));
            }
        }

        public double? VisualDensity
        {
            get => _visualDensity;
            set
            {
                if (Equals(_visualDensity, value))
                {
                    return;
                }
                _visualDensity = value;
                NotifyOfPropertyChange(nameof(VisualDensity));
            }
        }

        [ProtectedField]
        [DomainKeyField(1)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Ingredient")]
        public int IngredientId
        {
            get => _ingredientId;
            set
            {
                if (_ingredientId == value)
                {
                    return;
                }
                // Besides DomainKey, every property read through Ingredient is notified, because
                // its value now comes from a different list object.
                _ingredientId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(EquationId));
                NotifyOfPropertyChange(nameof(Equation));
                NotifyOfPropertyChange(nameof(AnalysisBase));
                NotifyOfPropertyChange(nameof(PriceBase));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(IngredientDescription));
                NotifyOfPropertyChange(nameof(IngredientId));
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Ingredient")]
        public ListIngredient Ingredient 
        {
            get => GetListObject<ListIngredient>(IngredientId);
        }

        [JsonIgnore]
        [FieldToken("Field_Equation")]
        public int? EquationId
        {
            // Taken from the linked list ingredient on each read, not stored on the overlay;
            // AnalysisBase and PriceBase work the same way.
            get => Ingredient.EquationId;
        }

        [JsonIgnore]
        public ListEquation Equation 
        {
            // Resolved in two lookups: IngredientId to the list ingredient, then its EquationId to
            // the list equation.
            get => GetListObject<ListEquation>(EquationId);
        }

        [ProtectedField]
        [DomainKeyField(2)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Site")]
        public virtual int SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value)
                {
                    return;
                }
                // Site and DisplayValue depend on this id, so they are notified with it.
                _siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Site")]
        public ListSite Site
        {
            get => GetListObject<ListSite>(SiteId);
        }

        [ProtectedField]
        [DomainKeyField(3)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Customer")]
        public virtual int CustomerId
        {
            get => _customerId;
            set
            {
                if (_customerId == value)
                {
                    return;
                }
                // Customer and DisplayValue read this id; DisplayValue also drops the customer
                // part when it is -1.
                _customerId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Customer")]
        public ListCustomer Customer
        {
            get => GetListObject<ListCustomer>(CustomerId);
        }

        [JsonIgnore]
        [FieldToken("Field_AnalysisBase")]
        public BestmixAnalysisBase AnalysisBase
        {
            get => Ingredient.AnalysisBase;
        }

        [DatabaseField]
        [RefMapId(7)]
        public AnalysisValueCollection Analysis
        {
            get => _analysis;
            set
            {
                // Only a new collection raises a notice; edits inside the current one raise none
                // from this setter.
                if (Equals(_analysis, value))
                {
                    return;
                }
                _analysis = value;
                NotifyOfPropertyChange(nameof(Analysis));
            }
        }

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_ValueOnDryMatter")]
        public double? DryMatterValue
        {
            get => _dryMatterValue;
            set
            {
                if (Equals(_dryMatterValue, value))
                {
                    return;
                }
                _dryMatterValue = value;
                NotifyOfPropertyChange(nameof(DryMatterValue));
            }
        }

        [JsonIgnore]
        public BestmixPriceBase PriceBase
        {
            get => Ingredient.PriceBase;
        }

        [JsonIgnore]
        IEnumerable<IHasAnalysisOverlay> IHasAnalysisOverlay.OverlayAnalysisValues => OverlayAnalysisValues;

        public bool IsMockOverlay
        {
            get => _isMockOverlay;
            set
            {
                if (_isMockOverlay == value)
                {
                    return;
                }
                _isMockOverlay = value;
                NotifyOfPropertyChange(nameof(IsMockOverlay));
            }
        }

        [JsonIgnore]
        public override string DisplayValue
        {
            // Builds code, description, then site label and site description, joined by " - ", and
            // appends " - " plus customer label and customer description unless CustomerId is -1.
            // A blank OverlayDescription falls back to the ingredient's description. Example: code
            // A1, no overlay description, site Mill, CustomerId -1 gives "A1 - ingredient text -
            // site label Mill".
            get => $"{Ingredient.Code} - {(string.IsNullOrWhiteSpace(OverlayDescription) ? Ingredient.DescriptionOrNoDescription : OverlayDescription)} - {BestmixToken.Field_Site.TokenTranslatedValue} {Site?.DescriptionOrNoDescription}{(CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription)}";
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_CustomerOverlayDescription")]
        public string OverlayDescription
        { 
            get => _overlayDescription;
            set
            {
                // Ordinal comparison, so a change in case alone counts as a change. DisplayValue
                // and IngredientDescription are notified because both fall back to the ingredient
                // text when this is blank.
                if (string.Equals(_overlayDescription, value,StringComparison.Ordinal))
                {
                    return;
                }
                _overlayDescription = value;
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(IngredientDescription));
                NotifyOfPropertyChange(nameof(OverlayDescription));
            }
        }

        [JsonIgnore]
        public string IngredientDescription
        {
            // Same fallback as DisplayValue: the overlay's own description wins unless it is null,
            // empty or whitespace; a missing list ingredient yields null.
            get => string.IsNullOrWhiteSpace(OverlayDescription) ? Ingredient?.DescriptionText : OverlayDescription;
        }
        
        public override NorrorelDomainType GetMappedDomainType()
        {
            // A specific type needs exactly one level at -1. SiteId -1 with CustomerId 7 maps to
            // the customer overlay, and CustomerId -1 with SiteId 3 maps to the site overlay. Both
            // -1 or neither falls to the base mapping.
            if (SiteId == -1 && CustomerId != -1)
            {
                return BestmixDomainType.IngredientCustomerOverlay;
            }

            if ( CustomerId==-1 && SiteId != -1)
            {
                return BestmixDomainType.IngredientSiteOverlay;
            }

            return base.GetMappedDomainType();
        }

        /// <summary>
        /// Not marked as a database field; IngredientCustomerOverlay creates an empty one in
        /// InitializeOverlayAnalysisValues.
        /// </summary>
        public AnalysisValueCollection MergedAnalysis
        {
            get => _mergedAnalysis;
            set
            {
                if (Equals(_mergedAnalysis, value))
                {
                    return;
                }
                _mergedAnalysis = value;
                NotifyOfPropertyChange(nameof(MergedAnalysis));
            }
        }

        [DatabaseField]
        [FieldToken("Field_ReasonForChange")]
        public string ReasonForChange
        { 
            get => _reasonForChange;
            set
            {
                if (string.Equals(_reasonForChange, value, StringComparison.Ordinal))
                {
                    return;
                }
                _reasonForChange = value;
                NotifyOfPropertyChange(nameof(ReasonForChange));
            }
        }

        [DoNotSendToClient]
        public string ParentIngredientDomainKey
        {
            get => _parentIngredientDomainKey;
            set
            {
                if (string.Equals(_parentIngredientDomainKey, value, StringComparison.Ordinal))
                {
                    return;
                }
                _parentIngredientDomainKey = value;
                NotifyOfPropertyChange(nameof(ParentIngredientDomainKey));
            }
        }
        
        /// <summary>
        /// IngredientCustomerOverlay backs this with a collection typed to itself; its setter
        /// stores only that type and ignores others.
        /// </summary>
        public abstract IOverlayAnalysisValues ParentOverlays { get; set; }

        public abstract IOverlayAnalysisValues OverlayAnalysisValues { get; set; }
        
        /// <summary>
        /// IngredientCustomerOverlay calls both from its constructor to create empty collections;
        /// its OverlayAnalysisValues setup also replaces MergedAnalysis.
        /// </summary>
        public abstract void InitializeParentOverlays();

        public abstract void InitializeOverlayAnalysisValues();

    }
}
