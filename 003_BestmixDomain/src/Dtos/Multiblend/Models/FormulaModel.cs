/*
 * Holds one formula's settings and constraint collections for multiblend work, gathered from a
 * database row plus a list-level formula object. The two Build overloads fill it from either a
 * recipe row or a product row. JSON columns become typed collections, absent columns become empty
 * collections, and pricing and evaporation scalars come from the list formula. Both overloads then
 * copy each historical analysis value's persisted value into its on-product value. Clone produces
 * a second model from an existing one, optionally emptying the collections outside the exported
 * set, and CreateDummy yields a placeholder recipe with fixed neutral settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Models;

/// <summary>
/// Properties initialised with null! are non-nullable collections that every factory method here
/// assigns. A model created through the JSON constructor has them only if the JSON supplies them.
/// </summary>
public sealed class FormulaModel
{
    /// <summary>
    /// Marks the parameterless constructor as the one Newtonsoft.Json calls when deserializing,
    /// before it sets properties from the JSON.
    /// </summary>
    [JsonConstructor]
    public FormulaModel()
    {
    }

    public int Id { get; set; }

    public bool IsMainRecipe { get; set; }

    /// <summary>
    /// The recipe build sets -1 when the row has no active product master. The dummy uses 0.
    /// </summary>
    public int ProductMasterId { get; set; }

    public bool IsActiveProduct { get; set; }

    /// <summary>
    /// For recipe rows this equals Id, while product rows carry their own recipe id.
    /// </summary>
    public int RecipeId { get; set; }

    public DateTime FormulaModifiedOn { get; set; }

    public DateTime DimensionModifiedOn { get; set; }

    public IMultiblendListFormula ListFormula { get; set; } = null!;

    public NorrorelTypedId TypedId { get; set; }

    public ParameterValueCollection ParameterValues { get; set; } = null!;

    public MaterialConstraintCollection MaterialConstraints { get; set; } = null!;

    public NutrientConstraintCollection NutrientConstraints { get; set; } = null!;

    public ConcentrateRatioConstraintCollection ConcentrateRatioConstraints { get; set; } = null!;

    public MainMaterialConstraintCollection MainMaterialConstraints { get; set; } = null!;

    /// <summary>
    /// This is the only nullable collection. The recipe build leaves it null when its JSON column
    /// is absent, whereas every other collection falls back to an empty instance.
    /// </summary>
    public UsedMainMaterialConstraintCollection? UsedMainMaterialConstraints { get; set; }

    public ConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints { get; set; } = null!;

    public MaterialInfoCollection MaterialInfos { get; set; } = null!;

    public ExternalMaterialConstraintCollection ExternalMaterialConstraints { get; set; } = null!;

    public InternalMaterialConstraintCollection InternalMaterialConstraints { get; set; } = null!;

    public MaterialCostConstraintCollection MaterialCostConstraints { get; set; } = null!;

    public NutrientCostConstraintCollection NutrientCostConstraints { get; set; } = null!;

    public ListIngredientsSettings ListIngredientsSettings { get; set; } = null!;

    /// <summary>
    /// Returns null when ListIngredientsSettings is null. Otherwise it returns a new list of the
    /// setting values whose Collection has at least one entry that is marked for optimization and
    /// has a detail row with a constraint. For example, a value whose only entry has
    /// UseForOptimization set but no constrained detail rows is left out.
    /// </summary>
    public List<ListIngredientsSettingValue>? ListIngredientsSettingValuesForOptimization()
    {
        return ListIngredientsSettings?
            .Where(x => x.Collection.Any(b => b.Settings.UseForOptimization && b.Details.DetailRows.Any(a => a.HasConstraint())))
            .ToList();
    }

    public RecipeDeclarationSettings RecipeDeclarationSettings { get; set; } = null!;

    public CompositionValueCollection CompositionOverride { get; set; } = null!;

    public AnalysisValueCollection HistoricalAnalysis { get; set; } = null!;

    public int? FloaterId { get; set; }

    public string? FloaterTypeName { get; set; }

    public string? CompositionDisplayTypeName { get; set; }

    public double? BatchWeight { get; set; }

    public double? Evaporation { get; set; }

    public string? EvaporationMethodName { get; set; }

    /// <summary>
    /// Unlike the other evaporation values this one is non-nullable. The recipe build obtains it
    /// through Recipe.NotNullableEvaporationFactor, the product build takes the list formula's
    /// FormulaEvaporationFactor, and the dummy uses 1.
    /// </summary>
    public double EvaporationFactor { get; set; }

    public double? EvaporationTill { get; set; }

    /// <summary>
    /// The recipe build takes this from the row's swing-use flag. Product and dummy models leave it
    /// null.
    /// </summary>
    public bool? ApplySwingConstraints { get; set; }

    public int? CurrencyId { get; set; }

    public double? AddedCost { get; set; }

    public double? ProductionCost { get; set; }

    public double? Margin { get; set; }

    /// <summary>
    /// Only the product build and Clone set this, so recipe-built and dummy models leave it null.
    /// </summary>
    public double? TotalPriceOnProduct { get; set; }

    public double? OverlayPrice { get; set; }

    public double? InclusionRate { get; set; }

    public int AnimalTypeId { get; set; }

    public string? CompositionStateName { get; set; }

    /// <summary>
    /// Excluded from JSON, so a model read back from JSON does not carry the OptimizationOnTotal
    /// value the factory methods assign. It holds the property type's default instead.
    /// </summary>
    [JsonIgnore]
    public BestmixFormulaOptimizationOn OptimizationOn { get; set; }

    /// <summary>
    /// IsPercentual and HasAbsoluteComposition are both derived from the list formula's sub type
    /// name. A sub type that is neither of the two recipe kinds leaves both false.
    /// </summary>
    public bool IsPercentual { get; set; }

    public bool HasAbsoluteComposition { get; set; }

    public bool Premix { get; set; }

    /// <summary>
    /// Recipe builds fix both option names to Recalculated, product builds take them from the list
    /// product, and the dummy leaves them null.
    /// </summary>
    public string? UseAnalysisOptionName { get; set; }

    public string? UsePriceOptionName { get; set; }

    public bool AllowManualAnalysis { get; set; }

    /// <summary>
    /// Builds a model from a recipe row, deserializing every JSON column that is present and
    /// substituting an empty collection for each absent one. Composition values are tagged as
    /// recipe-amount constraints first, then trimmed against the material constraints when both are
    /// present.
    /// </summary>
    public static FormulaModel Build(RecipeMultiblendRecipeDataGetRowModel row, IMultiblendListFormula listFormula)
    {
        var processedComposition = ProcessCompositionValues(row.CompositionJson);

        // Batch, pricing and evaporation values come from the list formula, while the evaporation
        // factor comes from the row. IsActiveProduct is false, and AllowManualAnalysis is true
        // only when the list formula is a ListRecipe with that flag set.
        var formulaModel = new FormulaModel
        {
            Id = row.Id,
            IsMainRecipe = row.IsMainRecipe,
            ProductMasterId = row.ActiveProductProductMasterId ?? -1,
            IsActiveProduct = false,
            RecipeId = row.Id,
            FormulaModifiedOn = row.FormulaModifiedOn,
            DimensionModifiedOn = row.DimensionModifiedOn,
            ListFormula = listFormula,
            TypedId = listFormula.GetTypedId(),
            ParameterValues = row.ParameterValuesJson != null ? row.ParameterValuesJson.FromJson<ParameterValueCollection>() : new ParameterValueCollection(),
            CompositionOverride = processedComposition != null ? new CompositionValueCollection(processedComposition) : new CompositionValueCollection(),
            HistoricalAnalysis = row.AnalysisValuesJson != null ? row.AnalysisValuesJson.FromJson<AnalysisValueCollection>() : new AnalysisValueCollection(),
            MaterialConstraints = row.MaterialConstraintsJson != null ? row.MaterialConstraintsJson.FromJson<MaterialConstraintCollection>() : new MaterialConstraintCollection(),
            NutrientConstraints = row.NutrientConstraintsJson != null ? row.NutrientConstraintsJson.FromJson<NutrientConstraintCollection>() : new NutrientConstraintCollection(),
            ConcentrateRatioConstraints = row.ConcentrateRatioConstraintsJson != null ? row.ConcentrateRatioConstraintsJson.FromJson<ConcentrateRatioConstraintCollection>() : new ConcentrateRatioConstraintCollection(),
            MainMaterialConstraints = row.MainMaterialConstraintsJson != null ? row.MainMaterialConstraintsJson.FromJson<MainMaterialConstraintCollection>() : new MainMaterialConstraintCollection(),
            UsedMainMaterialConstraints = row.UsedMainMaterialConstraintsJson != null ? row.UsedMainMaterialConstraintsJson.FromJson<UsedMainMaterialConstraintCollection>() : null,
            ConsolidatedMaterialConstraints = row.ConsolidatedMaterialConstraintsJson != null ? row.ConsolidatedMaterialConstraintsJson.FromJson<ConsolidatedMaterialConstraintCollection>() : new ConsolidatedMaterialConstraintCollection(),
            MaterialInfos = row.MaterialInfosJson != null ? row.MaterialInfosJson.FromJson<MaterialInfoCollection>() : new MaterialInfoCollection(),
            ExternalMaterialConstraints = row.MaterialExternalConstraintsJson != null ? row.MaterialExternalConstraintsJson.FromJson<ExternalMaterialConstraintCollection>() : new ExternalMaterialConstraintCollection(),
            InternalMaterialConstraints = row.MaterialInternalConstraintsJson != null ? row.MaterialInternalConstraintsJson.FromJson<InternalMaterialConstraintCollection>() : new InternalMaterialConstraintCollection(),
            MaterialCostConstraints = row.MaterialCostConstraintsJson != null ? row.MaterialCostConstraintsJson.FromJson<MaterialCostConstraintCollection>() : new MaterialCostConstraintCollection(),
            NutrientCostConstraints = row.NutrientCostConstraintsJson != null ? row.NutrientCostConstraintsJson.FromJson<NutrientCostConstraintCollection>() : new NutrientCostConstraintCollection(),
            ListIngredientsSettings = row.ListIngredientsSettingsJson != null ? row.ListIngredientsSettingsJson.FromJson<ListIngredientsSettings>() : new ListIngredientsSettings(),
            RecipeDeclarationSettings = row.RecipeDeclarationSettingsJson != null ? row.RecipeDeclarationSettingsJson.FromJson<RecipeDeclarationSettings>() : new RecipeDeclarationSettings(),
            FloaterId = row.FloaterId,
            FloaterTypeName = row.FloaterTypeName,
            EvaporationFactor = Recipe.NotNullableEvaporationFactor(row.EvaporationFactor),
            ApplySwingConstraints = row.SwingUseConstraints,
            BatchWeight = listFormula.BatchWeight,
            Evaporation = listFormula.Evaporation,
            EvaporationMethodName = listFormula.EvaporationMethodName,
            EvaporationTill = listFormula.EvaporationTill,
            CurrencyId = listFormula.CurrencyId,
            AddedCost = listFormula.AddedCost,
            ProductionCost = listFormula.ProductionCost,
            Margin = listFormula.Margin,
            OverlayPrice = listFormula.OverlayPrice,
            InclusionRate = listFormula.InclusionRate,
            AnimalTypeId = listFormula.AnimalTypeId,
            CompositionStateName = listFormula.CompositionStateName,
            OptimizationOn = BestmixFormulaOptimizationOn.OptimizationOnTotal,
            IsPercentual = listFormula.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name,
            HasAbsoluteComposition = listFormula.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name,
            Premix = listFormula.Premix,
            UseAnalysisOptionName = BestmixProductMasterUseOption.Recalculated.Name,
            UsePriceOptionName = BestmixProductMasterUseOption.Recalculated.Name,
            AllowManualAnalysis = listFormula is ListRecipe listRecipe && listRecipe.AllowManualAnalysis,
        };

        // The trim runs only when both the composition and the material constraint JSON were
        // present. If either is missing, one side is an empty default and no comparison is made.
        if (row.CompositionJson != null && row.MaterialConstraintsJson != null)
        {
            // Triggers on a count mismatch or on a composition material missing from the
            // constraints. With composition A, B, C against constraints A, B, the counts differ
            // and C is removed. Composition A against constraints A, B also differs in count, but
            // nothing is removed, because the step only drops entries and never adds B.
            if (!formulaModel.CompositionOverride.Count.Equals(formulaModel.MaterialConstraints.Count) ||
                formulaModel.CompositionOverride.Select(x => x.MaterialTypedId).Except(formulaModel.MaterialConstraints.Select(x => x.MaterialTypedId)).Count() != 0)
            {
                SynchronizeCompositionValues(formulaModel);
            }
        }

        // Seeds each analysis value's on-product value with its stored value. The conditional call
        // is skipped if the collection is null.
        formulaModel.HistoricalAnalysis?.ForEach(x => x.ValueOnProduct = x.PersistedValue);

        return formulaModel;
    }

    /// <summary>
    /// Builds a model from a product row. Only the composition, historical analysis and external
    /// material constraints come from the row, and the other constraint collections start empty.
    /// DimensionModifiedOn, FloaterId and CompositionDisplayTypeName keep their defaults here.
    /// </summary>
    public static FormulaModel Build(RecipeMultiblendProductDataRowModel row, ListProduct listFormula)
    {
        var processedComposition = ProcessCompositionValues(row.CompositionJson);

        // The processed composition is taken as non-null through the null-forgiving operator, so
        // the row is expected to carry composition JSON. Material constraints are synthesized from
        // that same list, giving one constraint per composition value, so the trim done by the
        // recipe build is not needed.
        var formulaModel = new FormulaModel
        {
            Id = row.Id,
            IsMainRecipe = false,
            ProductMasterId = row.ProductMasterId,
            IsActiveProduct = row.IsActiveProduct,
            AllowManualAnalysis = row.AllowManualAnalysis,
            FormulaModifiedOn = row.FormulaModifiedOn,
            ListFormula = listFormula,
            TypedId = listFormula.GetTypedId(),
            RecipeId = row.RecipeId,
            CompositionOverride = new CompositionValueCollection(processedComposition!),
            HistoricalAnalysis = row.AnalysisValuesJson != null ? row.AnalysisValuesJson.FromJson<AnalysisValueCollection>() : new AnalysisValueCollection(),
            MaterialConstraints = CreateDummyMaterialConstraints(processedComposition!),
            NutrientConstraints = new NutrientConstraintCollection(),
            ConcentrateRatioConstraints = new ConcentrateRatioConstraintCollection(),
            MainMaterialConstraints = new MainMaterialConstraintCollection(),
            UsedMainMaterialConstraints = null,
            ConsolidatedMaterialConstraints = new ConsolidatedMaterialConstraintCollection(),
            ExternalMaterialConstraints = row.MaterialExternalConstraintsJson != null ? row.MaterialExternalConstraintsJson.FromJson<ExternalMaterialConstraintCollection>() : new ExternalMaterialConstraintCollection(),
            InternalMaterialConstraints = new InternalMaterialConstraintCollection(),
            MaterialCostConstraints = new MaterialCostConstraintCollection(),
            NutrientCostConstraints = new NutrientCostConstraintCollection(),
            MaterialInfos = new MaterialInfoCollection(),
            ParameterValues = new ParameterValueCollection(),
            ListIngredientsSettings = new ListIngredientsSettings(),
            RecipeDeclarationSettings = new RecipeDeclarationSettings(),
            BatchWeight = listFormula.BatchWeight,
            Evaporation = listFormula.Evaporation,
            EvaporationMethodName = listFormula.EvaporationMethodName,
            EvaporationFactor = listFormula.FormulaEvaporationFactor,
            EvaporationTill = listFormula.EvaporationTill,
            CurrencyId = listFormula.CurrencyId,
            AddedCost = listFormula.AddedCost,
            ProductionCost = listFormula.ProductionCost,
            Margin = listFormula.Margin,
            OverlayPrice = listFormula.OverlayPrice,
            TotalPriceOnProduct = listFormula.TotalPriceOnProduct,
            InclusionRate = listFormula.InclusionRate,
            AnimalTypeId = listFormula.AnimalTypeId,
            CompositionStateName = listFormula.CompositionStateName,
            OptimizationOn = BestmixFormulaOptimizationOn.OptimizationOnTotal,
            IsPercentual = listFormula.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name,
            HasAbsoluteComposition = listFormula.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name,
            Premix = listFormula.Premix,
            UseAnalysisOptionName = listFormula.UseAnalysisOptionName,
            UsePriceOptionName = listFormula.UsePriceOptionName
        };

        // Applies the same seeding as the recipe build, so both kinds of model start with
        // on-product analysis equal to the persisted values.
        formulaModel.HistoricalAnalysis?.ForEach(x => x.ValueOnProduct = x.PersistedValue);

        return formulaModel;
    }

    /// <summary>
    /// Deserializes the composition JSON and marks every value as a recipe-amount constraint.
    /// Returns null when the JSON is null, which the recipe build turns into an empty
    /// CompositionOverride.
    /// </summary>
    private static List<CompositionValue>? ProcessCompositionValues(string? compositionJson)
    {
        return compositionJson?.FromJson<CompositionValueCollection>()
            .Select(x =>
            {
                // The Select changes and returns the deserialized objects themselves rather than
                // building new ones. ToList makes this run exactly once, before the list is used.
                x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
                return x;
            })
            .ToList();
    }

    /// <summary>
    /// Drops composition values whose material typed id is not among the material constraints,
    /// treating the constraints as the leading side. It only removes, so a constraint without a
    /// matching composition value stays unmatched.
    /// </summary>
    private static void SynchronizeCompositionValues(FormulaModel formulaModel)
    {
        // Collecting the ids into a hash set keeps each membership test cheap as RemoveAll walks
        // the composition.
        var leadingTypedIds = formulaModel.MaterialConstraints.Select(x => x.MaterialTypedId).ToHashSet();
        formulaModel.CompositionOverride.RemoveAll(cv => !leadingTypedIds.Contains(cv.MaterialTypedId));
    }

    /// <summary>
    /// Creates one constraint per composition value, each in use and typed as a recipe amount,
    /// carrying that value's material typed id and concentrate flag. Duplicate materials in the
    /// composition therefore yield duplicate constraints.
    /// </summary>
    private static MaterialConstraintCollection CreateDummyMaterialConstraints(IEnumerable<CompositionValue> composition)
    {
        var dummyConstraints = composition.Select(compositionValue => new MaterialConstraint(compositionValue.MaterialTypedId, compositionValue.IsConcentrate)
        {
            Use = true,
            ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRecipe.Name
        });
        return new MaterialConstraintCollection(dummyConstraints);
    }

    /// <summary>
    /// Builds a new model with the same scalars, the same ListFormula reference and TypedId, and
    /// each collection passed through NorrorelCloner.Clone. With onlyExportedCollections set, only
    /// CompositionOverride, HistoricalAnalysis, MaterialConstraints, NutrientConstraints and
    /// ConcentrateRatioConstraints are cloned, and every other collection is a new empty instance.
    /// In that case UsedMainMaterialConstraints becomes an empty collection even when the source
    /// held null.
    /// </summary>
    public static FormulaModel Clone(FormulaModel model, bool onlyExportedCollections)
    {
        // TotalPriceOnProduct, UseAnalysisOptionName and UsePriceOptionName are copied from the
        // source like the other scalar values.
        return new FormulaModel
        {
            Id = model.Id,
            IsMainRecipe = model.IsMainRecipe,
            ProductMasterId = model.ProductMasterId,
            IsActiveProduct = model.IsActiveProduct,
            RecipeId = model.RecipeId,
            FormulaModifiedOn = model.FormulaModifiedOn,
            DimensionModifiedOn = model.DimensionModifiedOn,
            ListFormula = model.ListFormula,
            TypedId = model.TypedId,
            ParameterValues = onlyExportedCollections ? new ParameterValueCollection() : NorrorelCloner.Clone(model.ParameterValues),
            CompositionOverride = NorrorelCloner.Clone(model.CompositionOverride),
            HistoricalAnalysis = NorrorelCloner.Clone(model.HistoricalAnalysis),
            MaterialConstraints = NorrorelCloner.Clone(model.MaterialConstraints),
            NutrientConstraints = NorrorelCloner.Clone(model.NutrientConstraints),
            ConcentrateRatioConstraints = NorrorelCloner.Clone(model.ConcentrateRatioConstraints),
            MainMaterialConstraints = onlyExportedCollections ? new MainMaterialConstraintCollection() : NorrorelCloner.Clone(model.MainMaterialConstraints),
            UsedMainMaterialConstraints = onlyExportedCollections ? new UsedMainMaterialConstraintCollection() : NorrorelCloner.Clone(model.UsedMainMaterialConstraints),
            ConsolidatedMaterialConstraints = onlyExportedCollections ? new ConsolidatedMaterialConstraintCollection() : NorrorelCloner.Clone(model.ConsolidatedMaterialConstraints),
            MaterialInfos = onlyExportedCollections ? new MaterialInfoCollection() : NorrorelCloner.Clone(model.MaterialInfos),
            ExternalMaterialConstraints = onlyExportedCollections ? new ExternalMaterialConstraintCollection() : NorrorelCloner.Clone(model.ExternalMaterialConstraints),
            InternalMaterialConstraints = onlyExportedCollections ? new InternalMaterialConstraintCollection() : NorrorelCloner.Clone(model.InternalMaterialConstraints),
            MaterialCostConstraints = onlyExportedCollections ? new MaterialCostConstraintCollection() : NorrorelCloner.Clone(model.MaterialCostConstraints),
            NutrientCostConstraints = onlyExportedCollections ? new NutrientCostConstraintCollection() : NorrorelCloner.Clone(model.NutrientCostConstraints),
            ListIngredientsSettings = onlyExportedCollections ? new ListIngredientsSettings() : NorrorelCloner.Clone(model.ListIngredientsSettings),
            RecipeDeclarationSettings = onlyExportedCollections ? new RecipeDeclarationSettings() : NorrorelCloner.Clone(model.RecipeDeclarationSettings),
            FloaterId = model.FloaterId,
            FloaterTypeName = model.FloaterTypeName,
            CompositionDisplayTypeName = model.CompositionDisplayTypeName,
            BatchWeight = model.BatchWeight,
            Evaporation = model.Evaporation,
            EvaporationMethodName = model.EvaporationMethodName,
            EvaporationFactor = model.EvaporationFactor,
            EvaporationTill = model.EvaporationTill,
            CurrencyId = model.CurrencyId,
            AddedCost = model.AddedCost,
            ProductionCost = model.ProductionCost,
            Margin = model.Margin,
            OverlayPrice = model.OverlayPrice,
            TotalPriceOnProduct = model.TotalPriceOnProduct,
            InclusionRate = model.InclusionRate,
            AnimalTypeId = model.AnimalTypeId,
            CompositionStateName = model.CompositionStateName,
            OptimizationOn = model.OptimizationOn,
            IsPercentual = model.IsPercentual,
            HasAbsoluteComposition = model.HasAbsoluteComposition,
            Premix = model.Premix,
            UseAnalysisOptionName = model.UseAnalysisOptionName,
            UsePriceOptionName = model.UsePriceOptionName,
            AllowManualAnalysis = model.AllowManualAnalysis
        };
    }

    /// <summary>
    /// Creates a placeholder recipe model using -1 for Id, RecipeId and the typed id, with a new
    /// ListRecipe and empty collections throughout. Its settings are neutral: percentual, free
    /// composition shown in percent, no evaporation with factor 1, and zero batch weight.
    /// </summary>
    public static FormulaModel CreateDummy()
    {
        const int id = -1;
        // Read once so both modification stamps are identical. DateTime.Now gives local time.
        var dateTime = DateTime.Now;
        return new FormulaModel
        {
            Id = id,
            IsMainRecipe = true,
            ProductMasterId = 0,
            IsActiveProduct = false,
            RecipeId = id,
            FormulaModifiedOn = dateTime,
            DimensionModifiedOn = dateTime,
            ListFormula = new ListRecipe(),
            TypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, id),
            ParameterValues = new ParameterValueCollection(),
            MaterialConstraints = new MaterialConstraintCollection(),
            NutrientConstraints = new NutrientConstraintCollection(),
            ConcentrateRatioConstraints = new ConcentrateRatioConstraintCollection(),
            MainMaterialConstraints = new MainMaterialConstraintCollection(),
            UsedMainMaterialConstraints = new UsedMainMaterialConstraintCollection(),
            ConsolidatedMaterialConstraints = new ConsolidatedMaterialConstraintCollection(),
            MaterialInfos = new MaterialInfoCollection(),
            ExternalMaterialConstraints = new ExternalMaterialConstraintCollection(),
            InternalMaterialConstraints = new InternalMaterialConstraintCollection(),
            MaterialCostConstraints = new MaterialCostConstraintCollection(),
            NutrientCostConstraints = new NutrientCostConstraintCollection(),
            ListIngredientsSettings = new ListIngredientsSettings(),
            RecipeDeclarationSettings = new RecipeDeclarationSettings(),
            CompositionDisplayTypeName = BestmixCompositionDisplayType.InPercent.Name,
            BatchWeight = 0,
            EvaporationMethodName = BestmixFormulaEvaporationMethod.NoEvaporation.Name,
            EvaporationFactor = 1,
            Evaporation = 0,
            EvaporationTill = 0,
            CompositionStateName = BestmixFormulaCompositionState.Free.Name,
            OptimizationOn = BestmixFormulaOptimizationOn.OptimizationOnTotal,
            IsPercentual = true,
            HasAbsoluteComposition = false,
            Premix = false,
            AllowManualAnalysis = false
        };
    }
}
