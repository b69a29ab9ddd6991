/*
 * Implements composition-grid commands that replace a selected material with an ingredient or a
 * recipe, copy a top-level sub-recipe to add or replace it, and add or remove materials
 * proportionally, along with the checks that enable them. Replace finds the formula that holds the
 * selected row, lets the user pick a target from a filtered list, runs the declaration dialog,
 * calls ReplaceMaterial, and then hands off to UpdateGridAfterReplace to rebuild the grid and
 * refresh controller screens. Proportional add converts each dialog value into a base amount
 * before calling the FormulaAddMaterialsToComposition shared function. Proportional remove sends
 * the selected top-level rows to FormulaRemoveMaterials. Both proportional paths finish with
 * BuildComposition so the grid matches the changed formula.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos.Copy;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Interfaces;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler where TFormula : Formula
    {
        /// <summary>
        /// Needs exactly one selected row. It rejects rows that come from a product material, and
        /// non-top-level rows when the formula was opened as a Multiblend main recipe.
        /// replacedSucceeded stays null if the user cancels the picker or the type name matches
        /// neither branch, and UpdateGridAfterReplace still rebuilds the grid for null.
        /// </summary>
        private async Task Replace(NorrorelObservableCollection<CompositionRow> selection, string toMaterialTypeName)
        {
            if (selection.Count != 1)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_OneMaterialMustBeSelected, BestmixToken.MsgBox_ReplaceMaterialTitle, MsgBoxButton.OK, MsgBoxImage.Warning, showAsPopup: false);
            }
            else
            {
                bool? replacedSucceeded = null;
                var material = selection.First();

                // Check replace allowed
                if (material.IsProductMaterial)
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NotAllowedReplaceMaterialFromProduct, BestmixToken.MsgBox_ReplaceMaterialTitle, MsgBoxButton.OK, MsgBoxImage.Warning, showAsPopup: false);
                }
                else if (_formulaOpenedFrom == FormulaOpenedFrom.Multiblend_MainRecipe && !material.IsTopLevel)
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NotAllowedReplaceMaterialInIncludeFromMultiblend, BestmixToken.MsgBox_ReplaceMaterialTitle, MsgBoxButton.OK, MsgBoxImage.Warning, showAsPopup: false);
                }
                else
                {
                    // If the row belongs directly to this formula, the containing recipe is the
                    // formula itself, or its first included sub-formula flagged IsConcentrate when
                    // _isConcentrate is set; First throws if no such sub-formula exists. Otherwise
                    // the row's parent sub-formula is looked up by its typed id.
                    Formula containingRecipe = material.ParentFormulaTypedId == Formula.GetTypedId() ? (!_isConcentrate ? Formula : Formula.IncludedSubFormulas.First(x => x.IsConcentrate)) : Formula.GetSubFormula(material.ParentFormulaTypedId);

                    // The ingredient and recipe checks are two separate ifs, not an else-if, so
                    // each type name runs at most the branch it matches.
                    if (toMaterialTypeName == BestmixDomainType.Ingredient.Name)
                    {
                        // The ingredient ids available at the containing recipe's site are
                        // gathered into a set and used to fetch overlays for the picker, for the
                        // customer of that recipe.
                        var availableIngredientIds = new HashSet<int>(await GetAllIngredientsAvailableForSite(containingRecipe.SiteId));
                        var ingredientsWithOverlays = await GetIngredientsWithOverlays(containingRecipe.CustomerId, availableIngredientIds);
                        FormulaListIngredientWrapper toMaterial = await CommonDialogs.SelectFromListSingle(this, await FilterIngredients(containingRecipe, true), ingredientsWithOverlays);

                        if (toMaterial != null)
                        {
                            var toMaterialId = NorrorelTypedId.Create(toMaterialTypeName, toMaterial.Id);
                            var replaceDeclarationViewModelHelper = new ReplaceDeclarationViewModelHelper(this);
                            var containingRecipeId = NorrorelTypedId.Create(containingRecipe.MaterialTypeName, containingRecipe.DatabaseId);
                            // The declaration action dialog runs before the replacement. The
                            // declaration is only updated afterwards when ReplaceMaterial reports
                            // exactly true, so a failed or undecided replace leaves the
                            // declaration unchanged.
                            replaceDeclarationViewModelHelper.ShowChooseDeclarationActionDialog(Formula, material, toMaterialId, containingRecipeId);
                            replacedSucceeded = await ReplaceMaterial(material.ParentFormulaTypedId, material.MaterialTypedId, toMaterialId, material.MaterialConstraint.IsConcentrate);

                            if (replacedSucceeded == true)
                            {
                                replaceDeclarationViewModelHelper.UpdateDeclarationAfterReplaceMaterial(Formula, material.MaterialTypedId, toMaterialId);
                            }
                        }
                    }

                    if (toMaterialTypeName == BestmixDomainType.Recipe.Name)
                    {
                        var availableRecipeIds = new HashSet<int>();
                        // When material availability is not applied, the set stays empty, and
                        // DetermineRecipeAvailable receives no site ids to check against.
                        if (ApplyMaterialAvailability)
                        {
                            var availableCustomerIds = await GetAllRecipesAvailableForSite(containingRecipe.SiteId);
                            availableRecipeIds = new HashSet<int>(availableCustomerIds);
                        }

                        // Every recipe list object is wrapped with its availability flag.
                        // FilterRecipes decides which of them the user can actually pick.
                        var wrappedRecipes = (await ApiClient.GetListObjects<ListRecipe>()).Select(r => new FormulaListRecipeWrapper(r.Id, DetermineRecipeAvailable(r, availableRecipeIds))).ToList();

                        var toMaterial = await CommonDialogs.SelectFromListSingle<FormulaListRecipeWrapper>(this, FilterRecipes(containingRecipe), wrappedRecipes);

                        if (toMaterial != null)
                        {
                            var replaceDeclarationViewModelHelper = new ReplaceDeclarationViewModelHelper(this);
                            var containingRecipeId = NorrorelTypedId.Create(containingRecipe.MaterialTypeName, containingRecipe.DatabaseId);
                            replaceDeclarationViewModelHelper.ShowChooseDeclarationActionDialog(Formula, material, NorrorelTypedId.Create(BestmixDomainType.Recipe, toMaterial.Id),
                                containingRecipeId);
                            var toMaterialId = NorrorelTypedId.Create(toMaterialTypeName, toMaterial.Id);
                            // The row's concentrate flag is passed through so the replacement
                            // keeps the same concentrate placement as the replaced material.
                            replacedSucceeded = await ReplaceMaterial(material.ParentFormulaTypedId, material.MaterialTypedId, toMaterialId, material.MaterialConstraint.IsConcentrate);

                            if (replacedSucceeded == true)
                            {
                                replaceDeclarationViewModelHelper.UpdateDeclarationAfterReplaceMaterial(Formula, material.MaterialTypedId, toMaterialId);
                            }
                        }
                    }

                    await UpdateGridAfterReplace(replacedSucceeded, material, containingRecipe);
                }
            }
        }

        /// <summary>
        /// Runs for true and for null, but not for false, so a failed replacement leaves the grid
        /// as it was.
        /// </summary>
        private async Task UpdateGridAfterReplace(bool? replacedSucceeded, CompositionRow material, Formula containingRecipe)
        {
            if (replacedSucceeded == null || replacedSucceeded == true)
            {
                //Always rebuild entire grid since replaced material can have subcomposition
                await BuildComposition(material);
                // Runs after the rebuild so the freshly built rows exist when the replaced
                // material's new state is reset.
                ResetNewStateForNewlyAddedMaterial(material);

                // The controller is notified with the containing recipe rather than the top
                // formula, so constraint handling targets the sub-formula that actually changed.
                Controller.OnMaterialConstraintEdited(containingRecipe);

                Controller.RefreshPriceComparisonScreen();

                // Allergens and claims are only recalculated for RecipeBase formulas. The controls
                // are refreshed and invalidated, and both change categories are marked dirty so
                // change management records them.
                if (Formula is RecipeBase)
                {
                    await ExecuteSharedFunction(SharedFunction.FormulaCalculateAllergensAndClaims, Formula);
                    Controller.RefreshAllergensAndClaims();
                    await Controller.InvalidateAllergenControl();
                    await Controller.InvalidateClaimControl();
                    Formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Allergens);
                    Formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Claims);
                }
            }
        }

        /// <summary>
        /// Returns true only when the view is initialized, was opened from the overview, is not in
        /// view mode, and has a selected top-level recipe row. That row's sub-formula must also
        /// resolve, must not be blocked by security, and must be unblocked unless the user holds
        /// the ignore-blocked-recipe permission.
        /// </summary>
        private bool CanExecuteCopyAndAddOrReplaceSubRecipe()
        {
            if (!Initialized)
            {
                return false;
            }

            if (_formulaOpenedFrom != FormulaOpenedFrom.Overview)
            {
                return false;
            }

            if (IsViewMode)
            {
                return false;
            }

            var selectedItem = CompositionContext.SelectedItem;
            if (selectedItem == null || !selectedItem.IsRecipe || !selectedItem.IsTopLevel)
            {
                return false;
            }

            // A null result means the selected recipe is not among this formula's sub-formulas,
            // which disables the command.
            var subRecipe = Formula.GetSubFormula(CompositionContext.SelectedItem.MaterialTypedId);
            var permissionIgnoreBlockedRecipe = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);
            if (subRecipe == null || (!permissionIgnoreBlockedRecipe && subRecipe.BlockedRecipe) || subRecipe.BlockedBySecurity)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refuses when more than one row is selected or when the edit view model reports pending
        /// changes; the message names the formula's domain type in lower case. Otherwise it copies
        /// the sub-recipe and adds the copy through OnAfterCopyAddItem.
        /// </summary>
        private async Task CopyAndAddSubRecipe()
        {
            if (CompositionContext.SelectedItems.Count != 1)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_YouCanOnlySelectOneRecipeToCopy, BestmixToken.Button_CopyAndAddSubRecipe, MsgBoxButton.OK, MsgBoxImage.Exclamation, showAsPopup: false);
                return;
            }

            if (await FormulaCompositionViewModel.FormulaEditViewModel.HasPendingChanges())
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_YouCannotCopyAndAddSaveFirst.WithParams(Formula.GetMappedDomainType().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), BestmixToken.Button_CopyAndAddSubRecipe, MsgBoxButton.OK,
                    MsgBoxImage.Exclamation, showAsPopup: false);
                return;
            }

            Func<IDomainObject, IAfterEntityCopiedArg, Task> onEntityCopied = OnAfterCopyAddItem;
            await CopySubRecipe(onEntityCopied);
        }

        /// <summary>
        /// Expects the copy argument to be an AfterRecipeCopiedArg. The copied entity is added as a
        /// new material using the concentrate flag of the row it was copied from.
        /// </summary>
        private async Task OnAfterCopyAddItem(IDomainObject copiedEntity, IAfterEntityCopiedArg afterEntityCopiedArg)
        {
            var afterRecipeCopiedArg = afterEntityCopiedArg as AfterRecipeCopiedArg;
            await ProcessMaterialsToAdd(copiedEntity.GetTypedId(), afterRecipeCopiedArg.OriginalCompositionRow.IsConcentrate);
        }

        /// <summary>
        /// Follows the same checks as CopyAndAddSubRecipe, but passes OnAfterCopyReplaceItem so the
        /// copy replaces the original row instead of being added beside it.
        /// </summary>
        private async Task CopyAndReplaceSubRecipe()
        {
            if (CompositionContext.SelectedItems.Count != 1)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_YouCanOnlySelectOneRecipeToCopy, BestmixToken.Button_CopyAndReplaceSubRecipe, MsgBoxButton.OK, MsgBoxImage.Exclamation, showAsPopup: false);
                return;
            }

            if (await FormulaCompositionViewModel.FormulaEditViewModel.HasPendingChanges())
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_YouCannotCopyAndReplaceSaveFirst.WithParams(Formula.GetMappedDomainType().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), BestmixToken.Button_CopyAndReplaceSubRecipe,
                    MsgBoxButton.OK, MsgBoxImage.Exclamation, showAsPopup: false);
                return;
            }

            Func<IDomainObject, IAfterEntityCopiedArg, Task> onEntityCopied = OnAfterCopyReplaceItem;
            await CopySubRecipe(onEntityCopied);
        }

        private async Task AddMaterialsProportionally()
        {
            var entityLockHelper = new EntityLockHelper();
            // The lock group is started before the linked product masters are fetched so the two
            // run concurrently. The lock task is awaited before the dialog opens.
            var tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.AddingMaterialToRecipe, new List<NorrorelTypedId>(), this);

            var recipeLinkedProductMasters = await GetRecipelinkedProductMasters();

            await tryCreateLockGroupTask;

            // The cast requires the formula to be a Recipe; any other formula type throws
            // InvalidCastException here.
            var dialog = new RecipeChangeCompositionProportionallyDialogViewModel(
                (Recipe)Formula,
                WorkingDataSet,
                _materialsFlyoutHelper,
                _formulaOpenedFrom,
                _compositionDecimals,
                Controller.FormulaEditLockStrategy,
                recipeLinkedProductMasters);
            var dialogResult = await DialogProvider.ShowDialog(dialog);
            // Nothing changes if the dialog is cancelled or confirmed with no materials.
            if (dialogResult && dialog.Materials.Any())
            {
                var addMaterialsArg = await CalculateAddMaterialsProportionallyInput(dialog);
                await ExecuteSharedFunction(SharedFunction.FormulaAddMaterialsToComposition, Formula, addMaterialsArg);
                await BuildComposition();
            }
        }

        /// <summary>
        /// Builds one add-material entry per dialog row, each targeting the top formula, with its
        /// amount converted by RecalculateProportionalValue. Every dialog row must carry a value,
        /// because Value!.Value reads it without a null check.
        /// </summary>
        private async Task<FormulaAddMaterialsArg> CalculateAddMaterialsProportionallyInput(RecipeChangeCompositionProportionallyDialogViewModel dialog)
        {
            var parentFormulaTypedId = Formula.GetTypedId();
            UnitConverterComposition unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(new BestmixSharedBusinessServices(SharedBusinessServices));

            // The sum of absolute amounts is the scale used for non-percentual formulas. For
            // example, rows of 500 and 300 give 800.
            var totalWeight = Formula.Composition.Sum(x => x.AmountAbsolute) ?? 0;

            return new FormulaAddMaterialsArg(
            dialog.Materials.Select(item => new FormulaAddMaterialArg(
                parentFormulaTypedId,
                item.MaterialTypedId,
                false,
                RecalculateProportionalValue(item.ChangeCompositionValueTypeName, item.Value!.Value, totalWeight, unitConverter))).ToList(),
            true);
        }

        /// <summary>
        /// Percentage input becomes a fraction scaled either by the evaporation factor for
        /// percentual formulas or by the total weight otherwise. For example, 25 with factor 1
        /// gives 0.25, and 25 with total 800 gives 200. Any other value type is first converted
        /// from the user's unit system to the base unit, and a failed conversion becomes 0.
        /// </summary>
        private double RecalculateProportionalValue(string changeCompositionValueTypeName, double value, double totalWeight, UnitConverterComposition unitConverter)
        {
            if (changeCompositionValueTypeName == BestmixChangeCompositionProportionallyValueType.Percentage.Name)
            {
                if (Formula.IsPercentual)
                {
                    return value / 100 * Formula.EvaporationFactor;
                }

                return value / 100 * totalWeight;
            }

            value = unitConverter.ConvertValueFromUnitSystemToBase(value) ?? 0;

            // A batch value is expressed relative to the batch weight. For example, 50 with batch
            // weight 1000 and total weight 800 gives 40. Without a batch weight the result is 0.
            if (changeCompositionValueTypeName == BestmixChangeCompositionProportionallyValueType.Batch.Name)
            {
                if (Formula.IsPercentual)
                {
                    if (!Formula.BatchWeight.HasValue)
                    {
                        return 0;
                    }

                    return value / Formula.BatchWeight.Value * Formula.EvaporationFactor;
                }

                if (!Formula.BatchWeight.HasValue)
                {
                    return 0;
                }

                return value / Formula.BatchWeight.Value * totalWeight;
            }

            // For the remaining value type, percentual formulas store fractions, so the converted
            // base value is divided by 100. Non-percentual formulas use the base value unchanged.
            if (Formula.IsPercentual)
            {
                value = value / 100;
            }

            return value;
        }

        private async Task RemoveMaterialsProportionally()
        {
            // CanRemoveMaterialsProportionally already disables the command for sub-level
            // selections. This throw guards calls that bypass that check.
            if (CompositionContext.SelectedItems.Any(c => c.IsNotTopLevel))
            {
                throw new ArgumentException("Cannot remove sub-level materials");
            }

            var proceed = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveMaterialsProportionally, BestmixToken.MsgBox_RemoveMaterialsProportionallyTitle, MsgBoxButton.YesNo, MsgBoxImage.Question, showAsPopup: false);
            // Only an explicit Yes proceeds; No or a dismissed box leaves the formula unchanged.
            if (proceed == true)
            {
                var parentFormulaTypedId = Formula.GetTypedId();
                // Every selected row is removed from the top formula. The automatic evaluation and
                // financial equation settings are passed along so the shared function can rerun
                // them.
                var removeMaterialsArg = new FormulaRemoveMaterialsArg(
                    new FormulaMaterialsArg(CompositionContext.SelectedItems
                        .Select(item => new FormulaMaterialArg(parentFormulaTypedId, item.MaterialTypedId, false))
                        .ToList()),
                    AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation, true);
                var response = await ExecuteSharedFunction(SharedFunction.FormulaRemoveMaterials, Formula, removeMaterialsArg);
                // A failed call still produces an unsuccessful result, so the edit view model is
                // always notified before the grid is rebuilt.
                var serializedResult = response.Success ? response.Result.Json.FromJson<ExecutedFormulaFunctionResult>() : new ExecutedFormulaFunctionResult(false);
                await FormulaCompositionViewModel.FormulaEditViewModel.OnAfterExecutedFormulaFunction(serializedResult);
                await BuildComposition();
            }
        }

        private bool CanAddMaterialsProportionally()
        {
            // Only depends on initialization and on opening from the overview; the selection plays
            // no part.
            return Initialized && _formulaOpenedFrom == FormulaOpenedFrom.Overview;
        }

        /// <summary>
        /// Requires initialization, opening from the overview, and a non-empty selection that
        /// contains only top-level rows.
        /// </summary>
        private bool CanRemoveMaterialsProportionally()
        {
            if (!Initialized)
            {
                return false;
            }

            if (_formulaOpenedFrom != FormulaOpenedFrom.Overview)
            {
                return false;
            }

            if (CompositionContext.SelectedItems.Any(c => c.IsNotTopLevel))
            {
                return false;
            }

            if (!CompositionContext.SelectedItems.Any())
            {
                return false;
            }

            return true;
        }
    }
}
