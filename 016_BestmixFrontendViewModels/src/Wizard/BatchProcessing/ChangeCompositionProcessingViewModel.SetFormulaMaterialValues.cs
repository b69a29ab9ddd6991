/*
 * Pushes edited material-constraint values from the change-composition batch grid into batch
 * processing, then reloads the affected grid rows. There are two entry paths.
 * SetAllFormulaMaterialValues copies the selected cell's value to every visible material row,
 * while SetFormulaMaterialValue writes a separate value for each edited cell after push-pull
 * framework checks. Both build a list of RecipeMaterialWithFrameworkValueOverwritten entries and
 * pass it to SetValueBatchProcessing. They then call UpdateMaterialProcessingRows and
 * UpdateRecipeAndMaterialProcessingRows with the same field name, and refresh results when
 * NeedRefreshResult is set. Both set ConstraintChanged before any of their early returns.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

public partial class ChangeCompositionProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingChangeCompositionPerRecipeRow>
{
    /// <summary>
    /// Swaps each row's ChangeCompositionResultName with its AlternateChangeCompositionResultName
    /// by tuple assignment, for the recipe, material and recipe-and-material rows alike, so calling
    /// it twice restores the original names.
    /// </summary>
    private static void ChangeResultName(BatchProcessingChangeCompositionPerRecipeRow recipeRow, BatchProcessingChangeCompositionPerMaterialRow materialRow, BatchProcessingChangeCompositionPerRecipeAndMaterialRow recipeAndMaterialRow)
    {
        (recipeRow.ChangeCompositionResultName, recipeRow.AlternateChangeCompositionResultName) = (recipeRow.AlternateChangeCompositionResultName, recipeRow.ChangeCompositionResultName);
        (materialRow.ChangeCompositionResultName, materialRow.AlternateChangeCompositionResultName) = (materialRow.AlternateChangeCompositionResultName, materialRow.ChangeCompositionResultName);
        (recipeAndMaterialRow.ChangeCompositionResultName, recipeAndMaterialRow.AlternateChangeCompositionResultName) = (recipeAndMaterialRow.AlternateChangeCompositionResultName, recipeAndMaterialRow.ChangeCompositionResultName);
    }

    /// <summary>
    /// Applies the value in the selected cell to every visible material row. The parameter only
    /// decides which ids drive the row refresh. For example, with recipeProcessingContext true, a
    /// selected row for recipe R1 and visible materials M1 and M2, recipeIds is [R1] and
    /// materialTypedIds is [M1, M2]. With false, recipeIds holds the recipe of each visible row and
    /// materialTypedIds holds only the selected material.
    /// </summary>
    private async Task SetAllFormulaMaterialValues(bool recipeProcessingContext)
    {
        var currentRow = (BatchProcessingChangeCompositionMaterialRow)ProcessingGridContext.SelectedItem;
        var currentColumnKey = ProcessingGridContext.SelectedColumn.Key;

        // Selections in non-editable columns do nothing, and _editableGridColumns must already be
        // set when this runs.
        if (_editableGridColumns!.Contains(currentColumnKey))
        {
            ConstraintChanged = true;
            object? cellValue = null;

            // Maps the grid column name to the visual field that is read and sent; Use keeps its
            // own name, and any other column throws after ConstraintChanged has already been set.
            string fieldName = currentColumnKey.Name switch
            {
                FormulaCompositionGridFieldKey.FieldNames.Max => FormulaCompositionGridFieldKey.FieldNames.VisualMaximum,
                FormulaCompositionGridFieldKey.FieldNames.Min => FormulaCompositionGridFieldKey.FieldNames.VisualMinimum,
                FormulaCompositionGridFieldKey.FieldNames.UpperLimit => FormulaCompositionGridFieldKey.FieldNames.VisualUpperLimit,
                FormulaCompositionGridFieldKey.FieldNames.LowerLimit => FormulaCompositionGridFieldKey.FieldNames.VisualLowerLimit,
                FormulaCompositionGridFieldKey.FieldNames.ProductionMinimum => FormulaCompositionGridFieldKey.FieldNames.VisualProductionMinimum,
                FormulaCompositionGridFieldKey.FieldNames.Capacity => FormulaCompositionGridFieldKey.FieldNames.VisualCapacity,
                FormulaCompositionGridFieldKey.FieldNames.StepValue => FormulaCompositionGridFieldKey.FieldNames.VisualStepValue,
                FormulaCompositionGridFieldKey.FieldNames.Use => FormulaCompositionGridFieldKey.FieldNames.Use,
                _ => throw new("Unsupported fieldName")

            };

            // Takes the value straight from the selected row's constraint, so the whole batch
            // receives whatever that one row currently holds; the cases cover every name the
            // mapping above can produce.
            switch (fieldName)
            {
                case FormulaCompositionGridFieldKey.FieldNames.VisualMaximum:
                    {
                        cellValue = currentRow.MaterialConstraint.VisualMaximum;
                        break;
                    }
                case FormulaCompositionGridFieldKey.FieldNames.VisualMinimum:
                    {
                        cellValue = currentRow.MaterialConstraint.VisualMinimum;
                        break;
                    }
                case FormulaCompositionGridFieldKey.FieldNames.VisualUpperLimit:
                    {
                        cellValue = currentRow.MaterialConstraint.VisualUpperLimit;
                        break;
                    }
                case FormulaCompositionGridFieldKey.FieldNames.VisualLowerLimit:
                    {
                        cellValue = currentRow.MaterialConstraint.VisualLowerLimit;
                        break;
                    }
                case FormulaCompositionGridFieldKey.FieldNames.VisualProductionMinimum:
                    {
                        cellValue = currentRow.MaterialConstraint.VisualProductionMinimum;
                        break;
                    }
                case FormulaCompositionGridFieldKey.FieldNames.VisualCapacity:
                    {
                        cellValue = currentRow.MaterialConstraint.VisualCapacity;
                        break;
                    }
                case FormulaCompositionGridFieldKey.FieldNames.VisualStepValue:
                    {
                        cellValue = currentRow.MaterialConstraint.VisualStepValue;
                        break;
                    }
                case FormulaCompositionGridFieldKey.FieldNames.Use:
                    {
                        cellValue = currentRow.MaterialConstraint.Use;
                        break;
                    }
            }

            // Alot of data might be changed, simpler to reload everything
            var materialListing = ProcessingGridContext.VisibleItems().OfType<BatchProcessingChangeCompositionMaterialRow>().ToList();

            // With no visible material rows nothing is written, though ConstraintChanged stays
            // true.
            if (materialListing.IsNullOrEmpty())
            {
                return;
            }

            // No Distinct is applied here, so a recipe shared by several visible rows appears once
            // per row.
            var recipeIds = !recipeProcessingContext
                        ? materialListing.Select(x => x.RecipeId).ToList()
                        : [currentRow.RecipeId];

            var materialTypedIds = !recipeProcessingContext
                        ? [currentRow.MaterialTypedId]
                        : materialListing.Select(x => x.MaterialTypedId).ToList();

            var pushPullRestoreMode = fieldName.DetermineRestoreMode();

            var recipeMaterials = new List<RecipeMaterialWithFrameworkValueOverwritten>();

            // Every visible row is sent regardless of context, and its overwritten flag is simply
            // whether the framework override applies for the restore mode derived from the field
            // name.
            foreach (var materialData in materialListing)
            {
                bool isOverwritten;

                if (FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(materialData.MaterialConstraint, true, pushPullRestoreMode))
                {
                    isOverwritten = true;
                }
                else
                {
                    isOverwritten = false;
                }

                recipeMaterials.Add(new(materialData.MaterialTypedId, materialData.RecipeId, isOverwritten));
            }

            // The single cellValue travels in the argument itself, unlike the per-cell path, which
            // passes null here.
            SetCompositionValueChangeCompositionBatchProcessingArg setValueArg =
                new(recipeMaterials, fieldName, cellValue, ChangeCompositionSharedState.FormulaTranslatedEnumHelper?.Token);

            await SetValueBatchProcessing(setValueArg);

            UpdateMaterialProcessingRows(materialTypedIds, recipeIds, fieldName);
            UpdateRecipeAndMaterialProcessingRows(materialTypedIds, recipeIds, fieldName);

            if (NeedRefreshResult)
            {
                RefreshResult(true);
            }
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Stores the running write in _setValueTask before awaiting it, so the field holds the latest
    /// pending write while it runs.
    /// </summary>
    private async Task SetFormulaMaterialValue(string fieldName, List<RowCellValue> listRowCellArg)
    {
        _setValueTask = SetFormulaMaterialValueTask(fieldName, listRowCellArg);
        await _setValueTask;
    }

    /// <summary>
    /// Writes one value per edited cell. It first gathers push-pull state for each row and lets
    /// HandlePushPullValueClearing veto the change. It then resolves each row's framework
    /// constraint data against its cached recipe before sending the whole batch.
    /// </summary>
    private async Task SetFormulaMaterialValueTask(string fieldName, List<RowCellValue> listRowCellArg)
    {
        ConstraintChanged = true;

        var pushPullRestoreMode = fieldName.DetermineRestoreMode();

        // ToList forces the projection here, so an unsupported restore mode throws before any
        // clearing, caching or writing happens.
        var rowData = listRowCellArg
            .Select(x =>
            {
                var currentRow = (BatchProcessingChangeCompositionMaterialRow)x.CurrentRow;

                IHasPushPullFrameworkVisualMinMaxLowerUpperLimit material = currentRow.MaterialConstraint;

                bool isOverwritten;

                // Only the Limit, MinMax and AdditionalMaterial modes are handled.
                // AdditionalMaterial is never treated as overwritten, and any other mode throws.
                switch (pushPullRestoreMode)
                {
                    case FormulaPushPullRestoreMode.Limit:
                        {
                            isOverwritten = currentRow.MaterialConstraint.IsLimitsFrameworkValueOverwritten;
                            break;
                        }
                    case FormulaPushPullRestoreMode.MinMax:
                        {
                            isOverwritten = currentRow.MaterialConstraint.IsMinMaxFrameworkValueOverwritten;
                            break;
                        }
                    case FormulaPushPullRestoreMode.AdditionalMaterial:
                    {
                        isOverwritten = false;
                        break;
                    }
                    default:
                        throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");
                }

                // isApplicable is kept apart from isOverwritten: the first tells whether the
                // override currently applies, the second carries the stored overwritten flag for
                // the mode.
                bool isApplicable = FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(
                    currentRow.MaterialConstraint, true, pushPullRestoreMode);

                return (x, material, isOverwritten, isApplicable);
            })
            .ToList();

        // A false result stops the edit before field clearing, the recipe lookup or any write.
        if (!FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearing(this, fieldName, rowData))
        {
            return;
        }

        MaterialConstraintProductionParamsHelper.HandleBatchProcessingFieldClearing(fieldName, listRowCellArg);

        // Distinct fetches each recipe once even when several edited cells share it.
        var recipeIds = listRowCellArg
            .Select(x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).RecipeId)
            .Distinct()
            .ToList();

        var cachedRecipeObjects = await SharedBusinessServices.DomainObjectCache.Cache<Recipe>(recipeIds, true);

        // Keyed by Id for per-row lookup; the indexer below throws if the cache returned no recipe
        // for a row's RecipeId.
        var recipeById = cachedRecipeObjects.ToDictionary(r => r.Id);

        var recipeMaterials = new List<RecipeMaterialWithFrameworkValueOverwritten>();

        foreach (var row in listRowCellArg)
        {
            var currentRow = (BatchProcessingChangeCompositionMaterialRow)row.CurrentRow;
            var recipe = recipeById[currentRow.RecipeId];

            bool isFwRelevant = FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(
                currentRow.MaterialConstraint, true, pushPullRestoreMode);

            // Derives the constraint to send and the wizard-row overwritten flag from the recipe,
            // the row's constraint, the cell value and the restore mode; the flag sent is this
            // returned one, not the flag gathered in rowData.
            var (materialConstraint, isWizardRowOverwritten) =
                await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForComposition(
                    recipe, currentRow.MaterialConstraint, _formulaPushPullFrameworkCacheHelper,
                    isFwRelevant, row.CellValue, pushPullRestoreMode);

            // The cell value is cast to double?, so null passes through while a boxed value of any
            // other type throws InvalidCastException.
            recipeMaterials.Add(new(currentRow.MaterialTypedId, currentRow.RecipeId, isWizardRowOverwritten, (double?)row.CellValue,
                materialConstraint));
        }

        // The shared value is null because each recipe material carries its own value.
        SetCompositionValueChangeCompositionBatchProcessingArg setValueArg = new(recipeMaterials, fieldName, null,
            ChangeCompositionSharedState.FormulaTranslatedEnumHelper?.Token);

        await SetValueBatchProcessing(setValueArg);

        // Alot of data might be changed, simpler to reload everything in the ui
        UpdateMaterialProcessingRows(listRowCellArg.Select(x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).MaterialTypedId).ToList(), listRowCellArg.Select(x =>
                ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).RecipeId).ToList(),
                fieldName);
        // Both id lists come from the same cells in the same order without Distinct, so the
        // material and recipe id at each position belong to one edited cell.
        UpdateRecipeAndMaterialProcessingRows(listRowCellArg.Select(x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).MaterialTypedId).ToList(), listRowCellArg.Select(x =>
                ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).RecipeId).ToList(),
                fieldName);

        // Results are refreshed only after both row updates, and only when NeedRefreshResult is
        // set.
        if (NeedRefreshResult)
        {
            RefreshResult(true);
        }
    }
}
