/*
 * Holds one Multiblend formula (recipe or product) around a FormulaModel, adding calculated
 * composition and analysis, batch weight overrides, price snapshots and optimization-time state.
 * Most read-only members forward to Model or Model.ListFormula. Several members choose between
 * sources: Composition prefers the model override, Analysis picks historical or calculated values,
 * and BatchWeight prefers the override. The Optimizing flag gates DeclarationConstraintSets,
 * GetSelfOrInclude, GetSelfOrSubFormula and IsMain, which throw while it is false.
 * HistoricalAnalysisScope temporarily forces historical analysis for products, and CreateBackup
 * snapshots price fields so Restore can put them back.
 */
using Bestmix.Domain.ListObjects;
using System.Diagnostics;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Trackers.Multiblend;

namespace Bestmix.Domain.Dtos.Multiblend;

/// <summary>
/// Many of the listed interfaces are satisfied by members that simply forward to Model or
/// Model.ListFormula, so their values change whenever the model changes.
/// </summary>
[ScriptTypeName("Recipe")]
[DebuggerDisplay("{Model.TypedId} | RecipeId: {RecipeId}")]
public sealed class FormulaData : ICanOptimize, IHasId, IHasCustomerIdAndSiteId, IHasCosts, IBackupable, IDeclarationMainFormula, IDeclarationFormula, IHasAnalysis, IHasReferenceNutrient, IHasDensity, IHasBatchWeight, IHasTotalWeight, IHasMultiblendEditableFormulaCollections, IHasAddIngredientsFromProductMaster, IHasHistoricalPriceData, IHasHistoricalPrice, IHasLiquidRecipe
{
    /// <summary>
    /// Raw batch weight written through the BatchWeight setter; it is read only while
    /// BatchWeightOverride is null.
    /// </summary>
    private double? _batchWeight;
    /// <summary>
    /// Backing list for DeclarationConstraintSets, which can be written at any time but read only
    /// while Optimizing is true.
    /// </summary>
    private List<DeclarationConstraintSet> _declarationConstraintSets;

    /// <summary>
    /// Nullable but starts as false, so callers see false rather than null unless it is set
    /// explicitly.
    /// </summary>
    public bool? IgnoreIngredientRehydrationFactor { get; set; } = false;

    /// <summary>
    /// Assigns nothing, so Model, the collections and the tracker keep their default null values
    /// after this constructor.
    /// </summary>
    [JsonConstructor]
    public FormulaData()
    {
    }

    /// <summary>
    /// Builds the working state from the model plus the recipe entity, starting with empty
    /// calculated collections and no total weight.
    /// </summary>
    public FormulaData(Multiblend.Models.FormulaModel model, RecipeMultiblend entity)
    {
        Model = model;
        CalculatedComposition = new CompositionValueCollection();
        CalculatedAnalysis = new AnalysisValueCollection();
        SensitivityData = new SensitivityData();
        AmountsByContractId = new Dictionary<int, double>();
        TotalWeight = null;

        // Goes through the BatchWeight setter, so it only fills _batchWeight; the override set
        // next still wins on every read.
        BatchWeight = model.BatchWeight;

        // The entity's batch weight counts only when its source is Multiblend. Example: source
        // Multiblend, entity 1000, model 800 gives BatchWeight 1000; any other source leaves the
        // override null and BatchWeight reads 800.
        BatchWeightOverride = entity.BatchWeightSourceName == BestmixBatchWeightSource.Multiblend.Name
                ? entity.BatchWeight
                : (double?)null;
        OverrideIngredientPricelistId = entity.IngredientPricelistId;

        InitializationPhase = new FormulaInitializationPhaseTracker();

        // IncludedSubFormulas and IngredientOverlays are getter-only, so this constructor is the
        // only place that creates them.
        IncludedSubFormulas = [];
        IngredientOverlays = [];
        GeneralConstraints = [];

        IsConcentrate = false;
        BasisNutrientConstraints = [];
        ConcentrateNutrientConstraints = [];
    }

    public FormulaModel Model { get; }

    public NorrorelTypedId GetTypedId()
    {
        return Model.TypedId;
    }

    [JsonIgnore]
    public int Id
    {
        get => Model.Id;
        // The id always comes from Model; assigning it throws.
        set => throw new InvalidOperationException("Modifying Id is not allowed.");
    }

    public CompositionValueCollection CalculatedComposition { get; set; }

    [JsonIgnore]
    public CompositionValueCollection Composition => Model.CompositionOverride ?? CalculatedComposition;

    public Dictionary<int, double> AmountsByContractId { get; set; }

    public int? OverrideIngredientPricelistId { get; set; }

    public FormulaInitializationPhaseTracker InitializationPhase { get; }

    /// <summary>
    /// <para>Recipe or Subrecipe? TypedId.DomainType == "Recipe"</para>
    /// </summary>
    [JsonIgnore]
    public bool IsRecipe => Model.TypedId.DomainTypeName == BestmixDomainType.Recipe.Name;

    [JsonIgnore]
    public bool IsProduct => Model.TypedId.DomainTypeName == BestmixDomainType.Product.Name;

    /// <summary>
    /// <para>Returns true if this FormulaData object is the recipe/product primary formula</para>
    /// </summary>
    [JsonIgnore]
    public bool IsMainFormula
    {
        // A recipe follows the model's IsMainRecipe flag, and a product counts as main when its
        // RecipeId is not -1. Any other domain type throws, and so does every caller that reaches
        // this getter.
        get
        {
            if (IsRecipe)
            {
                return Model.IsMainRecipe;
            }

            if (IsProduct)
            {
                return Model.RecipeId != -1;
            }

            throw new NotImplementedException("BestmixDomainType " + Model.TypedId.DomainTypeName);
        }
    }

    /// <summary>
    /// A main product is always valid. A main recipe must also be a valid recipe, must not mix a
    /// non-optimizable main with optimizable includes, and must not include two versions of the
    /// same recipe.
    /// </summary>
    public bool IsValidMainFormula => IsMainFormula && (!IsRecipe || (IsValidRecipe && !IsNotOptimizableMainWithOptimizableIncludes && !HasMultipleVersionsOfSameIncludedRecipe));

    /// <summary>
    /// False for products regardless of the two flags.
    /// </summary>
    public bool IsValidRecipe => IsRecipe && (!InvalidRecipeWithNoMaterials && !BlockedRecipeWithNoPermissions);

    public bool InvalidRecipeWithNoMaterials { get; set; }

    public bool BlockedRecipeWithNoPermissions { get; set; }

    public bool HasMultipleVersionsOfSameIncludedRecipe { get; set; }

    public bool IsNotOptimizableMainWithOptimizableIncludes { get; set; }

    public bool HasFixedIncludes { get; set; }

    public bool HasIncludedRecipes { get; set; }

    public bool HasIncludedMaster { get; set; }

    /// <summary>
    /// Products are treated as fixed in composition, unlike recipes.
    /// </summary>
    [JsonIgnore]
    public bool HasFixedComposition => IsProduct;

    [JsonIgnore]
    public bool AllowManualAnalysis => Model.AllowManualAnalysis;

    public AnalysisValueCollection CalculatedAnalysis { get; set; }

    /// <summary>
    /// Changed only through HistoricalAnalysisScope.
    /// </summary>
    public bool ForceHistoricalAnalysis { get; private set; }

    /// <summary>
    /// Meant to be used in a using block. Dispose sets the flag to false instead of restoring the
    /// earlier value, so with nested scopes the inner Dispose clears the flag while the outer scope
    /// is still open.
    /// </summary>
    public IDisposable HistoricalAnalysisScope()
    {
        return new HistoricalAnalysisContext(this);
    }

    private sealed class HistoricalAnalysisContext : IDisposable
    {
        private readonly FormulaData _context;

        public HistoricalAnalysisContext(FormulaData context)
        {
            _context = context;
            context.ForceHistoricalAnalysis = true;
        }

        public void Dispose()
        {
            _context.ForceHistoricalAnalysis = false;
        }
    }

    [JsonIgnore]
    public AnalysisValueCollection Analysis
    {
        // Checks run in order. A non-main product set to Historical uses the historical values,
        // then a product inside a forced scope, then any formula allowing manual analysis.
        // Everything else uses CalculatedAnalysis. Because of short-circuiting, IsMainFormula is
        // evaluated only for products.
        get
        {
            if (IsProduct && !IsMainFormula && Model.UseAnalysisOptionName == BestmixProductMasterUseOption.Historical.Name)
            {
                return Model.HistoricalAnalysis;
            }

            if (IsProduct && ForceHistoricalAnalysis)
            {
                return Model.HistoricalAnalysis;
            }

            if (AllowManualAnalysis)
            {
                return Model.HistoricalAnalysis;
            }

            return CalculatedAnalysis;
        }
    }

    public double? DryMatterValue { get; set; }

    [JsonIgnore]
    public BestmixAnalysisBase AnalysisBase => BestmixAnalysisBase.OnProduct;

    [JsonIgnore]
    public bool PerBaseForAnalysisUnit => !HasAbsoluteComposition;

    /// <summary>
    /// Sums the absolute amounts of the effective Composition and divides by the evaporation
    /// factor. Example: amounts 600 and 400 with factor 0.8 give 1250. Percentual formulas return
    /// null.
    /// </summary>
    [JsonIgnore]
    public double? AnalysisBaseValue
    {
        get
        {
            if (!HasAbsoluteComposition)
            {
                return null;
            }

            return Composition.Sum(x => x.AmountAbsolute) / EvaporationFactor;
        }
    }

    [JsonIgnore]
    public double? ReferenceNutrientBase => ReferenceNutrientValue;

    public double? TotalWeight { get; set; }

    public double? VisualTotalWeight { get; set; }

    /// <summary>
    /// The setter never touches BatchWeightOverride, so a set value is hidden while an override
    /// exists.
    /// </summary>
    public double? BatchWeight
    {
        get => BatchWeightOverride ?? _batchWeight;
        set => _batchWeight = value;
    }

    public double? VisualBatchWeight { get; set; }

    public double? BatchWeightOverride { get; set; }
    
    public double? VisualAddedCost { get; set; }
    public double? VisualProductionCost { get; set; }
    public double? VisualMargin { get; set; }
    public double? VisualOverlayPrice { get; set; }
    public double? VisualOverlayPriceOverride { get; set; }

    public double? VisualEvaporation { get; set; }
    public double? VisualEvaporationTill { get; set; }
    public double? VisualReferenceNutrientValue { get; set; }

    /// <summary>
    /// Always false for Multiblend formulas.
    /// </summary>
    [JsonIgnore]
    public bool LiquidRecipe => false;

    [JsonIgnore]
    public bool IsPercentual => Model.IsPercentual;

    [JsonIgnore]
    public bool HasAbsoluteComposition => Model.HasAbsoluteComposition;

    [JsonIgnore]
    public BestmixFormulaOptimizationOn OptimizationOn => Model.OptimizationOn;

    /// <summary>
    /// Always least cost, whatever the model says.
    /// </summary>
    [JsonIgnore]
    public BestmixFormulaOptimizationType OptimizationType => BestmixFormulaOptimizationType.LeastCost;

    [JsonIgnore]
    public double? AllowedDeviation => null;

    [JsonIgnore]
    public double? Evaporation => Model.Evaporation;

    [JsonIgnore]
    public string EvaporationMethodName => Model.EvaporationMethodName;

    [JsonIgnore]
    public double EvaporationFactor => Model.EvaporationFactor;

    [JsonIgnore]
    public double? EvaporationTill => Model.EvaporationTill;

    [JsonIgnore]
    public int? CurrencyId => Model.CurrencyId;

    [JsonIgnore]
    public double? AddedCost => Model.AddedCost;

    [JsonIgnore]
    public double? ProductionCost => Model.ProductionCost;

    [JsonIgnore]
    public double? Margin => Model.Margin;

    [JsonIgnore]
    public double? OverlayPrice => Model.OverlayPrice;

    [JsonIgnore]
    public int AnimalTypeId => Model.AnimalTypeId;

    [JsonIgnore]
    public double? InclusionRate => Model.InclusionRate;

    [JsonIgnore]
    public MaterialConstraintCollection MaterialConstraints => Model.MaterialConstraints;

    [JsonIgnore]
    public NutrientConstraintCollection NutrientConstraints => Model.NutrientConstraints;

    [JsonIgnore]
    public ConcentrateRatioConstraintCollection ConcentrateRatioConstraints => Model.ConcentrateRatioConstraints;

    [JsonIgnore]
    public MainMaterialConstraintCollection MainMaterialConstraints => Model.MainMaterialConstraints;

    [JsonIgnore]
    public UsedMainMaterialConstraintCollection UsedMainMaterialConstraints => Model.UsedMainMaterialConstraints;

    /// <summary>
    /// "Internal" or "External + Used Main Material"
    /// </summary>
    [JsonIgnore]
    public ConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints => Model.ConsolidatedMaterialConstraints;

    [JsonIgnore]
    public ExternalMaterialConstraintCollection ExternalMaterialConstraints => Model.ExternalMaterialConstraints;

    [JsonIgnore]
    public InternalMaterialConstraintCollection InternalMaterialConstraints => Model.InternalMaterialConstraints;

    [JsonIgnore]
    public MaterialCostConstraintCollection MaterialCostConstraints => Model.MaterialCostConstraints;

    [JsonIgnore]
    public NutrientCostConstraintCollection NutrientCostConstraints => Model.NutrientCostConstraints;

    [JsonIgnore]
    public MaterialInfoCollection MaterialInfos => Model.MaterialInfos;

    [JsonIgnore]
    public ParameterValueCollection ParameterValues => Model.ParameterValues;

    [JsonIgnore]
    public ListIngredientsSettings ListIngredientsSettings => Model.ListIngredientsSettings;

    public List<ListIngredientsSettingValue> ListIngredientsSettingValuesForOptimization()
    {
        return Model.ListIngredientsSettingValuesForOptimization();
    }

    [JsonIgnore]
    public RecipeDeclarationSettings RecipeDeclarationSettings => Model.RecipeDeclarationSettings;    

    [JsonIgnore]
    public List<DeclarationConstraintSet> DeclarationConstraintSets
    {
        // Throws on read outside optimization, even when the list has been assigned.
        get => !Optimizing ? throw new NotImplementedException("Cannot access this property outside of optimization.") : _declarationConstraintSets;
        set => _declarationConstraintSets = value;
    }

    /// <summary>
    /// Getter-only with no initializer and not assigned in either constructor, so it stays null.
    /// </summary>
    public Dictionary<string, int> ProductIdByIngredientSiteKey { get; }

    [JsonIgnore]
    public SwingConstraints SwingConstraints { get; set; }

    [JsonIgnore]
    public bool SwingUseConstraints { get; set; }

    [JsonIgnore]
    public int RecipeId => Model.RecipeId;

    [JsonIgnore]
    public bool BlockedRecipe => Model.ListFormula.BlockedRecipe;

    [JsonIgnore]
    public int CustomerId => Model.ListFormula.CustomerId;

    [JsonIgnore]
    public bool HasCustomer => CustomerId > 0;

    [JsonIgnore]
    public int SiteId => Model.ListFormula.SiteId;

    /// <summary>
    /// A pricelist set on this object, for example from the entity in the constructor, takes
    /// precedence over the formula's own pricelist.
    /// </summary>
    [JsonIgnore]
    public int? IngredientPricelistId => OverrideIngredientPricelistId ?? Model.ListFormula.FormulaIngredientPricelistId;

    [JsonIgnore]
    public bool FormulateAsConcentrate => Model.ListFormula.FormulateAsConcentrate;

    [JsonIgnore]
    public bool OptimizeMinPricePerRefNutr => Model.ListFormula.OptimizeMinPricePerRefNutr;

    [JsonIgnore]
    public string CompositionStateName => Model.CompositionStateName;

    [JsonIgnore]
    public string CompositionStateIncName => Model.ListFormula.CompositionStateIncName;

    /// <summary>
    /// Unlike IsCompositionFixed, this is also true whenever manual analysis is allowed. Main
    /// formulas read their own composition state, and included formulas read
    /// CompositionStateIncName from the list formula.
    /// </summary>
    [JsonIgnore]
    public bool IsFixed => AllowManualAnalysis || (IsMainFormula ? CompositionStateName == BestmixFormulaCompositionState.Fixed.Name : CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name);

    [JsonIgnore]
    public bool IsCompositionFixed => IsMainFormula ? CompositionStateName == BestmixFormulaCompositionState.Fixed.Name : CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;

    [JsonIgnore]
    public bool IsManual => IsMainFormula ? CompositionStateName == BestmixFormulaCompositionState.Manual.Name : CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;

    /// <summary>
    /// Free only when neither fixed, which includes the manual analysis case, nor manual.
    /// </summary>
    [JsonIgnore]
    public bool IsFree => !IsFixed && !IsManual;

    // Evaporation Methods
    [JsonIgnore]
    public bool HasEvaporation => Model.EvaporationMethodName == BestmixFormulaEvaporationMethod.Evaporation.Name || Model.EvaporationMethodName == BestmixFormulaEvaporationMethod.MainRecipeEvaporationAndEvaporation.Name;

    /// <summary>
    /// Requires both one of the two "till" methods and a value, so a till method without a value
    /// counts as no evaporation till.
    /// </summary>
    [JsonIgnore]
    public bool HasEvaporationTill => (Model.EvaporationMethodName == BestmixFormulaEvaporationMethod.EvaporationTill.Name || Model.EvaporationMethodName == BestmixFormulaEvaporationMethod.MainRecipeEvaporationAndEvaporationTill.Name) && Model.EvaporationTill.HasValue;

    /// <summary>
    /// Only the two plain evaporation methods use the model factor; the till methods and no method
    /// give 1 during optimization.
    /// </summary>
    [JsonIgnore]
    public double OptimizationEvaporationFactor => !HasEvaporation ? 1 : Model.EvaporationFactor;

    /// <summary>
    /// The reference nutrient of ReferenceNutrientId (IHasReferenceNutrient), looked up in the list object cache on read.
    /// </summary>
    [JsonIgnore]
    public ListNutrient? ReferenceNutrient => ReferenceNutrientId == null ? null : NorrorelApplication.CurrentApplication.GetListObjectCache().Get(typeof(ListNutrient), ReferenceNutrientId.Value, true) as ListNutrient;

    /// <summary>
    /// Read from the list formula. Both setters here throw, so these values cannot be changed
    /// through this object.
    /// </summary>
    [JsonIgnore]
    public int? ReferenceNutrientId
    {
        get => Model.ListFormula.ReferenceNutrientId;
        set => throw new InvalidOperationException("Ref nutrient can only be set on Formula");
    }

    [JsonIgnore]
    public double? ReferenceNutrientValue
    {
        get => Model.ListFormula.ReferenceNutrientValue;
        set => throw new InvalidOperationException("Ref nutrient value can only be set on Formula");
    }

    /// <summary>
    /// True when either the nutrient id or its value is missing.
    /// </summary>
    [JsonIgnore]
    public bool HasInvalidReferenceNutrientAndValue => ReferenceNutrientId == null || ReferenceNutrientValue == null;

    [JsonIgnore]
    public bool HasValidReferenceNutrientAndValue => !HasInvalidReferenceNutrientAndValue;

    public double? Density { get; set; }
    public double? VisualDensity { get; set; }

    /// <summary>
    /// Set by the caller around optimization. Several members below throw when it is false.
    /// </summary>
    public bool Optimizing { get; set; }

    /// <summary>
    /// Guards run in order: optimization must be active, the id must be non-null and of a
    /// RecipeBase type. It returns this object when the ids match, otherwise the first included
    /// sub-formula with an equal id, or null if none matches.
    /// </summary>
    public FormulaData GetSelfOrInclude(NorrorelTypedId norrorelTypedId)
    {
        if (!Optimizing)
        {
            throw new NotImplementedException("Included formulas collections in Multiblend, traverse the MaterialTree instead.");
        }

        if (norrorelTypedId == null)
        {
            throw new InvalidOperationException("TypedId is not allowed to be null.");
        }

        if (!norrorelTypedId.IsRecipeBase())
        {
            throw new InvalidOperationException("SubRecipe TypedId needs to be 'RecipeBase' (was '" + norrorelTypedId.DomainTypeName + "')");
        }

        return Model.TypedId == norrorelTypedId ? this : IncludedSubFormulas?.FirstOrDefault(x => x.Model.TypedId == norrorelTypedId);
    }

    /// <summary>
    /// Explicit interface form that reuses the typed lookup with the same guards.
    /// </summary>
    ICanOptimize ICanOptimize.GetSelfOrInclude(NorrorelTypedId norrorelTypedId)
    {
        return GetSelfOrInclude(norrorelTypedId);

    }

    public bool IsMain(ICanOptimize entity)
    {
        // Outside optimization this throws; otherwise it compares the entity's typed id with this
        // formula's id using ==.
        return !Optimizing ? throw new NotImplementedException("Included formulas collections in Multiblend, traverse the MaterialTree instead.") : entity.GetTypedId() == Model.TypedId;
    }

    [JsonIgnore]
    public List<FormulaData> IncludedSubFormulas { get; }

    /// <summary>
    /// The same list as IncludedSubFormulas, exposed through the optimizer interface.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<ICanOptimize> Includes => IncludedSubFormulas;

    public EntityIngredientOverlaysCollection IngredientOverlays { get; }
    
    public GeneralConstraintCollection GeneralConstraints { get; set; }

    public bool IsConcentrate { get; set; }

    /// <summary>
    /// Basis = the nutrients to formulate to (overriden on concentrates), can be on more than the ingredient and also free to have.
    /// </summary>
    public NutrientConstraintCollection BasisNutrientConstraints { get; set; }

    /// <summary>
    /// Concentrate = only available on concentrates with a few read-only and the primary editable being ColumnA, this what the concentrate actually have. Note that these go through an evaluation of eligibility if the "real" nutrient is not available on the ingredient.
    /// </summary>
    public NutrientConstraintCollection ConcentrateNutrientConstraints { get; set; }

    [JsonIgnore]
    public bool Premix => Model.Premix;

    [JsonIgnore]
    public string UseAnalysisOptionName
    {
        get => Model.UseAnalysisOptionName;
        // Read-only in practice: the setter always throws.
        set => throw new NotImplementedException();
    }

    [JsonIgnore]
    public string UsePriceOptionName
    {
        get => Model.UsePriceOptionName;
        // Only products can change their price option, and the value is written straight to the
        // model; for recipes the setter throws.
        set
        {
            if (IsProduct)
                Model.UsePriceOptionName = value;
            else
                throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Follows UsePriceOptionName, so only a model set to the Historical option reports a
    /// historical price.
    /// </summary>
    [JsonIgnore]
    public bool HasHistoricalPrice => UsePriceOptionName == BestmixProductMasterUseOption.Historical.Name;

    [JsonIgnore]
    public double? TotalPriceOnProduct => Model.TotalPriceOnProduct;

    /// <summary>
    /// Always 0 here.
    /// </summary>
    [JsonIgnore]
    public int CloneFromId => 0;

    public SensitivityData SensitivityData { get; set; }

    /// <summary>
    /// Same lookup and preconditions as GetSelfOrInclude, including the requirement that Optimizing
    /// is true.
    /// </summary>
    public IDeclarationFormula GetSelfOrSubFormula(NorrorelTypedId norrorelTypedId)
    {
        return GetSelfOrInclude(norrorelTypedId);
    }

    public int DatabaseId => Id;
    public int ProductMasterId => Model.ProductMasterId;
    [JsonIgnore]
    public bool HasTotalOnSub => false;

    /// <summary>
    /// Mirrors the model's total price, not any of the visual price properties below.
    /// </summary>
    public double? VisualTotalPrice => Model.TotalPriceOnProduct;

    /// <summary>
    /// Take the backup before a run that rewrites prices, then call Restore to undo those changes.
    /// Only the fields captured by BackupData are restored.
    /// </summary>
    public IBackup CreateBackup()
    {
        return new BackupData(this);
    }

    /// <summary>
    /// Copies the four price values and the model's total price when it is created. Restore writes
    /// those copies back and can be called more than once. Composition, analysis and weights are
    /// not captured.
    /// </summary>
    private sealed class BackupData : IBackup
    {
        private readonly FormulaData _original;
        private readonly double? _singleblendPrice;
        private readonly double? _visualSingleblendPrice;
        private readonly double? _multiblendPrice;
        private readonly double? _visualMultiblendPrice;
        private readonly double? _totalPriceOnProduct;

        public BackupData(FormulaData original)
        {
            _original = original;
            _singleblendPrice = original.SingleblendPrice;
            _visualSingleblendPrice = original.VisualSingleblendPrice;
            _multiblendPrice = original.MultiblendPrice;
            _visualMultiblendPrice = original.VisualMultiblendPrice;
            _totalPriceOnProduct = original.Model.TotalPriceOnProduct;
        }

        public void Restore()
        {
            _original.SingleblendPrice = _singleblendPrice;
            _original.VisualSingleblendPrice = _visualSingleblendPrice;
            _original.MultiblendPrice = _multiblendPrice;
            _original.VisualMultiblendPrice = _visualMultiblendPrice;
            _original.Model.TotalPriceOnProduct = _totalPriceOnProduct;
        }
    }
    /// <summary>
    /// Singleblend and Multiblend prices, with visual counterparts, are all saved and restored by
    /// BackupData.
    /// </summary>
    public double? SingleblendPrice { get; set; }
    public double? VisualSingleblendPrice { get; set; }
    public double? MultiblendPrice { get; set; }
    public double? VisualMultiblendPrice { get; set; }
}
