/*
 * Manages per-row state and constraint editing for the formula composition grid: switching a
 * material's floater flag, marking newly added materials, colouring rows, bulk-replacing
 * constraint types and deciding whether swing constraints apply. Floater changes clear competing
 * flags in local state, go to the server through an API function or a shared function, and then
 * refresh rows, sub-recipe flags, the row's "new" marker and the controller's change tracking. The
 * newly-added tracking list is shared by the apply and reset methods, so resetting stops later
 * applies from re-marking those materials. Row colours are rebuilt from scratch, with later rules
 * overriding earlier ones.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Caliburn.Micro;
using Newtonsoft.Json;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.SharedFunctions;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Business.SharedFunctionExecutors.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity,
    IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler
    where TFormula : Formula
{
    #region Events

    private async Task MoveMaterialsIfRowExists(CompositionRow row)
    {
        if (row == null)
        {
            return;
        }

        // Re-adds the row to its owning formula, placed after that same row. Concentrate rows go
        // to the first included sub-formula flagged as concentrate, and First throws if there is
        // none. Other rows go to the formula itself.
        await AddMaterialsToParentFormula([row], (row.IsConcentrate ? Formula.IncludedSubFormulas.First(x => x.IsConcentrate) : (Formula)Formula).GetTypedId(), null, DragDropTargetMode.AfterTargetRow, row.IsConcentrate, false, CompositionContext);
    }

    private async Task ChangeIsFloater(RowCellValue arg)
    {
        // The type pattern rejects both a null argument and a current row that is not a
        // CompositionRow.
        if (arg?.CurrentRow is not CompositionRow row)
        {
            return;
        }

        var parentTypedId = row.ParentFormulaTypedId;
        var materialTypedId = row.MaterialTypedId;
        var isConc = row.CompositionValue.IsConcentrate;

        // Update local state before server call
        var newIsFloaterValue = (bool)arg.CellValue;
        // Clears IsFloater on every other floater constraint in the parent formula or sub-formula,
        // so at most one non-enzyme floater stays flagged locally. An enzyme constraint is cleared
        // even when it is this row's own constraint. The row's own new value is not set here; it
        // comes back from the function call.
        Formula.GetSelfOrSubFormula(parentTypedId).MaterialConstraints.Where(c => c.IsFloater && (c.DomainKey != row.MaterialConstraint.DomainKey || c.IsEnzyme)).ForEach(c => c.IsFloater = false);

        // Call the server
        var functionArg = new FormulaSetFloaterArg(parentTypedId, newIsFloaterValue ? materialTypedId : null, isConc);

        // Formulas used in a project go through the API function. Otherwise the shared function's
        // JSON result is deserialized and handed to the edit view model, if one exists, so it can
        // apply the changes.
        if (_isUsedInProject)
        {
            await ExecuteFunction(ApiFunction.FormulaSetFloater, Formula, functionArg);
        }
        else
        {
            var result = (await ExecuteSharedFunction(SharedFunction.FormulaSetFloater, Formula, functionArg)).Result.Json.FromJson<ExecutedFormulaFunctionResult>();

            if (FormulaCompositionViewModel.FormulaEditViewModel != null)
            {
                await FormulaCompositionViewModel.FormulaEditViewModel.OnAfterExecutedFormulaFunction(result);
            }
        }

        // Every row is re-notified because clearing floaters can change several rows besides the
        // edited one.
        Composition.ForEach(x => x.Notify(false));
        SetSubRecipeIsChanged();

        // Clear "Nieuw" state when floater indicator changes
        ResetNewStateForNewlyAddedMaterial(row);

        Controller.SetMaterialHasChanges(materialTypedId);
    }

    private NorrorelUserSettingKey GetOrCreateUserTemplateKeyForFilter()
    {
        // TMR view takes priority over concentrate view. Inside the concentrate view, the
        // concentrate or base key is chosen by whether this control shows the concentrate part.
        // Any other view uses the general filter key.
        var key = IsTmrView
            ? UserSettingKey.Formula_Composition_MaterialsFilter_TMR
            : IsConcentrateView
            ? _isConcentrate
                ? UserSettingKey.Formula_Composition_MaterialsFilter_Conc
                : UserSettingKey.Formula_Composition_MaterialsFilter_Basis
            : UserSettingKey.Formula_Composition_MaterialsFilter;

        return Controller.GetOrCreateUserTemplateKey(key);
    }

    private string GetDefaultConstraintTypeName()
    {
        // Stays null when the formula has neither an absolute composition nor a percentual one, so
        // callers must handle null.
        string defaultConstraintTypeName = null;
        if (Formula.HasAbsoluteComposition)
        {
            if (_isConcentrate)
            {
                // A user setting overrides the default; only when the setting lookup returns null
                // does the built-in constraint type name apply.
                defaultConstraintTypeName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_DefaultConstraintTypeConcentrateName.Name)
                                            ?? BestmixFormulaMaterialConstraintType.AmountConcentrate.Name;
            }
            else
            {
                // Absolute recipes and rations read different setting keys, but both fall back to
                // the Absolute type.
                var key = Formula.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name
                    ? UserSettingKey.UserSettingsRecipe_Absolute_DefaultConstraintTypeName.Name
                    : UserSettingKey.UserSettingsRation_DefaultConstraintTypeName.Name;

                defaultConstraintTypeName
                    = UserSettingsService.Data.GetValueForKey(key) ?? BestmixFormulaMaterialConstraintType.Absolute.Name;
            }
        }
        else if (Formula.IsPercentual)
        {
            var key = Formula.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name
                ? UserSettingKey.UserSettingsRecipe_Percentual_DefaultConstraintTypeName.Name
                : UserSettingKey.UserSettingsRation_Percentual_DefaultConstraintTypeName.Name;

            defaultConstraintTypeName
                = UserSettingsService.Data.GetValueForKey(key) ?? BestmixFormulaMaterialConstraintType.Amount.Name;
        }

        return defaultConstraintTypeName;
    }

    #endregion Events

    #region Misc

    public void SetSubRecipeIsChanged()
    {
        foreach (var row in Composition)
        {
            // Each row is reassigned, so rows no longer listed are reset to false, and only
            // recipe-base rows can be flagged.
            row.SubRecipeIsChanged = row.IsRecipeBase && Formula.SubFormulaChanges.SubRecipesToNotifyUserAbout.Contains(row.MaterialTypedId);
        }
    }

    public void RefreshSubOptimalFormulas(HashSet<NorrorelTypedId> subOptimalFormulas)
    {
        // UnMark Sub Formula TypedId's With Solver Message SubOptimalFormula 
        Composition.Where(x => x.IsSubOptimal).ForEach(x => x.IsSubOptimal = false);

        if (subOptimalFormulas == null || !subOptimalFormulas.Any())
        {
            return;
        }

        Composition.Where(x => subOptimalFormulas.Contains(x.MaterialTypedId)).ForEach(
            row =>
            {
                row.IsSubOptimal = true;
                // Expanding the row's hierarchy ensures a nested sub-optimal row is visible in the
                // grid.
                CompositionContext.ExpandHierarchicalNodes(row.HierarchicalKey);
            }
        );
    }

    public void RefreshImages()
    {
        foreach (var row in Composition)
        {
            row.RefreshImage();
        }
    }

    #endregion Misc

    #region Newly Added Materials State

    /// <summary>
    /// Resets the "new materials" state by clearing all tracked material TypedIds.
    /// Call this when leaving views where the new state should no longer be displayed.
    /// </summary>
    public void ResetNewStateForNewlyAddedMaterials()
    {
        // Emptying the tracked ids stops a later apply call from marking these materials as new
        // again.
        _newlyAddedMaterialTypedIds.Clear();

        // Reset existing rows immediately
        Composition.ForEach(x =>
        {
            x.IsNewlyAdded = false;
            x.NewItemPosition = 0;
        });
    }

    /// <summary>
    /// Removes the "new" marker from a row when the user modifies any value in it.
    /// </summary>
    internal void ResetNewStateForNewlyAddedMaterial(CompositionRow row)
    {
        if (row == null)
        {
            return;
        }

        // remove it from the tracked "Newly Added" materials.
        _newlyAddedMaterialTypedIds.Remove(row.MaterialTypedId);

        row.IsNewlyAdded = false;
        row.NewItemPosition = 0;
    }

    /// <summary>
    /// Applies the "NEW" label and draft-style color to rows that match the newly added materials.
    /// </summary>
    private void ApplyNewStateForNewlyAddedMaterials(List<CompositionRow> composition, List<NorrorelTypedId> addedMaterialTypedIds)
    {
        if (addedMaterialTypedIds == null)
        {
            return;
        }
        
        // Appends rather than replaces, so materials added earlier keep their marker and position
        // numbering across several additions.
        _newlyAddedMaterialTypedIds.AddRange(addedMaterialTypedIds);

        // Positions are numbered from 1 in composition order over all tracked top-level rows, old
        // and new. For example, with A tracked earlier, B just added and the grid order B, X, A, B
        // gets 1 and A gets 2. Sub-level rows are never marked.
        var positionCounter = 1;
        composition.Where(x => x.IsTopLevel && _newlyAddedMaterialTypedIds.Contains(x.MaterialTypedId)).ForEach(x =>
        {
            x.IsNewlyAdded = true;
            x.NewItemPosition = positionCounter++;
        });
    }

    #endregion Newly Added Materials State

    #region Individual Items Level Color

    private void SetCompositionRowColors(IList<CompositionRow> selectedRows = null)
    {
        if (Composition == null)
        {
            return;
        }

        // Level highlighting needs all three: at least one nested row, the per-level colour option
        // enabled, and a selected-rows list passed in. Without a list, only the error and
        // product-only colours below apply.
        var anySubLevels = Composition.Any(c => c.DepthLevel > 0) && _applyItemsPerLevelColorRows & selectedRows != null;
        foreach (var row in Composition)
        {
            // Rows that already carry exactly the dark red / light red pair are left unchanged.
            // Any other row has its colours reset to null and rebuilt.
            if (row.RowColor != BestmixColor.GridCellColorDarkRed || row.AlternateRowColor != BestmixColor.GridCellColorLightRed)
            {
                row.RowColor = null;
                row.AlternateRowColor = null;

                if (anySubLevels && CompositionContext.SelectedItem != null)
                {
                    var parentHierarchicalKey = CompositionContext.SelectedItem.ParentHierarchicalKey;

                    // Apply level color rows.
                    if (row.ParentHierarchicalKey == parentHierarchicalKey && !selectedRows.Contains(row))
                    {
                        row.RowColor = _levelHighlightEvenRowColor;
                        row.AlternateRowColor = _levelHighlightAlternateRowColor;
                    }
                }

                // Show red on any conflicting constraints, by checking IdDataErrorInfo.Error exists.
                if (row.Error.IsNotNullOrEmpty())
                {
                    row.RowColor = BestmixColor.ConflictingConstraints;
                    row.AlternateRowColor = BestmixColor.ConflictingConstraints;
                }

                if (row.IsProductOnlyMaterial)
                {
                    row.RowColor = BestmixColor.ProductOnlyMaterial;
                    row.AlternateRowColor = BestmixColor.ProductOnlyMaterialAlternate;
                }
            }
        }
    }

    #endregion

    #region Formula Solver Model and Optimization Type

    /// <summary>
    /// Sets the formula solver model and optimization type. Needed to set Disabled/Readonly status for Constraints.
    /// </summary>
    public void SetSolverModelOptimizationType(OptimizationType solverModelOptimizationType)
    {
        // Stored only here; constraint cells read it later to decide whether they are disabled or
        // read-only.
        _solverModelOptimizationType = solverModelOptimizationType;
    }

    #endregion Formula Solver Model and Optimization Type

    #region Constraint Type Replace

    private async Task ConstraintTypeReplace(IList rows, NorrorelObservableCollection<CompositionRow> selectedRows)
    {
        if (rows != null && rows.Count > 0)
        {
            var typedRows = rows.Cast<CompositionRow>();
            // True only when something is selected and every selected row is nested; the dialog
            // then offers sub-level types and restricts replacements to nested rows.
            var onlySubLevelsSelected = selectedRows.Any() && selectedRows.All(x => x.IsNotTopLevel);

            // The old-value choices are built from all rows and the new-value choices from the
            // selected rows, each filtered by the row level.
            var oldValues2 = GetConstraintTypeReplaceValues(typedRows, onlySubLevelsSelected);
            var newValues = GetConstraintTypeReplaceValues(selectedRows, onlySubLevelsSelected);

            var viewModel = new ReplaceCompositionTypeDialogViewModel<BestmixFormulaMaterialConstraintType>(
                GridFieldKeys.FormulaCompositionGridFieldKey.Type.TranslateToken,
                async inputFields =>
                {
                    var newValue = inputFields.NewValue as BestmixFormulaMaterialConstraintType;

                    // For any selection mode other than selected rows, all rows are candidates
                    // except those already of the new type.
                    IEnumerable<CompositionRow> newRows = inputFields.NorrorelReplaceRowSelection != NorrorelReplaceRowSelection.SelectedRows
                        ? typedRows.Where(r => r.TranslatedConstraintType?.Name != newValue.Name)
                        : selectedRows;

                    // Rows with a read-only type and product-only rows are never changed, whatever
                    // the selection mode.
                    newRows = newRows.Where(x => !x.IsTypeReadOnly && !x.IsProductOnlyMaterial);

                    if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
                    {
                        var oldValue = inputFields.OldValue as BestmixFormulaMaterialConstraintType;
                        // The replace-with option narrows the candidates to rows whose current
                        // type matches the chosen old value.
                        newRows = newRows.Where(r => r.TranslatedConstraintType?.Name == oldValue.Name);
                    }

                    if (onlySubLevelsSelected)
                    {
                        newRows = newRows.Where(x => x.IsNotTopLevel);
                    }

                    // The query is materialized before the loop, so the awaited changes below
                    // cannot alter which rows it yields.
                    newRows = newRows.ToList();

                    foreach (var row in newRows)
                    {
                        // Rows are changed one at a time; each change finishes before the next one
                        // starts.
                        await ConstraintTypeChanged(row, newValue);
                    }
                },
                oldValues2,
                newValues,
                false,
                selectedRows.Count,
                !onlySubLevelsSelected);

            await DialogProvider.ShowDialog(viewModel);
        }
    }

    private List<BestmixFormulaMaterialConstraintType> GetConstraintTypeReplaceValues(IEnumerable<CompositionRow> rows, bool onlySubLevelsSelected = false)
    {
        var possibleConstraintTypes = new List<BestmixFormulaMaterialConstraintType>();
        var anyTopLevel = rows.Any(x => x.IsTopLevel);
        var anySubLevel = rows.Any(x => x.IsNotTopLevel);
        var translatedEnum = Bestmix.Domain.Helpers.FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintTypes(Controller.TranslatedEnumHelper.Token);

        var allPossibleConstraintTypes = translatedEnum.OrderBy(x => x.DisplaySequence);

        // Top-level rows decide the list unless only sub-levels were selected. The filter value of
        // the first matching row stands for all rows of that level. Empty input yields an empty
        // list.
        if (!onlySubLevelsSelected & anyTopLevel)
        {
            var topLevelRow = rows.FirstOrDefault(x => x.IsTopLevel);
            // Keeps the translated types whose filter characters contain the row's filter value,
            // in display-sequence order.
            possibleConstraintTypes = allPossibleConstraintTypes.Where(x => x.FilterCharacters.Contains(topLevelRow.PossibleConstraintTypesFilterValue)).ToList();
        }
        else if (anySubLevel)
        {
            var subLevelRow = rows.FirstOrDefault(x => x.IsNotTopLevel);
            possibleConstraintTypes = allPossibleConstraintTypes.Where(x => x.FilterCharacters.Contains(subLevelRow.PossibleConstraintTypesFilterValue)).ToList();
        }

        return possibleConstraintTypes;
    }

    #endregion Constraint Type Replace

    #region Swing Constraints

    private bool ShowSwingConstraints
    {
        get
        {
            // Never show for Ration
            if (Formula is Ration)
            {
                return false;
            }

            // If it is a Product, use the WorkingDataSet
            if (Formula is Product)
            {
                return WorkingDataSet.SwingEnabled();
            }

            // If it is opened from Multiblend, use the WorkingDataSet
            if (_isOpenedFromMultiblend)
            {
                return WorkingDataSet.SwingEnabled();
            }

            return _recipeSwingHelper is { CalculateSwingConstraintsEnabled: true };
        }
    }

    private void RecalculateSwingConstraints()
    {
        // Multiblend-opened formulas and formulas without a swing helper are skipped.
        if (_isOpenedFromMultiblend || _recipeSwingHelper == null)
        {
            return;
        }

        // Assumes the formula is a Recipe whenever a swing helper exists; the cast throws
        // otherwise.
        var recipe = (Recipe)Formula;
        _recipeSwingHelper.CalculateConstraints(recipe);
    }
    #endregion
}
