/*
 * Works out which persisted fields to load from a source recipe or recipe dimension, and which to
 * write back onto a target dimension, for copying formula data between dimensions. Each method
 * starts from every database field the meta model reports for the class and removes groups of
 * fields whose copy flag is off. The two fetch methods merge the flags of all target settings,
 * while the update method looks at one setting at a time. CopyDimensionSourceData then carries the
 * loaded values from either a Recipe or a RecipeDimension under one set of property names, so
 * later copy steps can treat both sources the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.DomainMetaModel;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.DomainObjects.Formulas;
using FormulaCopyDimensionsTargetDimensionSetting = Bestmix.Domain.FunctionArguments.Formulas.FormulaCopyDimensionsTargetDimensionSetting;

namespace Bestmix.Business.Helpers.Formulas.CopyDimensions;

/// <summary>
/// Shared field-lists and copy payload for the RECIPE_COPY_DIMENSIONS flow.
/// Single source of truth for:
///  1. The field list fetched on the source recipe (so the caller picks only
///     the tabs required by the configured target dimensions — avoiding the
///     expensive ConsolidatedComposition compute by default),
///  2. The field list fetched on the source recipe-dimension of the target,
///  3. The field list persisted onto the target dimension.
/// </summary>
public static class CopyDimensionFieldsHelper
{
    /// <summary>
    /// Resolves the minimum set of recipe fields that must be fetched on the source recipe
    /// to cover all requested copy flags across <paramref name="targetDimensionSettings"/>.
    /// FormulaConsolidatedComposition is intentionally excluded: the copy flow copies the user-edited
    /// FormulaComposition only.
    /// </summary>
    public static string[] GetRecipeFieldsToFetch(IReadOnlyCollection<FormulaCopyDimensionsTargetDimensionSetting> targetDimensionSettings)
    {
        // The flags are merged with Any: a field group is fetched when at least one target asks
        // for it. An empty collection makes every flag false, so only the fields outside the
        // removable groups are fetched.
        var includeParameters = targetDimensionSettings.Any(x => x.CopyParameters);
        var includeAnalysisConstraints = targetDimensionSettings.Any(x => x.CopyAnalysisConstraints);
        var includeAnalysisValues = targetDimensionSettings.Any(x => x.CopyAnalysisValues);
        var includeCompositionConstraints = targetDimensionSettings.Any(x => x.CopyCompositionConstraints);
        var includeCompositionValues = targetDimensionSettings.Any(x => x.CopyCompositionValues);
        return GetRecipeFieldsToFetch(includeParameters, includeAnalysisConstraints, includeAnalysisValues, includeCompositionConstraints, includeCompositionValues);
    }

    /// <summary>
    /// Because removal works on the set of field names, a name that is missing from it does
    /// nothing. The plain string names therefore cost nothing when the Recipe class has no such
    /// database field.
    /// </summary>
    private static string[] GetRecipeFieldsToFetch(bool includeParameters, bool includeAnalysisConstraints, bool includeAnalysisValues,
        bool includeCompositionConstraints, bool includeCompositionValues)
    {
        // The list starts from every database field of Recipe and only shrinks, so any field that
        // no rule names is always fetched.
        var fieldNames = NorrorelMetaModel
            .GetClassInfo(nameof(Recipe))
            .GetAllFieldInfos()
            .Where(x => x.IsDatabaseField)
            .Select(x => x.FieldName)
            .ToHashSet();

        if (!includeParameters)
        {
            fieldNames.Remove(nameof(Recipe.FormulaParameterValues));
        }

        // The nutrient and concentrate ratio constraints and their calculated min/max versions
        // form one group that is kept or dropped together.
        if (!includeAnalysisConstraints)
        {
            fieldNames.Remove(nameof(Recipe.FormulaNutrientConstraints));
            fieldNames.Remove("FormulaCalculatedMinMaxNutrientConstraints");
            fieldNames.Remove(nameof(Recipe.FormulaConcentrateRatioConstraints));
            fieldNames.Remove("FormulaCalculatedMinMaxConcentrateRatioConstraints");
        }

        if (!includeAnalysisValues)
        {
            fieldNames.Remove(nameof(Recipe.FormulaAnalysis));
            fieldNames.Remove(nameof(Recipe.FormulaAnalysisRemark));
        }

        // The material constraint, floater and overlay group stays whenever composition
        // constraints, composition values or analysis values are requested. Example: with only
        // CopyAnalysisValues set, this group stays, along with FormulaAnalysis,
        // FormulaAnalysisRemark and FormulaComposition, while FormulaParameterValues, the nutrient
        // constraint group and FormulaCompositionRemark are removed.
        if (!includeCompositionConstraints && !includeCompositionValues && !includeAnalysisValues)
        {
            fieldNames.Remove(nameof(Recipe.FormulaMaterialConstraints));
            fieldNames.Remove(nameof(Recipe.FormulaMainMaterialConstraints));
            fieldNames.Remove(nameof(Recipe.FormulaUsedMainMaterialConstraints));
            fieldNames.Remove(nameof(Recipe.FormulaConsolidatedMaterialConstraints));
            fieldNames.Remove(nameof(Recipe.FormulaExternalMaterialConstraints));
            fieldNames.Remove(nameof(Recipe.FormulaInternalMaterialConstraints));
            fieldNames.Remove("FormulaFloaterId");
            fieldNames.Remove("FormulaFloaterTypeName");
            fieldNames.Remove("FormulaFloaterIsConcentrate");
            fieldNames.Remove(nameof(Recipe.FormulaIngredientOverlays));
        }

        // FormulaCompositionRemark is tied only to the composition values flag. FormulaComposition
        // follows the nested rule below.
        if (!includeCompositionValues)
        {
            fieldNames.Remove(nameof(Recipe.FormulaCompositionRemark));
            // Composition values are only consumed downstream by the analysis calculation, so the blob is
            // only needed when at least one target dimension asks for the Analysis copy.
            if (!includeAnalysisValues)
            {
                fieldNames.Remove(nameof(Recipe.FormulaComposition));
            }
        }

        // Always dropped regardless of the flags: the copy flow copies FormulaComposition only, so we never need ConsolidatedComposition.
        fieldNames.Remove(nameof(Recipe.FormulaConsolidatedComposition));

        // The array is built by enumerating a HashSet, so callers get the field names in no set
        // order.
        return [.. fieldNames];
    }

    /// <summary>
    /// Resolves the field list to fetch on the target recipe dimension in the copy flow.
    /// FormulaDimension.ConsolidatedComposition is intentionally excluded — the copy only
    /// overwrites the user-input blobs, so the cached consolidated composition does not
    /// need to be loaded just to be re-saved.
    /// </summary>
    public static string[] GetRecipeDimensionFieldsToFetch(IReadOnlyCollection<FormulaCopyDimensionsTargetDimensionSetting> targetDimensionSettings)
    {
        // This applies the same rules as the recipe fetch to the dimension's own field names. The
        // target dimension is loaded with a list that matches the one used for the source recipe.
        var fieldNames = NorrorelMetaModel
            .GetClassInfo(nameof(RecipeDimension))
            .GetAllFieldInfos()
            .Where(x => x.IsDatabaseField)
            .Select(x => x.FieldName)
            .ToHashSet();

        // Each Any call scans the whole settings collection again, and a single matching target is
        // enough to keep the field group.
        if (!targetDimensionSettings.Any(x => x.CopyParameters))
        {
            fieldNames.Remove(nameof(RecipeDimension.ParameterValues));
        }

        if (!targetDimensionSettings.Any(x => x.CopyAnalysisConstraints))
        {
            fieldNames.Remove(nameof(RecipeDimension.NutrientConstraints));
            fieldNames.Remove(nameof(RecipeDimension.CalculatedMinMaxNutrientConstraints));
            fieldNames.Remove(nameof(RecipeDimension.ConcentrateRatioConstraints));
            fieldNames.Remove(nameof(RecipeDimension.CalculatedMinMaxConcentrateRatioConstraints));
        }

        // The analysis flag is kept in a variable because the composition rule and the material
        // constraint rule below both use it.
        var copyAnalysisValues = targetDimensionSettings.Any(x => x.CopyAnalysisValues);
        if (!copyAnalysisValues)
        {
            fieldNames.Remove(nameof(RecipeDimension.Analysis));
            fieldNames.Remove(nameof(RecipeDimension.AnalysisRemark));
        }

        var copyCompositionValues = targetDimensionSettings.Any(x => x.CopyCompositionValues);
        if (!copyCompositionValues)
        {
            fieldNames.Remove(nameof(RecipeDimension.CompositionRemark));
            // The composition blob only fetched downstream to drive the analysis copy.
            if (!copyAnalysisValues)
            {
                fieldNames.Remove(nameof(RecipeDimension.Composition));
            }
        }

        // This group is removed only when composition constraints, composition values and analysis
        // values are all off, just as in the recipe fetch. This check comes after the composition
        // block, but the order does not matter because each step only removes names from the set.
        if (!targetDimensionSettings.Any(x => x.CopyCompositionConstraints) && !copyCompositionValues && !copyAnalysisValues)
        {
            fieldNames.Remove(nameof(RecipeDimension.MaterialConstraints));
            fieldNames.Remove(nameof(RecipeDimension.MainMaterialConstraints));
            fieldNames.Remove(nameof(RecipeDimension.UsedMainMaterialConstraints));
            fieldNames.Remove(nameof(RecipeDimension.ConsolidatedMaterialConstraints));
            fieldNames.Remove(nameof(RecipeDimension.ExternalMaterialConstraints));
            fieldNames.Remove(nameof(RecipeDimension.InternalMaterialConstraints));
            fieldNames.Remove(nameof(RecipeDimension.FloaterId));
            fieldNames.Remove(nameof(RecipeDimension.FloaterTypeName));
            fieldNames.Remove(nameof(RecipeDimension.FloaterIsConcentrate));
            fieldNames.Remove(nameof(RecipeDimension.IngredientOverlays));
        }

        // The comment on this method explains why ConsolidatedComposition is dropped. It is
        // dropped no matter which flags are set.
        fieldNames.Remove(nameof(RecipeDimension.ConsolidatedComposition));

        return [.. fieldNames];
    }

    /// <summary>
    /// Resolves the field list to persist on the target recipe dimension based on the configured target dimension setting.
    /// Fields that are not part of the configured copy scope are excluded, so untouched target dimensions keep their
    /// previously calculated state.
    /// </summary>
    public static string[] GetRecipeDimensionFieldsToUpdate(FormulaCopyDimensionsTargetDimensionSetting targetDimensionSetting)
    {
        // Unlike the fetch methods, this reads one setting and links no flags together. Each group
        // is written only when its own flag is on, and database fields that no rule names are
        // always part of the update.
        var fieldNames = NorrorelMetaModel
            .GetClassInfo(nameof(RecipeDimension))
            .GetAllFieldInfos()
            .Where(x => x.IsDatabaseField)
            .Select(x => x.FieldName)
            .ToHashSet();

        // Removing a field here leaves the target's stored value unchanged, because that field is
        // not part of the write.
        if (!targetDimensionSetting.CopyParameters)
        {
            fieldNames.Remove(nameof(RecipeDimension.ParameterValues));
        }

        if (!targetDimensionSetting.CopyAnalysisConstraints)
        {
            fieldNames.Remove(nameof(RecipeDimension.NutrientConstraints));
            fieldNames.Remove(nameof(RecipeDimension.CalculatedMinMaxNutrientConstraints));
            fieldNames.Remove(nameof(RecipeDimension.ConcentrateRatioConstraints));
            fieldNames.Remove(nameof(RecipeDimension.CalculatedMinMaxConcentrateRatioConstraints));
        }

        if (!targetDimensionSetting.CopyAnalysisValues)
        {
            fieldNames.Remove(nameof(RecipeDimension.Analysis));
            fieldNames.Remove(nameof(RecipeDimension.AnalysisRemark));
        }

        // With CopyCompositionConstraints off, the material constraints, floater fields and
        // ingredient overlays are not written, even when composition or analysis values are being
        // copied.
        if (!targetDimensionSetting.CopyCompositionConstraints)
        {
            fieldNames.Remove(nameof(RecipeDimension.MaterialConstraints));
            fieldNames.Remove(nameof(RecipeDimension.MainMaterialConstraints));
            fieldNames.Remove(nameof(RecipeDimension.UsedMainMaterialConstraints));
            fieldNames.Remove(nameof(RecipeDimension.ConsolidatedMaterialConstraints));
            fieldNames.Remove(nameof(RecipeDimension.ExternalMaterialConstraints));
            fieldNames.Remove(nameof(RecipeDimension.InternalMaterialConstraints));
            fieldNames.Remove(nameof(RecipeDimension.FloaterId));
            fieldNames.Remove(nameof(RecipeDimension.FloaterTypeName));
            fieldNames.Remove(nameof(RecipeDimension.FloaterIsConcentrate));
            fieldNames.Remove(nameof(RecipeDimension.IngredientOverlays));
        }

        // ConsolidatedComposition is written only together with Composition and CompositionRemark,
        // when CopyCompositionValues is set.
        if (!targetDimensionSetting.CopyCompositionValues)
        {
            fieldNames.Remove(nameof(RecipeDimension.Composition));
            fieldNames.Remove(nameof(RecipeDimension.CompositionRemark));
            fieldNames.Remove(nameof(RecipeDimension.ConsolidatedComposition));
        }

        // As with the fetch lists, the order of the returned names comes from HashSet enumeration
        // and is not fixed.
        return [.. fieldNames];
    }
}

/// <summary>
/// Plain payload carrying the fields that populate the RECIPE_COPY_DIMENSIONS target flow.
/// </summary>
public class CopyDimensionSourceData
{
    /// <summary>
    /// Fills every property from the Recipe's formula properties. Most have a Formula prefix, but
    /// the calculated min/max constraints and the floater fields are read without one.
    /// </summary>
    public CopyDimensionSourceData(Recipe recipe)
    {
        ParameterValues = recipe.FormulaParameterValues;
        Composition = recipe.FormulaComposition;
        CompositionRemark = recipe.FormulaCompositionRemark;
        MaterialConstraints = recipe.FormulaMaterialConstraints;
        MainMaterialConstraints = recipe.FormulaMainMaterialConstraints;
        UsedMainMaterialConstraints = recipe.FormulaUsedMainMaterialConstraints;
        ConsolidatedMaterialConstraints = recipe.FormulaConsolidatedMaterialConstraints;
        ExternalMaterialConstraints = recipe.FormulaExternalMaterialConstraints;
        InternalMaterialConstraints = recipe.FormulaInternalMaterialConstraints;
        ConsolidatedComposition = recipe.FormulaConsolidatedComposition;
        Analysis = recipe.FormulaAnalysis;
        NutrientConstraints = recipe.FormulaNutrientConstraints;
        CalculatedMinMaxNutrientConstraints = recipe.CalculatedMinMaxNutrientConstraints;
        ConcentrateRatioConstraints = recipe.FormulaConcentrateRatioConstraints;
        CalculatedMinMaxConcentrateRatioConstraints = recipe.CalculatedMinMaxConcentrateRatioConstraints;
        IngredientOverlays = recipe.FormulaIngredientOverlays;
        FloaterId = recipe.FloaterId;
        FloaterTypeName = recipe.FloaterTypeName;
        FloaterIsConcentrate = recipe.FloaterIsConcentrate;
        EvaporationFactor = recipe.FormulaEvaporationFactor;
        SwingUseConstraints = recipe.FormulaSwingUseConstraints;
        SwingDeviations = recipe.FormulaSwingDeviations;
        RecipeDeclarationSettings = recipe.FormulaRecipeDeclarationSettings;
        ListIngredientsSettings = recipe.FormulaListIngredientsSettings;
        AnalysisRemark = recipe.FormulaAnalysisRemark;
    }

    /// <summary>
    /// Fills the same set of properties from a RecipeDimension, whose property names match these
    /// almost one to one. After either constructor, the copy logic can read the values without
    /// knowing which kind of source it came from.
    /// </summary>
    public CopyDimensionSourceData(RecipeDimension recipeDimension)
    {
        ParameterValues = recipeDimension.ParameterValues;
        Composition = recipeDimension.Composition;
        CompositionRemark = recipeDimension.CompositionRemark;
        MaterialConstraints = recipeDimension.MaterialConstraints;
        MainMaterialConstraints = recipeDimension.MainMaterialConstraints;
        UsedMainMaterialConstraints = recipeDimension.UsedMainMaterialConstraints;
        ConsolidatedMaterialConstraints = recipeDimension.ConsolidatedMaterialConstraints;
        ExternalMaterialConstraints = recipeDimension.ExternalMaterialConstraints;
        InternalMaterialConstraints = recipeDimension.InternalMaterialConstraints;
        ConsolidatedComposition = recipeDimension.ConsolidatedComposition;
        Analysis = recipeDimension.Analysis;
        NutrientConstraints = recipeDimension.NutrientConstraints;
        CalculatedMinMaxNutrientConstraints = recipeDimension.CalculatedMinMaxNutrientConstraints;
        ConcentrateRatioConstraints = recipeDimension.ConcentrateRatioConstraints;
        CalculatedMinMaxConcentrateRatioConstraints = recipeDimension.CalculatedMinMaxConcentrateRatioConstraints;
        IngredientOverlays = recipeDimension.IngredientOverlays;
        FloaterId = recipeDimension.FloaterId;
        FloaterTypeName = recipeDimension.FloaterTypeName;
        FloaterIsConcentrate = recipeDimension.FloaterIsConcentrate;
        EvaporationFactor = recipeDimension.EvaporationFactor;
        SwingUseConstraints = recipeDimension.SwingUseConstraints;
        SwingDeviations = recipeDimension.SwingDeviations;
        RecipeDeclarationSettings = recipeDimension.RecipeDeclarationSettings;
        ListIngredientsSettings = recipeDimension.ListIngredientsSettings;
        AnalysisRemark = recipeDimension.AnalysisRemark;
    }

    /// <summary>
    /// All properties have public setters, so callers can change single values after construction
    /// before they copy them onto a target.
    /// </summary>
    public ParameterValueCollection ParameterValues { get; set; }
    public CompositionValueCollection Composition { get; set; }
    public CompositionRemarkValueCollection CompositionRemark { get; set; }
    public MaterialConstraintCollection MaterialConstraints { get; set; }
    public MainMaterialConstraintCollection MainMaterialConstraints { get; set; }
    public UsedMainMaterialConstraintCollection UsedMainMaterialConstraints { get; set; }
    public ConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints { get; set; }
    public ExternalMaterialConstraintCollection ExternalMaterialConstraints { get; set; }
    public InternalMaterialConstraintCollection InternalMaterialConstraints { get; set; }
    public ConsolidatedComposition ConsolidatedComposition { get; set; }
    public AnalysisValueCollection Analysis { get; set; }
    public NutrientConstraintCollection NutrientConstraints { get; set; }
    public CalculatedMinMaxNutrientConstraintCollection CalculatedMinMaxNutrientConstraints { get; set; }
    public ConcentrateRatioConstraintCollection ConcentrateRatioConstraints { get; set; }
    public CalculatedMinMaxConcentrateRatioConstraintCollection CalculatedMinMaxConcentrateRatioConstraints { get; set; }
    public EntityIngredientOverlaysCollection IngredientOverlays { get; set; }
    /// <summary>
    /// FloaterId is nullable, so a source without a floater carries null here.
    /// </summary>
    public int? FloaterId { get; set; }
    public string FloaterTypeName { get; set; }
    public bool FloaterIsConcentrate { get; set; }
    /// <summary>
    /// Evaporation factor, swing settings, declaration settings and list-ingredients settings
    /// belong to no flag group in the helper above, so they are always fetched and always written.
    /// </summary>
    public double EvaporationFactor { get; set; }
    public bool SwingUseConstraints { get; set; }
    public SwingDeviations SwingDeviations { get; set; }
    public RecipeDeclarationSettings RecipeDeclarationSettings { get; set; }
    public ListIngredientsSettings ListIngredientsSettings { get; set; }
    public AnalysisRemarkValueCollection AnalysisRemark { get; set; }
}
