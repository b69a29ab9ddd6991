/*
 * Replaces, removes and drops materials in a formula's composition grid, and handles toggling a
 * row's concentrate flag. ReplaceMaterial and Remove both wait on
 * _semaphoreCompositionManipulation before changing the formula and release it in a finally block.
 * Each runs a shared function against Formula, passes the result to the edit view model, refreshes
 * analysis and swing constraints, and raises MaterialCompositionChanged. Replacement starts in
 * CopySubRecipe, whose copy dialog receives a callback and an AfterRecipeCopiedArg holding the
 * selected row. OnAfterCopyReplaceItem is such a callback: it swaps the original material for the
 * new copy and then refreshes the grid.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Dtos.Copy;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Business.SharedFunctionExecutors.Formulas;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel,
    IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>,
    INorrorelGridPasteContentHandler
    where TFormula : Domain.DomainObjects.Formulas.Formula
{
    /// <summary>
    /// Callback run after the copy dialog has created a new entity. It expects an
    /// AfterRecipeCopiedArg carrying the row to replace. The declaration dialog is shown before the
    /// swap, declarations are updated only if the swap succeeded, and the grid is refreshed in
    /// either case.
    /// </summary>
    private async Task OnAfterCopyReplaceItem(IDomainObject copiedEntity, IAfterEntityCopiedArg afterEntityCopiedArg)
    {
        var afterRecipeCopiedArg = afterEntityCopiedArg as AfterRecipeCopiedArg;
        CompositionRow originMaterialRow = afterRecipeCopiedArg.OriginalCompositionRow;
        var replaceDeclarationViewModelHelper = new ReplaceDeclarationViewModelHelper(this);
        replaceDeclarationViewModelHelper.ShowChooseDeclarationActionDialog(Formula, originMaterialRow,
            copiedEntity.GetTypedId(), Formula.GetTypedId());
        var replacedSucceeded = await ReplaceMaterial(originMaterialRow.ParentFormulaTypedId,
            originMaterialRow.MaterialTypedId, copiedEntity.GetTypedId(),
            originMaterialRow.IsConcentrate);

        if (replacedSucceeded)
        {
            replaceDeclarationViewModelHelper.UpdateDeclarationAfterReplaceMaterial(
                Formula, originMaterialRow.MaterialTypedId, copiedEntity.GetTypedId());
        }

        // Chooses the formula that owns the row. For a row of the top formula in the concentrate
        // view, that is the first included sub-formula flagged IsConcentrate. For any other row,
        // it is the sub-formula with the row's parent id.
        var relevantFormula = originMaterialRow.ParentFormulaTypedId == Formula.GetTypedId()
            ? _isConcentrate ? Formula.IncludedSubFormulas.First(x => ((Formula)x).IsConcentrate) : Formula
            : Formula.GetSubFormula(originMaterialRow.ParentFormulaTypedId);
        await UpdateGridAfterReplace(replacedSucceeded, originMaterialRow, (Formula)relevantFormula);
    }

    /// <summary>
    /// Offers a copy of the selected sub-recipe in a dialog that only allows copying to a new
    /// entity. The two permission checks test the General and Customer permission versions for
    /// creating recipes. They decide which customer-type copy options the dialog shows.
    /// </summary>
    private async Task CopySubRecipe(Func<IDomainObject, IAfterEntityCopiedArg, Task> afterCopyAction)
    {
        bool shouldShowCustomerTypeRecipeCopy =
            Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Recipe, EntityPermission.Create,
                specificVersionsToCheck: new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.General.Name });
        bool shouldShowCustomerTypeReplaceRecipeCopy =
            Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Recipe, EntityPermission.Create,
                specificVersionsToCheck: new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });

        CompositionRow selectedItem = CompositionContext.SelectedItem;
        var originalRecipe = Formula.GetSubFormula(CompositionContext.SelectedItem.MaterialTypedId);
        // A non-zero CloneFromId means the sub-recipe is a clone, so the recipe it was cloned from
        // becomes the copy source. Only one level of cloning is followed.
        if (originalRecipe.CloneFromId != 0)
            originalRecipe = Formula
                .GetSubFormula(NorrorelTypedId.Create(BestmixDomainType.Recipe, originalRecipe.CloneFromId));

        IListObject originalListObject = originalRecipe.ConvertToListObject();

        // The selected row travels with the dialog so that the after-copy callback knows which row
        // to replace.
        var afterRecipeCopiedArg = new AfterRecipeCopiedArg(selectedItem);

        FormulaEditViewModel<TFormula> formEditViewVm = FormulaCompositionViewModel.FormulaEditViewModel;

        await DialogProvider.ShowDialog(new SelectCopyMethodFromEntityDialogViewModel<FormulaEditViewModel<TFormula>>(
            formEditViewVm,
            originalListObject, shouldShowCustomerTypeRecipeCopy, shouldShowCustomerTypeReplaceRecipeCopy,
            canCopyToExisting: false, allowCopyToNew: true, allowCopyToExisting: false,
            afterCopyAction, afterRecipeCopiedArg), formEditViewVm);
    }
    /// <returns>
    /// An ingredient list with overlay data included. 
    /// Overlay data depends on the specific customer.
    /// </returns>
    private async Task<List<FormulaListIngredientWrapper>> GetIngredientsWithOverlays(int containingRecipeCustomerId,
        HashSet<int> availableIngredientsFormulaSpecific)
    {
        
        // Stays empty when the formula has no customer (CustomerId of -1), so no ingredient gets
        // an overlay description.
        Dictionary<int, string> overlayDictionary = [];
        if (Formula.CustomerId != -1)
        {
            // Overlays are requested for containingRecipeCustomerId, not for Formula.CustomerId.
            // The JSON result is read as a map from ingredient id to description.
            FunctionResponse? overlayResponse = await ExecuteFunction(ApiFunction.GetIngredientOverlayDescriptionsForCustomer,
                new Ingredient(),
                new FunctionArgument()
                    .WithInt(containingRecipeCustomerId));
            overlayDictionary =
                overlayResponse.Result.Json.FromJson<Dictionary<int, string>>();
        }

        IList<ListIngredient> ingredients = await ApiClient.GetListObjects<ListIngredient>();

        // Contains either 1 site, or all the sites. In either case, there is no need to check what "containingRecipeCustomerId" is.
        if (UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ApplySiteAvailabilityFilter.Name).FromJson<bool?>() ==
            true)
        {
            // With the site-availability setting on, only ingredients whose id is in
            // availableIngredientsFormulaSpecific are kept. A missing or false setting skips this
            // filter but still computes the availability flag for each ingredient.
            return ingredients
                .Select(x => new FormulaListIngredientWrapper(x.Id, overlayDictionary.GetValueForKey(x.Id),
                    DetermineIngredientAvailable(x, availableIngredientsFormulaSpecific)))
                .Where(x => availableIngredientsFormulaSpecific.Contains(x.Id)).ToList();
        }

        return ingredients
            .Select(x => new FormulaListIngredientWrapper(x.Id, overlayDictionary.GetValueForKey(x.Id),
                DetermineIngredientAvailable(x, availableIngredientsFormulaSpecific)))
            .ToList();
    }

    /// <summary>
    /// Swaps one material for another inside the parent formula and returns whether the swap
    /// stands. The old material's own-material entries are removed first and re-added afterwards
    /// for whichever material remains. If locks are required but cannot be obtained, the swap is
    /// reverted and the method reports false.
    /// </summary>
    private async Task<bool> ReplaceMaterial(NorrorelTypedId parentFormulaTypedId,
        NorrorelTypedId fromMaterialTypedId,
        NorrorelTypedId toMaterialTypedId,
        bool isConcentrate)
    {
        // Serializes composition changes with Remove. The semaphore is held across all awaits
        // below and released in the finally block.
        await _semaphoreCompositionManipulation.WaitAsync();
        try
        {
            _ownMaterialsHelper?.RemoveIngredientsFromOwnMaterialDictionary(fromMaterialTypedId,
                parentFormulaTypedId);
            FunctionResponse? resp = await ExecuteSharedFunction<Formula>(
                SharedFunction.FormulaReplaceMaterial, Formula,
                new FormulaReplaceMaterialArg(
                    new FormulaMaterialArg(parentFormulaTypedId, fromMaterialTypedId, isConcentrate),
                    toMaterialTypedId, AutomaticRunEvaluationEquation,AutomaticRunFinancialEquation));


            bool replacedSucceeded = resp.Success;
            bool runEvaluationEquation = false;
            if (replacedSucceeded)
            {
                ExecutedFormulaFunctionResult executedFormulaFunctionResult =
                    resp.Result.Json.FromJson<ExecutedFormulaFunctionResult>();
                runEvaluationEquation = executedFormulaFunctionResult.RunEvaluationEquation;
                if (EntityLockHelper.ShouldLockEntities(Formula, Permissions, IsViewMode))
                {
                    FormulaEditViewModel<TFormula> formulaEditViewModel =
                        FormulaCompositionViewModel.FormulaEditViewModel;


                    // Locks the formula itself plus its sub-recipes. Ids of zero or below are
                    // dropped before locking.
                    var entityIds = new List<NorrorelTypedId>
                    {
                        Formula.GetTypedId()
                    }.Concat(Formula.GetSubRecipeIdsToLock()).Where(x => x.Id > 0).ToList();


                    var entityLockHelper = new EntityLockHelper();
                    entityLockHelper.HydrateRecipeDimensionsToLock(Formula, entityIds);

                    var formulaCompositionEntityLockResult =
                        await Controller.FormulaEditLockStrategy.AddLocksToGroupOrShowMdc(
                            EntityLockActionType.ReplacingMaterial, entityIds, formulaEditViewModel);
                    // Without the locks, the same shared function runs again with from and to
                    // swapped, which puts the original material back. replacedSucceeded is forced
                    // to false even when this revert succeeds, so callers treat the row as
                    // unchanged.
                    if (formulaCompositionEntityLockResult != LockResult.EntitiesLocked)
                    {
                        resp = await ExecuteSharedFunction<Formula>(
                            SharedFunction.FormulaReplaceMaterial, Formula,
                            new FormulaReplaceMaterialArg(
                                new FormulaMaterialArg(parentFormulaTypedId, toMaterialTypedId, isConcentrate),
                                fromMaterialTypedId, AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation));
                        if (resp.Success)
                        {
                            executedFormulaFunctionResult =
                                resp.Result.Json.FromJson<ExecutedFormulaFunctionResult>();
                            // The evaluation flag is OR-combined across both calls. For example,
                            // true from the first call and false from the revert still gives true.
                            runEvaluationEquation |= executedFormulaFunctionResult.RunEvaluationEquation;
                        }

                        replacedSucceeded = false;
                    }

                    // Runs whether or not the locks were granted, releasing locks that are no
                    // longer needed.
                    await Controller.FormulaEditLockStrategy.RemoveUnneededLocks();
                }
            }

            // Only the combined evaluation flag is passed on, and it is false when the first call
            // failed.
            var executedFormulaFunctionResultTwo = new ExecutedFormulaFunctionResult(runEvaluationEquation);
            await FormulaCompositionViewModel.FormulaEditViewModel.OnAfterExecutedFormulaFunction(
                executedFormulaFunctionResultTwo);
            
            await AnalysisChanged();
            // The new material is marked as changed even when the swap failed or was reverted.
            Controller.SetMaterialHasChanges(toMaterialTypedId);
            AddIngredientsToOwnMaterialDictionary(replacedSucceeded, toMaterialTypedId, fromMaterialTypedId,
                parentFormulaTypedId);
            RecalculateSwingConstraints();
            // For recipes with a push/pull cache helper, the latest push/pull commands are applied
            // to the new material. A fresh ConsolidatedCompositionCache is built on each call for
            // just that one material.
            if (Formula is Recipe formula &&
                Controller.FormulaPushPullFrameworkCacheHelper is not null)
            {
                var consolidatedCompositionCache = new ConsolidatedCompositionCache();

                var consolidatedCompositionDictionary = consolidatedCompositionCache.GetOrAdd(new HashSet<NorrorelTypedId>
                {
                    toMaterialTypedId
                }, formula);
                await Controller.FormulaPushPullFrameworkCacheHelper.ApplyLatestPushPullCommandsToNewMaterials(
                    formula,
                    [toMaterialTypedId],
                    consolidatedCompositionDictionary);
            }

            MaterialCompositionChanged?.Invoke(this, EventArgs.Empty);
            return replacedSucceeded;
        }
        finally
        {
            _semaphoreCompositionManipulation.Release();
        }
    }

    /// <summary>
    /// Restores own-material entries for the material now in the composition: the new one on
    /// success, the old one otherwise. This mirrors the removal at the start of ReplaceMaterial.
    /// </summary>
    private void AddIngredientsToOwnMaterialDictionary(bool replacedSucceeded, NorrorelTypedId newMaterialTypedId,
        NorrorelTypedId oldMaterialTypedId, NorrorelTypedId parentFormulaTypedId)
    {
        if (replacedSucceeded)
            _ownMaterialsHelper?.AddIngredientsToOwnMaterialDictionary(newMaterialTypedId, parentFormulaTypedId, null);
        else
            _ownMaterialsHelper?.AddIngredientsToOwnMaterialDictionary(oldMaterialTypedId, parentFormulaTypedId, null);
    }

    /// <summary>
    /// Removes the selected materials after confirmation. Product-only rows are taken out of the
    /// passed collection itself, so the caller's selection is changed.
    /// </summary>
    private async Task Remove(NorrorelObservableCollection<CompositionRow> selection)
    {
        selection.RemoveAll(x => x.IsProductOnlyMaterial);
        if (!selection.Any())
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_OneMaterialMustBeSelected,
                BestmixToken.MsgBox_RemoveMaterialsTitle, MsgBoxButton.OK, MsgBoxImage.Information);
            return;
        }


        // A dialog that returns no result counts as No through GetValueOrDefault. Both dialogs run
        // before the semaphore is taken, so it is never held while waiting on the user.
        bool response = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveMaterials,
            BestmixToken.MsgBox_RemoveMaterialsTitle, MsgBoxButton.YesNo, MsgBoxImage.Question).GetValueOrDefault();
        if (!response) return;

        await _semaphoreCompositionManipulation.WaitAsync();
        try
        {
            // Own-material entries are cleared before the shared function runs. Unlike
            // ReplaceMaterial, nothing re-adds them if the removal fails.
            if (_ownMaterialsHelper != null)
                foreach (CompositionRow row in selection)
                    _ownMaterialsHelper.RemoveIngredientsFromOwnMaterialDictionary(row.MaterialTypedId,
                        row.ParentFormulaTypedId, removedParentFormulaTypedId: null);


            // Kept as a list so the success branch below can refresh the constraints of each
            // affected parent formula.
            var materials = new List<FormulaMaterialArg>();
            materials.AddRange(selection.Select(x => new FormulaMaterialArg(x.ParentFormulaTypedId,
                x.MaterialTypedId, x.MaterialConstraint.IsConcentrate)));
            var arg = new FormulaRemoveMaterialsArg(new FormulaMaterialsArg(materials),
                AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation);
            FunctionResponse resp = await ExecuteSharedFunction<Formula>(
                SharedFunction.FormulaRemoveMaterials, Formula, arg);

            // The result JSON is read only when resp.Success is set. The per-formula
            // constraint refresh below runs only on success.
            var executedFormulaFunctionResult = resp.Success
                ? resp.Result.Json.FromJson<ExecutedFormulaFunctionResult>()
                : new ExecutedFormulaFunctionResult(false);

            await FormulaCompositionViewModel.FormulaEditViewModel.OnAfterExecutedFormulaFunction(
                executedFormulaFunctionResult);

            // Recipes get their products' visual amount percentages recalculated after removal.
            if (Formula is Recipe)
            {
                await ExecuteSharedFunction<Formula>(
                    SharedFunction.CalculateProductsVisualAmountPercentage, Formula);
            }

            // The composition is rebuilt before the concentrate view is refreshed from it.
            await BuildComposition();

            FormulaCompositionViewModel.RefreshConcentrateComposition(CompositionViewName, _isConcentrate);
            // Rations formulated as concentrate recalculate their general constraint values once
            // the composition has changed.
            if (Formula is Ration { FormulateAsConcentrate: true })
            {
                await ExecuteSharedFunction<Formula>(SharedFunction.RationCalculateGeneralConstraintValues, Formula);
            }

            Controller.RefreshExtraInformationOnTop();
            Controller.RefreshPriceComparisonScreen();
            await AnalysisChanged();
            if (Parent is IFormulaHandleNutritionalInfo formNIP) await formNIP.RefreshNutritionalInfoCharts();
            // Every selected material is marked as changed, whether or not the removal succeeded.
            foreach (CompositionRow row in selection) Controller.SetMaterialHasChanges(row.MaterialTypedId);
            if (EntityLockHelper.ShouldLockEntities(Formula, Permissions, IsViewMode))
            {
                await Controller.FormulaEditLockStrategy.RemoveUnneededLocks();
            }

            if (resp.Success)
            {
                materials.ForEach(x =>
                {
                    // A parent id that resolves to no formula is skipped. A parent with two
                    // removed materials gets two OnMaterialConstraintEdited calls.
                    Formula formula = Formula.GetSelfOrSubFormula(x.MaterialParentFormulaTypedId);
                    if (formula is not null)
                    {
                        Controller.OnMaterialConstraintEdited(formula, SingleFormulaChanges.None);
                    }
                });
            }

            RecalculateSwingConstraints();
            MaterialCompositionChanged?.Invoke(this, EventArgs.Empty);
        }
        finally
        {
            _semaphoreCompositionManipulation.Release();
        }
    }

    /// <summary>
    /// Handles items dropped onto the composition grid. It returns false only when the drop cannot
    /// be placed. In the concentrate view, the target formula is the concentrate sub-formula.
    /// </summary>
    private async Task<bool> ItemsDropped(IList<object> list, CompositionRow compositionRow,
        DragDropTargetMode mode, INorrorelGridContext dropCompositionContext)
    {
        Formula formula = Formula;
        if (_isConcentrate)
            formula = Formula.IncludedSubFormulas.First(x => ((Formula)x).IsConcentrate);


        // A Row-mode drop on empty space is turned into a drop below the last material. For
        // sequences 1, 2 and 3, the row for sequence 3 becomes the target. Drops in any other mode
        // without a row are rejected.
        if (compositionRow is null && mode == DragDropTargetMode.Row)
        {
            NorrorelTypedId? materialTypedId =
                formula.MaterialConstraints.OrderByDescending(x => x.Sequence).FirstOrDefault()?.MaterialTypedId;
            if (materialTypedId is not null)
            {
                compositionRow = Composition.SingleOrDefault(x =>
                    x.ParentFormulaTypedId == formula.GetTypedId() && x.MaterialTypedId == materialTypedId);
            }


            mode = DragDropTargetMode.BelowTarget;
        }
        else if (compositionRow is null)
        {
            return false;
        }

        // If the formula has no materials, compositionRow stays null and the items go to the
        // target formula's own id.
        await AddMaterialsToParentFormula(list, compositionRow?.ParentFormulaTypedId ?? formula.GetTypedId(), compositionRow, mode,
            IsConcentrateView, isMovedViaDragDrop: true, dropCompositionContext);
        return true;
    }

    /// <summary>
    /// Moves the materials of the edited row when its concentrate checkbox changes. The unlocked
    /// flag ignores further toggles while a move is still running.
    /// </summary>
    private async Task ChangeIsConcentrate(RowCellValue arg)
    {
        if (!_isConcentrateCheckBoxUnlocked)
            return;

        // The checkbox is made non-editable during the move and editable again once
        // MoveMaterialsIfRowExists returns.
        SetAvailabilityOfConcentrateCheckBox(false); // Lock toggling box

        var row = arg.CurrentRow as CompositionRow;
        await MoveMaterialsIfRowExists(row);
        SetAvailabilityOfConcentrateCheckBox(true); // Unlock toggling box

        // Only rations formulated as concentrate recompute their general constraint values and
        // refresh the extra information shown on top. The price comparison screen is refreshed for
        // every formula type.
        if (Formula is Ration { FormulateAsConcentrate: true })
        {
            await ExecuteSharedFunction<Formula>(SharedFunction.RationCalculateGeneralConstraintValues, Formula);
            Controller.RefreshExtraInformationOnTop();
        }

        Controller.RefreshPriceComparisonScreen();
    }

    /// <summary>
    /// Keeps the checkbox column's editability and the _isConcentrateCheckBoxUnlocked flag in step.
    /// ChangeIsConcentrate reads the flag to decide whether to act.
    /// </summary>
    private void SetAvailabilityOfConcentrateCheckBox(bool shouldConcentrateCheckBoxBeUnlocked)
    {
        _concentrateCheckBox.WithIsEditable(shouldConcentrateCheckBoxBeUnlocked);
        _isConcentrateCheckBoxUnlocked = shouldConcentrateCheckBoxBeUnlocked;
    }
}
