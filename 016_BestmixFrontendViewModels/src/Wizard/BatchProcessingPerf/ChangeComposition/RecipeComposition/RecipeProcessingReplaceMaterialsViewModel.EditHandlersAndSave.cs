/*
 * Handles edits made in the composition grids of a recipe replace-materials wizard page, decorates
 * the grid cells, and saves the result. Each edit handler casts the edited rows, passes the change
 * to _replaceCompositionHelper, and then copies the resulting values onto the row with the same
 * DomainKey in each of the three views (per recipe, per material, per recipe and material), so the
 * views agree. GetBatchProcessingRows fills those three collections, and the handlers and Save
 * rely on them. Save sends the reason text with the per-recipe rows only.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Recipe;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RecipeComposition;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.WindowsUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RecipeComposition;

public partial class RecipeProcessingReplaceMaterialsViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
{
    /// <summary>
    /// Applies a limit or min/max edit. It lets the push-pull helper decide whether to go on, has
    /// _replaceCompositionHelper write the constraint, and mirrors the returned visual limits,
    /// overwrite flags and Use onto all three views.
    /// </summary>
    private async Task OnMaterialConstraintChanged<TRow>(List<RowCellValue> listRowCellArg, string fieldName)
        where TRow : OverwritableObject, IRecipeChangeCompositionRow
    {
        // The restore mode comes from the edited field name and is passed on to the helper.
        FormulaPushPullRestoreMode pushPullRestoreMode = FormulaPushPullRestoreModeExtensions.DetermineRestoreMode(fieldName);

        // ToList copies each row's overwrite flags now, so the clearing helper sees them as they
        // were before anything is changed.
        List<(RowCellValue rowCell, IHasPushPullFrameworkVisualMinMaxLowerUpperLimit row, bool isLimitsOverwritten, bool isMinMaxOverwritten)> rowsWithState = listRowCellArg
            .Select(x =>
            {
                TRow row = (TRow)x.CurrentRow;
                return (
                    rowCell: x,
                    row: (IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)row,
                    isLimitsOverwritten: ((IHasPushPullFrameworkValue)row).IsLimitsFrameworkValueOverwritten,
                    isMinMaxOverwritten: ((IHasPushPullFrameworkValue)row).IsMinMaxFrameworkValueOverwritten);
            }).ToList();

        // When this returns false, the method stops before any constraint is written or any view
        // is touched.
        bool processUpdate = FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearing(
            this,
            fieldName,
            rowsWithState);

        if (!processUpdate)
            return;

        // The result is keyed by recipe domain key and material typed id, which is the pair each
        // edited row is looked up by below.
        Dictionary<(string recipeDomainKey, NorrorelTypedId materialTypedId), MaterialConstraint> materialConstraintsByRecipeIdMaterialId =
            await _replaceCompositionHelper.SetMaterialConstraintValue(fieldName, pushPullRestoreMode, listRowCellArg);

        // ------------------------------------------------------------------
        // Update Composition frontend values of the three data-tables 
        // ------------------------------------------------------------------
        Dictionary<string, BatchProcessingRecipeChangeCompositionPerRecipeRow> recipeByDatakey = ViewPerRecipeRows.ToDictionary(r => r.DomainKey);
        // ToDictionary throws on a duplicate DomainKey, so each view must hold unique keys.
        Dictionary<string, BatchProcessingRecipeChangeCompositionPerMaterialRow> materialByDataKey = ViewPerMaterialRows.ToDictionary(r => r.DomainKey);
        // All three dictionaries are searched with the edited row's own DomainKey, which assumes a
        // row keeps the same key in every view.
        Dictionary<string, BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow> recipeAndMaterialByRecipeAndMaterial = ViewPerRecipeAndMaterialRows.ToDictionary(r => r.DomainKey);

        // The edited row is also one of the rows reached through these lookups, so it is
        // overwritten from the helper's constraint as well.
        foreach (RowCellValue row in listRowCellArg)
        {
            TRow compositionRow = (TRow)row.CurrentRow;
            // Looked up by the same (recipe key, material id) pair the helper used to build the
            // dictionary.
            MaterialConstraint materialConstraint = materialConstraintsByRecipeIdMaterialId.GetValueOrDefault((compositionRow.Recipe.DomainKey, compositionRow.MaterialTypedId));

            // This local generic function lets one assignment block serve all three row types. It
            // captures this iteration's materialConstraint.
            void syncTarget<Ttarget>(Ttarget targetRow) where Ttarget : OverwritableObject, IRecipeChangeCompositionRow
            {
                ((IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)targetRow).VisualMinimum = materialConstraint.VisualMinimum;
                ((IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)targetRow).VisualMaximum = materialConstraint.VisualMaximum;
                ((IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)targetRow).VisualLowerLimit = materialConstraint.VisualLowerLimit;
                ((IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)targetRow).VisualUpperLimit = materialConstraint.VisualUpperLimit;
                ((IHasPushPullFrameworkValue)targetRow).IsLimitsFrameworkValueOverwritten = materialConstraint.IsLimitsFrameworkValueOverwritten;
                ((IHasPushPullFrameworkValue)targetRow).IsMinMaxFrameworkValueOverwritten = materialConstraint.IsMinMaxFrameworkValueOverwritten;
                targetRow.Use = materialConstraint.Use;
            }

            syncTarget(recipeByDatakey.GetValueForKey(compositionRow.DomainKey));
            syncTarget(materialByDataKey.GetValueForKey(compositionRow.DomainKey));
            syncTarget(recipeAndMaterialByRecipeAndMaterial.GetValueForKey(compositionRow.DomainKey));
        }
    }

    /// <summary>
    /// A quantity unit change goes through the general composition path as a one-row list, using
    /// QuantityUnitId as the field name.
    /// </summary>
    private async Task OnQuantityUnitChanged<TRow>(RowCellValue arg) where TRow : OverwritableObject, IRecipeChangeCompositionRow
    {
        await OnCompositionColumnChanged<TRow>(new List<RowCellValue> { arg }, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.QuantityUnitId));
    }

    /// <summary>
    /// All three collections are handed over, so the helper updates the counterpart rows itself
    /// instead of this class syncing them.
    /// </summary>
    private async Task OnCompositionColumnChanged<TRow>(List<RowCellValue> arg, string fieldName) where TRow : OverwritableObject, IRecipeChangeCompositionRow
    {
        await _replaceCompositionHelper.SetFormulaCompositionValue(
            fieldName,
            arg,
            rowsByType: (ViewPerMaterialRows, ViewPerRecipeAndMaterialRows, ViewPerRecipeRows));
    }

    /// <summary>
    /// Runs synchronously but returns a Task, so it can be passed as the per-row callback in
    /// OnConstraintTypeReplace. It records the type name against the row's formula and material,
    /// then shows it in every view.
    /// </summary>
    private Task OnConstraintTypeChanged<TRow>(TRow row, BestmixFormulaMaterialConstraintType constraintType) where TRow : OverwritableObject, IRecipeChangeCompositionRow
    {
        _replaceCompositionHelper.SetMaterialConstraintType(row.FormulaId, row.MaterialTypedId, constraintType.Name);

        void syncTarget<Ttarget>(Ttarget targetRow) where Ttarget : OverwritableObject, IRecipeChangeCompositionRow
        {
            // The translated type is copied from the row passed in, not recomputed, so every view
            // shows whatever translation that row carries.
            targetRow.ConstraintTypeName = constraintType.Name;
            ((IHasTranslatedConstraintType<BestmixFormulaMaterialConstraintType>)targetRow).TranslatedConstraintType = ((IHasTranslatedConstraintType<BestmixFormulaMaterialConstraintType>)row).TranslatedConstraintType;
        }

        // FirstOrDefault yields null when a view has no row with this key.
        syncTarget(ViewPerRecipeRows.FirstOrDefault(x => x.DomainKey == row.DomainKey));
        syncTarget(ViewPerMaterialRows.FirstOrDefault(x => x.DomainKey == row.DomainKey));
        syncTarget(ViewPerRecipeAndMaterialRows.FirstOrDefault(x => x.DomainKey == row.DomainKey));

        return Task.CompletedTask;
    }

    /// <summary>
    /// The grid's non-generic selection is cast to TRow. Cast throws InvalidCastException if any
    /// item is of another type.
    /// </summary>
    private async Task OnConstraintTypeReplace<TRow>(IList rows, NorrorelObservableCollection<TRow> selectedRows) where TRow : OverwritableObject, IRecipeChangeCompositionRow
    {
        List<TRow> selectedRowsForReplacement = rows.Cast<TRow>().ToList();

        // With nothing selected, the helper is not called.
        if (!selectedRowsForReplacement.Any())
        {
            return;
        }

        // OnConstraintTypeChanged is handed over as the callback that applies the new type to each
        // row.
        await ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.FormulaProcessingReplaceCompositionTypeHelper.ConstraintTypeReplace(selectedRowsForReplacement, selectedRows, this.OnConstraintTypeChanged<TRow>);
    }

    /// <summary>
    /// Returns an empty decoration unless the row has an Image, in which case that image becomes
    /// the cell's single icon.
    /// </summary>
    private static NorrorelGridCellDecoration CompositionCodeDecorator<TRow>(RowCellValue<TRow> compositionRow)
        where TRow : IHasImage
    {
        NorrorelGridCellDecoration gridCellDecoration = new NorrorelGridCellDecoration();

        TRow compositionRowCurrent = compositionRow.CurrentRow;

        if (compositionRowCurrent.Image != null)
        {
            gridCellDecoration.Icons.Add(new NorrorelGridIcon(compositionRowCurrent.Image));
        }

        return gridCellDecoration;
    }

    /// <summary>
    /// Collects the row's four visual limits, both overwrite flags and their command ids into a
    /// RestrictionsDecoratorArg for the shared restrictions decorator.
    /// </summary>
    private static NorrorelGridCellDecoration MaterialRestrictionsDecorator<TRow>(RowCellValue x, string fieldName, Dictionary<int, bool> hasPushPullDataByRecipeId)
        where TRow : OverwritableObject, IRecipeChangeCompositionRow
    {
        TRow row = (TRow)x.CurrentRow;

        double? visualMinimum = ((IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)row).VisualMinimum;
        double? visualMaximum = ((IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)row).VisualMaximum;
        double? visualLowerLimit = ((IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)row).VisualLowerLimit;
        double? visualUpperLimit = ((IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)row).VisualUpperLimit;

        bool isLimitsFrameworkValueOverwritten = ((IHasPushPullFrameworkValue)row).IsLimitsFrameworkValueOverwritten;
        int? limitsCommandId = ((IHasPushPullFrameworkValue)row).LimitsCommandId;

        bool isMinMaxFrameworkValueOverwritten = ((IHasPushPullFrameworkValue)row).IsMinMaxFrameworkValueOverwritten;
        int? minMaxCommandId = ((IHasPushPullFrameworkValue)row).MinMaxCommandId;

        // The indexer throws KeyNotFoundException if the row's FormulaId is missing from the
        // dictionary, so it must contain every formula shown.
        bool hasData = hasPushPullDataByRecipeId[row.FormulaId];

        return CommonGridCellDecorators.RestrictionsDecorator(
            new RestrictionsDecoratorArg(
                fieldName,
                visualMinimum,
                visualMaximum,
                visualLowerLimit,
                visualUpperLimit,
                null,
                row,
                isLimitsFrameworkValueOverwritten: isLimitsFrameworkValueOverwritten,
                limitsCommandId: limitsCommandId,
                isMinMaxFrameworkValueOverwritten: isMinMaxFrameworkValueOverwritten,
                minMaxCommandId: minMaxCommandId,
                hasPushPullData: hasData));
    }

    /// <summary>
    /// Same pattern as CompositionCodeDecorator, but uses the material row's ReplaceWithImage.
    /// </summary>
    private static NorrorelGridCellDecoration NavigationCompositionCodeDecorator(RowCellValue<BatchProcessingChangeCompositionMaterialRow> compositionRow)
    {
        NorrorelGridCellDecoration gridCellDecoration = new NorrorelGridCellDecoration();

        BatchProcessingChangeCompositionMaterialRow compositionRowCurrent = compositionRow.CurrentRow;

        if (compositionRowCurrent.ReplaceWithImage != null)
        {
            gridCellDecoration.Icons.Add(new NorrorelGridIcon(compositionRowCurrent.ReplaceWithImage));
        }

        return gridCellDecoration;
    }

    /// <summary>
    /// Loads rows for SelectedRecipes with the shared translation helpers and replaces all three
    /// collections, so any reference to an earlier collection no longer matches the views.
    /// </summary>
    private async Task GetBatchProcessingRows()
    {
        BatchProcessingRecipeChangeCompositionRows compositionRows = await _replaceCompositionHelper.GetRecipeCompositionRows(
            SelectedRecipes,
            _sharedState.FormulaTranslatedEnumHelper,
            _sharedState.FormulaTranslatedInPercentEnumHelper);

        this.ViewPerMaterialRows = compositionRows.ValuesByMaterialsRows;
        this.ViewPerRecipeRows = compositionRows.ValuesByRecipesRows;
        this.ViewPerRecipeAndMaterialRows = compositionRows.ValuesByRecipesAndMaterialsRows;
    }

    /// <summary>
    /// Quantity shows only if every selected recipe is an absolute recipe and at least one row has
    /// IsQuantityCheckedInTemplate. For example, two absolute recipes with one flagged row give
    /// true, and any non-absolute recipe gives false. With no recipes selected, All is true, so the
    /// answer depends on the rows alone.
    /// </summary>
    private bool ShouldShowQuantity(IEnumerable<IRecipeChangeCompositionRow> rows)
    {
        if (SelectedRecipes.All(x => x.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name))
        {
            return rows.Any(x => x.IsQuantityCheckedInTemplate);
        }

        return false;
    }

    public async Task<bool> OnFinish()
    {
        // The reason dialog is shown only when both audit-trail settings are on. Otherwise
        // finishing goes ahead directly.
        if (_applicationSettings.RecipeAuditTrailAskReasonForChange && _applicationSettings.RecipeAuditTrailMaterialConstraints)
        {
            var commentViewModel = new ReasonForChangeViewModel(this.ReasonForChange);

            // The dialog view model is built on the existing ReasonForChange object. If the dialog
            // is not confirmed, the method returns false.
            if (!await this.DialogProvider.ShowDialog(commentViewModel, this))
            {
                return false;
            }
        }

        return true;
    }

    public async Task<bool> Save()
    {
        // Only the per-recipe rows are sent. The reason text is null when no ReasonForChange
        // object exists.
        return await _replaceCompositionHelper.SaveChanges(ReasonForChange?.ReasonForChange, ViewPerRecipeRows);
    }
}
