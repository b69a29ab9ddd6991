/*
 * Defines a ration formula domain object that keeps its stored fields, its feeding-sheet and
 * loading-sheet settings, and values derived from them and from the base Formula for reports and
 * equations. Each stored property uses the same setter pattern: compare the old and new value,
 * assign only when they differ, then raise change notifications for itself and for derived
 * properties that read it. That is how dependents such as SecurityKey, the formatted feeding-sheet
 * bounds or ApplyFactor100ToComposition get refreshed. Constraint collections resolve through
 * RationDimension when the base dimension flags are set, and fall back to the formula's own
 * collections otherwise. Most report values read through ReportData or on-top visual descriptors
 * and are left out of JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;
using Norrorel.Framework.DomainObjects.Common;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;
using Bestmix.Domain.Exceptions;
using Norrorel.Framework.Security;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    /// <summary>
    /// Ration Formula 
    /// </summary>
    public sealed class Ration : Formula, IHasDomainSubType<BestmixRationSubType>, IHasSetOptimizationOn, IHasFeedingSheet
    {
		/// <summary>
		/// Delegates to Ration(true), so a plain new Ration() always runs InitializeAllFields and
		/// starts with empty constraint collections, an empty feeding-sheet result and the
		/// NoEvaporation method name.
		/// </summary>
		public Ration() : this(true)
		{
		}

		/// <summary>
		/// Passing false skips InitializeAllFields, so the three constraint collections,
		/// FeedingSheetResult and EvaporationMethodName stay null until a caller assigns them. On
		/// such an instance BasisNutrientConstraints can return null when no dimension supplies a
		/// collection.
		/// </summary>
		public Ration(bool initializeAllFields)
		{
			if (initializeAllFields)
				InitializeAllFields();
		}

		/// <summary>
		/// InitializeFormula runs first so base fields are ready before the ration-specific ones.
		/// The values are assigned through the properties rather than the backing fields, so each
		/// assignment raises its notifications. On a fresh object every new value differs from
		/// null, so all of them fire. The evaporation method is kept as a name string, the same way
		/// as the other enum-name fields here.
		/// </summary>
		public override void InitializeAllFields()
		{
			InitializeFormula();
			FormulaBasisNutrientConstraints = new NutrientConstraintCollection();
			FormulaConcentrateNutrientConstraints = new NutrientConstraintCollection();
			FormulaGeneralConstraints = new GeneralConstraintCollection();
			FeedingSheetResult = [];
			EvaporationMethodName = BestmixFormulaEvaporationMethod.NoEvaporation.Name;
		}
        
        /// <summary>
        /// A ration never has a fixed composition. The value is computed rather than stored, and
        /// JsonIgnore keeps it out of serialized JSON like the other derived members.
        /// </summary>
        [JsonIgnore]
        public override bool HasFixedComposition => false;

        /// <summary>
        /// Built by the base CreateDomainKey from Code, SiteId, CustomerId and Version. Rations
        /// that share code, site and customer are therefore told apart only by Version.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, SiteId, CustomerId, Version);

        /// <summary>
        /// Built from folder, site, customer, animal type and template. TemplateId is one of these
        /// inputs, which is why the TemplateId setter raises a SecurityKey notification.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, SiteId, CustomerId, AnimalTypeId, TemplateId);

        /// <summary>
        /// Returns Version only when UseRecipeVersions is true and null otherwise, so no version is
        /// shown at all. Example: Version 4 with UseRecipeVersions false gives null; with it true,
        /// 4.
        /// </summary>
        [JsonIgnore]
        public override int? DisplayVersion
        {
            get
            {
                if (!UseRecipeVersions)
                return null;
                return Version;
            }
        }

        #region ---------------------------------------------------------------- RationType
        
		/// <summary>
		/// Holds the name of a BestmixRationSubType value rather than the value itself. The setter
		/// compares names ordinally, so a change in letter case counts as a change.
		/// </summary>
		private string _rationTypeName;
		/// <summary>
		/// When the name changes, the setter notifies DomainSubTypeShort and the three
		/// feeding-sheet flags, because each of them is computed from this name. If one of those
		/// notifications were dropped, a bound view would keep a stale label or enabled state until
		/// something else refreshed it.
		/// </summary>
		[DatabaseField]
		[RequiredField]
		[ReadOnlyForExistingEntity]
		[AlwaysAvailableField]
		[EnumNameField("DomainSubType")]
		[FieldToken(nameof(BestmixToken.Field_Type))]
		public override string DomainSubTypeName
        {
			get
			{
				return _rationTypeName;
			}
			set
			{
				if (!string.Equals(_rationTypeName, value, StringComparison.Ordinal))
				{
				  	_rationTypeName = value;
					NotifyOfPropertyChange("DomainSubTypeShort");
					NotifyOfPropertyChange("FeedingSheetNotApplicableForType");
					NotifyOfPropertyChange("FeedingSheetParameterRangeNotAllowed");
					NotifyOfPropertyChange("FeedingSheetParameterRangeAllowed");
					NotifyOfPropertyChange("DomainSubTypeName");
				}
			}
		}

        /// <summary>
        /// Only an exact match with PercentualRation's name gives the Percentual label. Any other
        /// value, including null or AbsoluteRation, gives the translated Absolute label.
        /// </summary>
        [JsonIgnore]
        public override string DomainSubTypeShort
        {
            get
            {
                if (DomainSubTypeName == BestmixRationSubType.PercentualRation.Name)
                    return BestmixToken.UiLabel_Percentual.TokenTranslatedValue;
                else
                    return BestmixToken.UiLabel_Absolute.TokenTranslatedValue;
            }
        }

        #endregion

        #region ---------------------------------------------------------------- FormulaReferenceValuesOnTop
        
		private FormulaReferenceValuesOnTop _formulaReferenceValuesOnTop;
		
		/// <summary>
		/// Changing this value notifies only itself. The report reference members further down read
		/// ReferenceValuesOnTop, not this property.
		/// </summary>
		[DatabaseField]
		[RefMapId(23)]
		public override FormulaReferenceValuesOnTop FormulaReferenceValuesOnTop
		{
			get
			{
				return _formulaReferenceValuesOnTop;
			}
			set
			{
				if (!Equals(_formulaReferenceValuesOnTop, value))
				{
					_formulaReferenceValuesOnTop = value;
					NotifyOfPropertyChange("FormulaReferenceValuesOnTop");
				}
			}
		}

        #endregion

        #region ---------------------------------------------------------------- ReferencePricesOnTop
        
		private FormulaReferencePricesOnTop _referencePricesOnTop;
		
		/// <summary>
		/// The six ReportReference price properties read straight from this object, so the setter
		/// notifies each of them before notifying itself. Those properties dereference it directly,
		/// so it must be non-null whenever they are read.
		/// </summary>
		[DatabaseField]
		[RefMapId(24)]
		public override FormulaReferencePricesOnTop ReferencePricesOnTop
		{
			get
			{
				return _referencePricesOnTop;
			}
			set
			{
				if (!Equals(_referencePricesOnTop, value))
				{
					_referencePricesOnTop = value;
					NotifyOfPropertyChange("ReportReferenceVisualBasisPrice");
					NotifyOfPropertyChange("ReportReferenceVisualConcentratePrice");
					NotifyOfPropertyChange("ReportReferenceVisualBasisPricePerReferenceNutrient");
					NotifyOfPropertyChange("ReportReferenceVisualConcentratePricePerReferenceNutrient");
					NotifyOfPropertyChange("ReportReferenceVisualBasisPriceOnProduct");
					NotifyOfPropertyChange("ReportReferenceVisualConcentratePriceOnProduct");
					NotifyOfPropertyChange("ReferencePricesOnTop");
				}
			}
		}

        #endregion

        #region ---------------------------------------------------------------- FormulaIngredientOverlays
        
		private EntityIngredientOverlaysCollection _formulaIngredientOverlays;
		
		/// <summary>
		/// Stored ingredient overlays of the formula. A change is compared with Equals and notifies
		/// only this property.
		/// </summary>
		[DatabaseField]
		[RefMapId(25)]
		public override EntityIngredientOverlaysCollection FormulaIngredientOverlays
		{
			get
			{
				return _formulaIngredientOverlays;
			}
			set
			{
				if (!Equals(_formulaIngredientOverlays, value))
				{
					_formulaIngredientOverlays = value;
					NotifyOfPropertyChange("FormulaIngredientOverlays");
				}
			}
		}

        #endregion

        #region ---------------------------------------------------------------- xFormulaBasisNutrientConstraints
        
		private NutrientConstraintCollection _formulaBasisNutrientConstraints;
		
		/// <summary>
		/// These are the formula's own basis nutrient constraints. The setter also notifies
		/// BasisNutrientConstraints, because that property returns this collection whenever the
		/// dimension does not supply one.
		/// </summary>
		[DatabaseField]
		[RefMapId(41)]
		public NutrientConstraintCollection FormulaBasisNutrientConstraints
		{
			get
			{
				return _formulaBasisNutrientConstraints;
			}
			set
			{
				if (!Equals(_formulaBasisNutrientConstraints, value))
				{
					_formulaBasisNutrientConstraints = value;
					NotifyOfPropertyChange("BasisNutrientConstraints");
					NotifyOfPropertyChange("FormulaBasisNutrientConstraints");
				}
			}
		}

        #endregion

        #region ---------------------------------------------------------------- xFormulaConcentrateNutrientConstraints
        
		private NutrientConstraintCollection _formulaConcentrateNutrientConstraints;
		/// <summary>
		/// These are the formula's own concentrate nutrient constraints. A change also notifies
		/// ConcentrateNutrientConstraints, which falls back to this collection.
		/// </summary>
		[DatabaseField]
		[RefMapId(42)]
		public NutrientConstraintCollection FormulaConcentrateNutrientConstraints
		{
			get
			{
				return _formulaConcentrateNutrientConstraints;
			}
			set
			{
				if (!Equals(_formulaConcentrateNutrientConstraints, value))
				{
					_formulaConcentrateNutrientConstraints = value;
					NotifyOfPropertyChange("ConcentrateNutrientConstraints");
					NotifyOfPropertyChange("FormulaConcentrateNutrientConstraints");
				}
			}
		}

        #endregion

        #region ---------------------------------------------------------------- xFormulaGeneralConstraints
        
		private GeneralConstraintCollection _formulaGeneralConstraints;
		
		/// <summary>
		/// These are the formula's own general constraints. A change also notifies
		/// GeneralConstraints, which falls back to this collection when the dimension flag is off
		/// or the dimension has none.
		/// </summary>
		[DatabaseField]
		[RefMapId(43)]
		public GeneralConstraintCollection FormulaGeneralConstraints
		{
			get
			{
				return _formulaGeneralConstraints;
			}
			set
			{
				if (!Equals(_formulaGeneralConstraints, value))
				{
					_formulaGeneralConstraints = value;
					NotifyOfPropertyChange("GeneralConstraints");
					NotifyOfPropertyChange("FormulaGeneralConstraints");
				}
			}
		}
        #endregion

        /// <summary>
        /// The dimension's collection is used only when UseDimensionNutrientConstraints is true,
        /// RationDimension is set and its BasisNutrientConstraints is non-null. In every other case
        /// the formula's own collection is returned. Example: the flag is true but RationDimension
        /// is null, so FormulaBasisNutrientConstraints is returned.
        /// </summary>
        [JsonIgnore]
        public override NutrientConstraintCollection BasisNutrientConstraints => (UseDimensionNutrientConstraints ? RationDimension?.BasisNutrientConstraints : null) ?? FormulaBasisNutrientConstraints;

        /// <summary>
        /// Same resolution as the basis constraints, driven by the same
        /// UseDimensionNutrientConstraints flag but reading the concentrate collections.
        /// </summary>
        [JsonIgnore]
        public override NutrientConstraintCollection ConcentrateNutrientConstraints => (UseDimensionNutrientConstraints ? RationDimension?.ConcentrateNutrientConstraints : null) ?? FormulaConcentrateNutrientConstraints;

        /// <summary>
        /// Rations have no ingoing nutrient constraints. Each read creates a new empty collection,
        /// so anything added to the returned instance is lost on the next read.
        /// </summary>
        [JsonIgnore]
        public override IngoingNutrientConstraintCollection IngoingNutrientConstraints => new();

        /// <summary>
        /// Controlled by UseDimensionMaterialConstraints rather than the nutrient flag. General
        /// constraints can therefore come from the dimension while nutrient constraints come from
        /// the formula, or the other way round.
        /// </summary>
        [JsonIgnore]
        public override GeneralConstraintCollection GeneralConstraints => (UseDimensionMaterialConstraints ? RationDimension?.GeneralConstraints : null) ?? FormulaGeneralConstraints;


        #region ---------------------------------------------------------------- xBasisAnalysis
        
		private AnalysisValueCollection _basisAnalysis;
		
		/// <summary>
		/// Not marked DatabaseField, unlike the constraint collections. The setter notifies only
		/// BasisAnalysis.
		/// </summary>
		public override AnalysisValueCollection BasisAnalysis
		{
			get
			{
				return _basisAnalysis;
			}
			set
			{
				if (!Equals(_basisAnalysis, value))
				{
					_basisAnalysis = value;
					NotifyOfPropertyChange("BasisAnalysis");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- xConcentrateAnalysis
        
		private AnalysisValueCollection _concentrateAnalysis;
		
		/// <summary>
		/// Counterpart of BasisAnalysis for the concentrate part. It is likewise not marked
		/// DatabaseField and notifies only itself.
		/// </summary>
		public override AnalysisValueCollection ConcentrateAnalysis
		{
			get
			{
				return _concentrateAnalysis;
			}
			set
			{
				if (!Equals(_concentrateAnalysis, value))
				{
					_concentrateAnalysis = value;
					NotifyOfPropertyChange("ConcentrateAnalysis");
				}
			}
		}
        #endregion

        /// <summary>
        /// Every get returns a new empty collection, so no value is kept. The setter compares the
        /// incoming value with such a fresh collection and, when Equals reports a difference, only
        /// raises the IngoingAnalysis notification.
        /// </summary>
        [JsonIgnore]
        public override AnalysisValueCollection IngoingAnalysis
        {
            get
            {
                return new AnalysisValueCollection();
            }
            set
            {
                if (!Equals(IngoingAnalysis, value))
				{
					NotifyOfPropertyChange("IngoingAnalysis");
                }
            }
        }

        /// <summary>
        /// Always null for a ration, so callers that read concentrate ratio constraints through the
        /// base type must handle null.
        /// </summary>
        [JsonIgnore]
        public override ConcentrateRatioConstraintCollection ConcentrateRatioConstraints => null;

        #region ---------------------------------------------------------------- RationDimension
        
		private RationDimension _rationDimension;
		/// <summary>
		/// The dimension feeds BasisNutrientConstraints, ConcentrateNutrientConstraints,
		/// GeneralConstraints and FormulaDimension, so replacing it notifies all four as well as
		/// itself. It carries ParticipatesInHasChanges rather than DatabaseField.
		/// </summary>
		[ParticipatesInHasChanges]
		public RationDimension RationDimension
		{
			get
			{
				return _rationDimension;
			}
			set
			{
				if (!Equals(_rationDimension, value))
				{
					_rationDimension = value;
					NotifyOfPropertyChange("BasisNutrientConstraints");
					NotifyOfPropertyChange("ConcentrateNutrientConstraints");
					NotifyOfPropertyChange("GeneralConstraints");
					NotifyOfPropertyChange("FormulaDimension");
					NotifyOfPropertyChange("RationDimension");
				}
			}
		}

        /// <summary>
        /// Exposes the same object through the base type, so base-class code sees the ration
        /// dimension without a cast. Its notification is raised by the RationDimension setter.
        /// </summary>
        [JsonIgnore]
        public override FormulaDimension FormulaDimension => RationDimension;
        #endregion

        #region ---------------------------------------------------------------- xLoadingSheetComposition
        
		private LoadingSheetCompositionRowCollection _loadingSheetComposition;
		
		public override LoadingSheetCompositionRowCollection LoadingSheetComposition
		{
			get
			{
				return _loadingSheetComposition;
			}
			set
			{
				if (!Equals(_loadingSheetComposition, value))
				{
					_loadingSheetComposition = value;
					NotifyOfPropertyChange("LoadingSheetComposition");
				}
			}
		}
        #endregion
        
        /// <summary>
        /// Creates a RationDimension with Id 0, the requested DimensionId and this formula's Id as
        /// FormulaId. Example: a formula with Id 12 and dimensionId 3 gives { Id = 0, DimensionId =
        /// 3, FormulaId = 12 }.
        /// </summary>
        protected override FormulaDimension CreateNewFormulaDimension(int dimensionId)
        {
            return new RationDimension { Id = 0, DimensionId = dimensionId, FormulaId = Id };
        }

        /// <summary>
        /// The explicit cast requires a RationDimension. Any other FormulaDimension subtype throws
        /// InvalidCastException, while null passes through and clears RationDimension. Assigning
        /// through the property raises all of its notifications.
        /// </summary>
        protected override void SetDimension(FormulaDimension formulaDimension)
        {
            RationDimension = (RationDimension) formulaDimension;
        }

        #region ---------------------------------------------------------------- TemplateId
        
		private int _templateId;
		/// <summary>
		/// Required template reference. A change notifies SecurityKey because the template is part
		/// of that key, and RationTemplate and FormulaTemplate because they are looked up from it.
		/// It also notifies the feeding-sheet equation and complement-material values, whose
		/// getters read from the template.
		/// </summary>
		[DatabaseField]
		[RequiredField]
		[AlwaysAvailableField]
		[FieldToken(nameof(BestmixToken.Field_Template))]
		public override int TemplateId
		{
			get
			{
				return _templateId;
			}
			set
			{
				if (_templateId != value)
				{
					_templateId = value;
					NotifyOfPropertyChange("SecurityKey");
					NotifyOfPropertyChange("RationTemplate");
					NotifyOfPropertyChange("FormulaTemplate");
					NotifyOfPropertyChange("FeedingSheetEquationId");
					NotifyOfPropertyChange("FeedingSheetMaxComplementMaterials");
					NotifyOfPropertyChange("VisualFeedingSheetMaxComplementMaterials");
					NotifyOfPropertyChange("TemplateId");
				}
			}
		}

        /// <summary>
        /// Returns the same list object as RationTemplate, typed for the base class.
        /// </summary>
        [JsonIgnore]
        public override IListFormulaTemplate FormulaTemplate => RationTemplate;

        /// <summary>
        /// Pairs the RationTemplate domain type with TemplateId, so the bare integer id resolves to
        /// a ration template rather than to another kind of entity.
        /// </summary>
        public override NorrorelTypedId GetTemplateTypedId()
        {
            return NorrorelTypedId.Create(BestmixDomainType.RationTemplate, TemplateId);
        }
        
        /// <summary>
        /// Resolved through GetListObject from TemplateId on every read rather than stored, so it
        /// always matches the current TemplateId.
        /// </summary>
        [JsonIgnore]
        [OverviewField(15, "DescriptionOrNoDescription")]
		[FieldToken(nameof(BestmixToken.Field_Template))]
		public ListRationTemplate RationTemplate => GetListObject<ListRationTemplate>(TemplateId);
        #endregion

        #region ---------------------------------------------------------------- TotalWeight
        
		private double? _totalWeight;
		/// <summary>
		/// A change also notifies ApplyFactor100ToComposition, which returns true for a percentual
		/// ration only while TotalWeight is null.
		/// </summary>
		[DatabaseField]
		[AlwaysAvailableField]
		[FieldToken(nameof(BestmixToken.Field_TotalWeight))]
		public override double? TotalWeight
		{
			get
			{
				return _totalWeight;
			}
			set
			{
				if (!Nullable.Equals(_totalWeight, value))
				{
					_totalWeight = value;
					NotifyOfPropertyChange("ApplyFactor100ToComposition");
					NotifyOfPropertyChange("TotalWeight");
				}
			}
		}
        #region  ---- VisualTotalWeightDM
        
        /// <summary>
        /// The default descriptor is numeric with four decimals and is bound to the TotalWeightDM
        /// on-top property and its translate token. No value is assigned here.
        /// </summary>
        private ExtraInformationTypedValue _visualTotalWeightDM = new ExtraInformationTypedValue
		{
			DataTypeName = NorrorelDataType.Numeric.Name,
			NumberOfDecimals = 4,
			ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalWeightDM.TranslateToken.Name,
            InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalWeightDM
		};
        
        /// <summary>
        /// Replacing the descriptor notifies ReportVisualTotalWeightDM, which reads this
        /// descriptor's VisualValue.
        /// </summary>
        public ExtraInformationTypedValue VisualTotalWeightDMOnTop
		{
			get
			{
				return _visualTotalWeightDM;
			}
			set
			{
				if (!Equals(_visualTotalWeightDM, value))
				{
					_visualTotalWeightDM = value;
					NotifyOfPropertyChange("ReportVisualTotalWeightDM");
					NotifyOfPropertyChange("VisualTotalWeightDMOnTop");
				}
			}
		}
        #endregion

        /// <summary>
        /// Prefers the base VisualTotalWeightDM and converts the on-top descriptor's VisualValue
        /// only when that is null. Any null step gives null. Example: VisualTotalWeightDM null and
        /// a descriptor value of 512.25 give 512.25.
        /// </summary>
        [JsonIgnore]
        public double? ReportVisualTotalWeightDM => VisualTotalWeightDM ?? VisualTotalWeightDMOnTop?.VisualValue?.ToNullableDouble();
        
		#endregion

        #region ---------------------------------------------------------------- xEvaporationMethodName
        
		private string _evaporationMethodName;
		/// <summary>
		/// Not marked DatabaseField here. InitializeAllFields sets it to the NoEvaporation method's
		/// name, and changes are compared ordinally.
		/// </summary>
		public override string EvaporationMethodName
		{
			get
			{
				return _evaporationMethodName;
			}
			set
			{
				if (!string.Equals(_evaporationMethodName, value, StringComparison.Ordinal))
				{
					_evaporationMethodName = value;
					NotifyOfPropertyChange("EvaporationMethodName");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- LoadingSheetCompositionByName
        
		private string _loadingSheetCompositionByName;
		
		/// <summary>
		/// Stored as an enum name. The setter also notifies LoadingSheetCompositionBy, the parsed
		/// form of this name.
		/// </summary>
		[DatabaseField]
		[EnumNameField("BestmixLoadingSheetCompositionBy")]
		[FieldToken(nameof(BestmixToken.Field_LoadingSheetCompositionBy))]
		public override string LoadingSheetCompositionByName
		{
			get
			{
				return _loadingSheetCompositionByName;
			}
			set
			{
				if (!string.Equals(_loadingSheetCompositionByName, value, StringComparison.Ordinal))
				{
					_loadingSheetCompositionByName = value;
					NotifyOfPropertyChange("LoadingSheetCompositionBy");
					NotifyOfPropertyChange("LoadingSheetCompositionByName");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- xLoadingSheetAmountFed
        
		private double? _loadingSheetAmountFed;
		/// <summary>
		/// The loading-sheet values from here to LoadingSheetPrintTotals are plain stored nullable
		/// fields, and each one notifies only itself. No ordering between the From, Till and Step
		/// values is enforced in this class.
		/// </summary>
		[DatabaseField]
		public override double? LoadingSheetAmountFed
		{
			get
			{
				return _loadingSheetAmountFed;
			}
			set
			{
				if (!Nullable.Equals(_loadingSheetAmountFed, value))
				{
					_loadingSheetAmountFed = value;
					NotifyOfPropertyChange("LoadingSheetAmountFed");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- xLoadingSheetRefusal
        
		private double? _loadingSheetRefusal;
		[DatabaseField]
		public override double? LoadingSheetRefusal
		{
			get
			{
				return _loadingSheetRefusal;
			}
			set
			{
				if (!Nullable.Equals(_loadingSheetRefusal, value))
				{
					_loadingSheetRefusal = value;
					NotifyOfPropertyChange("LoadingSheetRefusal");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- xLoadingSheetNumberOfAnimals
        
		private int? _loadingSheetNumberOfAnimals;
		/// <summary>
		/// A single animal count, kept next to the From, Till and Step fields below. A null value
		/// is distinct from zero.
		/// </summary>
		[DatabaseField]
		public override int? LoadingSheetNumberOfAnimals
		{
			get
			{
				return _loadingSheetNumberOfAnimals;
			}
			set
			{
				if (!Nullable.Equals(_loadingSheetNumberOfAnimals, value))
				{
					_loadingSheetNumberOfAnimals = value;
					NotifyOfPropertyChange("LoadingSheetNumberOfAnimals");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- xLoadingSheetNumberOfAnimalsFrom
        
		private int? _loadingSheetNumberOfAnimalsFrom;
		[DatabaseField]
		public override int? LoadingSheetNumberOfAnimalsFrom
		{
			get
			{
				return _loadingSheetNumberOfAnimalsFrom;
			}
			set
			{
				if (!Nullable.Equals(_loadingSheetNumberOfAnimalsFrom, value))
				{
					_loadingSheetNumberOfAnimalsFrom = value;
					NotifyOfPropertyChange("LoadingSheetNumberOfAnimalsFrom");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- xLoadingSheetNumberOfAnimalsTill
        
		private int? _loadingSheetNumberOfAnimalsTill;
		[DatabaseField]
		public override int? LoadingSheetNumberOfAnimalsTill
		{
			get
			{
				return _loadingSheetNumberOfAnimalsTill;
			}
			set
			{
				if (!Nullable.Equals(_loadingSheetNumberOfAnimalsTill, value))
				{
					_loadingSheetNumberOfAnimalsTill = value;
					NotifyOfPropertyChange("LoadingSheetNumberOfAnimalsTill");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- xLoadingSheetNumberOfAnimalsStep
        
		private int? _loadingSheetNumberOfAnimalsStep;
		[DatabaseField]
		public override int? LoadingSheetNumberOfAnimalsStep
		{
			get
			{
				return _loadingSheetNumberOfAnimalsStep;
			}
			set
			{
				if (!Nullable.Equals(_loadingSheetNumberOfAnimalsStep, value))
				{
					_loadingSheetNumberOfAnimalsStep = value;
					NotifyOfPropertyChange("LoadingSheetNumberOfAnimalsStep");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- xLoadingSheetBatchWeight
        
		private double? _loadingSheetBatchWeight;
		/// <summary>
		/// A single batch weight, kept next to its From, Till and Step range fields.
		/// </summary>
		[DatabaseField]
		public override double? LoadingSheetBatchWeight
		{
			get
			{
				return _loadingSheetBatchWeight;
			}
			set
			{
				if (!Nullable.Equals(_loadingSheetBatchWeight, value))
				{
					_loadingSheetBatchWeight = value;
					NotifyOfPropertyChange("LoadingSheetBatchWeight");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- xLoadingSheetBatchWeightFrom
        
		private double? _loadingSheetBatchWeightFrom;
		[DatabaseField]
		public override double? LoadingSheetBatchWeightFrom
		{
			get
			{
				return _loadingSheetBatchWeightFrom;
			}
			set
			{
				if (!Nullable.Equals(_loadingSheetBatchWeightFrom, value))
				{
					_loadingSheetBatchWeightFrom = value;
					NotifyOfPropertyChange("LoadingSheetBatchWeightFrom");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- xLoadingSheetBatchWeightTill
        
		private double? _loadingSheetBatchWeightTill;
		[DatabaseField]
		public override double? LoadingSheetBatchWeightTill
		{
			get
			{
				return _loadingSheetBatchWeightTill;
			}
			set
			{
				if (!Nullable.Equals(_loadingSheetBatchWeightTill, value))
				{
					_loadingSheetBatchWeightTill = value;
					NotifyOfPropertyChange("LoadingSheetBatchWeightTill");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- xLoadingSheetBatchWeightStep
        
		private double? _loadingSheetBatchWeightStep;
		[DatabaseField]
		public override double? LoadingSheetBatchWeightStep
		{
			get
			{
				return _loadingSheetBatchWeightStep;
			}
			set
			{
				if (!Nullable.Equals(_loadingSheetBatchWeightStep, value))
				{
					_loadingSheetBatchWeightStep = value;
					NotifyOfPropertyChange("LoadingSheetBatchWeightStep");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- xLoadingSheetPrintAmounts
        
		private bool? _loadingSheetPrintAmounts;
		/// <summary>
		/// The three print flags are nullable, so null (not set) stays distinct from false through
		/// storage and notification.
		/// </summary>
		[DatabaseField]
		public override bool? LoadingSheetPrintAmounts
		{
			get
			{
				return _loadingSheetPrintAmounts;
			}
			set
			{
				if (!Nullable.Equals(_loadingSheetPrintAmounts, value))
				{
					_loadingSheetPrintAmounts = value;
					NotifyOfPropertyChange("LoadingSheetPrintAmounts");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- xLoadingSheetPrintAccumulatedAmounts
        
		private bool? _loadingSheetPrintAccumulatedAmounts;
		[DatabaseField]
		public override bool? LoadingSheetPrintAccumulatedAmounts
		{
			get
			{
				return _loadingSheetPrintAccumulatedAmounts;
			}
			set
			{
				if (!Nullable.Equals(_loadingSheetPrintAccumulatedAmounts, value))
				{
					_loadingSheetPrintAccumulatedAmounts = value;
					NotifyOfPropertyChange("LoadingSheetPrintAccumulatedAmounts");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- xLoadingSheetPrintTotals
        
		private bool? _loadingSheetPrintTotals;
		[DatabaseField]
		public override bool? LoadingSheetPrintTotals
		{
			get
			{
				return _loadingSheetPrintTotals;
			}
			set
			{
				if (!Nullable.Equals(_loadingSheetPrintTotals, value))
				{
					_loadingSheetPrintTotals = value;
					NotifyOfPropertyChange("LoadingSheetPrintTotals");
				}
			}
		}
        #endregion
        
        #region ---------------------------------------------------------------- FeedingSheetOptions
        
        #region ---------------------------------------------------------------- FeedingSheetParameterId
        
		private int? _feedingSheetParameterId;
		/// <summary>
		/// A change notifies FeedingSheetParameter and FeedingSheetParameterCode, which are looked
		/// up from this id. It also notifies the three formatted bounds, whose decimal count comes
		/// from the parameter, and both range flags, because a null id disallows the range.
		/// </summary>
		[DatabaseField]
		[FieldToken(nameof(BestmixToken.Field_Parameter))]
		public int? FeedingSheetParameterId
		{
			get
			{
				return _feedingSheetParameterId;
			}
			set
			{
				if (!Nullable.Equals(_feedingSheetParameterId, value))
				{
					_feedingSheetParameterId = value;
					NotifyOfPropertyChange("FeedingSheetParameter");
					NotifyOfPropertyChange("FeedingSheetParameterCode");
					NotifyOfPropertyChange("VisualFeedingSheetFromFormatted");
					NotifyOfPropertyChange("VisualFeedingSheetTillFormatted");
					NotifyOfPropertyChange("VisualFeedingSheetStepFormatted");
					NotifyOfPropertyChange("FeedingSheetParameterRangeNotAllowed");
					NotifyOfPropertyChange("FeedingSheetParameterRangeAllowed");
					NotifyOfPropertyChange("FeedingSheetParameterId");
				}
			}
		}
        
		/// <summary>
		/// Resolved from FeedingSheetParameterId through GetListObject on each read, not cached in
		/// this class.
		/// </summary>
		[JsonIgnore]
		[FieldToken(nameof(BestmixToken.Field_FeedingSheetParameter))]
		[ReportDataSourceCategory("FeedingSheet")]
		public ListParameter FeedingSheetParameter => GetListObject<ListParameter>(FeedingSheetParameterId);

        /// <summary>
        /// Null whenever no parameter resolves, because of the null-conditional access.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Parameter))]
        public string FeedingSheetParameterCode => FeedingSheetParameter?.Code;
        #endregion

        #region ---------------------------------------------------------------- FeedingSheetFrom
        
		private double? _feedingSheetFrom;
		/// <summary>
		/// Stored lower bound. It is separate from VisualFeedingSheetFrom, which is not a database
		/// field and is the only value the formatted text uses.
		/// </summary>
		[DatabaseField]
		[FieldToken(nameof(BestmixToken.Field_From))]
		public double? FeedingSheetFrom
		{
			get
			{
				return _feedingSheetFrom;
			}
			set
			{
				if (!Nullable.Equals(_feedingSheetFrom, value))
				{
					_feedingSheetFrom = value;
					NotifyOfPropertyChange("FeedingSheetFrom");
				}
			}
		}
        
		private double? _visualFeedingSheetFrom;
		/// <summary>
		/// Visual lower bound, not marked DatabaseField. A change notifies
		/// VisualFeedingSheetFromFormatted, which formats this value.
		/// </summary>
		[ReportDataSourceCategory("FeedingSheet")]
		public double? VisualFeedingSheetFrom
		{
			get
			{
				return _visualFeedingSheetFrom;
			}
			set
			{
				if (!Nullable.Equals(_visualFeedingSheetFrom, value))
				{
					_visualFeedingSheetFrom = value;
					NotifyOfPropertyChange("VisualFeedingSheetFromFormatted");
					NotifyOfPropertyChange("VisualFeedingSheetFrom");
				}
			}
		}
		
		/// <summary>
		/// Formats the visual bound with the parameter's NumberOfDecimalsOnReport. Without a
		/// parameter the decimals argument is null, and the FormatWithNumberOfDecimals extension
		/// handles that case.
		/// </summary>
		[JsonIgnore]
		[ReportDataSourceCategory("FeedingSheet")]
		public string VisualFeedingSheetFromFormatted => VisualFeedingSheetFrom.FormatWithNumberOfDecimals(FeedingSheetParameter?.NumberOfDecimalsOnReport);
		#endregion

        #region ---------------------------------------------------------------- FeedingSheetTill
        
		private double? _feedingSheetTill;
		/// <summary>
		/// Stored upper bound, with the same split from its visual counterpart as FeedingSheetFrom.
		/// </summary>
		[DatabaseField]
		[FieldToken(nameof(BestmixToken.Field_Till))]
		public double? FeedingSheetTill
		{
			get
			{
				return _feedingSheetTill;
			}
			set
			{
				if (!Nullable.Equals(_feedingSheetTill, value))
				{
					_feedingSheetTill = value;
					NotifyOfPropertyChange("FeedingSheetTill");
				}
			}
		}
        
		private double? _visualFeedingSheetTill;
		/// <summary>
		/// Visual upper bound. A change notifies VisualFeedingSheetTillFormatted.
		/// </summary>
		[ReportDataSourceCategory("FeedingSheet")]
		public double? VisualFeedingSheetTill
		{
			get
			{
				return _visualFeedingSheetTill;
			}
			set
			{
				if (!Nullable.Equals(_visualFeedingSheetTill, value))
				{
					_visualFeedingSheetTill = value;
					NotifyOfPropertyChange("VisualFeedingSheetTillFormatted");
					NotifyOfPropertyChange("VisualFeedingSheetTill");
				}
			}
		}
		
		/// <summary>
		/// Uses the same parameter-driven decimals as the From text, so all three bounds show the
		/// same precision.
		/// </summary>
		[JsonIgnore]
		[ReportDataSourceCategory("FeedingSheet")]
		public string VisualFeedingSheetTillFormatted => VisualFeedingSheetTill.FormatWithNumberOfDecimals(FeedingSheetParameter?.NumberOfDecimalsOnReport);
		#endregion

        #region ---------------------------------------------------------------- FeedingSheetStep
        
		private double? _feedingSheetStep;
		/// <summary>
		/// Stored step, with the same split from its visual counterpart as the bounds.
		/// </summary>
		[DatabaseField]
		[FieldToken(nameof(BestmixToken.Field_Step))]
		public double? FeedingSheetStep
		{
			get
			{
				return _feedingSheetStep;
			}
			set
			{
				if (!Nullable.Equals(_feedingSheetStep, value))
				{
					_feedingSheetStep = value;
					NotifyOfPropertyChange("FeedingSheetStep");
				}
			}
		}

		private double? _visualFeedingSheetStep;
		/// <summary>
		/// Visual step. A change notifies VisualFeedingSheetStepFormatted.
		/// </summary>
		[ReportDataSourceCategory("FeedingSheet")]
		public double? VisualFeedingSheetStep
		{
			get
			{
				return _visualFeedingSheetStep;
			}
			set
			{
				if (!Nullable.Equals(_visualFeedingSheetStep, value))
				{
					_visualFeedingSheetStep = value;
					NotifyOfPropertyChange("VisualFeedingSheetStepFormatted");
					NotifyOfPropertyChange("VisualFeedingSheetStep");
				}
			}
		}

		/// <summary>
		/// Formatted with the same decimal count taken from FeedingSheetParameter.
		/// </summary>
		[JsonIgnore]
		[ReportDataSourceCategory("FeedingSheet")]
		public string VisualFeedingSheetStepFormatted => VisualFeedingSheetStep.FormatWithNumberOfDecimals(FeedingSheetParameter?.NumberOfDecimalsOnReport);
		#endregion

        #region ---------------------------------------------------------------- VisualFeedingSheetValue
        
		private double? _visualFeedingSheetValue;
		/// <summary>
		/// Visual feeding-sheet value. It is not a database field and notifies only itself.
		/// </summary>
		public double? VisualFeedingSheetValue
		{
			get
			{
				return _visualFeedingSheetValue;
			}
			set
			{
				if (!Nullable.Equals(_visualFeedingSheetValue, value))
				{
					_visualFeedingSheetValue = value;
					NotifyOfPropertyChange("VisualFeedingSheetValue");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- FeedingSheetNotApplicableForType
        /// <summary>
        /// True for every subtype other than AbsoluteRation, including a null name, so only
        /// absolute rations count as feeding-sheet capable. Example: PercentualRation gives true.
        /// </summary>
        [JsonIgnore]
        public bool FeedingSheetNotApplicableForType => DomainSubTypeName != BestmixRationSubType.AbsoluteRation.Name;

        #endregion

        #region ---------------------------------------------------------------- FeedingSheetEquationId
        /// <summary>
        /// Read from RationTemplate and not stored, so it is null when no template resolves. The
        /// setter keeps nothing and only notifies when the assigned value differs from the
        /// template's. TemplateId changes also notify it.
        /// </summary>
        [JsonIgnore]
        public int? FeedingSheetEquationId
        {
            get
            {
                return RationTemplate?.FeedingSheetEquationId;
            }
            set
            {
                if (!Nullable.Equals(FeedingSheetEquationId, value))
				{
					NotifyOfPropertyChange("FeedingSheetEquationId");
                }
            }
        }
        #endregion

        #region ---------------------------------------------------------------- FeedingSheetNutrients
        
		private ScriptFormulaFeedingSheetNutrients _feedingSheetNutrients;
		/// <summary>
		/// Marked JsonIgnore and not marked DatabaseField, so it lives only on this instance.
		/// Replacing it notifies only itself.
		/// </summary>
		[JsonIgnore]
		public ScriptFormulaFeedingSheetNutrients FeedingSheetNutrients
		{
			get
			{
				return _feedingSheetNutrients;
			}
			set
			{
				if (!Equals(_feedingSheetNutrients, value))
				{
					_feedingSheetNutrients = value;
					NotifyOfPropertyChange("FeedingSheetNutrients");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- FeedingSheetMaxComplementMaterials
        /// <summary>
        /// Taken from the template like FeedingSheetEquationId. The setter keeps nothing and only
        /// notifies when the value differs from the template's.
        /// </summary>
        [JsonIgnore]
        public short? FeedingSheetMaxComplementMaterials
        {
            get
            {
                return RationTemplate?.FeedingSheetMaxComplementMaterials;
            }
            set
            {
                if (!Nullable.Equals(FeedingSheetMaxComplementMaterials, value))
				{
					NotifyOfPropertyChange("FeedingSheetMaxComplementMaterials");
                }
            }
        }
        
        /// <summary>
        /// Visual form of the template's complement-material limit, returned as int? rather than
        /// short?. The setter behaves the same way as the non-visual one.
        /// </summary>
        [JsonIgnore]
        public int? VisualFeedingSheetMaxComplementMaterials
        {
            get
            {
                return RationTemplate?.VisualFeedingSheetMaxComplementMaterials;
            }
            set
            {
                if (!Nullable.Equals(VisualFeedingSheetMaxComplementMaterials, value))
				{
					NotifyOfPropertyChange("VisualFeedingSheetMaxComplementMaterials");
                }
            }
        }
        #endregion

        #region ---------------------------------------------------------------- xTotalBalancedVisualAmount
        
		private double? _totalBalancedVisualAmount;
		/// <summary>
		/// Visual total of the balanced amount. It is not a database field.
		/// </summary>
		public double? TotalBalancedVisualAmount
		{
			get
			{
				return _totalBalancedVisualAmount;
			}
			set
			{
				if (!Nullable.Equals(_totalBalancedVisualAmount, value))
				{
					_totalBalancedVisualAmount = value;
					NotifyOfPropertyChange("TotalBalancedVisualAmount");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- TotalBalancedMinimum
        
		private double? _totalBalancedMinimum;
		/// <summary>
		/// Stored balanced minimum, marked ProtectedField. TotalBalancedVisualMinimum is a
		/// separate, unpersisted value, and this class does not convert between the two.
		/// </summary>
		[DatabaseField]
		[ProtectedField]
		[FieldToken(nameof(BestmixToken.Field_TotalMinimum))]
		public double? TotalBalancedMinimum
		{
			get
			{
				return _totalBalancedMinimum;
			}
			set
			{
				if (!Nullable.Equals(_totalBalancedMinimum, value))
				{
					_totalBalancedMinimum = value;
					NotifyOfPropertyChange("TotalBalancedMinimum");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- TotalBalancedVisualMinimum
        
		private double? _totalBalancedVisualMinimum;
		/// <summary>
		/// Visual balanced minimum, exposed in the FeedingSheet report category.
		/// </summary>
		[FieldToken(nameof(BestmixToken.Field_TotalMinimum))]
		[ReportDataSourceCategory("FeedingSheet")]
		public double? TotalBalancedVisualMinimum
		{
			get
			{
				return _totalBalancedVisualMinimum;
			}
			set
			{
				if (!Nullable.Equals(_totalBalancedVisualMinimum, value))
				{
					_totalBalancedVisualMinimum = value;
					NotifyOfPropertyChange("TotalBalancedVisualMinimum");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- TotalBalancedMaximum
        
		private double? _totalBalancedMaximum;
		/// <summary>
		/// Stored balanced maximum, marked ProtectedField, with the same split from its visual
		/// counterpart as the minimum.
		/// </summary>
		[DatabaseField]
		[ProtectedField]
		[FieldToken(nameof(BestmixToken.Field_TotalMaximum))]
		public double? TotalBalancedMaximum
		{
			get
			{
				return _totalBalancedMaximum;
			}
			set
			{
				if (!Nullable.Equals(_totalBalancedMaximum, value))
				{
					_totalBalancedMaximum = value;
					NotifyOfPropertyChange("TotalBalancedMaximum");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- TotalBalancedVisualMaximum
        
		private double? _totalBalancedVisualMaximum;
		/// <summary>
		/// Visual balanced maximum for the FeedingSheet report category.
		/// </summary>
		[FieldToken(nameof(BestmixToken.Field_TotalMaximum))]
		[ReportDataSourceCategory("FeedingSheet")]
		public double? TotalBalancedVisualMaximum
		{
			get
			{
				return _totalBalancedVisualMaximum;
			}
			set
			{
				if (!Nullable.Equals(_totalBalancedVisualMaximum, value))
				{
					_totalBalancedVisualMaximum = value;
					NotifyOfPropertyChange("TotalBalancedVisualMaximum");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- xTotalBalancedUnit
        
		private NorrorelTranslateToken _totalBalancedUnit;
		/// <summary>
		/// Translate token naming the balanced unit. It is marked JsonIgnore and not stored as a
		/// database field.
		/// </summary>
		[JsonIgnore]
		public NorrorelTranslateToken TotalBalancedUnit
		{
			get
			{
				return _totalBalancedUnit;
			}
			set
			{
				if (!Equals(_totalBalancedUnit, value))
				{
					_totalBalancedUnit = value;
					NotifyOfPropertyChange("TotalBalancedUnit");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- TotalBalancedConstraintTypeName
        
		private string _totalBalancedConstraintTypeName;
		/// <summary>
		/// Stored enum name. A change also notifies TotalBalancedConstraintType, which parses this
		/// name.
		/// </summary>
		[DatabaseField]
		[ProtectedField]
		[FieldToken(nameof(BestmixToken.Field_TotalBalancedConstraintType))]
		[EnumNameField("TotalBalancedConstraintType")]
		public string TotalBalancedConstraintTypeName
		{
			get
			{
				return _totalBalancedConstraintTypeName;
			}
			set
			{
				if (!string.Equals(_totalBalancedConstraintTypeName, value, StringComparison.Ordinal))
				{
					_totalBalancedConstraintTypeName = value;
					NotifyOfPropertyChange("TotalBalancedConstraintType");
					NotifyOfPropertyChange("TotalBalancedConstraintTypeName");
				}
			}
		}
		
		/// <summary>
		/// A null name reads as Absolute. The setter compares with the resolved value, so assigning
		/// Absolute while the name is null changes nothing and the name stays null. Assigning null
		/// while the type is, for example, AmountRecipe writes a null name, which then reads back
		/// as Absolute.
		/// </summary>
		[JsonIgnore]
		public BestmixFormulaMaterialConstraintType TotalBalancedConstraintType
		{
			get
			{
				if (TotalBalancedConstraintTypeName != null)
					return BestmixFormulaMaterialConstraintType.GetByName(TotalBalancedConstraintTypeName);
				else
					return BestmixFormulaMaterialConstraintType.Absolute;
			}
			set
			{
				if (!Equals(TotalBalancedConstraintType, value))
				{
					TotalBalancedConstraintTypeName = value != null? value.Name : null;
				    NotifyOfPropertyChange("TotalBalancedConstraintType");
                }
			}
		}
        #endregion

        #region ---------------------------------------------------------------- TotalNonBalancedVisualAmount
        
		private double? _totalNonBalancedVisualAmount;
		/// <summary>
		/// The non-balanced totals from here on are not marked DatabaseField, unlike the balanced
		/// minimum, maximum and type name.
		/// </summary>
		public double? TotalNonBalancedVisualAmount
		{
			get
			{
				return _totalNonBalancedVisualAmount;
			}
			set
			{
				if (!Nullable.Equals(_totalNonBalancedVisualAmount, value))
				{
					_totalNonBalancedVisualAmount = value;
					NotifyOfPropertyChange("TotalNonBalancedVisualAmount");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- TotalNonBalancedVisualMinimum
        
		private double? _totalNonBalancedVisualMinimum;
		[FieldToken(nameof(BestmixToken.Field_TotalNonBalancedMinimum))]
		public double? TotalNonBalancedVisualMinimum
		{
			get
			{
				return _totalNonBalancedVisualMinimum;
			}
			set
			{
				if (!Nullable.Equals(_totalNonBalancedVisualMinimum, value))
				{
					_totalNonBalancedVisualMinimum = value;
					NotifyOfPropertyChange("TotalNonBalancedVisualMinimum");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- TotalNonBalancedVisualMaximum
        
		private double? _totalNonBalancedVisualMaximum;
		[FieldToken(nameof(BestmixToken.Field_TotalNonBalancedMaximum))]
		public double? TotalNonBalancedVisualMaximum
		{
			get
			{
				return _totalNonBalancedVisualMaximum;
			}
			set
			{
				if (!Nullable.Equals(_totalNonBalancedVisualMaximum, value))
				{
					_totalNonBalancedVisualMaximum = value;
					NotifyOfPropertyChange("TotalNonBalancedVisualMaximum");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- TotalNonBalancedConstraintTypeName
        
		private string _totalNonBalancedConstraintTypeName;
		/// <summary>
		/// A change notifies TotalNonBalancedConstraintType, which parses this name.
		/// </summary>
		[FieldToken(nameof(BestmixToken.Field_TotalNonBalancedConstraintType))]
		[EnumNameField("TotalNonBalancedConstraintType")]
		public string TotalNonBalancedConstraintTypeName
		{
			get
			{
				return _totalNonBalancedConstraintTypeName;
			}
			set
			{
				if (!string.Equals(_totalNonBalancedConstraintTypeName, value, StringComparison.Ordinal))
				{
					_totalNonBalancedConstraintTypeName = value;
					NotifyOfPropertyChange("TotalNonBalancedConstraintType");
					NotifyOfPropertyChange("TotalNonBalancedConstraintTypeName");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- RobotFeedingMinimum
        
		private double? _robotFeedingMinimum;
		/// <summary>
		/// Stored robot-feeding minimum, marked ProtectedField. Its visual counterpart below is
		/// separate and not a database field.
		/// </summary>
		[DatabaseField]
		[ProtectedField]
		[FieldToken(nameof(BestmixToken.Field_RobotFeedingMinimum))]
		public double? RobotFeedingMinimum
		{
			get
			{
				return _robotFeedingMinimum;
			}
			set
			{
				if (!Nullable.Equals(_robotFeedingMinimum, value))
				{
					_robotFeedingMinimum = value;
					NotifyOfPropertyChange("RobotFeedingMinimum");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- RobotFeedingVisualMinimum
        
		private double? _robotFeedingVisualMinimum;
		/// <summary>
		/// Visual robot-feeding minimum. It notifies only itself.
		/// </summary>
		[FieldToken(nameof(BestmixToken.Field_RobotFeedingMinimum))]
		public double? RobotFeedingVisualMinimum
		{
			get
			{
				return _robotFeedingVisualMinimum;
			}
			set
			{
				if (!Nullable.Equals(_robotFeedingVisualMinimum, value))
				{
					_robotFeedingVisualMinimum = value;
					NotifyOfPropertyChange("RobotFeedingVisualMinimum");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- RobotFeedingMaximum
        
		private double? _robotFeedingMaximum;
		/// <summary>
		/// Stored robot-feeding maximum, marked ProtectedField. It follows the same split as the
		/// minimum.
		/// </summary>
		[DatabaseField]
		[ProtectedField]
		[FieldToken(nameof(BestmixToken.Field_RobotFeedingMaximum))]
		public double? RobotFeedingMaximum
		{
			get
			{
				return _robotFeedingMaximum;
			}
			set
			{
				if (!Nullable.Equals(_robotFeedingMaximum, value))
				{
					_robotFeedingMaximum = value;
					NotifyOfPropertyChange("RobotFeedingMaximum");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- RobotFeedingVisualMaximum
        
		private double? _robotFeedingVisualMaximum;
		[FieldToken(nameof(BestmixToken.Field_RobotFeedingMaximum))]
		public double? RobotFeedingVisualMaximum
		{
			get
			{
				return _robotFeedingVisualMaximum;
			}
			set
			{
				if (!Nullable.Equals(_robotFeedingVisualMaximum, value))
				{
					_robotFeedingVisualMaximum = value;
					NotifyOfPropertyChange("RobotFeedingVisualMaximum");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- RobotFeedingTotalMinimum
        
		private double? _robotFeedingTotalMinimum;
		/// <summary>
		/// Stored robot-feeding total minimum. It shares its field token with TotalBalancedMinimum
		/// but is a separate value.
		/// </summary>
		[DatabaseField]
		[ProtectedField]
		[FieldToken(nameof(BestmixToken.Field_TotalMinimum))]
		public double? RobotFeedingTotalMinimum
		{
			get
			{
				return _robotFeedingTotalMinimum;
			}
			set
			{
				if (!Nullable.Equals(_robotFeedingTotalMinimum, value))
				{
					_robotFeedingTotalMinimum = value;
					NotifyOfPropertyChange("RobotFeedingTotalMinimum");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- RobotFeedingVisualTotalMinimum
        
		private double? _robotFeedingVisualTotalMinimum;
		[FieldToken(nameof(BestmixToken.Field_TotalMinimum))]
		public double? RobotFeedingVisualTotalMinimum
		{
			get
			{
				return _robotFeedingVisualTotalMinimum;
			}
			set
			{
				if (!Nullable.Equals(_robotFeedingVisualTotalMinimum, value))
				{
					_robotFeedingVisualTotalMinimum = value;
					NotifyOfPropertyChange("RobotFeedingVisualTotalMinimum");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- RobotFeedingTotalMaximum
        
		private double? _robotFeedingTotalMaximum;
		/// <summary>
		/// Stored robot-feeding total maximum. It shares the TotalMaximum token with
		/// TotalBalancedMaximum.
		/// </summary>
		[DatabaseField]
		[ProtectedField]
		[FieldToken(nameof(BestmixToken.Field_TotalMaximum))]
		public double? RobotFeedingTotalMaximum
		{
			get
			{
				return _robotFeedingTotalMaximum;
			}
			set
			{
				if (!Nullable.Equals(_robotFeedingTotalMaximum, value))
				{
					_robotFeedingTotalMaximum = value;
					NotifyOfPropertyChange("RobotFeedingTotalMaximum");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- RobotFeedingVisualTotalMaximum
        
		private double? _robotFeedingVisualTotalMaximum;
		[FieldToken(nameof(BestmixToken.Field_TotalMaximum))]
		public double? RobotFeedingVisualTotalMaximum
		{
			get
			{
				return _robotFeedingVisualTotalMaximum;
			}
			set
			{
				if (!Nullable.Equals(_robotFeedingVisualTotalMaximum, value))
				{
					_robotFeedingVisualTotalMaximum = value;
					NotifyOfPropertyChange("RobotFeedingVisualTotalMaximum");
				}
			}
		}
        #endregion

        /// <summary>
        /// A null name reads as AmountRecipe, unlike the balanced type, which defaults to Absolute.
        /// The setter follows the same compare-then-write rule, so assigning null writes a null
        /// name that reads back as AmountRecipe.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType TotalNonBalancedConstraintType
		{
			get
			{
				if (TotalNonBalancedConstraintTypeName != null)
					return BestmixFormulaMaterialConstraintType.GetByName(TotalNonBalancedConstraintTypeName);

				return BestmixFormulaMaterialConstraintType.AmountRecipe;
			}
			set
			{
				if (!Equals(TotalNonBalancedConstraintType, value))
				{
					TotalNonBalancedConstraintTypeName = value != null? value.Name : null;
				    NotifyOfPropertyChange("TotalNonBalancedConstraintType");
                }
			}
		}

        /// <summary>
        /// True when the ration is not absolute or no parameter is chosen. Example: an absolute
        /// ration with parameter id 5 gives false, so the range is allowed; a percentual ration
        /// gives true whatever parameter is set.
        /// </summary>
        [JsonIgnore]
        public bool FeedingSheetParameterRangeNotAllowed => FeedingSheetNotApplicableForType || FeedingSheetParameterId == null;

        /// <summary>
        /// The exact negation of the flag above, so bindings can use either sense. Both are
        /// notified by the subtype and parameter setters.
        /// </summary>
        [JsonIgnore]
        public bool FeedingSheetParameterRangeAllowed => !FeedingSheetParameterRangeNotAllowed;

        /// <summary>
        /// An inner join of MaterialsUsedByMaterialInfos(false) with the balanced
        /// FormulaMaterialInfos on DomainKey, returning the formula-side entries. Results follow
        /// the order of the used materials. A used material with no balanced entry is dropped, and
        /// a key that appears twice among the balanced entries yields two results. Example: used A,
        /// B, C with B and C balanced gives B, C. The join is rebuilt on every call.
        /// </summary>
        public IEnumerable<MaterialInfo> FeedingSheetParameterMaterials()
        {
            return MaterialsUsedByMaterialInfos(false).Join(FormulaMaterialInfos.Where(x => x.Balance),
                x => x.DomainKey,
                x => x.DomainKey,
                (x, y) => y);
        }

        /// <summary>
        /// ElementAtOrDefault returns null when index is at or past the count. Example: with two
        /// balanced materials, index 2 gives null instead of throwing.
        /// </summary>
        private MaterialInfo _feedingSheetMaterialInfo(int index)
        {
            return FeedingSheetParameterMaterials().ElementAtOrDefault(index);
        }

        /// <summary>
        /// Recipe-based entries resolve to a sub-formula through GetSubFormula and their typed id;
        /// other entries return the info's own Material. When there is no info, the comparison with
        /// true is false and the null-conditional returns null.
        /// </summary>
        private IMaterial _feedingSheetParameterMaterial(int index)
        {
            var materialInfo = _feedingSheetMaterialInfo(index);
            if (materialInfo?.IsRecipeBase == true)
            {
                return GetSubFormula(materialInfo.MaterialTypedId);
            }
            return materialInfo?.Material;
        }

        /// <summary>
        /// The first balanced feeding-sheet material. Each read re-runs the join in
        /// FeedingSheetParameterMaterials.
        /// </summary>
        [JsonIgnore]
        public IMaterial FeedingSheetParameterMaterial1 => _feedingSheetParameterMaterial(0);

        /// <summary>
        /// Domain key of the first balanced material, or null when there is none.
        /// </summary>
        [JsonIgnore]
        public string FeedingSheetParameterDomainKey1 => _feedingSheetMaterialInfo(0)?.DomainKey;

        /// <summary>
        /// Picks the row in ReportData's feeding-sheet composition whose Id equals the first
        /// material's Id. FirstOrDefault gives the default when no row matches, and ReportData must
        /// be non-null.
        /// </summary>
        [JsonIgnore]
        [ReportDataSourceCategory("FeedingSheet")]
        public FeedingSheetRow ReportMaterial1 =>  ReportData.ReportFeedingSheetComposition.FirstOrDefault(x => x.Id == FeedingSheetParameterMaterial1?.Id);

        /// <summary>
        /// Second balanced material, with the same lookup rules as the first.
        /// </summary>
        [JsonIgnore] 
        public IMaterial FeedingSheetParameterMaterial2 => _feedingSheetParameterMaterial(1);
        
        [JsonIgnore]
        public string FeedingSheetParameterDomainKey2 => _feedingSheetMaterialInfo(1)?.DomainKey;

        /// <summary>
        /// Report row of the second material, matched on Id.
        /// </summary>
        [JsonIgnore]
        [ReportDataSourceCategory("FeedingSheet")]
        public FeedingSheetRow ReportMaterial2 =>  ReportData.ReportFeedingSheetComposition.FirstOrDefault(x => x.Id == FeedingSheetParameterMaterial2?.Id);

        /// <summary>
        /// Third balanced material. A fourth or later one is not exposed.
        /// </summary>
        [JsonIgnore] 
        public IMaterial FeedingSheetParameterMaterial3 => _feedingSheetParameterMaterial(2); 
        
        [JsonIgnore]
        public string FeedingSheetParameterDomainKey3 => _feedingSheetMaterialInfo(2)?.DomainKey;

        /// <summary>
        /// Report row of the third material, matched on Id.
        /// </summary>
        [JsonIgnore]
        [ReportDataSourceCategory("FeedingSheet")]
        public FeedingSheetRow ReportMaterial3 =>  ReportData.ReportFeedingSheetComposition.FirstOrDefault(x => x.Id == FeedingSheetParameterMaterial3?.Id);

        #region ---------------------------------------------------------------- FeedingSheetResult
        
		private List<FeedingSheetResultRow> _feedingSheetResult;
		/// <summary>
		/// InitializeAllFields starts it as an empty list. Replacing the list notifies, but adding
		/// or removing rows does not, because List&lt;T&gt; raises no change events.
		/// </summary>
		[ReportDataSourceCategory("FeedingSheet")]
		public List<FeedingSheetResultRow> FeedingSheetResult
		{
			get
			{
				return _feedingSheetResult;
			}
			set
			{
				if (!Equals(_feedingSheetResult, value))
				{
					_feedingSheetResult = value;
					NotifyOfPropertyChange("FeedingSheetResult");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- GetScriptFeedingSheetComposition
        
		private Func<ScriptFormulaFeedingSheetComposition> _getScriptFeedingSheetComposition;
		/// <summary>
		/// A delegate supplied from outside and left out of JSON. Setting it notifies
		/// ScriptFeedingSheetComposition, because that property invokes it.
		/// </summary>
		[JsonIgnore]
		public Func<ScriptFormulaFeedingSheetComposition> GetScriptFeedingSheetComposition
		{
			get
			{
				return _getScriptFeedingSheetComposition;
			}
			set
			{
				if (!Equals(_getScriptFeedingSheetComposition, value))
				{
					_getScriptFeedingSheetComposition = value;
					NotifyOfPropertyChange("ScriptFeedingSheetComposition");
					NotifyOfPropertyChange("GetScriptFeedingSheetComposition");
				}
			}
		}

		/// <summary>
		/// The delegate is invoked on every read, so each access can compute a fresh composition.
		/// The result is null when no delegate is set.
		/// </summary>
		[JsonIgnore]
		public ScriptFormulaFeedingSheetComposition ScriptFeedingSheetComposition => GetScriptFeedingSheetComposition?.Invoke();
        #endregion

        #endregion

        #region ---------------------------------------------------------------- xFormulateAsConcentrate
        
		private bool _formulateAsConcentrate;
		/// <summary>
		/// A change notifies ApplyFactor100ToComposition, which returns the template setting only
		/// for a non-percentual ration with this flag set.
		/// </summary>
		[DatabaseField]
		[AlwaysAvailableField]
		[FieldToken(nameof(BestmixToken.Field_FormulateRationsAsConcentrates))]
		public override bool FormulateAsConcentrate
		{
			get
			{
				return _formulateAsConcentrate;
			}
			set
			{
				if (_formulateAsConcentrate != value)
				{
					_formulateAsConcentrate = value;
					NotifyOfPropertyChange("ApplyFactor100ToComposition");
					NotifyOfPropertyChange("FormulateAsConcentrate");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- OptimizationOnName
        
		private string _optimizationOnName;
		/// <summary>
		/// Stored enum name. A change notifies OptimizationOn, which parses it.
		/// </summary>
		[DatabaseField]
		[FieldToken(nameof(BestmixToken.Field_OptimizationOn))]
		[EnumNameField("OptimizationOn")]
		public string OptimizationOnName
		{
			get
			{
				return _optimizationOnName;
			}
			set
			{
				if (!string.Equals(_optimizationOnName, value, StringComparison.Ordinal))
				{
					_optimizationOnName = value;
					NotifyOfPropertyChange("OptimizationOn");
					NotifyOfPropertyChange("OptimizationOnName");
				}
			}
		}
		
		/// <summary>
		/// Parsed through GetByName on every read rather than cached.
		/// </summary>
		[JsonIgnore]
		[FieldToken(nameof(BestmixToken.Field_OptimizationOn))]
		public override BestmixFormulaOptimizationOn OptimizationOn => BestmixFormulaOptimizationOn.GetByName(OptimizationOnName);
        #endregion

        #region ---------------------------------------------------------------- FormulaConcentrateIngredientPricelistId
        
		private int? _formulaConcentrateIngredientPricelistId;
		/// <summary>
		/// Stored concentrate pricelist. A change notifies the resolved
		/// ConcentrateIngredientPricelistId and its list object, because the stored id is their
		/// last fallback.
		/// </summary>
		[DatabaseField]
		[FieldToken(nameof(BestmixToken.Field_ConcentrateIngredientPricelist))]
		public int? FormulaConcentrateIngredientPricelistId
		{
			get
			{
				return _formulaConcentrateIngredientPricelistId;
			}
			set
			{
				if (!Nullable.Equals(_formulaConcentrateIngredientPricelistId, value))
				{
					_formulaConcentrateIngredientPricelistId = value;
					NotifyOfPropertyChange("ConcentrateIngredientPricelistId");
					NotifyOfPropertyChange("ConcentrateIngredientPricelist");
					NotifyOfPropertyChange("FormulaConcentrateIngredientPricelistId");
				}
			}
		}
		
		#endregion

        #region ---------------------------------------------------------------- xConcentrateIngredientPricelistIdOverride
        
		private int? _concentrateIngredientPricelistIdOverride;
		/// <summary>
		/// Runtime override, not marked DatabaseField. A value of 0 forces the resolved id to null,
		/// while null lets the other sources apply.
		/// </summary>
		public int? ConcentrateIngredientPricelistIdOverride
		{
			get
			{
				return _concentrateIngredientPricelistIdOverride;
			}
			set
			{
				if (!Nullable.Equals(_concentrateIngredientPricelistIdOverride, value))
				{
					_concentrateIngredientPricelistIdOverride = value;
					NotifyOfPropertyChange("ConcentrateIngredientPricelistId");
					NotifyOfPropertyChange("ConcentrateIngredientPricelist");
					NotifyOfPropertyChange("ConcentrateIngredientPricelistIdOverride");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- ConcentrateIngredientPricelistId
        /// <summary>
        /// Resolution order: an override of 0 gives null; otherwise the override, then the base
        /// IngredientPricelistIdOverride, then the stored FormulaConcentrateIngredientPricelistId.
        /// Example: override null, base override 7 and stored 3 give 7. Override 0 with stored 3
        /// gives null.
        /// </summary>
        [JsonIgnore]
		public int? ConcentrateIngredientPricelistId
		{
			get
			{
                if (ConcentrateIngredientPricelistIdOverride == 0)
                    return null;
				return ConcentrateIngredientPricelistIdOverride ?? (IngredientPricelistIdOverride ?? FormulaConcentrateIngredientPricelistId);
			}
		}

        /// <summary>
        /// Looked up from the resolved id, so the override rules above also decide which pricelist
        /// object is returned.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_ConcentrateIngredientPricelist))]
        public ListIngredientPricelist ConcentrateIngredientPricelist => GetListObject<ListIngredientPricelist>(ConcentrateIngredientPricelistId);

        #endregion

        #region ---------------------------------------------------------------- ConcentrateRecipeId
        
		private int? _concentrateRecipeId;
		/// <summary>
		/// A change notifies ConcentrateRecipe and ReportConcentrateRecipe, which both depend on
		/// this id.
		/// </summary>
		[DatabaseField]
		[FieldToken(nameof(BestmixToken.Field_ConcentrateRecipe))]
		public override int? ConcentrateRecipeId
		{
			get
			{
				return _concentrateRecipeId;
			}
			set
			{
				if (!Nullable.Equals(_concentrateRecipeId, value))
				{
					_concentrateRecipeId = value;
					NotifyOfPropertyChange("ConcentrateRecipe");
					NotifyOfPropertyChange("ReportConcentrateRecipe");
					NotifyOfPropertyChange("ConcentrateRecipeId");
				}
			}
		}

		/// <summary>
		/// Resolved through GetListObject on every read.
		/// </summary>
		[JsonIgnore]
		[FieldToken(nameof(BestmixToken.Field_ConcentrateRecipe))]
		public override ListRecipe ConcentrateRecipe => GetListObject<ListRecipe>(ConcentrateRecipeId);
        #endregion

        #region ---------------------------------------------------------------- xAddedCostConcentrate
        
		private double? _addedCostConcentrate;
		/// <summary>
		/// Stored added cost of the concentrate. It notifies only itself.
		/// </summary>
		[DatabaseField]
		public override double? AddedCostConcentrate
		{
			get
			{
				return _addedCostConcentrate;
			}
			set
			{
				if (!Nullable.Equals(_addedCostConcentrate, value))
				{
					_addedCostConcentrate = value;
					NotifyOfPropertyChange("AddedCostConcentrate");
				}
			}
		}
        #endregion

        #region ---------------------------------------------------------------- ReportConcentrateRecipe
        /// <summary>
        /// A new object is built on each read. Material is set only when ConcentrateRecipeId has a
        /// value, and is then the first included sub-formula flagged IsConcentrate, or null when
        /// there is none.
        /// </summary>
        [JsonIgnore]
        [ReportDataSourceCategory("Analysis")]
        public ReportRecipeForConcentrate ReportConcentrateRecipe
        {
            get
            {
                var result = new ReportRecipeForConcentrate();
                if (ConcentrateRecipeId.HasValue)
                {
                    result.Material = IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
                }
                return result;
            }
        }
        #endregion

        #region ---------------------------------------------------------------- ReportAnalysis

        /// <summary>
        /// The report sources in this block forward to ReportData and hold nothing of their own, so
        /// ReportData must be non-null when they are read.
        /// </summary>
        [JsonIgnore]
        [ReportDataSourceCategory("Analysis")]
        public ReportFormulaAnalysis ReportAnalysisBasis => ReportData.ReportAnalysisBasis;

        [JsonIgnore]
        [ReportDataSourceCategory("Analysis")]
        public ReportFormulaAnalysis ReportAnalysisConcentrate => ReportData.ReportAnalysisConcentrate;

        [JsonIgnore]
        [ReportDataSourceCategory("Composition")]
        public ReportRationComposition ReportRationComposition => ReportData.ReportRationComposition;

        [JsonIgnore]
        [ReportDataSourceCategory("Composition")]
        public ReportFormulaComposition ReportCompositionBasis => ReportData.ReportCompositionBasis;

        [JsonIgnore]
        [ReportDataSourceCategory("Composition")]
        public ReportRationCompositionConcentrate ReportCompositionConcentrate => ReportData.ReportCompositionConcentrate;

        [JsonIgnore]
        [ReportDataSourceCategory("Composition")]
        public ReportRationComposition ReportRationCompositionExpanded => ReportData.ReportRationCompositionExpanded;

        [JsonIgnore]
        [ReportDataSourceCategory("Composition")]
        public ReportFormulaComposition ReportCompositionBasisExpanded => ReportData.ReportCompositionBasisExpanded;

        [JsonIgnore]
        [ReportDataSourceCategory("Composition")]
        public ReportRationCompositionConcentrate ReportCompositionConcentrateExpanded => ReportData.ReportCompositionConcentrateExpanded;

        [JsonIgnore]
        [ReportDataSourceCategory("Analysis")]
        public ReportRationAnalysis ReportAnalysis => ReportData.ReportRationAnalysis;

        [JsonIgnore]
        [ReportDataSourceCategory("Analysis")]
        public ReportRationAnalysis NutrientPropertyLabelAnalysis => ReportData.NutrientPropertyLabelRationAnalysis;

        [JsonIgnore]
        [ReportDataSourceCategory("Composition")]
        public GeneralConstraintCollection ReportGeneralConstraints => ReportData.ReportGeneralConstraints;

        [JsonIgnore]
        [ReportDataSourceCategory("Composition")]
        public ReportFormulaMaterialEvaluation ReportMaterialEvaluation => ReportData.ReportMaterialEvaluation;

        [JsonIgnore]
        public FeedingSheetRowCollection ReportFeedingSheetComposition => ReportData.ReportFeedingSheetComposition;

        /// <summary>
        /// The null-conditional short-circuits the whole chain, so a missing on-top descriptor
        /// gives null rather than throwing.
        /// </summary>
        [JsonIgnore]
        public double? ReportTotalBasisWeight => VisualBasisWeightOnTop?.VisualValue.ToNullableDouble();

        [JsonIgnore]
        public double? ReportConcentrateWeight => VisualConcentrateWeightOnTop?.VisualValue.ToNullableDouble();

        /// <summary>
        /// The converted amount is scaled by ReportPercentageFactor, and null stays null. Example:
        /// an amount of 0.4 with a factor of 100 gives 40.
        /// </summary>
        [JsonIgnore]
        public double? ReportTotalBasisAmount => VisualBasisAmountOnTop?.VisualValue.ToNullableDouble() * ReportPercentageFactor;

        /// <summary>
        /// The same amount scaled by ReportBatchFactor instead. Example: 40 with a factor of 2.5
        /// gives 100.
        /// </summary>
        [JsonIgnore]
        public double? ReportTotalBasisBatch => VisualBasisAmountOnTop?.VisualValue.ToNullableDouble() * ReportBatchFactor;

        /// <summary>
        /// Concentrate counterpart of the scaled basis amount.
        /// </summary>
        [JsonIgnore]
        public double? ReportConcentrateAmount => VisualConcentrateAmountOnTop?.VisualValue.ToNullableDouble() * ReportPercentageFactor;

        [JsonIgnore]
        public double? ReportConcentrateBatch => VisualConcentrateAmountOnTop?.VisualValue.ToNullableDouble() * ReportBatchFactor;

        /// <summary>
        /// Total, basis and concentrate prices come from their on-top descriptors without scaling.
        /// </summary>
        [JsonIgnore]
        public double? ReportTotalPrice => VisualTotalPriceOnTop?.VisualValue.ToNullableDouble();

        [JsonIgnore]
        public double? ReportTotalBasisPrice => VisualBasisPriceOnTop?.VisualValue.ToNullableDouble();

        [JsonIgnore]
        public double? ReportTotalConcentratePrice => VisualConcentratePriceOnTop?.VisualValue.ToNullableDouble();

        /// <summary>
        /// Read directly from the base VisualBasisPriceOnProduct rather than from an on-top
        /// descriptor.
        /// </summary>
        [JsonIgnore]
        public double? ReportTotalBasisPricePerPriceWeightUnit => VisualBasisPriceOnProduct;

        [JsonIgnore]
        public double? ReportTotalConcentratePricePerPriceWeightUnit => VisualConcentratePriceOnProduct;

        /// <summary>
        /// These three forward base visual values unchanged under report names.
        /// </summary>
        [JsonIgnore]
        public double? ReportVisualAddedCostConcentrate => VisualAddedCostConcentrate;

        [JsonIgnore]
        public double? ReportBasisPrice => VisualBasisPrice;

        [JsonIgnore]
        public double? ReportConcentratePrice => VisualConcentratePrice;

        /// <summary>
        /// Reads ReferencePricesOnTop; that property's setter raises this notification and the five
        /// others.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceVisualBasisPrice => ReferencePricesOnTop.ReferenceVisualBasisPrice;

        [JsonIgnore]
        public double? ReportReferenceVisualConcentratePrice => ReferencePricesOnTop.ReferenceVisualConcentratePrice;

        [JsonIgnore]
        public double? ReportReferenceVisualBasisPricePerReferenceNutrient => ReferencePricesOnTop.ReferenceVisualBasisPricePerReferenceNutrient;

        [JsonIgnore]
        public double? ReportReferenceVisualConcentratePricePerReferenceNutrient => ReferencePricesOnTop.ReferenceVisualConcentratePricePerReferenceNutrient;

        [JsonIgnore]
        public double? ReportReferenceVisualBasisPriceOnProduct => ReferencePricesOnTop.ReferenceVisualBasisPriceOnProduct;

        [JsonIgnore]
        public double? ReportReferenceVisualConcentratePriceOnProduct => ReferencePricesOnTop.ReferenceVisualConcentratePriceOnProduct;

        /// <summary>
        /// Weights come from the base ReferenceValuesOnTop unscaled, while the amounts below are
        /// scaled by the percentage or batch factor.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceVisualBasisWeightOnTop => ReferenceValuesOnTop.ReferenceVisualBasisWeight;

        [JsonIgnore]
        public double? ReportReferenceVisualConcentrateWeightOnTop => ReferenceValuesOnTop.ReferenceVisualConcentrateWeight;

        /// <summary>
        /// Reference basis amount scaled by ReportPercentageFactor. A null reference amount gives
        /// null.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceVisualBasisAmountOnTop => ReferenceValuesOnTop.ReferenceVisualBasisAmount * ReportPercentageFactor;

        [JsonIgnore]
        public double? ReportReferenceVisualConcentrateAmountOnTop => ReferenceValuesOnTop.ReferenceVisualConcentrateAmount * ReportPercentageFactor;

        /// <summary>
        /// The same reference amounts scaled by ReportBatchFactor for batch reporting.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceVisualBasisBatchOnTop => ReferenceValuesOnTop.ReferenceVisualBasisAmount * ReportBatchFactor;

        [JsonIgnore]
        public double? ReportReferenceVisualConcentrateBatchOnTop => ReferenceValuesOnTop.ReferenceVisualConcentrateAmount * ReportBatchFactor;

        /// <summary>
        /// The as-cast yields a value only when VisualValue holds a boxed double. Other types, such
        /// as a string, give null, because unlike ToNullableDouble it does not convert. The
        /// descriptor itself must be non-null.
        /// </summary>
        [JsonIgnore]
        public double? ReportBasisPricePerReferenceNutrient => VisualBasisPricePerReferenceNutrientOnTop.VisualValue as double?;

        [JsonIgnore]
        public double? ReportConcentratePricePerReferenceNutrient => VisualConcentratePricePerReferenceNutrientOnTop.VisualValue as double?;

        /// <summary>
        /// Forwards the constraint-type text prepared in ReportData.
        /// </summary>
        [JsonIgnore]
        public string ReportTotalBalancedConstraintType => ReportData.ReportTotalBalancedConstraintType;
        #endregion

        #region Meta-model evaluation helper methods
        /// <summary>
        /// The helpers in this region expose base values under Equation names for the meta-model
        /// evaluation.
        /// </summary>
        [JsonIgnore]
        public NutrientConstraintForSameTypeCollection AnalysisConstraintsInConcentrateEquation => AnalysisConstraintsInConcentrate;

        [JsonIgnore]
        public double? BasisPriceOnProductEquation => VisualBasisPriceOnProduct;

        [JsonIgnore]
        public double? BasisPriceEquation => VisualBasisPrice;

        /// <summary>
        /// The ?? 0 turns a missing value into 0, while the plain price helpers pass null through.
        /// Example: a null VisualBasisPricePerReferenceNutrient gives 0 here but null from
        /// BasisPriceEquation.
        /// </summary>
        [JsonIgnore]
        public double? BasisPricePerReferenceNutrientEquation => VisualBasisPricePerReferenceNutrient ?? 0;

        [JsonIgnore]
        public double? ConcentratePriceEquation => VisualConcentratePrice;

        [JsonIgnore]
        public double? ConcentratePriceOnProductEquation => VisualConcentratePriceOnProduct;

        /// <summary>
        /// Same zero fallback as the basis helper.
        /// </summary>
        [JsonIgnore]
        public double? ConcentratePricePerReferenceNutrientEquation => VisualConcentratePricePerReferenceNutrient ?? 0;
        #endregion

        #region ---------------------------------------------------------------- xLivestockStageId
		private int? _livestockStageId;
        /// <summary>
        /// Stored livestock stage. A change notifies LivestockStage, which is looked up from this
        /// id.
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_LivestockStage))]
		public int? LivestockStageId
		{
			get
			{
				return _livestockStageId;
			}
			set
			{
				if (!Nullable.Equals(_livestockStageId, value))
				{
					_livestockStageId = value;
					NotifyOfPropertyChange("LivestockStage");
					NotifyOfPropertyChange("LivestockStageId");
				}
			}
		}

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_LivestockStage))]
        public ListLivestockStage LivestockStage => GetListObject<ListLivestockStage>(LivestockStageId);
        #endregion

        /// <summary>
        /// Always false for a ration. The setter keeps nothing and notifies only when true is
        /// assigned.
        /// </summary>
        [JsonIgnore]
        public override bool Premix
        {
            get => false;
            set
            {
                if (Premix != value)
                    NotifyOfPropertyChange("Premix");
            }
        }

        #region ---------------------------------------------------------------- MainMaterialInfos
        
		private MainMaterialInfoCollection _mainMaterialInfos;
		[DatabaseField]
		[RefMapId(155)]
		public override MainMaterialInfoCollection MainMaterialInfos
		{
			get
			{
				return _mainMaterialInfos;
			}
			set
			{
				if (!Equals(_mainMaterialInfos, value))
				{
					_mainMaterialInfos = value;
					NotifyOfPropertyChange("MainMaterialInfos");
				}
			}
		}

        #endregion

        #region ---------------------------------------------------------------- CurrencyId
        
		private int? _currencyId;
		[DatabaseField]
		[FieldToken(nameof(BestmixToken.Field_Currency))]
		public override int? CurrencyId
		{
			get
			{
				return _currencyId;
			}
			set
			{
				if (!Nullable.Equals(_currencyId, value))
				{
					_currencyId = value;
					NotifyOfPropertyChange("CurrencyId");
				}
			}
		}
        #endregion

        /// <summary>
        /// Always int.MinValue. Assigning any other value keeps nothing and only raises the
        /// ProductMasterId notification.
        /// </summary>
        [JsonIgnore]
        public override int ProductMasterId
        {
            get => int.MinValue;
            set
            {
                if (ProductMasterId != value)
                    NotifyOfPropertyChange("ProductMasterId");
            }
        }

        [JsonIgnore]
        public override bool IsProduct => false;

        /// <summary>
        /// Always the Recalculated option name. The setter returns quietly only when given that
        /// same name; any other value, including null, throws NotSupportedException.
        /// </summary>
        [JsonIgnore]
        public override string UseAnalysisOptionName
        {
            get { return BestmixProductMasterUseOption.Recalculated.Name; }
			set { if (Equals(UseAnalysisOptionName, value)) return; throw new NotSupportedException(); }
        }

        #region ---------------------------------------------------------------- ApplyFactor100ToCompositionTemplateSetting
        
		private bool _applyFactor100ToCompositionTemplateSetting;
		/// <summary>
		/// Stored template setting, read only by ApplyFactor100ToComposition and only for a
		/// non-percentual ration formulated as a concentrate. A change notifies that property.
		/// </summary>
		[DatabaseField]
		public bool ApplyFactor100ToCompositionTemplateSetting
		{
			get
			{
				return _applyFactor100ToCompositionTemplateSetting;
			}
			set
			{
				if (_applyFactor100ToCompositionTemplateSetting != value)
				{
					_applyFactor100ToCompositionTemplateSetting = value;
					NotifyOfPropertyChange("ApplyFactor100ToComposition");
					NotifyOfPropertyChange("ApplyFactor100ToCompositionTemplateSetting");
				}
			}
		}

        /// <summary>
        /// Non-percentual with FormulateAsConcentrate returns the template setting; percentual with
        /// TotalWeight null returns true; everything else returns false. Examples: percentual with
        /// TotalWeight 1000 gives false, and non-percentual without FormulateAsConcentrate gives
        /// false whatever the template setting.
        /// </summary>
        public override bool ApplyFactor100ToComposition
        {
            get        
            {
                if (!IsPercentual && FormulateAsConcentrate)
                {
                    return ApplyFactor100ToCompositionTemplateSetting;
                }

                if (IsPercentual)
                {
                    if (TotalWeight == null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        #endregion
        #region ---------------------------------------------------------------- SkipSubEntitiesSave
        
		private bool _skipSubEntitiesSave;
		/// <summary>
		/// A flag on this instance only: it is marked JsonIgnore and not DatabaseField, so it is
		/// neither serialized to JSON nor stored as a field.
		/// </summary>
		[JsonIgnore]
		public bool SkipSubEntitiesSave
		{
			get
			{
				return _skipSubEntitiesSave;
			}
			set
			{
				if (_skipSubEntitiesSave != value)
				{
					_skipSubEntitiesSave = value;
					NotifyOfPropertyChange("SkipSubEntitiesSave");
				}
			}
		}
        #endregion



    }
}
