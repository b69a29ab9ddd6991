/*
 * Runs the formula editor's snapshot, reference, price-comparison and parametrics commands. Each
 * command checks its HasFunction flag and returns silently when that flag is off. Most work runs
 * under a wait cursor and a busy indicator, then refreshes the composition, consolidated
 * composition, parameter grid and extra-information views so they match the entity after the
 * shared function has run. Setting and resetting the reference go through
 * TryLockSubRecipesAndSetReference, which locks sub-recipes before calling the server function and
 * records ReferenceWasSet. RestoreReference later reads that flag. Price comparison keeps at most
 * one non-modal window in PriceComparisonViewModel, and the window's close callback clears it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using System.Data;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public abstract partial class FormulaEditViewModel<TFormula> : EditViewModelBase<TFormula>, ISharedFormula,
        IFormulaCompositionViewModelConductor<TFormula>, IFormulaEditViewModel, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
        where TFormula : Domain.DomainObjects.Formulas.Formula
    {
        #region Main Methods

        /// <summary>
        /// The snapshot dialog's constructor reads the nutrient selection table id, the selected
        /// nutrient type values, the nutrient ids and the view name from the composition and
        /// analysis children, so those children are initialized first. Each value is passed as null
        /// when its child is absent.
        /// </summary>
        private async Task SnapshotComparison()
        {
            if (!HasFunctionSnapshotComparison)
            {
                return;
            }

            // `?.IsInitialized == false` is true only when the child exists and is not yet
            // initialized. For a null child it yields null, which is not equal to false, so the
            // call is skipped.
            if (FormulaCompositionViewModel?.IsInitialized == false)
            {
                await FormulaCompositionViewModel.OnInitialized();
            }

            if (FormulaAnalysisControl?.IsInitialized == false)
            {
                await FormulaAnalysisControl.OnInitialized();
            }

            SnapshotComparisonDialogViewModel dialog = new SnapshotComparisonDialogViewModel(
                Entity,
                FormulaCompositionViewModel?.GetNutrientSelectionTableId(),
                FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintTypes(Controller.TranslatedEnumHelper.Token),
                FormulaAnalysisControl?.SelectedNutrientTypeValues,
                FormulaAnalysisControl?.GetNutrientIdsWithValueTypeByHasValue(),
                FormulaAnalysisControl?.NutrientViewName);

            // The wait cursor and busy indicator cover only the dialog's data loading and are
            // disposed before the modal dialog opens, so the editor is not shown as busy while the
            // user works in the dialog.
            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                await dialog.Initialize();
            }

            await DialogProvider.ShowDialog(dialog, this);
        }

        /// <summary>
        /// Asks for a description before the snapshot is taken.
        /// </summary>
        private async Task SetSnapshot()
        {
            if (!HasFunctionTakeSnapshot)
            {
                return;
            }

            FormulaTakeSnapshotDialogViewModel dialog = new FormulaTakeSnapshotDialogViewModel();
            bool? dialogResult = await DialogProvider.ShowDialog(dialog, this);
            // A null result, from closing the dialog, aborts the same way as Cancel.
            if (dialogResult != true)
            {
                return;
            }

            var description = dialog.Description;

            // The description is passed with two fixed boolean flags whose meaning is defined by
            // FormulaSetSnapshotArg.
            await ExecuteSharedFunction(SharedFunction.FormulaSetSnapshot, Entity,
                new FormulaSetSnapshotArg(false, true, description));
        }

        /// <summary>
        /// When the lock step is cancelled, the method returns before the shared function runs and
        /// no view is refreshed.
        /// </summary>
        private async Task SetReference()
        {
            if (!HasFunctionSetReference)
            {
                return;
            }

            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                if (!await TryLockSubRecipesAndSetReference(EntityLockActionType.SettingReference, SharedFunction.FormulaSetReference))
                {
                    return;
                }

                // Nutrient selection is reapplied before the charts are redrawn, so the charts use
                // the applied selection.
                if (FormulaCompositionViewModel is not null)
                {
                    await FormulaCompositionViewModel.ApplyNutrientSelection();
                    await FormulaCompositionViewModel.RefreshNutritionalInfoCharts();
                }

                FormulaParameterViewModel?.RefreshGridData();
                FormulaCompositionViewModel?.RefreshCompositionAndAnalysis();
                FormulaConsolidatedCompositionViewModel?.RefreshComposition();
                RefreshExtraInformation();
            }
        }

        /// <summary>
        /// Restoring is refused outright when any included sub-formula is in the Fixed composition
        /// state. When no reference has been set in this editor, the user must confirm with OK
        /// before the restore goes ahead.
        /// </summary>
        private async Task RestoreReference()
        {
            if (!HasFunctionRestoreReference)
            {
                return;
            }

            if (Entity!.IncludedSubFormulas.Any(x => x.CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_RestoreReferenceNotPossibleWhenThereAreFixed);
                return;
            }

            // ReferenceWasSet becomes true only after a successful FormulaSetReference in
            // TryLockSubRecipesAndSetReference, and a reset sets it back to false.
            if (!ReferenceWasSet)
            {
                if (DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_ReferenceIsEmpty, BestmixToken.UILabel_RestoreReference,
                    MsgBoxButton.OKCancel, MsgBoxImage.Error) != true)
                {
                    return;
                }
            }

            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                // The automatic-run flags go into a bool list in a fixed order: evaluation
                // equation first, then financial equation.
                FunctionArgument argument = new FunctionArgument()
                    .WithBoolList(
                        [
                            AutomaticRunEvaluationEquation,
                            AutomaticRunFinancialEquation
                        ]
                    );

                // The shared function's result JSON is deserialized into
                // ExecutedFormulaFunctionResult and handed to OnAfterExecutedFormulaFunction
                // before any view is refreshed.
                var restoreReferenceResult = (await ExecuteSharedFunction(SharedFunction.FormulaRestoreReference, Entity, argument))
                    .Result.Json!.FromJson<ExecutedFormulaFunctionResult>()!;
                await OnAfterExecutedFormulaFunction(restoreReferenceResult);

                if (FormulaCompositionViewModel is not null)
                {
                    await FormulaCompositionViewModel.RefreshCompositionAndAnalysis();
                    await FormulaCompositionViewModel.RefreshNutritionalInfoCharts();
                }

                if (FormulaConsolidatedCompositionViewModel is not null)
                {
                    await FormulaConsolidatedCompositionViewModel.RefreshComposition();
                }

                FormulaParameterViewModel?.RefreshGridData();
                RefreshExtraInformation();
                // This refreshes the analysis control's charts, in addition to the composition
                // charts refreshed above.
                await RefreshNutritionalInfoCharts();
            }
        }

        /// <summary>
        /// Needs explicit OK confirmation. It then uses the same lock-and-execute path as
        /// SetReference with FormulaResetReference, which leaves ReferenceWasSet false.
        /// </summary>
        private async Task ResetReference()
        {
            if (!HasFunctionResetReference)
            {
                return;
            }

            if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetReference, BestmixToken.Button_ResetReference,
                MsgBoxButton.OKCancel, MsgBoxImage.Question) != true)
            {
                return;
            }

            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                if (!await TryLockSubRecipesAndSetReference(EntityLockActionType.ResettingReference, SharedFunction.FormulaResetReference))
                {
                    return;
                }

                if (FormulaCompositionViewModel is not null)
                {
                    await FormulaCompositionViewModel.RefreshCompositionAndAnalysis();
                    await FormulaCompositionViewModel.RefreshNutritionalInfoCharts();
                }

                if (FormulaConsolidatedCompositionViewModel is not null)
                {
                    await FormulaConsolidatedCompositionViewModel.RefreshComposition();
                }

                FormulaParameterViewModel?.RefreshGridData();
                RefreshExtraInformation();
            }
        }

        /// <summary>
        /// Toggles the controller-wide ShowReference flag and saves it as JSON in user settings
        /// under the controller's template-specific key, so the choice persists. It then pushes the
        /// new state to every child view.
        /// </summary>
        private async Task ShowReference()
        {
            if (!HasFunctionShowReference)
            {
                return;
            }

            Controller.ShowReference = !Controller.ShowReference;
            UserSettingsService.Data.SetValueForKey(Controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_ShowReference).Name, Controller.ShowReference.ToJson());

            FormulaParameterViewModel?.ShowReference();
            await (FormulaCompositionViewModel?.ShowReference() ?? Task.CompletedTask);
            FormulaConsolidatedCompositionViewModel?.ShowReference();
            // Extra information shows reference values only when the editor was not opened from
            // another entity, even if ShowReference is on.
            ExtraInformationViewModel.ShowReferenceValues = !IsOpenedFromOtherEntity && Controller.ShowReference;
            //Boolean-Flip of Show/hide-Reference
            IsVisibleShowReference = !Controller.ShowReference;
            IsVisibleHideReference = Controller.ShowReference;
        }

        /// <summary>
        /// In dimension view, every sub-recipe dimension is locked by its typed id and timestamp.
        /// Otherwise sub-recipes are locked by database typed id, but only when
        /// EntityLockHelper.ShouldLockEntities agrees for the main formula, permissions and view
        /// mode. Locks are requested one sub-recipe at a time. The first CancelCurrentAction
        /// returns false without running the shared function.
        /// </summary>
        private async Task<bool> TryLockSubRecipesAndSetReference(EntityLockActionType entityLockActionType, NorrorelSharedFunction sharedFunction)
        {
            if (IsInDimensionView)
            {
                foreach (var dim in Entity!.GetSubRecipeDimensionsToLock(new HashSet<NorrorelTypedId>(), true))
                {
                    // Each request passes the dimension's Ts timestamp along with its id.
                    var lockResult = await Controller.FormulaEditLockStrategy.AddLocksToGroupOrShowMdc(
                        entityLockActionType, [(dim.GetTypedId(), dim.Ts)], this);
                    if (lockResult == LockResult.CancelCurrentAction)
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (EntityLockHelper.ShouldLockEntities(Controller.MainFormula!, Permissions, Controller.IsViewMode))
                {
                    foreach (var subRecipeId in Entity!.GetSubRecipeIdsToLock(true))
                    {
                        RecipeBase subRecipe = Entity.GetSubFormula(subRecipeId);
                        var lockResult = await Controller.FormulaEditLockStrategy.AddLocksToGroupOrShowMdc(
                            entityLockActionType, [(subRecipe.GetTypedDatabaseId(), subRecipe.Ts)], this);
                        if (lockResult == LockResult.CancelCurrentAction)
                        {
                            return false;
                        }
                    }
                }
            }

            await ExecuteSharedFunction(sharedFunction, Entity);
            // This is an equality check, so any function other than FormulaSetReference (in this
            // file, only the reset) sets the flag to false.
            ReferenceWasSet = sharedFunction == SharedFunction.FormulaSetReference;
            return true;
        }

        internal void RefreshPriceComparisonData()
        {
            // Does nothing when no price comparison window is open.
            PriceComparisonViewModel?.RefreshPricComparisonData();
        }

        private async Task PriceComparison()
        {
            // Falls back from the total composition control to the concentrate control, then the
            // basis control, then "All". `??` also moves on when a control exists but its name is
            // null; for example, a null total control and a concentrate name "X" yield "X".
            var materialViewName = FormulaCompositionViewModel?.FormulaTotalCompositionControl?.MaterialViewName
                                   ?? FormulaCompositionViewModel?.FormulaConcentrateCompositionControl?.MaterialViewName
                                   ?? FormulaCompositionViewModel?.FormulaBasisCompositionControl?.MaterialViewName
                                   ?? BestmixRecipeFilterMaterials.All.Name;

            // The availability name follows the same fallback order as the material view name.
            var availabilityViewName = FormulaCompositionViewModel?.FormulaTotalCompositionControl?.MaterialAvailabilityName
                                       ?? FormulaCompositionViewModel?.FormulaConcentrateCompositionControl?.MaterialAvailabilityName
                                       ?? FormulaCompositionViewModel?.FormulaBasisCompositionControl?.MaterialAvailabilityName
                                       ?? BestmixFormulaViewAvailability.All.Name;

            if (!HasFunctionPriceComparison)
            {
                return;
            }
            // Products get a fresh modal dialog on every call. Other formulas share one non-modal
            // window.
            if (IsProduct)
            {
                PriceComparisonDialogViewModel priceComparisonDialogViewModel = new PriceComparisonDialogViewModel(new(
                    Entity!, LinkedActiveProduct!, Controller.CompositionDecimals, Controller.PriceValuesDecimals, materialViewName,
                    availabilityViewName)
                    { IsViewMode = IsViewMode });
                await DialogProvider.ShowDialog(priceComparisonDialogViewModel, this);
            }
            else
            {
                // A second call only brings the existing window to the front and does not rebuild
                // it with new view names.
                if (PriceComparisonViewModel is not null)
                {
                    ActivateChildWindow(PriceComparisonViewModel);
                    return;
                }

                PriceComparisonViewModel = new PriceComparisonViewModel(new(Entity!, LinkedActiveProduct!, Controller.CompositionDecimals, Controller.PriceValuesDecimals, materialViewName, availabilityViewName)
                { IsViewMode = IsViewMode });
                // Clearing the field on close lets the next call create a new window.
                PriceComparisonViewModel.CloseCallback = () => PriceComparisonViewModel = null;
                PriceComparisonViewModel.SetParentConductor(this);
                await DialogProvider.ShowWindow(PriceComparisonViewModel, false, this);
            }
        }

        #region Parametrics

        /// <summary>
        /// Requires a selected row and a parameterizable column in the last focused grid. It is
        /// refused after Root, CostConstraints or EvaluationConstraints optimization and for Fixed
        /// or Manual recipes.
        /// </summary>
        private async Task ShowOptimizationParametricsWizard()
        {
            if (!HasFunctionOptimizationParametrics || Entity is null)
            {
                return;
            }

            // This means that 0 row is selected, but on other cases we have special rows, so no need to check if not null
            if (LastGridThatHadFocus is not null && LastGridThatHadFocus.SelectedItem is null)
            {
                return;
            }

            // Only Standard, or any value not listed, continues past this switch.
            switch (_solverModelOptimizationType)
            {
            case OptimizationType.Root:
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_OptimizationParametricsNotAllowedAfterRootOptimization,
                    BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Warning);
                return;

            case OptimizationType.CostConstraints:
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_OptimizationParametricsNotAllowedAfterCostConstraintOptimization,
                    BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Warning);
                return;

            case OptimizationType.EvaluationConstraints:
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_OptimizationParametricsNotAllowedAfterEvaluationOptimization,
                    BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Warning);
                return;

            case OptimizationType.Standard:
            default:
                // We remain in the function after the switch
                break;
            }

            // Checks only the formula's own composition state, not the state of its sub-formulas.
            if (Entity.CompositionStateName == BestmixFormulaCompositionState.Fixed.Name
                || Entity.CompositionStateName == BestmixFormulaCompositionState.Manual.Name)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_OptimizationParametricsNotAllowedForFixedOrManualRecipes,
                    BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Error);
                return;
            }

            // True only when a column is selected, its key name is in ParameterizableFields, and
            // the row is not a read-only AnalysisRow; rows of other types pass. For example, a
            // read-only AnalysisRow gives false and an error message. A null grid also gives
            // false.
            bool isParameterizableColumn = LastGridThatHadFocus?.SelectedColumn is not null
                                           && ParameterizableFields.Contains(LastGridThatHadFocus.SelectedColumn.Key.Name)
                                           && (LastGridThatHadFocus.SelectedItem is not AnalysisRow ar || !ar.IsReadOnly);

            if (!isParameterizableColumn)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_OptimizationParametricsNotPossibleOnColumn,
                    BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Error);
                return;
            }

            // Ok, suppose we could search, but may not work due to missing prices
            if (await AskPricesIfRequired())
            {
                // LastGridThatHadFocus is non-null here because isParameterizableColumn required
                // it. Focus goes back to that grid before the wizard is opened on it.
                LastGridThatHadFocus.Focus.Invoke();
                // FormulaAnalysisControl is dereferenced without a null check, and only its
                // nutrient selection table id is optional.
                await ParametricsHelper.ShowOptimizationParametricsWizard(this, Entity, LastGridThatHadFocus, FormulaAnalysisControl.NutrientSelectionTable?.Id,
                    FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintTypes(Controller.TranslatedEnumHelper.Token));
            }
        }

        /// <summary>
        /// Unlike the optimization wizard, EvaluationConstraints optimization does not block this
        /// one. Only Root and CostConstraints do, and their messages appear under the evaluation
        /// parametrics title.
        /// </summary>
        private async Task ShowEvaluationParametricsWizard()
        {
            if (!HasFunctionEvaluationParametrics || Entity is null)
            {
                return;
            }

            switch (_solverModelOptimizationType)
            {
            case OptimizationType.Root:
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_OptimizationParametricsNotAllowedAfterRootOptimization,
                    BestmixToken.MsgBox_EvaluationParametrics, MsgBoxButton.OK, MsgBoxImage.Warning);
                return;

            case OptimizationType.CostConstraints:
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_OptimizationParametricsNotAllowedAfterCostConstraintOptimization,
                    BestmixToken.MsgBox_EvaluationParametrics, MsgBoxButton.OK, MsgBoxImage.Warning);
                return;

            case OptimizationType.Standard:
            default:
                // Ok, continue...
                break;
            }

            // The wizard needs the template's evaluation equation, so a template without one is
            // refused.
            if (Entity.FormulaTemplate.EvaluationEquationId == null)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoEquationSelected, BestmixToken.MsgBox_EvaluationParametrics,
                    MsgBoxButton.OK, MsgBoxImage.Error);
                return;
            }

            await ParametricsHelper.ShowEvaluationParametricsWizard(this, FormulaRelatedTemplate, Entity.GetTemplateTypedId(), Entity,
                GetMaterialIngredientsFromCompositionView(), HasFunctionShowPrices, Entity.CustomerId);
        }

        /// <summary>
        /// Returns the distinct ids of ingredient rows in the total composition, or null when the
        /// composition view model or its total control is absent. For example, rows with ids 5
        /// (ingredient), 5 (ingredient) and 7 (not an ingredient) give [5].
        /// </summary>
        private List<int>? GetMaterialIngredientsFromCompositionView()
        {
            return FormulaCompositionViewModel?.FormulaTotalCompositionControl?.Composition
                .Where(row => row.IsIngredient)
                .Select(o => o.Id)
                .Distinct()
                .ToList();
        }
        #endregion
        #endregion

        #region Main Method Helpers

        /// <summary>
        /// Refreshes only the analysis control's charts, and does nothing when that control is
        /// absent.
        /// </summary>
        public async Task RefreshNutritionalInfoCharts()
        {
            if (FormulaAnalysisControl is not null)
            {
                await FormulaAnalysisControl.RefreshNutritionalInfoCharts();
            }
        }

        /// <summary>
        /// When PreparePostProcessing (called with a false flag) fails, the method returns false
        /// without showing the wizard. Otherwise it returns the wizard's result.
        /// </summary>
        protected async Task<bool> PostProcessRecipe(Recipe recipe)
        {
            if (!await PreparePostProcessing(recipe, false))
            {
                return false;
            }

            return await ShowPostProcessingWizard(recipe);
        }
        #endregion
    }
}
