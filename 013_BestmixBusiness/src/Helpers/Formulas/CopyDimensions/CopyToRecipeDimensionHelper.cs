using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Helpers.Formulas.CopyDimensions;

/// <summary>
/// Helper for copying dimension data from a source dimension to a target recipe
/// </summary>
public static class CopyToRecipeDimensionHelper
{
    /// <summary>
    /// Builds a list of recipe settings for the supplied source recipes
    /// </summary>
    /// <param name="sourceRecipes">Recipes to create settings for</param>
    /// <returns>List of recipe settings</returns>
    public static List<FormulaCopyDimensionsRecipeSettings> GetRecipeSettings(List<ListRecipe> sourceRecipes)
    {
        // One setting per recipe, in input order; recipes without read permission still get a
        // setting, carrying an error instead of being left out.
        return sourceRecipes.Select(recipe =>
        {
            FormulaCopyDimensionsRecipeSettings setting = new() { SourceRecipeId = recipe.Id };
            if (!recipe.HasReadPermission)
            {
                setting.Errors.Add(BestmixToken.Tooltip_NoReadRights.Name);
            }
            return setting;
        }).ToList();
    }

    /// <summary>
    /// Builds a list of target dimension settings for the supplied target dimensions, limiting selection options when the source dimension has settings that are incompatible with a target dimension
    /// </summary>
    /// <param name="sourceDimension">Source dimension that defines copy options</param>
    /// <param name="targetDimensions">Dimensions to create settings for</param>
    /// <param name="dimensionSelectionItems">Collection of dimension selection items</param>
    /// <returns>List of target dimension settings</returns>
    public static List<FormulaCopyDimensionsTargetDimensionSetting> GetTargetDimensionSettings(ListDimension sourceDimension, IReadOnlyCollection<ListDimension> targetDimensions, IReadOnlyCollection<DimensionSelectionItem> dimensionSelectionItems)
    {
        return targetDimensions.Select(targetDimension =>
        {
            FormulaCopyDimensionsTargetDimensionSetting setting = new()
            {
                TargetDimensionId = targetDimension.Id,
                CopyParameters = dimensionSelectionItems.Any(x => x.DimensionSelectionItemName == BestmixCopyDimensionSelectionItem.Parameters.Name && x.IsSelected.GetValueOrDefault()),
                CopyCompositionConstraints = dimensionSelectionItems.Any(x => x.DimensionSelectionItemName == BestmixCopyDimensionSelectionItem.CompositionConstraints.Name && x.IsSelected.GetValueOrDefault()),
                CopyCompositionValues = dimensionSelectionItems.Any(x => x.DimensionSelectionItemName == BestmixCopyDimensionSelectionItem.CompositionValues.Name && x.IsSelected.GetValueOrDefault()),
                CopyAnalysisConstraints = dimensionSelectionItems.Any(x => x.DimensionSelectionItemName == BestmixCopyDimensionSelectionItem.AnalysisConstraints.Name && x.IsSelected.GetValueOrDefault()),
                CopyAnalysisValues = dimensionSelectionItems.Any(x => x.DimensionSelectionItemName == BestmixCopyDimensionSelectionItem.AnalysisValues.Name && x.IsSelected.GetValueOrDefault()),
            };

            // ensure only compatible selection options are automatically copied from the source dimension to the target dimension and add a warning when settings have been changed, because changes are not saved into the source dimension
            if (sourceDimension != null)
            {
                // Set by any of the three checks below, so at most one warning is added even when
                // several options are turned off.
                bool showWarning = false;

                // A selected option is turned off when source and target disagree on using
                // dimension-specific data, in either direction. Composition values and analysis
                // values have no such check and stay as selected.
                if (setting.CopyParameters && sourceDimension.UseDimensionParameters != targetDimension.UseDimensionParameters)
                {
                    setting.CopyParameters = false;
                    showWarning = true;
                }

                if (setting.CopyCompositionConstraints && sourceDimension.UseDimensionCompositionConstraints != targetDimension.UseDimensionCompositionConstraints)
                {
                    setting.CopyCompositionConstraints = false;
                    showWarning = true;
                }

                if (setting.CopyAnalysisConstraints && sourceDimension.UseDimensionAnalysisConstraints != targetDimension.UseDimensionAnalysisConstraints)
                {
                    setting.CopyAnalysisConstraints = false;
                    showWarning = true;
                }

                if (showWarning)
                {
                    setting.Warnings.Add(BestmixToken.UiLabel_CopyToDimension_DimensionSettingsIncompatible.Name);
                }
            }

            return setting;
        }).ToList();
    }

    /// <summary>
    /// Copies dimension data from a source recipe dimension to a target recipe dimension
    /// </summary>
    /// <param name="sourceData">Dimension data from the source dimension</param>
    /// <param name="targetRecipeDimension">Target recipe dimension</param>
    /// <param name="dimension">Target dimension</param>
    /// <param name="targetDimensionSetting">Target dimension settings defining what is copied</param>
    /// <param name="reasonForChange">Reason for change</param>
    public static void Copy(CopyDimensionSourceData sourceData, RecipeDimension targetRecipeDimension, Dimension dimension, FormulaCopyDimensionsTargetDimensionSetting targetDimensionSetting, string reasonForChange)
    {
        // Order matters: the three clears mutate sourceData in place before CopyToTarget assigns
        // its lists to the target, so the target receives the cleared objects. Because the lists
        // are assigned rather than rebuilt, the same sourceData instance passed for several
        // targets shares those objects, and the clears must run before the copy or the target
        // would inherit stale reference values.
        ClearReferenceData(sourceData);
        ClearPreviousSolutionData(sourceData);
        ClearFrameworkData(sourceData);

        CopyToTarget(sourceData, targetRecipeDimension, targetDimensionSetting, dimension, reasonForChange);
    }

    /// <summary>
    /// Copies dimension data from source data to a target recipe dimension
    /// </summary>
    /// <param name="sourceData">Dimension data from the source dimension</param>
    /// <param name="targetRecipeDimension">Target recipe dimension</param>
    /// <param name="targetDimensionSetting">Target dimension settings defining what is copied</param>
    /// <param name="dimension">Target dimension</param>
    /// <param name="reasonForChange">Reason for change</param>
    private static void CopyToTarget(CopyDimensionSourceData sourceData, RecipeDimension targetRecipeDimension, FormulaCopyDimensionsTargetDimensionSetting targetDimensionSetting, Dimension dimension, string reasonForChange)
    {
        // parameters
        if (targetDimensionSetting.CopyParameters && dimension.UseDimensionParameters)
        {
            // The list is assigned by reference, so the target and sourceData then hold the same
            // parameter value objects; later edits through either are seen by both.
            targetRecipeDimension.ParameterValues = sourceData.ParameterValues;
        }

        // composition constraints only
        if (targetDimensionSetting.CopyCompositionConstraints && dimension.UseDimensionCompositionConstraints)
        {
            targetRecipeDimension.MaterialConstraints = sourceData.MaterialConstraints;
            targetRecipeDimension.MainMaterialConstraints = sourceData.MainMaterialConstraints;
            targetRecipeDimension.UsedMainMaterialConstraints = sourceData.UsedMainMaterialConstraints;
            targetRecipeDimension.ConsolidatedMaterialConstraints = sourceData.ConsolidatedMaterialConstraints;
            targetRecipeDimension.ExternalMaterialConstraints = sourceData.ExternalMaterialConstraints;
            targetRecipeDimension.InternalMaterialConstraints = sourceData.InternalMaterialConstraints;
            targetRecipeDimension.FloaterId = sourceData.FloaterId;
            targetRecipeDimension.FloaterTypeName = sourceData.FloaterTypeName;
            targetRecipeDimension.FloaterIsConcentrate = sourceData.FloaterIsConcentrate;
            targetRecipeDimension.IngredientOverlays = sourceData.IngredientOverlays;
            targetRecipeDimension.SwingUseConstraints = sourceData.SwingUseConstraints;
            // SwingDeviations is created only when missing, so an existing target object is kept
            // and only the material parts are replaced, leaving its NutrientDeviations untouched
            // unless the analysis constraints block also runs.
            targetRecipeDimension.SwingDeviations ??= new SwingDeviations();
            // A null source SwingDeviations sets both material deviation lists on the target to
            // null rather than leaving the old values.
            targetRecipeDimension.SwingDeviations.MaterialDeviations = sourceData.SwingDeviations?.MaterialDeviations;
            targetRecipeDimension.SwingDeviations.ExternalMaterialDeviations = sourceData.SwingDeviations?.ExternalMaterialDeviations;
            targetRecipeDimension.RecipeDeclarationSettings = sourceData.RecipeDeclarationSettings;
            targetRecipeDimension.ListIngredientsSettings = sourceData.ListIngredientsSettings;
        }

        // composition values only
        if (targetDimensionSetting.CopyCompositionValues)
        {
            // Composition values are copied without checking any dimension flag, unlike parameters
            // and constraints; only the setting decides.
            targetRecipeDimension.Composition = sourceData.Composition;
            targetRecipeDimension.CompositionRemark = sourceData.CompositionRemark;
            targetRecipeDimension.EvaporationFactor = sourceData.EvaporationFactor;
        }

        // analysis constraints only
        if (targetDimensionSetting.CopyAnalysisConstraints && dimension.UseDimensionAnalysisConstraints)
        {
            targetRecipeDimension.NutrientConstraints = sourceData.NutrientConstraints;
            targetRecipeDimension.CalculatedMinMaxConcentrateRatioConstraints = sourceData.CalculatedMinMaxConcentrateRatioConstraints;
            targetRecipeDimension.CalculatedMinMaxNutrientConstraints = sourceData.CalculatedMinMaxNutrientConstraints;
            targetRecipeDimension.ConcentrateRatioConstraints = sourceData.ConcentrateRatioConstraints;
            // Same null-guard as the composition block, because either block may be the first to
            // need SwingDeviations; only NutrientDeviations is overwritten here, so material
            // deviations set above survive.
            targetRecipeDimension.SwingDeviations ??= new SwingDeviations();
            targetRecipeDimension.SwingDeviations.NutrientDeviations = sourceData.SwingDeviations?.NutrientDeviations;
        }

        // analysis values only
        if (targetDimensionSetting.CopyAnalysisValues)
        {
            // As with composition values, analysis values depend only on the setting, not on a
            // dimension flag.
            targetRecipeDimension.Analysis = sourceData.Analysis;
            targetRecipeDimension.AnalysisRemark = sourceData.AnalysisRemark;
        }

        // Set on every call, even when every copy flag is false and nothing else changes.
        targetRecipeDimension.ReasonForChange = reasonForChange;

        // Always replaced with a fresh object, so on-top reference values from the target are
        // dropped regardless of which settings were chosen.
        targetRecipeDimension.ReferenceValuesOnTop = new FormulaReferenceValuesOnTop();
    }

    /// <summary>
    /// Clears reference data in a source dimension
    /// </summary>
    /// <param name="sourceData">Dimension data from the source dimension</param>
    private static void ClearReferenceData(CopyDimensionSourceData sourceData)
    {
        // clears all reference data in composition per ingredient
        sourceData.Composition?.ForEach(x =>
        {
            x.ReferenceAmountAbsoluteMain = null;
        });

        // clears all reference data in dry matter in composition per ingredient
        sourceData.Composition?.ForEach(x =>
        {
            x.ReferenceAmountAbsoluteDMMain = null;
        });

        // clears all reference data in composition per ingredient ref
        sourceData.Composition?.ForEach(x =>
        {
            x.ReferenceAmountAbsoluteRefMain = null;
        });

        // clears all reference data in percentages in composition per ingredient
        sourceData.Composition?.ForEach(x =>
        {
            x.ReferenceAmountPercentage = null;
        });

        // clears all reference data in dry matter in percentages in composition per ingredient
        sourceData.Composition?.ForEach(x =>
        {
            x.ReferenceAmountPercentageDM = null;
        });

        // clears all reference data in relative in composition per ingredient
        sourceData.Composition?.ForEach(x =>
        {
            x.ReferenceAmountPercentageRef = null;
        });

        // clears all reference data in (main)material in composition per ingredient
        sourceData.Composition?.ForEach(x =>
        {
            x.ReferenceIngoingWeightSubRecipe = null;
        });

        // clears all reference data in (main)material in composition per ingredient
        sourceData.Composition?.ForEach(x =>
        {
            x.ReferenceIngoingWeightConcentrate = null;
        });

        // clears all reference data in (main)material from parent in composition per ingredient
        sourceData.Composition?.ForEach(x =>
        {
            x.ReferencePercentConcentrate = null;
        });

        // clears all reference data in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.ReferenceValueOnDryMatter = null;
        });

        // clears all reference data in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.ReferenceValueOnReferenceNutrient = null;
        });

        // clears all reference data in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.ReferenceValueOnVolume = null;
        });

        // clears all reference data in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.ReferenceValueOnProduct = null;
        });

        // clears all reference data in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.ReferenceValueInConcentrate = null;
        });

        // clears all reference data in absolute in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.ReferenceValueAbsolute = null;
        });

        // clears all reference data on top in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.ReferenceSupplyValueAbsolute = null;
        });

        // clears all reference data on top in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.ReferenceSupplyValueOnDryMatter = null;
        });

        // clears all reference data on top in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.ReferenceSupplyValueInConcentrate = null;
        });

        // clears all reference data on top in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.ReferenceSupplyValueOnProduct = null;
        });

        // clears all reference data on top in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.ReferenceSupplyValueOnReferenceNutrient = null;
        });

        // clears all reference data on top in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.ReferenceSupplyValueOnVolume = null;
        });

        // clears all reference data on top in nutrient constraint per nutrient
        sourceData.NutrientConstraints?.ForEach(x =>
        {
            x.ReferenceSupply = null;
        });

        // clears all reference data on top in concentrate ratio per nutrient
        sourceData.ConcentrateRatioConstraints?.ForEach(x =>
        {
            x.ReferenceValue = null;
        });

        // clears all reference data in parameter value per parameter
        sourceData.ParameterValues?.ForEach(x =>
        {
            x.PersistedReferenceValue = null;
        });
    }

    /// <summary>
    /// Clears previous solution data in a source dimension
    /// </summary>
    /// <param name="sourceData">Dimension data from the source dimension</param>
    private static void ClearPreviousSolutionData(CopyDimensionSourceData sourceData)
    {
        // clears all previous solution data in composition per ingredient
        sourceData.Composition?.ForEach(x =>
        {
            x.PreviousSolutionAmountAbsolute = null;
        });

        // clears all previous solution data in composition per ingredient
        sourceData.Composition?.ForEach(x =>
        {
            x.PreviousSolutionAmountAbsoluteMain = null;
        });

        // clears all previous solution data in dry matter in composition per ingredient
        sourceData.Composition?.ForEach(x =>
        {
            x.PreviousSolutionAmountAbsoluteDMMain = null;
        });

        // clears all previous solution data in composition per ingredient ref
        sourceData.Composition?.ForEach(x =>
        {
            x.PreviousSolutionAmountAbsoluteRefMain = null;
        });

        // clears all previous solution data in percentages in composition per ingredient
        sourceData.Composition?.ForEach(x =>
        {
            x.PreviousSolutionAmountPercentage = null;
        });

        // clears all previous solution data in dry matter in percentages in composition per ingredient
        sourceData.Composition?.ForEach(x =>
        {
            x.PreviousSolutionAmountPercentageDM = null;
        });

        // clears all previous solution data in relative in composition per ingredient
        sourceData.Composition?.ForEach(x =>
        {
            x.PreviousSolutionAmountPercentageRef = null;
        });

        // clears all previous solution data in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.PreviousSolutionValueOnDryMatter = null;
        });

        // clears all previous solution data in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.PreviousSolutionValueOnReferenceNutrient = null;
        });

        // clears all previous solution data in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.PreviousSolutionValueOnVolume = null;
        });

        // clears all previous solution data in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.PreviousSolutionValueOnProduct = null;
        });

        // clears all previous solution data in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.PreviousSolutionValueInConcentrate = null;
        });

        // clears all previous solution data in absolute in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.PreviousSolutionValueAbsolute = null;
        });

        // clears all previous solution data on top in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.PreviousSolutionSupplyValueAbsolute = null;
        });

        // clears all previous solution data on top in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.PreviousSolutionSupplyValueOnDryMatter = null;
        });

        // clears all previous solution data on top in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.PreviousSolutionSupplyValueInConcentrate = null;
        });

        // clears all previous solution data on top in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.PreviousSolutionSupplyValueOnProduct = null;
        });

        // clears all previous solution data on top in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.PreviousSolutionSupplyValueOnReferenceNutrient = null;
        });

        // clears all previous solution data on top in nutrient value per nutrient
        sourceData.Analysis?.ForEach(x =>
        {
            x.PreviousSolutionSupplyValueOnVolume = null;
        });

        // clears all previous solution data on top in nutrient constraint per nutrient
        sourceData.NutrientConstraints?.ForEach(x =>
        {
            x.PreviousSolutionSupply = null;
        });

        // clears all previous solution data on top in concentrate ratio per nutrient
        sourceData.ConcentrateRatioConstraints?.ForEach(x =>
        {
            x.PreviousSolutionValue = null;
        });
    }

    /// <summary>
    /// Clears framework data in a source dimension
    /// </summary>
    /// <param name="sourceData">Source data definition</param>
    private static void ClearFrameworkData(CopyDimensionSourceData sourceData)
    {
        // clears framework data in parameter value objects
        sourceData.ParameterValues?.ForEach(x =>
        {
            x.PushPullCommandId = null;
            x.IsFrameworkValueOverwritten = false;
        });

        // clears framework data in material constraints objects
        sourceData.MaterialConstraints?.ForEach(x =>
        {
            x.LimitsCommandId = null;
            x.IsLimitsFrameworkValueOverwritten = false;
            x.MinMaxCommandId = null;
            x.IsMinMaxFrameworkValueOverwritten = false;
        });

        // clears framework data in consolidated material constraints objects
        sourceData.ConsolidatedMaterialConstraints?.ForEach(x =>
        {
            x.LimitsCommandId = null;
            x.IsLimitsFrameworkValueOverwritten = false;
            x.MinMaxCommandId = null;
            x.IsMinMaxFrameworkValueOverwritten = false;
        });

        // clears framework data in external material constraints objects
        sourceData.ExternalMaterialConstraints?.ForEach(x =>
        {
            x.LimitsCommandId = null;
            x.IsLimitsFrameworkValueOverwritten = false;
            x.MinMaxCommandId = null;
            x.IsMinMaxFrameworkValueOverwritten = false;
        });

        // clears framework data in nutrient constraints objects
        sourceData.NutrientConstraints?.ForEach(x =>
        {
            x.LimitsCommandId = null;
            x.IsLimitsFrameworkValueOverwritten = false;
            x.MinMaxCommandId = null;
            x.IsMinMaxFrameworkValueOverwritten = false;
        });

        // clears framework data in internal material constraints objects
        sourceData.InternalMaterialConstraints?.ForEach(x =>
        {
            x.PushPullFrameworkId = 0;
        });
    }
}
