/*
 * Carries the analysis overlay for one ingredient, optionally narrowed to a lot, keyed by
 * IngredientId plus LotId. It holds an AnalysisValueCollection, a dry matter value, reference
 * nutrient values and density values. It also holds lists that link it to parent overlays and to
 * nested overlays. Ingredient, Lot and AnalysisBase are derived on read: AnalysisBase uses the
 * override when one is set and falls back to the ingredient's own base otherwise. Each setter
 * skips unchanged values and notifies dependent properties along with its own. Analysis stays null
 * until InitializeDomainObject runs (through the constructor with true) or a collection is
 * assigned.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Implements several analysis interfaces. PerBaseForAnalysisUnit is fixed at true, and
    /// AnalysisBaseValue and ReferenceNutrientBase are fixed at null.
    /// </summary>
    public class EntityIngredientOverlays : BlobValue, IHasAnalysisOverlay, IHasAnalysis, IHasReferenceNutrient, IHasDensity, IHasIngredient
    {
        #region FIELDS

        private int? _referenceNutrientId;
        private double? _referenceNutrientValue;
        private double? _visualReferenceNutrientValue;
        private double? _density;
        private double? _visualDensity;
        private int _ingredientId;
        private int? _lotId;
        /// <summary>
        /// Null means no override, so AnalysisBase falls back to the ingredient's analysis base.
        /// </summary>
        private BestmixAnalysisBase _analysisBaseOverride;
        private AnalysisValueCollection _analysis;
        /// <summary>
        /// Held and notified here only; nothing in this class reads it.
        /// </summary>
        private List<IHasAnalysisOverlay> _parentOverlays;
        private List<EntityIngredientOverlays> _overlayAnalysisValues;
        private double? _dryMatterValue;

        #endregion FIELDS

        #region DOMAIN KEY

        [JsonIgnore]
        public override string DomainKey
        {
            // Combines both key fields, so the same ingredient with a different or absent lot
            // gives a different key.
            get { return CreateDomainKey(IngredientId, LotId); }
        }

        #endregion DOMAIN KEY

        #region CONSTRUCTION

        /// <summary>
        /// Leaves Analysis null.
        /// </summary>
        public EntityIngredientOverlays()
        { }

        public EntityIngredientOverlays(bool initialize)
        {
            // Passing false behaves exactly like the parameterless constructor.
            if (initialize)
                InitializeDomainObject();
        }

        #endregion CONSTRUCTION

        #region INITIALIZE

        public void InitializeDomainObject()
        {
            // Assigns through the property setter, so it replaces any existing collection and
            // raises the Analysis notification.
            Analysis = new AnalysisValueCollection();
        }

        #endregion INITIALIZE

        #region Properties

        #region NUTRIENTS

        /// <summary>
        /// Constant: values of this overlay are always treated as per base for the analysis unit.
        /// </summary>
        [JsonIgnore]
        public bool PerBaseForAnalysisUnit
        {
            get { return true; }
        }

        [JsonIgnore]
        public double? AnalysisBaseValue
        {
            // Always null; this overlay carries no own analysis base value.
            get { return null; }
        }

        /// <summary>
        /// The reference nutrient of ReferenceNutrientId (IHasReferenceNutrient), looked up on read.
        /// </summary>
        [JsonIgnore]
        public ListNutrient ReferenceNutrient => GetListObject<ListNutrient>(ReferenceNutrientId);

        /// <summary>
        /// Marked JsonIgnore, so it is kept in memory only and is not written to JSON.
        /// </summary>
        [JsonIgnore]
        public int? ReferenceNutrientId
        {
            get { return _referenceNutrientId; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as
                // different, so only a real change notifies.
                if (Nullable.Equals(_referenceNutrientId, value))
                    return;

                _referenceNutrientId = value;

                NotifyOfPropertyChange(() => ReferenceNutrientId);
            }
        }

        [JsonIgnore]
        public double? ReferenceNutrientValue
        {
            get { return _referenceNutrientValue; }
            set
            {
                if (Nullable.Equals(_referenceNutrientValue, value))
                    return;

                _referenceNutrientValue = value;

                NotifyOfPropertyChange(() => ReferenceNutrientValue);
            }
        }

        [JsonIgnore]
        public double? VisualReferenceNutrientValue
        {
            get { return _visualReferenceNutrientValue; }
            set
            {
                if (Nullable.Equals(_visualReferenceNutrientValue, value))
                    return;

                _visualReferenceNutrientValue = value;

                NotifyOfPropertyChange(() => VisualReferenceNutrientValue);
            }
        }

        [JsonIgnore]
        public double? ReferenceNutrientBase
        {
            // Always null for this overlay.
            get { return null; }
        }

        public double? Density
        {
            get { return _density; }
            set
            {
                if (Nullable.Equals(_density, value))
                    return;

                _density = value;

                NotifyOfPropertyChange(() => Density);
            }
        }

        public double? VisualDensity
        {
            get { return _visualDensity; }
            set
            {
                if (Nullable.Equals(_visualDensity, value))
                    return;

                _visualDensity = value;

                NotifyOfPropertyChange(() => VisualDensity);
            }
        }

        #endregion NUTRIENTS

        #region INGREDIENT

        /// <summary>
        /// First part of the domain key. A change also invalidates Ingredient and AnalysisBase,
        /// because AnalysisBase can fall back to the ingredient.
        /// </summary>
        [ProtectedField, DomainKeyField(1), RequiredField, DatabaseField, AlwaysAvailableField, FieldToken("Field_Ingredient"), JsonProperty("IngredientId")]
        public int IngredientId
        {
            get { return _ingredientId; }
            set
            {
                if (_ingredientId == value)
                    return;

                _ingredientId = value;

                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Ingredient);
                NotifyOfPropertyChange(() => AnalysisBase);
                NotifyOfPropertyChange(() => IngredientId);
            }
        }

        [JsonIgnore, FieldToken("Field_Ingredient")]
        public ListIngredient Ingredient
        {
            get { return GetListObject<ListIngredient>(IngredientId); }
        }

        #endregion INGREDIENT

        #region LOT

        /// <summary>
        /// Second, optional part of the domain key. Null means the overlay applies to the
        /// ingredient regardless of lot.
        /// </summary>
        [DomainKeyField(2), FieldToken("Field_Lot"), JsonProperty("LotId")]
        public int? LotId
        {
            get { return _lotId; }
            set
            {
                if (Nullable.Equals(_lotId, value))
                    return;

                _lotId = value;

                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Lot);
                NotifyOfPropertyChange(() => LotId);
            }
        }

        [JsonIgnore, FieldToken("Field_Lot")]
        public ListLot Lot
        {
            get
            {
                // No lookup happens when LotId is null. Lot is then null as well.
                return LotId.HasValue ? GetListObject<ListLot>(LotId.Value) : null;
            }
        }

        #endregion LOT

        #region ANALYSIS OVERLAY

        [JsonIgnore]
        public BestmixAnalysisBase AnalysisBaseOverride
        {
            get { return _analysisBaseOverride; }
            set
            {
                // The static object Equals is used, so the same instance, or one the type
                // considers equal, is ignored.
                if (Equals(_analysisBaseOverride, value))
                    return;

                _analysisBaseOverride = value;

                // AnalysisBase is computed from this override, so bindings on it are refreshed as
                // well.
                NotifyOfPropertyChange(() => AnalysisBase);
                NotifyOfPropertyChange(() => AnalysisBaseOverride);
            }
        }

        [FieldToken("Field_AnalysisBase"), JsonIgnore]
        public BestmixAnalysisBase AnalysisBase
        {
            // The override wins when set. Otherwise the ingredient resolved from IngredientId
            // supplies the base, so IngredientId must point to a resolvable ingredient.
            get { return AnalysisBaseOverride ?? Ingredient.AnalysisBase; }
        }

        public void SetAnalysisBase(BestmixAnalysisBase analysisBase)
        {
            // Always throws. The effective base here can only be changed through
            // AnalysisBaseOverride or by changing the ingredient.
            throw new InvalidOperationException($"Cannot change analysisbase of {nameof(EntityIngredientOverlays)}");
        }

        [DatabaseField]
        [JsonProperty("Analysis")]
        public AnalysisValueCollection Analysis
        {
            get { return _analysis; }
            set
            {
                // Only replacing the collection notifies. Adding or removing values inside the
                // same collection does not pass through this setter.
                if (Equals(_analysis, value))
                    return;

                _analysis = value;

                NotifyOfPropertyChange(() => Analysis);
            }
        }

        #endregion ANALYSIS OVERLAY

        /// <summary>
        /// Not sent to clients, per its attribute. It links this overlay to the overlays it is
        /// layered on.
        /// </summary>
        [DoNotSendToClient]
        public List<IHasAnalysisOverlay> ParentOverlays
        {
            get { return _parentOverlays; }
            set
            {
                if (Equals(_parentOverlays, value))
                    return;

                _parentOverlays = value;

                NotifyOfPropertyChange(() => ParentOverlays);
            }
        }

        public List<EntityIngredientOverlays> OverlayAnalysisValues
        {
            get
            {
                return _overlayAnalysisValues;
            }
            set
            {
                if (Equals(_overlayAnalysisValues, value))
                    return;

                _overlayAnalysisValues = value;

                // Also raised under the explicit interface member's full name, so listeners bound
                // through IHasAnalysisOverlay see the change too.
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasAnalysisOverlay.OverlayAnalysisValues");
                NotifyOfPropertyChange(() => OverlayAnalysisValues);
            }
        }

        [JsonIgnore]
        IEnumerable<IHasAnalysisOverlay> IHasAnalysisOverlay.OverlayAnalysisValues => OverlayAnalysisValues;

        [ProtectedField, DatabaseField, AlwaysAvailableField, FieldToken("Field_ValueOnDryMatter"), JsonProperty("DryMatterValue")]
        public double? DryMatterValue
        {
            get { return _dryMatterValue; }
            set
            {
                #region NEW VALUE = PREVIOUS VALUE
                // Nullable.Equals makes clearing an already null value, or repeating the same
                // value, a no-op.
                if (Nullable.Equals(_dryMatterValue, value))
                    return;
                #endregion NEW VALUE = PREVIOUS VALUE

                _dryMatterValue = value;

                #region RAISE EVENTS
                NotifyOfPropertyChange(() => DryMatterValue);
                #endregion RAISE EVENTS
            }
        }
        #endregion Properties
    }
}
