/*
 * Holds the recipe-specific state of a formula as change-notifying properties over private backing
 * fields. Each setter returns early when the new value equals the old one; otherwise it stores the
 * value and raises notifications for the property and for any derived property that reads it.
 * Several settings exist twice, once on the formula and once on the RecipeDimension, and their
 * read-side properties prefer the dimension when one is set. Concentrate and basis members are
 * overridden with fixed empty or null values. InitializeAllFields fills the collections and builds
 * the on-top value descriptors, and the report properties only forward to ReportData.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainObjects.Formulas;

/// <summary>
/// Stays abstract: concrete recipe types must supply IngoingNutrientConstraints, which is
/// re-declared abstract below.
/// </summary>
public abstract class RecipeBase : Formula, IHasDomainSubType<BestmixRecipeSubType>, IHasDomainSubType, IHasSetCompositionState, IHasDeclarationSettings, ICanBeBlockedBySecurity, IHasPremixOption, IHasInclusionRate, IHasArticle, IHasNetBatchWeightOnTop, IHasNetBatchWeight, IHasMaterialWeightOnTop, IHasMaterialWeight, IHasAllergens, IHasDensityOnTop, IHasDensity, IHasClaims, IHasMeasures, IHasScrap
{
    /// <summary>
    /// Backing fields for the properties below. Being private, they are written only by this class:
    /// through their setters, or directly for the two settings blobs the constructor seeds.
    /// </summary>
    private string _domainSubTypeName;
    private RecipeDimension _recipeDimension;
    private LoadingSheetCompositionRowCollection _loadingSheetComposition;
    private ConcentrateRatioConstraintCollection _formulaConcentrateRatioConstraints;
    private AnalysisValueCollection _ingoingAnalysis;
    private PriceListCalculationData _topLevelFormulaPriceListCalculationData;
    private double? _inclusionRate;
    private double? _visualInclusionRate;
    private double? _inclusionRateDM;
    private double? _visualInclusionRateDM;
    private double? _overlayPrice;
    private bool _overlayPriceFromIngredient;
    private double? _overlayPriceOnProduct;
    private string _evaporationMethodName;
    private double? _evaporation;
    private double? _evaporationTill;
    private double _formulaEvaporationFactor;
    private bool _blockedRecipe;
    private IngredientDosingPlaceValueCollection _dosingPlaces;
    private DateTime? _validFrom;
    private DateTime? _validTill;
    private ListIngredientsSettings _formulaListIngredientsSettings;
    private RecipeDeclarationSettings _formulaRecipeDeclarationSettings;
    private int? _originalDescriptionHashCode;
    private int? _originalExtendedDescriptionHashCode;
    private bool _blockedBySecurity;
    private bool _calculateAnalysisOnEndProduct;
    private string _updateConstraintsOptionName;
    private OverwritableCollection<Product> _products;
    private string _ghsPhysicalStateName;
    private EntityIdBlobCollection _ghsClassifications;
    private GhsClassificationCollection _ghsClassificationsPerIngredient;
    private bool _formulaSwingUseConstraints;
    private int? _swingPeriod;
    private int? _visualSwingPeriod;
    private int? _articleId;
    private double? _netBatchWeight;
    private double? _visualNetBatchWeight;
    /// <summary>
    /// Descriptors for values shown on top of the formula. They are built in InitializeAllFields,
    /// so they are null before that call.
    /// </summary>
    private Dtos.ExtraInformationValues.ExtraInformationTypedValue _visualNetBatchWeightOnTop;
    private double? _materialWeight;
    private double? _visualMaterialWeight;
    private Dtos.ExtraInformationValues.ExtraInformationTypedValue _visualMaterialWeightOnTop;
    private Dtos.ExtraInformationValues.ExtraInformationTypedValue _allowManualAnalysisOnTop;
    private int? _currencyId;
    private bool _hasPushPullData;
    private AllergensCollection _allergenValues;
    private ClaimsCollection _claimValues;
    private ServingsValue _servings;
    private bool _liquidRecipe;
    private double? _density;
    private double? _scrap;
    private MaterialScrapValueCollection _materialScrapValues;
    private bool? _applyFactor100ToCompositionOverride;
    private bool _allowManualAnalysis;
    private MeasuresCollection _measureValues;
    private bool _applyProductionParameters;
    private int? _allergenPortionId;
    private double? _visualAllergenPortionWeight;

    /// <summary>
    /// Calls the base initialization and InitializeFormula first, then assigns fresh collections
    /// through the property setters, so each assignment passes the usual equality check and raises
    /// its notification.
    /// </summary>
    public override void InitializeAllFields()
    {
        base.InitializeAllFields();
        InitializeFormula();
        DosingPlaces = new IngredientDosingPlaceValueCollection();
        FormulaConcentrateRatioConstraints = new ConcentrateRatioConstraintCollection();
        GhsClassifications = new EntityIdBlobCollection();
        GhsClassificationsPerIngredient = new GhsClassificationCollection();
        // The setters used here and on the next line are inherited. This class overrides only the
        // getters of these two properties, which read from RecipeDimension or from the Formula*
        // fields seeded in the constructor.
        ListIngredientsSettings = new ListIngredientsSettings();
        RecipeDeclarationSettings = new RecipeDeclarationSettings();
        AllergenValues = new AllergensCollection();
        ClaimValues = new ClaimsCollection();
        Servings = new ServingsValue();
        MeasureValues = new MeasuresCollection();
        // Numeric descriptor with two decimals for the net batch weight. Its translate token and
        // on-top property both come from the same FormulaTemplateInformationOnTopProperty entry.
        VisualNetBatchWeightOnTop = new Dtos.ExtraInformationValues.ExtraInformationTypedValue
        {
            DataTypeName = NorrorelDataType.Numeric.Name,
            NumberOfDecimals = 2,
            ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.NetBatchWeight.TranslateToken.Name,
            InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.NetBatchWeight
        };
        VisualMaterialWeightOnTop = new Dtos.ExtraInformationValues.ExtraInformationTypedValue
        {
            DataTypeName = NorrorelDataType.Numeric.Name,
            NumberOfDecimals = 2,
            ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.MaterialWeight.TranslateToken.Name,
            InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.MaterialWeight
        };
        // Boolean descriptor, so no decimal count is set. The AllowManualAnalysis setter copies
        // its value into this descriptor, and it only does so once the descriptor has been created
        // here.
        AllowManualAnalysisOnTop = new Dtos.ExtraInformationValues.ExtraInformationTypedValue
        {
            DataTypeName = NorrorelDataType.Bool.Name,
            ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.AllowManualAnalysis.TranslateToken.Name,
            InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.AllowManualAnalysis
        };
        IngoingAnalysis = new AnalysisValueCollection();
    }

    [JsonIgnore]
    public override string DomainKey
    {
        get
        {
            // A record with a non-zero CloneFromId adds its own Id to the key. A clone that shares
            // Code, SiteId, CustomerId and Version with its source therefore gets a different key
            // from the source, whose key carries no Id.
            if (CloneFromId != 0)
            {
                return CreateDomainKey(Code, SiteId, CustomerId, Version, Id);
            }

            return CreateDomainKey(Code, SiteId, CustomerId, Version);
        }
    }

    /// <summary>
    /// Re-declared abstract, so each concrete recipe type must provide its own ingoing nutrient
    /// constraints.
    /// </summary>
    [JsonIgnore]
    public abstract override IngoingNutrientConstraintCollection IngoingNutrientConstraints { get; }

    [DatabaseField]
    [RequiredField]
    [ReadOnlyForExistingEntity]
    [AlwaysAvailableField]
    [EnumNameField("DomainSubType")]
    [FieldToken("Field_Type")]
    public override string DomainSubTypeName
    {
        get => _domainSubTypeName;
        set
        {
            // The comparison is ordinal, so names that differ only in letter case count as a
            // change. Null to null returns early.
            if (string.Equals(_domainSubTypeName, value, StringComparison.Ordinal))
            {
                return;
            }

            _domainSubTypeName = value;
            NotifyOfPropertyChange("DomainSubTypeName");
        }
    }

    [ParticipatesInHasChanges]
    public RecipeDimension RecipeDimension
    {
        get => _recipeDimension;
        set
        {
            // Equals here is the static object.Equals: two nulls count as equal, and otherwise the
            // dimension type's own Equals decides.
            if (Equals(_recipeDimension, value))
            {
                return;
            }

            _recipeDimension = value;
            // Changing the dimension also notifies FormulaDimension and the four properties that
            // read through the dimension first: ConcentrateRatioConstraints, EvaporationFactor,
            // ListIngredientsSettings and RecipeDeclarationSettings.
            NotifyOfPropertyChange("FormulaDimension");
            NotifyOfPropertyChange("ConcentrateRatioConstraints");
            NotifyOfPropertyChange("EvaporationFactor");
            NotifyOfPropertyChange("ListIngredientsSettings");
            NotifyOfPropertyChange("RecipeDeclarationSettings");
            NotifyOfPropertyChange("RecipeDimension");
        }
    }

    [JsonIgnore]
    public override FormulaDimension FormulaDimension => RecipeDimension;

    public override LoadingSheetCompositionRowCollection LoadingSheetComposition
    {
        get => _loadingSheetComposition;
        set
        {
            if (Equals(_loadingSheetComposition, value))
            {
                return;
            }

            _loadingSheetComposition = value;
            NotifyOfPropertyChange("LoadingSheetComposition");
        }
    }

    /// <summary>
    /// Builds a recipe-typed dimension with Id 0, linked through FormulaId to this formula's
    /// current Id. If this formula also still has Id 0, the link is 0 as well.
    /// </summary>
    protected override FormulaDimension CreateNewFormulaDimension(int dimensionId)
    {
        return new RecipeDimension
        {
            Id = 0,
            DimensionId = dimensionId,
            FormulaId = Id
        };
    }

    protected override void SetDimension(FormulaDimension formulaDimension)
    {
        // The hard cast throws InvalidCastException when a different FormulaDimension subtype is
        // passed. A null argument passes the cast and clears the dimension.
        RecipeDimension = (RecipeDimension)formulaDimension;
    }

    /// <summary>
    /// Recipes never formulate as concentrates: the getter is fixed at false and the setter
    /// discards its value, as do the two concentrate-recipe members below.
    /// </summary>
    [JsonIgnore]
    public override bool FormulateAsConcentrate { get => false; set { } }

    [JsonIgnore]
    public override int? ConcentrateRecipeId { get => null; set { } }

    [JsonIgnore]
    [FieldToken("Field_ConcentrateRecipe")]
    public override ListRecipe? ConcentrateRecipe => null;

    /// <summary>
    /// Formula-level concentrate ratio constraints. ConcentrateRatioConstraints falls back to these
    /// when it does not take the dimension's.
    /// </summary>
    [DatabaseField]
    [RefMapId(29)]
    public ConcentrateRatioConstraintCollection FormulaConcentrateRatioConstraints
    {
        get => _formulaConcentrateRatioConstraints;
        set
        {
            if (Equals(_formulaConcentrateRatioConstraints, value))
            {
                return;
            }

            _formulaConcentrateRatioConstraints = value;
            // ConcentrateRatioConstraints is notified too, because its value may come from this
            // collection.
            NotifyOfPropertyChange("ConcentrateRatioConstraints");
            NotifyOfPropertyChange("FormulaConcentrateRatioConstraints");
        }
    }

    [JsonIgnore]
    public override AnalysisValueCollection IngoingAnalysis
    {
        get => _ingoingAnalysis;
        set
        {
            if (Equals(_ingoingAnalysis, value))
            {
                return;
            }

            _ingoingAnalysis = value;
            NotifyOfPropertyChange("IngoingAnalysis");
        }
    }

    /// <summary>
    /// Each read returns a new empty collection and the setter discards its value. Items added to
    /// the returned collection are therefore lost. ConcentrateAnalysis follows the same rule.
    /// </summary>
    [JsonIgnore]
    public override AnalysisValueCollection BasisAnalysis { get => new(); set { } }

    [JsonIgnore]
    public override AnalysisValueCollection ConcentrateAnalysis { get => new(); set { } }

    /// <summary>
    /// The basis, concentrate and general constraint members likewise return a fresh empty
    /// collection on every read.
    /// </summary>
    [JsonIgnore]
    public override NutrientConstraintCollection BasisNutrientConstraints => new();

    [JsonIgnore]
    public override NutrientConstraintCollection ConcentrateNutrientConstraints => new();

    [JsonIgnore]
    public override GeneralConstraintCollection GeneralConstraints => new();

    /// <summary>
    /// The dimension's collection is used only when UseDimensionNutrientConstraints is true, a
    /// dimension is set and its collection is non-null; every other case yields
    /// FormulaConcentrateRatioConstraints. Example: with the flag true but RecipeDimension null,
    /// the formula-level collection is returned.
    /// </summary>
    [JsonIgnore]
    public override ConcentrateRatioConstraintCollection ConcentrateRatioConstraints =>
        (!UseDimensionNutrientConstraints ? null : RecipeDimension?.ConcentrateRatioConstraints) ?? FormulaConcentrateRatioConstraints;

    public PriceListCalculationData TopLevelFormulaPriceListCalculationData
    {
        get => _topLevelFormulaPriceListCalculationData;
        set
        {
            if (Equals(_topLevelFormulaPriceListCalculationData, value))
            {
                return;
            }

            _topLevelFormulaPriceListCalculationData = value;
            NotifyOfPropertyChange("TopLevelFormulaPriceListCalculationData");
        }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    public override double? InclusionRate
    {
        get => _inclusionRate;
        set
        {
            // Nullable<double>.Equals resolves to the static object.Equals. Two nulls are equal,
            // null versus a number is a change, and NaN versus NaN counts as equal, so that
            // assignment is skipped.
            if (Nullable<double>.Equals(_inclusionRate, value))
            {
                return;
            }

            _inclusionRate = value;
            // InclusionRateForOverview is derived from this value, so it is notified first.
            NotifyOfPropertyChange("InclusionRateForOverview");
            NotifyOfPropertyChange("InclusionRate");
        }
    }

    [JsonIgnore]
    [AlwaysAvailableField]
    [FieldToken("Field_InclusionRate")]
    [OverviewField(2, 25.0)]
    public double? InclusionRateForOverview => InclusionRate * 100;

    /// <summary>
    /// Kept separately from InclusionRate. Nothing in this class keeps the two in step, and the
    /// same holds for the other Visual* values below.
    /// </summary>
    public override double? VisualInclusionRate
    {
        get => _visualInclusionRate;
        set
        {
            if (Nullable<double>.Equals(_visualInclusionRate, value))
            {
                return;
            }

            _visualInclusionRate = value;
            NotifyOfPropertyChange("VisualInclusionRate");
        }
    }

    [DatabaseField]
    public override double? InclusionRateDM
    {
        get => _inclusionRateDM;
        set
        {
            if (Nullable<double>.Equals(_inclusionRateDM, value))
            {
                return;
            }

            _inclusionRateDM = value;
            NotifyOfPropertyChange("InclusionRateDM");
        }
    }

    public override double? VisualInclusionRateDM
    {
        get => _visualInclusionRateDM;
        set
        {
            if (Nullable<double>.Equals(_visualInclusionRateDM, value))
            {
                return;
            }

            _visualInclusionRateDM = value;
            NotifyOfPropertyChange("VisualInclusionRateDM");
        }
    }

    [DatabaseField]
    [FieldToken("Field_RecipeOverlayPrice")]
    [AlwaysAvailableField]
    public override double? OverlayPrice
    {
        get => _overlayPrice;
        set
        {
            if (Nullable<double>.Equals(_overlayPrice, value))
            {
                return;
            }

            _overlayPrice = value;
            NotifyOfPropertyChange("OverlayPrice");
        }
    }

    /// <summary>
    /// Not marked as a database field, unlike OverlayPrice.
    /// </summary>
    public bool OverlayPriceFromIngredient
    {
        get => _overlayPriceFromIngredient;
        set
        {
            if (_overlayPriceFromIngredient == value)
            {
                return;
            }

            _overlayPriceFromIngredient = value;
            NotifyOfPropertyChange("OverlayPriceFromIngredient");
        }
    }

    public override double? OverlayPriceOnProduct
    {
        get => _overlayPriceOnProduct;
        set
        {
            if (Nullable<double>.Equals(_overlayPriceOnProduct, value))
            {
                return;
            }

            _overlayPriceOnProduct = value;
            NotifyOfPropertyChange("OverlayPriceOnProduct");
        }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_EvaporationMethod")]
    [RequiredField]
    [EnumNameField("EvaporationMethod")]
    public override string EvaporationMethodName
    {
        get => _evaporationMethodName;
        set
        {
            if (string.Equals(_evaporationMethodName, value, StringComparison.Ordinal))
            {
                return;
            }

            _evaporationMethodName = value;
            NotifyOfPropertyChange("EvaporationMethodName");
        }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_Evaporation")]
    public override double? Evaporation
    {
        get => _evaporation;
        set
        {
            if (Nullable<double>.Equals(_evaporation, value))
            {
                return;
            }

            _evaporation = value;
            NotifyOfPropertyChange("Evaporation");
        }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_EvaporationTill")]
    public override double? EvaporationTill
    {
        get => _evaporationTill;
        set
        {
            if (Nullable<double>.Equals(_evaporationTill, value))
            {
                return;
            }

            _evaporationTill = value;
            NotifyOfPropertyChange("EvaporationTill");
        }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    public double FormulaEvaporationFactor
    {
        get => _formulaEvaporationFactor;
        set
        {
            // The comparison is an exact double comparison, so any tiny difference counts as a
            // change and raises notifications.
            if (_formulaEvaporationFactor == value)
            {
                return;
            }

            _formulaEvaporationFactor = value;
            // EvaporationFactor reads this value whenever no dimension is set, so it is notified
            // as well.
            NotifyOfPropertyChange("EvaporationFactor");
            NotifyOfPropertyChange("FormulaEvaporationFactor");
        }
    }

    [JsonIgnore]
    public override double EvaporationFactor
    {
        // Reads the dimension's factor when a dimension exists and the formula's factor otherwise.
        // The setter writes to the same place the getter reads, so while a dimension is set the
        // formula-level factor is left untouched.
        get => RecipeDimension?.EvaporationFactor ?? FormulaEvaporationFactor;
        set { if (RecipeDimension != null) RecipeDimension.EvaporationFactor = value; else FormulaEvaporationFactor = value; }
    }

    [JsonIgnore]
    public override BestmixFormulaOptimizationOn OptimizationOn => BestmixFormulaOptimizationOn.OptimizationOnTotal;

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_BlockedRecipe")]
    public override bool BlockedRecipe
    {
        get => _blockedRecipe;
        set
        {
            if (_blockedRecipe == value)
            {
                return;
            }

            _blockedRecipe = value;
            NotifyOfPropertyChange("BlockedRecipe");
        }
    }

    [DatabaseField]
    [RefMapId(30)]
    public IngredientDosingPlaceValueCollection DosingPlaces
    {
        get => _dosingPlaces;
        set
        {
            if (Equals(_dosingPlaces, value))
            {
                return;
            }

            _dosingPlaces = value;
            NotifyOfPropertyChange("DosingPlaces");
        }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_ValidFrom")]
    public DateTime? ValidFrom
    {
        get => _validFrom;
        set
        {
            if (Nullable<DateTime>.Equals(_validFrom, value))
            {
                return;
            }

            _validFrom = value;
            // The local view is derived from this value, so it is notified alongside it.
            NotifyOfPropertyChange("ValidFromLocal");
            NotifyOfPropertyChange("ValidFrom");
        }
    }

    [JsonIgnore]
    [FieldToken("Field_ValidFrom")]
    [OverviewField(20.0)]
    [DateTimeDisplay(true)]
    public DateTime? ValidFromLocal
    {
        // Converts the stored value with ToLocalTime for display. A null value stays null.
        get => ValidFrom?.ToLocalTime();
        set
        {
            // Compares against the converted local value, so assigning the local time already
            // shown is a no-op.
            if (Nullable<DateTime>.Equals(ValidFromLocal, value))
            {
                return;
            }

            // Converts back with ToUniversalTime before storing, and null clears the date.
            // Example: in a UTC+2 zone, entering 10:00 local stores 08:00.
            ValidFrom = value.HasValue ? ((DateTime?)value.GetValueOrDefault().ToUniversalTime()) : ((DateTime?)null);
            NotifyOfPropertyChange("ValidFromLocal");
        }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_ValidTill")]
    public DateTime? ValidTill
    {
        get => _validTill;
        set
        {
            if (Nullable<DateTime>.Equals(_validTill, value))
            {
                return;
            }

            _validTill = value;
            NotifyOfPropertyChange("ValidTillLocal");
            NotifyOfPropertyChange("ValidTill");
        }
    }

    [JsonIgnore]
    [FieldToken("Field_ValidTill")]
    [OverviewField(21.0)]
    [DateTimeDisplay(true)]
    public DateTime? ValidTillLocal
    {
        // Same conversion rules as ValidFromLocal, applied to ValidTill.
        get => ValidTill?.ToLocalTime();
        set
        {
            if (Nullable<DateTime>.Equals(ValidTillLocal, value))
            {
                return;
            }

            ValidTill = value.HasValue ? ((DateTime?)value.GetValueOrDefault().ToUniversalTime()) : ((DateTime?)null);
            NotifyOfPropertyChange("ValidTillLocal");
        }
    }

    /// <summary>
    /// Formula-level list-ingredients settings, used only when no dimension is set. The constructor
    /// seeds this field.
    /// </summary>
    [DatabaseField]
    [RefMapId(28)]
    public ListIngredientsSettings FormulaListIngredientsSettings
    {
        get => _formulaListIngredientsSettings;
        set
        {
            if (Equals(_formulaListIngredientsSettings, value))
            {
                return;
            }

            _formulaListIngredientsSettings = value;
            // The effective ListIngredientsSettings may come from this field, so it is notified
            // too.
            NotifyOfPropertyChange("ListIngredientsSettings");
            NotifyOfPropertyChange("FormulaListIngredientsSettings");
        }
    }

    [JsonIgnore]
    public override ListIngredientsSettings ListIngredientsSettings
    {
        get
        {
            // Whenever a dimension is set, its settings are returned even when they are null.
            // Unlike ConcentrateRatioConstraints, there is no null fallback and no
            // UseDimensionNutrientConstraints check.
            if (RecipeDimension != null)
            {
                return RecipeDimension.ListIngredientsSettings;
            }

            return FormulaListIngredientsSettings;
        }
    }

    [JsonIgnore]
    public override RecipeDeclarationSettings RecipeDeclarationSettings
    {
        get
        {
            // Same rule as ListIngredientsSettings: the formula-level value is returned only when
            // no dimension is set.
            if (RecipeDimension == null)
            {
                return FormulaRecipeDeclarationSettings;
            }

            return RecipeDimension.RecipeDeclarationSettings;
        }
    }

    [DatabaseField]
    [RefMapId(165)]
    public RecipeDeclarationSettings FormulaRecipeDeclarationSettings
    {
        get => _formulaRecipeDeclarationSettings;
        set
        {
            if (Equals(_formulaRecipeDeclarationSettings, value))
            {
                return;
            }

            _formulaRecipeDeclarationSettings = value;
            NotifyOfPropertyChange("RecipeDeclarationSettings");
            NotifyOfPropertyChange("FormulaRecipeDeclarationSettings");
        }
    }

    /// <summary>
    /// The report properties below each return the matching member of ReportData on every read.
    /// Some carry a ReportDataSourceCategory name and some carry none.
    /// </summary>
    [JsonIgnore]
    [ReportDataSourceCategory("Analysis")]
    public ReportFormulaAnalysis ReportAnalysis => ReportData.ReportRecipeAnalysis;

    [JsonIgnore]
    [ReportDataSourceCategory("Composition")]
    public ReportRecipeBaseComposition ReportRecipeComposition => ReportData.ReportRecipeComposition;

    [JsonIgnore]
    [ReportDataSourceCategory("Composition")]
    public ReportRecipeBaseComposition ReportRecipeCompositionExpanded => ReportData.ReportRecipeCompositionExpanded;

    [JsonIgnore]
    public ReportFormulaAnalysis NutrientPropertyLabelAnalysis => ReportData.NutrientPropertyLabelRecipeAnalysis;

    [JsonIgnore]
    [ReportDataSourceCategory("Parameters")]
    public List<RecipeProductionProperty> ReportRecipeProductionProperties => ReportData.ReportRecipeProductionProperties;

    [JsonIgnore]
    [ReportDataSourceCategory("Composition")]
    public ReportFormulaCompositionDosingPlace ReportCompositionDosingPlace => ReportData.ReportCompositionDosingPlace;

    [JsonIgnore]
    [ReportDataSourceCategory("Composition")]
    public ReportFormulaConsolidatedComposition ReportRecipeConsolidatedComposition => ReportData.ReportRecipeConsolidatedComposition;

    [JsonIgnore]
    public ReportRecipeBaseMaterialAllergens ReportMaterialAllergens => ReportData.MaterialAllergens;

    [JsonIgnore]
    [ReportDataSourceCategory("Claims")]
    public ReportFormulaClaims ReportClaims => ReportData.ReportRecipeClaims;

    [JsonIgnore]
    public ReportRecipeBaseMaterialClaims ReportMaterialClaims => ReportData.MaterialClaims;

    [JsonIgnore]
    public ReportFormulaAllergens ReportRecipeAllergens => ReportData.Allergens;

    /// <summary>
    /// Holds a nullable hash of the description text. This class only stores it and notifies on
    /// change.
    /// </summary>
    public int? OriginalDescriptionHashCode
    {
        get => _originalDescriptionHashCode;
        set
        {
            if (Nullable<int>.Equals(_originalDescriptionHashCode, value))
            {
                return;
            }

            _originalDescriptionHashCode = value;
            NotifyOfPropertyChange("OriginalDescriptionHashCode");
        }
    }

    public int? OriginalExtendedDescriptionHashCode
    {
        get => _originalExtendedDescriptionHashCode;
        set
        {
            if (Nullable<int>.Equals(_originalExtendedDescriptionHashCode, value))
            {
                return;
            }

            _originalExtendedDescriptionHashCode = value;
            NotifyOfPropertyChange("OriginalExtendedDescriptionHashCode");
        }
    }

    public bool BlockedBySecurity
    {
        get => _blockedBySecurity;
        set
        {
            if (_blockedBySecurity == value)
            {
                return;
            }

            _blockedBySecurity = value;
            NotifyOfPropertyChange("BlockedBySecurity");
        }
    }

    /// <summary>
    /// Marks a sub-recipe the user may not read as blocked by security, as a list object without permission is.
    /// </summary>
    public void ConvertToObjectWithoutPermissions()
    {
        BlockedBySecurity = true;
    }

    public bool CalculateAnalysisOnEndProduct
    {
        get => _calculateAnalysisOnEndProduct;
        set
        {
            if (_calculateAnalysisOnEndProduct == value)
            {
                return;
            }

            _calculateAnalysisOnEndProduct = value;
            NotifyOfPropertyChange("CalculateAnalysisOnEndProduct");
        }
    }

    public string UpdateConstraintsOptionName
    {
        get => _updateConstraintsOptionName;
        set
        {
            if (string.Equals(_updateConstraintsOptionName, value, StringComparison.Ordinal))
            {
                return;
            }

            _updateConstraintsOptionName = value;
            // UpdateConstraintsOption is looked up from this name, so it is notified as well.
            NotifyOfPropertyChange("UpdateConstraintsOption");
            NotifyOfPropertyChange("UpdateConstraintsOptionName");
        }
    }

    public OverwritableCollection<Product> Products
    {
        get => _products;
        set
        {
            if (Equals(_products, value))
            {
                return;
            }

            _products = value;
            NotifyOfPropertyChange("Products");
        }
    }

    [JsonIgnore]
    public PremixFormulaUpdateConstraintsOption UpdateConstraintsOption => PremixFormulaUpdateConstraintsOption.GetByName(UpdateConstraintsOptionName);

    [DatabaseField]
    [ProtectedField]
    [EnumNameField("GhsPhysicalState")]
    [FieldToken("Field_PhysicalState")]
    public string GhsPhysicalStateName
    {
        get => _ghsPhysicalStateName;
        set
        {
            if (string.Equals(_ghsPhysicalStateName, value, StringComparison.Ordinal))
            {
                return;
            }

            _ghsPhysicalStateName = value;
            // GhsPhysicalState is resolved from this name on each read, so it is notified with it.
            NotifyOfPropertyChange("GhsPhysicalState");
            NotifyOfPropertyChange("GhsPhysicalStateName");
        }
    }

    [JsonIgnore]
    [FieldToken("Field_PhysicalState")]
    public BestmixGhsPhysicalState GhsPhysicalState => BestmixGhsPhysicalState.GetByName(GhsPhysicalStateName);

    [DatabaseField]
    [RefMapId(142)]
    public EntityIdBlobCollection GhsClassifications
    {
        get => _ghsClassifications;
        set
        {
            if (Equals(_ghsClassifications, value))
            {
                return;
            }

            _ghsClassifications = value;
            NotifyOfPropertyChange("GhsClassifications");
        }
    }

    [DatabaseField]
    [RefMapId(148)]
    public GhsClassificationCollection GhsClassificationsPerIngredient
    {
        get => _ghsClassificationsPerIngredient;
        set
        {
            if (Equals(_ghsClassificationsPerIngredient, value))
            {
                return;
            }

            _ghsClassificationsPerIngredient = value;
            NotifyOfPropertyChange("GhsClassificationsPerIngredient");
        }
    }

    [DatabaseField]
    public override bool FormulaSwingUseConstraints
    {
        get => _formulaSwingUseConstraints;
        set
        {
            if (_formulaSwingUseConstraints == value)
            {
                return;
            }

            _formulaSwingUseConstraints = value;
            NotifyOfPropertyChange("FormulaSwingUseConstraints");
        }
    }

    [DatabaseField]
    public override int? SwingPeriod
    {
        get => _swingPeriod;
        set
        {
            if (Nullable<int>.Equals(_swingPeriod, value))
            {
                return;
            }

            _swingPeriod = value;
            NotifyOfPropertyChange("SwingPeriod");
        }
    }

    /// <summary>
    /// Ignored for JSON, while SwingPeriod is a database field. The two values are kept separately.
    /// </summary>
    [JsonIgnore]
    public int? VisualSwingPeriod
    {
        get => _visualSwingPeriod;
        set
        {
            if (Nullable<int>.Equals(_visualSwingPeriod, value))
            {
                return;
            }

            _visualSwingPeriod = value;
            NotifyOfPropertyChange("VisualSwingPeriod");
        }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_Article")]
    public int? ArticleId
    {
        get => _articleId;
        set
        {
            if (Nullable<int>.Equals(_articleId, value))
            {
                return;
            }

            _articleId = value;
            // Article, ArticleCode and ArticleDescription are all derived from this id, so each is
            // notified before ArticleId itself.
            NotifyOfPropertyChange("Article");
            NotifyOfPropertyChange("ArticleCode");
            NotifyOfPropertyChange("ArticleDescription");
            NotifyOfPropertyChange("ArticleId");
        }
    }

    [JsonIgnore]
    [FieldToken("Field_ArticleType")]
    public ListArticle? Article => GetListObject<ListArticle>(ArticleId, true);

    [JsonIgnore]
    [OverviewField(100.0)]
    [LookupEditField(100.0)]
    [FieldToken("Field_ArticleCode")]
    public string ArticleCode => Article?.Code;

    [JsonIgnore]
    [OverviewField(101.0)]
    [LookupEditField(101.0)]
    [FieldToken("Field_ArticleDescription")]
    public string ArticleDescription => Article?.Description?.ToString();

    /// <summary>
    /// Not marked as a database field, unlike most values here. VisualNetBatchWeight is a separate
    /// value that this class never derives from it.
    /// </summary>
    [FieldToken("Field_NetBatchWeight")]
    public double? NetBatchWeight
    {
        get => _netBatchWeight;
        set
        {
            if (Nullable<double>.Equals(_netBatchWeight, value))
            {
                return;
            }

            _netBatchWeight = value;
            NotifyOfPropertyChange("NetBatchWeight");
        }
    }

    [FieldToken("Field_NetBatchWeight")]
    public double? VisualNetBatchWeight
    {
        get => _visualNetBatchWeight;
        set
        {
            if (Nullable<double>.Equals(_visualNetBatchWeight, value))
            {
                return;
            }

            _visualNetBatchWeight = value;
            NotifyOfPropertyChange("VisualNetBatchWeight");
        }
    }

    public Dtos.ExtraInformationValues.ExtraInformationTypedValue VisualNetBatchWeightOnTop
    {
        get => _visualNetBatchWeightOnTop;
        set
        {
            if (Equals(_visualNetBatchWeightOnTop, value))
            {
                return;
            }

            _visualNetBatchWeightOnTop = value;
            NotifyOfPropertyChange("VisualNetBatchWeightOnTop");
        }
    }

    /// <summary>
    /// Has the same shape as NetBatchWeight: not a database field, and kept apart from
    /// VisualMaterialWeight.
    /// </summary>
    [FieldToken("Field_MaterialWeight")]
    public double? MaterialWeight
    {
        get => _materialWeight;
        set
        {
            if (Nullable<double>.Equals(_materialWeight, value))
            {
                return;
            }

            _materialWeight = value;
            NotifyOfPropertyChange("MaterialWeight");
        }
    }

    [FieldToken("Field_MaterialWeight")]
    public double? VisualMaterialWeight
    {
        get => _visualMaterialWeight;
        set
        {
            if (Nullable<double>.Equals(_visualMaterialWeight, value))
            {
                return;
            }

            _visualMaterialWeight = value;
            NotifyOfPropertyChange("VisualMaterialWeight");
        }
    }

    public Dtos.ExtraInformationValues.ExtraInformationTypedValue VisualMaterialWeightOnTop
    {
        get => _visualMaterialWeightOnTop;
        set
        {
            if (Equals(_visualMaterialWeightOnTop, value))
            {
                return;
            }

            _visualMaterialWeightOnTop = value;
            NotifyOfPropertyChange("VisualMaterialWeightOnTop");
        }
    }

    [JsonIgnore]
    public Dtos.ExtraInformationValues.ExtraInformationTypedValue AllowManualAnalysisOnTop
    {
        get => _allowManualAnalysisOnTop;
        set
        {
            if (Equals(_allowManualAnalysisOnTop, value))
            {
                return;
            }

            _allowManualAnalysisOnTop = value;
            NotifyOfPropertyChange("AllowManualAnalysisOnTop");
        }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_Currency")]
    public override int? CurrencyId
    {
        get => _currencyId;
        set
        {
            if (Nullable<int>.Equals(_currencyId, value))
            {
                return;
            }

            _currencyId = value;
            NotifyOfPropertyChange("CurrencyId");
        }
    }

    [OverviewField(17.0)]
    public override string VersionInformationText => VersionInformation?.GetCurrentDataLanguageText();

    [DatabaseField]
    [AlwaysAvailableField]
    public bool HasPushPullData
    {
        get => _hasPushPullData;
        set
        {
            if (_hasPushPullData == value)
            {
                return;
            }

            _hasPushPullData = value;
            NotifyOfPropertyChange("HasPushPullData");
        }
    }

    [DatabaseField]
    [RefMapId(172)]
    public AllergensCollection AllergenValues
    {
        get => _allergenValues;
        set
        {
            if (Equals(_allergenValues, value))
            {
                return;
            }

            _allergenValues = value;
            NotifyOfPropertyChange("AllergenValues");
        }
    }

    [DatabaseField]
    [RefMapId(201)]
    public ClaimsCollection ClaimValues
    {
        get => _claimValues;
        set
        {
            if (Equals(_claimValues, value))
            {
                return;
            }

            _claimValues = value;
            NotifyOfPropertyChange("ClaimValues");
        }
    }

    [DatabaseField]
    [RefMapId(185)]
    public ServingsValue Servings
    {
        get => _servings;
        set
        {
            if (Equals(_servings, value))
            {
                return;
            }

            _servings = value;
            NotifyOfPropertyChange("Servings");
        }
    }

    [DatabaseField]
    public override bool LiquidRecipe
    {
        get => _liquidRecipe;
        set
        {
            if (_liquidRecipe == value)
            {
                return;
            }

            _liquidRecipe = value;
            NotifyOfPropertyChange("LiquidRecipe");
        }
    }

    [DatabaseField]
    public override double? Density
    {
        get => _density;
        set
        {
            if (Nullable<double>.Equals(_density, value))
            {
                return;
            }

            _density = value;
            NotifyOfPropertyChange("Density");
        }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    public double? Scrap
    {
        get => _scrap;
        set
        {
            if (Nullable<double>.Equals(_scrap, value))
            {
                return;
            }

            _scrap = value;
            // VisualScrap is derived from Scrap, so it is notified first.
            NotifyOfPropertyChange("VisualScrap");
            NotifyOfPropertyChange("Scrap");
        }
    }

    [FieldToken("Field_Scrap")]
    [JsonIgnore]
    public double? VisualScrap
    {
        get
        {
            // Shows scrap as a percentage rounded to four decimals, away from zero at midpoints.
            // Example: 0.123456789 becomes 12.3456789, which rounds to 12.3457.
            return (Scrap * 100.0).Round(4, MidpointRounding.AwayFromZero);
        }
        set
        {
            // Compares against the rounded view, so entering the value already shown does not
            // touch Scrap.
            if (Nullable<double>.Equals(VisualScrap, value))
            {
                return;
            }

            // Stores the percentage as a fraction; entering 5 stores 0.05. The Scrap setter also
            // raises VisualScrap.
            Scrap = value / 100.0;
            NotifyOfPropertyChange("VisualScrap");
        }
    }

    [DatabaseField]
    [RefMapId(221)]
    public override MaterialScrapValueCollection MaterialScrapValues
    {
        get => _materialScrapValues;
        set
        {
            if (Equals(_materialScrapValues, value))
            {
                return;
            }

            _materialScrapValues = value;
            NotifyOfPropertyChange("MaterialScrapValues");
        }
    }

    /// <summary>
    /// A tri-state override: null means ApplyFactor100ToComposition follows IsPercentual, and true
    /// or false forces the result.
    /// </summary>
    public bool? ApplyFactor100ToCompositionOverride
    {
        get => _applyFactor100ToCompositionOverride;
        set
        {
            if (Nullable<bool>.Equals(_applyFactor100ToCompositionOverride, value))
            {
                return;
            }

            _applyFactor100ToCompositionOverride = value;
            // ApplyFactor100ToComposition reads this override, so it is notified as well.
            NotifyOfPropertyChange("ApplyFactor100ToComposition");
            NotifyOfPropertyChange("ApplyFactor100ToCompositionOverride");
        }
    }

    public override bool ApplyFactor100ToComposition
    {
        get
        {
            // Example: an override of false on a percentual formula yields false. With the
            // override null, the same formula yields true.
            if (ApplyFactor100ToCompositionOverride.HasValue)
            {
                return ApplyFactor100ToCompositionOverride.Value;
            }

            return IsPercentual;
        }
    }

    [DatabaseField]
    public override bool AllowManualAnalysis
    {
        get => _allowManualAnalysis;
        set
        {
            if (_allowManualAnalysis == value)
            {
                return;
            }

            _allowManualAnalysis = value;
            NotifyOfPropertyChange("AllowManualAnalysis");
            // Copies the new value into the on-top descriptor. The descriptor is null until
            // InitializeAllFields runs, and then this step is skipped. The copy goes one way only;
            // no code here feeds the descriptor's value back.
            if (AllowManualAnalysisOnTop != null)
            {
                AllowManualAnalysisOnTop.VisualValue = _allowManualAnalysis;
            }
        }
    }

    [DatabaseField]
    [RefMapId(207)]
    public MeasuresCollection MeasureValues
    {
        get => _measureValues;
        set
        {
            if (Equals(_measureValues, value))
            {
                return;
            }

            _measureValues = value;
            NotifyOfPropertyChange("MeasureValues");
        }
    }

    [DatabaseField]
    public bool ApplyProductionParameters
    {
        get => _applyProductionParameters;
        set
        {
            if (_applyProductionParameters == value)
            {
                return;
            }

            _applyProductionParameters = value;
            NotifyOfPropertyChange("ApplyProductionParameters");
        }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    public int? AllergenPortionId
    {
        get => _allergenPortionId;
        set
        {
            if (Nullable<int>.Equals(_allergenPortionId, value))
            {
                return;
            }

            _allergenPortionId = value;
            // AllergenPortion is looked up from this id, so it is notified before the id itself.
            NotifyOfPropertyChange("AllergenPortion");
            NotifyOfPropertyChange("AllergenPortionId");
        }
    }

    [JsonIgnore]
    [FieldToken("UiLabel_Portion")]
    public ListPortion? AllergenPortion => GetListObject<ListPortion>(AllergenPortionId, true);

    public double? VisualAllergenPortionWeight
    {
        get => _visualAllergenPortionWeight;
        set
        {
            if (Nullable<double>.Equals(_visualAllergenPortionWeight, value))
            {
                return;
            }

            _visualAllergenPortionWeight = value;
            NotifyOfPropertyChange("VisualAllergenPortionWeight");
        }
    }

    /// <summary>
    /// Seeds the formula-level settings directly in the backing fields. No change notifications
    /// fire during construction, and the settings getters have a non-null formula value to fall
    /// back on when no dimension is set.
    /// </summary>
    protected RecipeBase()
    {
        // Stored settings blobs start empty, as the meta model requires of every blob field.
        _formulaListIngredientsSettings = new ListIngredientsSettings();
        _formulaRecipeDeclarationSettings = new RecipeDeclarationSettings();
    }
}
