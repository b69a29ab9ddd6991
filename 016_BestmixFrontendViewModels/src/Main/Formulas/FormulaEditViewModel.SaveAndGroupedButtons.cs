/*
 * Holds the save helpers, toolbar setup and child-window launchers of the formula edit screen.
 * Ingredient and product prices are saved through server functions, and change flags are cleared
 * only when a save succeeds. Reason-for-change text is copied onto recipes, sub-recipes and their
 * dimensions. After a save, the composition view is refreshed and a stored previous solution may
 * be restored. Button bars and optimize labels depend on where the formula was opened and on the
 * integer-constraint and swing-warning flags. The result-parameter and nutrient-control windows
 * are single instances: they are reactivated while open and released by their close callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.ProductMasters;
using Bestmix.Domain.Enums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.NutrientControl;
using Newtonsoft.Json;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public abstract partial class FormulaEditViewModel<TFormula> : EditViewModelBase<TFormula>, ISharedFormula, IFormulaCompositionViewModelConductor<TFormula>
        where TFormula : Formula
    {
        #region SaveIngredientPrices

        /// <summary>
        /// Returns false only when the shared function returns a token, which is shown as a
        /// warning. It returns true when prices were not dirty or the save returned no token.
        /// </summary>
        private async Task<bool> SaveIngredientPrices()
        {
            if (Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.Prices))
            {
                // A null Json leaves the token null through the null-conditional call, which
                // counts as a successful save.
                string json = (await ExecuteSharedFunction(SharedFunction.FormulaSaveIngredientPrices, Entity)).Result.Json;
                TokenWithParameters? tokenWithParameters = json?.FromJson<TokenWithParameters>();
                if (tokenWithParameters != null)
                {
                    DialogProvider.ShowMessageBox(this, tokenWithParameters.ToTranslateToken(),
                        BestmixToken.MsgBox_SavePricesTitle, MsgBoxButton.OK, MsgBoxImage.Warning);
                    return false;
                }
                else
                {
                    // The Prices flag is cleared only on success, so after a failed save the
                    // prices stay dirty and are sent again on the next save.
                    Entity.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.Prices);
                }
            }

            return true;
        }

        #endregion

        #region SaveProductPrices

        /// <summary>
        /// Always returns true, even when the API call fails. A failure only leaves
        /// OverlayPriceChanged set, so those prices are sent again later. Formulas that are not
        /// rations return at once.
        /// </summary>
        private async Task<bool> SaveProductPrices()
        {
            if (IsRation == false)
            {
                return true;
            }

            // Only sub-products whose overlay price was changed and whose CloneFromId is 0 are
            // sent. The currency falls back to Wds.CurrencyId, or to its default value when that
            // is null.
            List<ProductMasterCustomerPriceData> productMasterCustomerPriceDatas = Entity.IncludedSubProducts
                .Where(x => x.OverlayPriceChanged && x.CloneFromId == 0)
                .Select(x => new ProductMasterCustomerPriceData
                {
                    CustomerId = Entity.CustomerId,
                    ProductMasterId = x.ProductMasterId,
                    CurrencyId = x.CurrencyId ?? Wds.CurrencyId.GetValueOrDefault(),
                    Price = x.OverlayPrice
                }).ToList();

            // An empty list skips the API call entirely.
            if (productMasterCustomerPriceDatas.Any())
            {
                FunctionResponse result = await ExecuteFunction(
                    ApiFunction.RationSaveProductMasterCustomerPrices, Entity,
                    new FunctionArgument().WithJsonObject(productMasterCustomerPriceDatas));
                if (result.Success)
                {
                    // The flag is reset on every included sub-product, not just the ones that were
                    // sent.
                    Entity.IncludedSubProducts.ForEach(x => x.OverlayPriceChanged = false);
                }
            }

            return true;
        }

        #endregion

        #region SetReasonForChange

        /// <summary>
        /// For a recipe, the text goes onto the recipe, its dimension, every included sub-recipe
        /// and their dimensions. For a ration, only its included sub-recipes and their dimensions
        /// get it. Any other entity type matches no case and is left unchanged.
        /// </summary>
        private void SetReasonForChangeOnEntity()
        {
            // The dimension is optional, so it is only written when present.
            void SetOnFormulaAndDimension(Recipe recipe)
            {
                recipe.ReasonForChange = ReasonForChange.ReasonForChange;
                if (recipe.RecipeDimension != null)
                {
                    recipe.RecipeDimension.ReasonForChange = ReasonForChange.ReasonForChange;
                }
            }

            switch (Entity)
            {
                case Recipe recipe:
                    SetOnFormulaAndDimension(recipe);
                    recipe.IncludedSubRecipes.ForEach(SetOnFormulaAndDimension);
                    break;
                case Ration ration:
                    ration.IncludedSubRecipes.ForEach(SetOnFormulaAndDimension);
                    break;
            }
        }

        /// <summary>
        /// Unlike SetReasonForChangeOnEntity, only dimensions are written. A dimension qualifies
        /// only if it belongs to the main entity, to a sub-recipe listed in SubRecipesToSave, or is
        /// new, so other sub-recipe dimensions keep their earlier reason.
        /// </summary>
        private void SetReasonForChangeOnDimension()
        {
            void SetOnDimension(Recipe recipe)
            {
                if (recipe.RecipeDimension != null
                    && (recipe == Entity || Entity.SubFormulaChanges.SubRecipesToSave.Contains(recipe.GetTypedId())
                                         || recipe.RecipeDimension.IsNew))
                {
                    recipe.RecipeDimension.ReasonForChange = ReasonForChange.ReasonForChange;
                }
            }

            switch (Entity)
            {
                case Recipe recipe:
                    SetOnDimension(recipe);
                    recipe.IncludedSubRecipes.ForEach(SetOnDimension);
                    break;
                case Ration ration:
                    ration.IncludedSubRecipes.ForEach(SetOnDimension);
                    break;
            }
        }

        #endregion

        #region SaveChangedSubRecipes

        /// <summary>
        /// Makes one awaited call per sub-recipe, one at a time, each with a one-item typed-id
        /// list. The flag picks Fixed or Manual for all of them. An empty list makes no calls, and
        /// the call results are not checked.
        /// </summary>
        public async Task SaveChangedSubRecipes(List<RecipeBase> subRecipes, bool saveSubrecipesAsFixed)
        {
            BestmixFormulaCompositionState compositionState = saveSubrecipesAsFixed
                ? BestmixFormulaCompositionState.Fixed
                : BestmixFormulaCompositionState.Manual;
            foreach (RecipeBase subRecipe in subRecipes)
            {
                NorrorelTypedId typedId = subRecipe.GetTypedId();
                await ExecuteSharedFunction(SharedFunction.FormulaSetCompositionStateInc, Entity,
                    new FunctionArgument().WithTypedIdList([typedId]).WithEnum(compositionState));
            }
        }

        #endregion

        #region AfterSave

        public override async Task OnAfterEntitySaved()
        {
            // The base step runs first, as in every other edit screen; the prices were already
            // saved before the entity save (CheckEntityChanges), as the user chose.
            await base.OnAfterEntitySaved();
            // The new-material icons are removed after every save, but the composition is rebuilt
            // only when constraints were saved.
            if (FormulaCompositionViewModel != null)
            {
                FormulaCompositionViewModel.RemoveIconForNewlyAddedMaterials();
                if (_constraintsAreSaved)
                {
                    await FormulaCompositionViewModel.BuildComposition();
                }
            }

            // Restore runs only when _alwaysSetPreviousSolution is set,
            // _alwaysSavePreviousSolution is not, the save is not save-and-close, and the formula
            // is not a product. The stored formula is passed as JSON.
            if (_alwaysSetPreviousSolution && !_alwaysSavePreviousSolution && !_isSaveAndClose && !IsProduct)
            {
                await ExecuteSharedFunction(SharedFunction.FormulaRestorePreviousSolutionToOriginal, Entity,
                    new FunctionArgument().WithJsonObject(_formulaToRestorePreviousSolutionTo));
            }
        }

        #endregion

        #region OptimizeButtonProperties

        /// <summary>
        /// Computed on each read from the virtual getters below, so derived screens can change the
        /// labels.
        /// </summary>
        public NorrorelTranslateToken OptimizeToken => GetOptimizeToken();

        public NorrorelTranslateToken OptimizeWithCostConstraintsToken => GetOptimizeWithCostConstraintsToken();

        /// <summary>
        /// The warning image is used when integer constraints are off or the swing warning is on.
        /// For example, integer on with swing off gives the plain Optimize image.
        /// </summary>
        public NorrorelImage OptimizeImage => !OptimizeWithIntegerConstraints || ShowSwingOptimizeWarning
            ? BestmixImage.OptimizeWarning
            : BestmixImage.Optimize;

        #endregion

        #region GroupedButtons

        /// <summary>
        /// Project and multiblend openings replace the base bar with a priority-10 group: OK saves
        /// and closes (Ctrl+W, enabled by CanSave, gated by HasAccessSave), and Cancel closes
        /// (Ctrl+F4, gated by HasAccessRead). All other openings use the base bar.
        /// </summary>
        protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
        {
            if (FormulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Project,
                FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe))
            {
                NorrorelMenuItemGroupCollection buttonGroupsCollection = new NorrorelMenuItemGroupCollection();

                NorrorelMenuItemCollection group = buttonGroupsCollection.GetOrCreateGroupWithPriority(10);
                group.Add(new NorrorelMenuButton(NorrorelTranslateToken.Ok, NorrorelImage.Ok,
                    CommandBuilder.CreateAsync(x => SaveAndClose(), x => CanSave, Key.W, ModifierKeys.Control), () => HasAccessSave, 10));

                group.Add(new NorrorelMenuButton(NorrorelTranslateToken.Cancel, NorrorelImage.Cancel,
                    CommandBuilder.CreateAsync(x => TryCloseAsync(), null, Key.F4, ModifierKeys.Control), () => HasAccessRead, 50));

                // For these openings, customization also adds the save-in-dimension button to the
                // same priority-10 group.
                await CustomizeGroupedButtonBar(buttonGroupsCollection);

                return buttonGroupsCollection;
            }
            else
            {
                return await base.CreateGroupedButtons();
            }
        }

        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);
            await TryCreateButtonGroupsAsync(buttonGroupsCollection);

            //Save dimension button on SubRecipes is created in FormulaSubFormulasViewModel.
            NorrorelMenuItemCollection group;
            // Only the same three openings as in CreateGroupedButtons get this button. It is
            // enabled only when CanSave is true and the entity is a RecipeBase with a dimension.
            // The window closes only after SaveInDimension completes.
            switch (FormulaOpenedFrom)
            {
                case FormulaOpenedFrom.Project:
                case FormulaOpenedFrom.Multiblend_MainRecipe:
                case FormulaOpenedFrom.Multiblend_SubRecipe:
                    group = buttonGroupsCollection.GetOrCreateGroupWithPriority(10);
                    group.Add(new NorrorelMenuButton(NorrorelTranslateToken.Button_SaveInDimension, NorrorelImage.Ok,
                        CommandBuilder.CreateAsync(async o =>
                        {
                            await SaveInDimension();
                            await TryCloseAsync(true);
                        }, x => CanSave && (Entity as RecipeBase)?.RecipeDimension != null, Key.None, ModifierKeys.None, true), noHintInTooltip: false));
                    break;
            }
        }

        internal void ButtonCalveTixLivestock(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            // Project openings still get the CalveTix button; only the two multiblend openings, or
            // a missing feature, suppress it.
            if (FormulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe)
                && Permissions.HasFeature(BestmixFeature.CalveTixFeedonly))
            {
                buttonGroupsCollection.GetOrCreateGroupWithPriority(110).Add(new NorrorelMenuButton(BestmixToken.Button_CalveTix,
                    BestmixImage.CalveTix,
                    CommandBuilder.CreateAsync(() => OpenCalveTixHelper.OpenCalveTix(this, _appSettings)),
                    () => HasAccessRead, false));
            }
        }

        #endregion

        #region Optimize

        /// <summary>
        /// The four flag combinations map as follows: integer off and swing on gives
        /// SwingAndIntOptimizeWarning; integer off and swing off gives OptimizeWarning; integer on
        /// and swing on gives SwingOptimizeWarning; integer on and swing off gives Optimize.
        /// </summary>
        protected virtual NorrorelTranslateToken GetOptimizeToken()
        {
            if (!OptimizeWithIntegerConstraints && ShowSwingOptimizeWarning)
            {
                return BestmixToken.Button_SwingAndIntOptimizeWarning;
            }

            if (!OptimizeWithIntegerConstraints && !ShowSwingOptimizeWarning)
            {
                return BestmixToken.Button_OptimizeWarning;
            }

            if (OptimizeWithIntegerConstraints && ShowSwingOptimizeWarning)
            {
                return BestmixToken.Button_SwingOptimizeWarning;
            }

            return BestmixToken.Button_Optimize;
        }

        /// <summary>
        /// Uses the same matrix as GetOptimizeToken, for the cost-constraint variant: integer off
        /// picks by swing, then swing alone, then the plain label.
        /// </summary>
        protected virtual NorrorelTranslateToken GetOptimizeWithCostConstraintsToken()
        {
            if (!OptimizeWithIntegerConstraints)
            {
                return ShowSwingOptimizeWarning
                    ? BestmixToken.Button_OptimizeWithCostConstraintsWithoutIntegerAndSwingConstraints
                    : BestmixToken.Button_OptimizeWithCostConstraintsWithoutIntegerConstraints;
            }

            if (ShowSwingOptimizeWarning)
            {
                return BestmixToken.Button_OptimizeWithCostConstraintsWithoutSwingConstraints;
            }

            return BestmixToken.Button_OptimizeWithCostConstraints;
        }

        #endregion

        #region ResultParameters

        private async Task ShowResultParameters()
        {
            // While the window is open it is only brought to the front. The CloseCallback below
            // resets the field, so the next call builds a fresh window.
            if (_resultParametersWindow != null)
            {
                ActivateChildWindow(_resultParametersWindow);
                return;
            }

            InputResultParametersViewModel<TFormula> inputResultParameters = await CreateInputResultParametersForDialog();
            _resultParametersWindow = new FormulaResultParametersViewModel<TFormula>(Entity, inputResultParameters)
            {
                CloseCallback = () => _resultParametersWindow = null
            };
            _resultParametersWindow.SetParentConductor(this);
            await DialogProvider.ShowWindow(_resultParametersWindow, false, this);
        }

        private async Task<InputResultParametersViewModel<TFormula>> CreateInputResultParametersForDialog()
        {
            // Each grid key is passed twice. OnParameterValueChanged and SetParameterValue are
            // handed over as callbacks for edits made in the grids.
            InputResultParametersViewModel<TFormula> inputResultParameters = new InputResultParametersViewModel<TFormula>(
                Entity, FormulaRelatedTemplate,
                Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_InputParametersGrid),
                Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_ResultParametersGrid),
                Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_InputParametersGrid),
                Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_ResultParametersGrid),
                OnParameterValueChanged, true, SetParameterValue);

            // The MinMax permission fills both of the last two slots.
            ParametersFromTemplateViewModel.ParameterEditPermissions parameterEditPermissions =
                new ParametersFromTemplateViewModel.ParameterEditPermissions(HasFunctionManageResultParameterValues,
                    HasFunctionManageResultParameterTargets, HasFunctionManageResultParameterMinMax,
                    HasFunctionManageResultParameterMinMax);

            // The parameters are built before the window exists. The second argument is true for
            // every formula that is not a product.
            await inputResultParameters.BuildInputResultParameters(Controller.ShowReference, !IsProduct, parameterEditPermissions);

            return inputResultParameters;
        }

        private async Task SetParameterValue(ParameterValue parameterValue, ParameterType typeOfParameter, object value, object oldCellValue)
        {
            // Delegates to the push-pull helper, using the controller's shared cache.
            await FormulaPushPullFrameworkViewModelHelper.SetParameterValue(this, parameterValue, Controller.FormulaPushPullFrameworkCacheHelper, typeOfParameter, value, oldCellValue, Entity);
        }
        #endregion

        #region NutrientControl

        private async Task ShowNutrientControl()
        {
            // Without a composition view model there is nothing to show, so the call does nothing.
            if (FormulaCompositionViewModel == null)
            {
                return;
            }

            // The single instance is kept on the controller rather than on this view model, and is
            // reactivated if it already exists.
            if (Controller.NutrientControl != null)
            {
                ActivateChildWindow((ViewModelBase)Controller.NutrientControl);
                return;
            }

            // These preparation steps must finish before the tab data below is created, because
            // that data reads from the composition, consolidated and total-composition controls.
            if (FormulaCompositionViewModel.IsInitialized == false)
            {
                await FormulaCompositionViewModel.OnInitialized();
            }

            if (IsConsolidatedVisible)
            {
                await FormulaConsolidatedCompositionViewModel.CreateConsolidatedComposition(Entity);
            }

            if (FormulaCompositionViewModel.IsConcentrateView)
            {
                await FormulaCompositionViewModel.InitializeTotalComposition();
            }

            // The close callback clears the controller reference so the window can be reopened. It
            // also clears the total composition that was initialized above for the concentrate
            // view.
            FormulaNutrientControlViewModel<TFormula> formulaNutrientControlViewModel = new FormulaNutrientControlViewModel<TFormula>(Entity,
                LastFocusedScreenSection, LastFocusedTabSection, () =>
                {
                    Controller.NutrientControl = null;
                    if (FormulaCompositionViewModel.IsConcentrateView)
                    {
                        FormulaCompositionViewModel.FormulaTotalCompositionControl.Clear(true);
                    }
                }, Controller.CompositionDecimals, IsConsolidatedVisible);

            // The lists and filters are passed as lambdas and read when the window needs them. The
            // selected items are captured once, at creation.
            FormulaNutrientControlCompositionTabData compositionData = new FormulaNutrientControlCompositionTabData(
                () => FormulaCompositionViewModel.FormulaTotalCompositionControl.FilteredComposition,
                () => FormulaCompositionViewModel.FormulaTotalCompositionControl.CompositionFilter,
                FormulaCompositionViewModel.FormulaTotalCompositionControl.CompositionContext.SelectedItem,
                () => FormulaCompositionViewModel.FormulaAnalysisControl.Analysis,
                () => FormulaCompositionViewModel.FormulaAnalysisControl.AnalysisFilter,
                () => FormulaCompositionViewModel.FormulaAnalysisControl.AnalysisContextSequencer,
                FormulaCompositionViewModel.FormulaAnalysisControl.AnalysisContext.SelectedItem);

            // Consolidated tab data exists only when the consolidated view is visible; otherwise
            // null is passed.
            FormulaNutrientControlConsolidatedCompositionTabData consolidatedCompositionData =
                IsConsolidatedVisible
                    ? new FormulaNutrientControlConsolidatedCompositionTabData(
                        () => FormulaConsolidatedCompositionViewModel.ConsolidatedComposition,
                        () => FormulaConsolidatedCompositionViewModel.ConsolidatedCompositionContext.FixedFilter,
                        FormulaConsolidatedCompositionViewModel.ConsolidatedCompositionContext.SelectedItem,
                        () => FormulaAnalysisControl.Analysis,
                        () => FormulaAnalysisControl.AnalysisFilter,
                        () => FormulaAnalysisControl.AnalysisContextSequencer,
                        FormulaAnalysisControl.AnalysisContext.SelectedItem)
                    : null;

            await formulaNutrientControlViewModel.Initialize(compositionData, consolidatedCompositionData);
            formulaNutrientControlViewModel.SetParentConductor(this);

            // The window is registered before the awaited show, so a repeat call while the window
            // is open activates it instead of creating a second one.
            Controller.NutrientControl = formulaNutrientControlViewModel;
            await DialogProvider.ShowWindow(formulaNutrientControlViewModel, false, this);
        }

        #endregion
    }
}
