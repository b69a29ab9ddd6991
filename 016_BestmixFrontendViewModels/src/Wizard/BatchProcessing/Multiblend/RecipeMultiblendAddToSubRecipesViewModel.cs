/*
 * Drives the multiblend batch step that adds composition materials to sub-recipes, reusing the
 * base change-composition screen. ExecuteCalculateBatchProcessingRows fills BaseProcessingRows
 * from a shared function. The two set-value methods, for single cells or for one value across all
 * visible rows, send edits through SetValueBatchProcessing, which merges the returned rows back
 * into BaseProcessingRows by Id. Save deletes existing multiblend snapshots after the user
 * confirms, then hands BaseProcessingRows to the processing helper. The calculation must run
 * before editing or saving, because those steps read BaseProcessingRows and _sharedState, and
 * every shared function call gets _multiblendSharedState as its PassThroughObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Multiblend;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.Multiblend
{
    [UseViewFrom(typeof(MultiblendChangeCompositionProcessingViewModel))]
    public class RecipeMultiblendAddToSubRecipesViewModel : MultiblendChangeCompositionProcessingViewModel
    {
        /// <summary>
        /// Used only by Save, to remove existing snapshots before the add runs.
        /// </summary>
        private readonly Main.Multiblend.RecipeMultiblendEditViewModel _multiblendViewModel;
        /// <summary>
        /// Performs the final add-to-sub-recipes in Save, on the full BaseProcessingRows list.
        /// </summary>
        private readonly MultiblendBatchProcessingChangeCompositionHelper _processingHelper;

        /// <summary>
        /// Created once per view model and passed to every GetFrameworkConstraintDataForComposition
        /// call, so all cell edits on this screen share one cache instance.
        /// </summary>
        private readonly Business.Helpers.Formulas.PushPull.FormulaPushPullFrameworkCacheHelper
            _formulaPushPullFrameworkCacheHelper;

        /// <summary>
        /// Shared states, the user setting key and the column flags all go to the base; only the
        /// multiblend edit view model and processing helper are kept here. showTakeOverAmountColumn
        /// defaults to false.
        /// </summary>
        public RecipeMultiblendAddToSubRecipesViewModel(
            Main.Multiblend.RecipeMultiblendEditViewModel multiblendViewModel,
            MultiblendBatchProcessingChangeCompositionHelper processingHelper,
            RecipeChangeCompositionSharedState changeCompositionSharedState,
            RecipeMultiblendSharedState multiblendSharedState,
            NorrorelUserSettingKey processingUserSettingKey,
            bool showEditMaterialConstrainsColumns,
            bool showTakeOverAmountColumn = false) : base(changeCompositionSharedState, multiblendSharedState,
            processingUserSettingKey, showEditMaterialConstrainsColumns, showTakeOverAmountColumn)
        {
            _processingHelper = processingHelper;
            _multiblendViewModel = multiblendViewModel;
            // SharedBusinessServices is a base member, available here because the base constructor
            // has already run.
            _formulaPushPullFrameworkCacheHelper = new Business.Helpers.Formulas.PushPull.FormulaPushPullFrameworkCacheHelper(
                SharedBusinessServices);
        }

        /// <summary>
        /// Rebuilds BaseProcessingRows from scratch, so any earlier edits held in the old rows are
        /// dropped.
        /// </summary>
        public override async Task ExecuteCalculateBatchProcessingRows()
        {
            // The fallback applies only when the setting is null. An absolute default falls back
            // to the Absolute type and a percentual one to the Amount type.
            var absoluteConstraintType =
                UserSettingsService.Data.GetValueForKey(
                    UserSettingKey.UserSettingsRecipe_Absolute_DefaultConstraintTypeName.Name) ??
                BestmixFormulaMaterialConstraintType.Absolute.Name;

            var percentualConstraintType =
                UserSettingsService.Data.GetValueForKey(
                    UserSettingKey.UserSettingsRecipe_Percentual_DefaultConstraintTypeName.Name) ??
                BestmixFormulaMaterialConstraintType.Amount.Name;

            
            // When the recipe version style has been set we need to make sure that the correct version of a submaterial is chosen
            List<(NorrorelTypedId FormulaMaterialTypedId, Guid MasterRecipeGuid)> materialRecipeMasterGuids = null;

            // Without recipe versions the list stays null and the argument receives null. With
            // them, two recipe rows and one plain material give two (id, master guid) pairs.
            if (_applicationSettings.UseRecipeVersions)
            {
                // Recipe rows must carry a FormulaMasterGuid, since .Value throws
                // InvalidOperationException on a null one.
                materialRecipeMasterGuids = _sharedState.CompositionRows.Where(x =>
                        x.MaterialTypeName == BestmixDomainType.Recipe.Name)
                    .Select(x => (x.MaterialTypedId, x.FormulaMasterGuid.Value))
                    .ToList();
            }

            // materialTypedIds takes every composition row, whatever its type, while
            // recipeTypedIdsWithFormulaMasterGuid covers recipe rows only.
            var functionArgs = new CalculateBatchProcessingChangeCompositionPerRecipeRowArg(
                objectIndex: ConfigurationObjectIndex.Main,
                materialTypedIds: _sharedState.CompositionRows
                    .Select(x => x.MaterialTypedId).ToList(),
                useConstraintsOfIngredientId: _sharedState.UseConstraintsOfIngredientId,
                defaultAbsoluteConstraintTypeName: absoluteConstraintType,
                defaultPercentualConstraintTypeName: percentualConstraintType,
                translatedEnumKey: _sharedState.FormulaTranslatedEnumHelper?.Token,
                recipeTypedIdsWithFormulaMasterGuid: materialRecipeMasterGuids)
            {
                PassThroughObject = _multiblendSharedState
            };

            var functionResult = await ExecuteSharedFunction(SharedFunction
                .RecipeMultiblendBatchProcessingCalculateCompositionPerRecipeRows, _sharedState.Configuration, functionArgs);

            // The whole list is replaced, so later merges in SetValueBatchProcessing match against
            // these row Ids.
            BaseProcessingRows =
                functionResult.Result.Json.FromJson<List<BatchProcessingChangeCompositionPerRecipeRow>>();
            // Every freshly loaded row gets SetSnapshot(false) before any edit touches it.
            BaseProcessingRows.ForEach(x => { x.SetSnapshot(false); });
        }

        /// <summary>
        /// Builds the material navigation grid once and returns the same instance on later calls.
        /// Selecting a material narrows the processing rows through MaterialFilter.
        /// </summary>
        public override INorrorelGridContext CreateMaterialNavigationGridContext()
        {
            // Keeps Materials if it was already set and only falls back to the composition rows
            // when it is null.
            Materials ??= _sharedState.CompositionRows;

            // Settings below are applied only on first creation; later calls skip this block.
            if (MaterialNavigationContext == null)
            {
                MaterialNavigationContext = new NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>();
                MaterialNavigationContext.AddFieldLabel(
                        BestmixToken.UiLabel_Materials, x => x.Material.DisplayValue)
                    .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(ChangeCompositionBatchProcessingHelper.CompositionCodeDecorator)
                    .WithWidthInStars();

                MaterialNavigationContext.ShowGridLines = false;
                MaterialNavigationContext.ShowIndicator = false;
                MaterialNavigationContext.ShowAutoFilterRow = false;
                MaterialNavigationContext.AlternateRowColor = NorrorelColor.None;
                MaterialNavigationContext.IsMultiSelect = false;
                MaterialNavigationContext.ShowFooter = false;
                MaterialNavigationContext.ShowTotalOnFooter = false;
                // The lambda reads Materials each time items are requested, so reassigning
                // Materials later changes what the grid shows without rebuilding it.
                MaterialNavigationContext.DynamicItems = () => Materials;
                MaterialNavigationContext.SelectedItemChanged =
                    async (BatchProcessingChangeCompositionMaterialRow material) =>
                    {
                        // Clearing the selection removes the filter, so all processing rows show
                        // again.
                        if (material == null)
                        {
                            MaterialFilter = null;
                            return;
                        }

                        // The id and type-name filters are joined with And, so a row with the same
                        // MaterialId but a different MaterialTypeName is excluded.
                        var materialFilter = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(
                            x => x.MaterialId, material.MaterialId);
                        var materialTypeNameFilter = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>
                            (x => x.MaterialTypeName, material.MaterialTypeName);

                        MaterialFilter = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(
                            NorrorelBooleanOperator.And,
                            materialFilter,
                            materialTypeNameFilter);

                        // Awaiting a completed task does nothing; the handler effectively finishes
                        // synchronously.
                        await Task.CompletedTask;
                    };
            }

            return MaterialNavigationContext;
        }

        /// <summary>
        /// Handles edits to individual constraint cells. It derives the push/pull restore mode from
        /// the field name, lets the clearing helpers stop or adjust the edit, collects framework
        /// constraint data per row, then sends the changes and refreshes the dependent row sets.
        /// </summary>
        public override async Task SetFormulaMaterialValueTask(string fieldName, List<RowCellValue> listRowCellArg)
        {
            // Set before any early return, so the flag is true even when the clearing handler
            // stops the update.
            ConstraintChanged = true;
            
            // Shared by both passes below; a mode outside the three handled in the switch throws
            // inside the first pass.
            var pushPullRestoreMode = fieldName.DetermineRestoreMode();

            var pushPullData = listRowCellArg
                .Select(x =>
                {
                    // Every CurrentRow must be a BatchProcessingChangeCompositionMaterialRow, or
                    // the cast throws InvalidCastException.
                    IHasPushPullFrameworkVisualMinMaxLowerUpperLimit material =
                        ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow)
                        .MaterialConstraint;

                    // RestoreLimits checks the limits override flag and RestoreMinMax the min/max flag; AdditionalMaterial
                    // never counts as overruled. Any other mode throws.
                    var currentFrameworkValueOverruled = pushPullRestoreMode switch


                        {
                            FormulaPushPullRestoreMode.RestoreLimits =>
                                ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow)
                                .MaterialConstraint.IsLimitsFrameworkValueOverwritten,
                            FormulaPushPullRestoreMode.RestoreMinMax =>
                                ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow)
                                .MaterialConstraint.IsMinMaxFrameworkValueOverwritten,
                            FormulaPushPullRestoreMode.AdditionalMaterial => false,
                            _ => throw new ArgumentOutOfRangeException(
                                "This FormulaPushPullRestoreMode is not supported is this context"),
                        };

                    // Each tuple carries the edited cell, its constraint, whether the framework
                    // value was already overruled, and whether an override applies now.
                    var overwriteFrameworkValue =
                        FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(
                            ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow)
                            .MaterialConstraint, true, pushPullRestoreMode);

                    return (x, material, currentFrameworkValueOverruled, overwriteFrameworkValue);
                }).ToList();

            // A false result ends the edit with no shared function call and no row refresh.
            if (!FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearing(this, fieldName, pushPullData))
                return;

            MaterialConstraintProductionParamsHelper.HandleBatchProcessingFieldClearing(fieldName, listRowCellArg);

            var recipeMaterials = new List<RecipeMaterialWithFrameworkValueOverwritten>();

            foreach (var row in listRowCellArg)
            {
                var subRecipeMaterial = (BatchProcessingChangeCompositionMaterialRow)row.CurrentRow;
                // The recipe owning the sub-recipe material is loaded through the domain object
                // cache for each edited row, one await per row.
                var materialRecipe = await SharedBusinessServices.DomainObjectCache.Cache<Recipe>(subRecipeMaterial.RecipeId, true);

                var overwriteFrameworkValue =
                    FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(
                        subRecipeMaterial.MaterialConstraint, true, pushPullRestoreMode);
                
                // The override flag is computed again here, the same way as in the first pass, and
                // drives how the framework constraint data is built for this cell value.
                var (newMaterialConstraint, frameworkValuesExists) =
                    await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForComposition(
                        materialRecipe, subRecipeMaterial.MaterialConstraint, _formulaPushPullFrameworkCacheHelper,
                        overwriteFrameworkValue, row.CellValue, pushPullRestoreMode);

                // The edited value travels per material as a nullable double together with the new
                // constraint.
                recipeMaterials.Add(new RecipeMaterialWithFrameworkValueOverwritten(
                    subRecipeMaterial.MaterialTypedId,
                    subRecipeMaterial.RecipeId,
                    frameworkValuesExists,
                    (double?)row.CellValue,
                    newMaterialConstraint, null, null));
            }

            // Keeps only base rows whose (RecipeId, MaterialTypedId) pair was edited. Edits to
            // (R1, M1) and (R2, M1) keep those two rows and leave out (R1, M2).
            var visibleRows = BaseProcessingRows
                .Where(x => recipeMaterials.Select(y => (y.RecipeId, y.MaterialTypedId))
                    .Contains((x.RecipeId, x.MaterialTypedId))).ToList();

            // The single value argument is null here because each material carries its own value
            // in recipeMaterials.
            var functionArgs = new RecipeMultiblendBatchProcessingSetCompositionValueChangeCompositionArg(recipeMaterials,
                fieldName, null, translatedEnumKey: _sharedState.FormulaTranslatedEnumHelper?.Token,
                batchProcessingRows: visibleRows);

            await SetValueBatchProcessing(functionArgs);

            // Both update calls get two lists built from the same listRowCellArg, so they stay
            // aligned by index.
            UpdateMaterialProcessingRows(
                listRowCellArg.Select(x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).MaterialTypedId).ToList(),
                listRowCellArg.Select(x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).RecipeId).ToList(), fieldName);

            UpdateRecipeAndMaterialProcessingRows(
                listRowCellArg.Select(x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).MaterialTypedId).ToList(),
                listRowCellArg.Select(x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).RecipeId).ToList(), fieldName);
        }

        /// <summary>
        /// Copies the selected cell's current value to every visible row. It expects both a
        /// selected row and a selected column, and does nothing when the column is not editable.
        /// </summary>
        public override async Task SetAllFormulaMaterialValues(bool recipeProcessingContext)
        {
            var selectedMaterial = (BatchProcessingChangeCompositionMaterialRow)ProcessingGridContext.SelectedItem;
            var columnProkey = ProcessingGridContext.SelectedColumn.Key;

            if (EditableGridColumnKeys.Contains(columnProkey))
            {
                object columnProKeyValue = null;

                string fieldName;

                // Maps the grid column key to the Visual* constraint field name and reads the
                // value to copy from the selected row; Use keeps its own name. Any other key
                // throws.
                switch (columnProkey.Name)
                {
                    case "Max":
                        fieldName = "VisualMaximum";
                        columnProKeyValue = selectedMaterial.MaterialConstraint.VisualMaximum;
                        break;
                    case "Min":
                        fieldName = "VisualMinimum";
                        columnProKeyValue = selectedMaterial.MaterialConstraint.VisualMinimum;
                        break;
                    case "UpperLimit":
                        fieldName = "VisualUpperLimit";
                        columnProKeyValue = selectedMaterial.MaterialConstraint.VisualUpperLimit;
                        break;
                    case "LowerLimit":
                        fieldName = "VisualLowerLimit";
                        columnProKeyValue = selectedMaterial.MaterialConstraint.VisualLowerLimit;
                        break;
                    case "ProductionMinimum":
                        fieldName = "VisualProductionMinimum";
                        columnProKeyValue = selectedMaterial.MaterialConstraint.VisualProductionMinimum;
                        break;
                    case "Capacity":
                        fieldName = "VisualCapacity";
                        columnProKeyValue = selectedMaterial.MaterialConstraint.VisualCapacity;
                        break;
                    case "StepValue":
                        fieldName = "VisualStepValue";
                        columnProKeyValue = selectedMaterial.MaterialConstraint.VisualStepValue;
                        break;
                    case "Use":
                        fieldName = "Use";
                        columnProKeyValue = selectedMaterial.MaterialConstraint.Use;
                        break;
                    default:
                        throw new Exception("Unsupported fieldName");
                }

                // Only rows the grid currently shows, after filtering, take part.
                var rows = ProcessingGridContext.VisibleItems().OfType<BatchProcessingChangeCompositionMaterialRow>()
                    .ToList();

                // With nothing visible, no shared function is called.
                if (rows.IsNullOrEmpty()) return;

                // In recipe context the update covers the recipes of the visible rows, once each;
                // otherwise it covers every visible row's recipe.
                var recipeIds =
                    recipeProcessingContext ? rows.Select(x => x.RecipeId).Distinct().ToList() :
                    rows.Select(x => x.RecipeId).ToList();

                // In recipe context recipeIds is distinct but materialTypedIds is not, so the two
                // lists need not have the same length.
                var materialTypedIds = recipeProcessingContext
                    ? rows.Select(x => x.MaterialTypedId).ToList()
                    : new List<NorrorelTypedId> { selectedMaterial.MaterialTypedId };

                var pushPullRestoreMode = fieldName.DetermineRestoreMode();

                var recipeMaterials = new List<RecipeMaterialWithFrameworkValueOverwritten>();

                // Every visible row is added once. The flag records whether a framework override
                // applies, and all value fields stay null because the value travels as
                // columnProKeyValue.
                foreach (var subRecipeMaterial in rows)
                {
                    if (FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(
                            subRecipeMaterial.MaterialConstraint, true, pushPullRestoreMode))
                    {
                        recipeMaterials.Add(new RecipeMaterialWithFrameworkValueOverwritten(
                            subRecipeMaterial.MaterialTypedId,
                            subRecipeMaterial.RecipeId,
                            true, null, null, null, null));
                    }
                    else
                    {
                        recipeMaterials.Add(new RecipeMaterialWithFrameworkValueOverwritten(
                            subRecipeMaterial.MaterialTypedId,
                            subRecipeMaterial.RecipeId,
                            false, null, null, null, null));
                    }
                }

                // Same (RecipeId, MaterialTypedId) matching as in SetFormulaMaterialValueTask.
                var visibleRows = BaseProcessingRows
                    .Where(x => recipeMaterials.Select(y => (y.RecipeId, y.MaterialTypedId))
                        .Contains((x.RecipeId, x.MaterialTypedId))).ToList();

                // Unlike the per-cell path, the single value here is applied to all listed
                // materials.
                var functionArgs = new RecipeMultiblendBatchProcessingSetCompositionValueChangeCompositionArg(recipeMaterials,
                    fieldName, columnProKeyValue,
                    translatedEnumKey: _sharedState.FormulaTranslatedEnumHelper?.Token,
                    batchProcessingRows: visibleRows);

                await SetValueBatchProcessing(functionArgs);

                UpdateMaterialProcessingRows(materialTypedIds, recipeIds, fieldName);

                UpdateRecipeAndMaterialProcessingRows(materialTypedIds, recipeIds, fieldName);
            }
        }

        /// <summary>
        /// Sends a set-value argument to the shared function and merges the rows it returns into
        /// BaseProcessingRows by Id.
        /// </summary>
        private async Task SetValueBatchProcessing(FunctionArgument args)
        {
            args.PassThroughObject = _multiblendSharedState;

            var apiResultChanges = await ExecuteSharedFunction(
                SharedFunction.RecipeMultiblendBatchProcessingSetCompositionValueChangeComposition,
                _sharedState.Configuration, args);

            // Only the rows the shared function reports as changed are returned and merged.
            var changedRows = apiResultChanges.Result.Json.FromJson<List<BatchProcessingChangeCompositionPerRecipeRow>>();

            // ToDictionary throws ArgumentException if two base rows share an Id.
            var currentRows = BaseProcessingRows.ToDictionary(x => x.Id);

            foreach (var changedRow in changedRows)
            {
                var currentRow = currentRows.GetValueForKey(changedRow.Id);

                // BaseProcessingRows itself is never reassigned; changes reach it only through
                // OverwriteFrom on its existing rows, and a changed row whose lookup gives null is
                // skipped.
                currentRow?.OverwriteFrom(changedRow, false);
            }
        }

        /// <summary>
        /// Returns false only when snapshots exist and the user does not confirm their deletion;
        /// otherwise it runs the add and returns true.
        /// </summary>
        public override async Task<bool> Save()
        {
            // Both using declarations are disposed when the method exits, after the add completes
            // or on the early false return.
            using var _ = WaitCursor.CreateWaitCursor();
            using var __ = new BusyIndicator(this);

            var continueWithProcessing = false;

            var hasSnapshots = _multiblendSharedState.Snapshots.SnapshotContexts.Any();

            if (hasSnapshots)
            {
                var dialogResult = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_AllPreviousSnapshotsWillBeDeleted,
                    BestmixToken.MsgBox_DeleteSnapshotsTitle);

                // Only an explicit true confirms; false or null both count as declining.
                if (dialogResult is true)
                {
                    await _multiblendViewModel.RemoveSnapshots();

                    continueWithProcessing = true;
                }
            }

            // Processing runs when there were no snapshots, or when the user confirmed deletion
            // and they were removed; declining the dialog skips the add and Save returns false.
            if (!hasSnapshots || hasSnapshots && continueWithProcessing is not false)
            {
                // All BaseProcessingRows are passed, not only the rows currently visible in the
                // grid.
                await _processingHelper.ExecuteAddToSubRecipes(BaseProcessingRows);
            }
            else
            {
                return false;
            }

            // Wrapping in Task.FromResult and awaiting it simply yields true.
            return await Task.FromResult(true);
        }
    }
}
