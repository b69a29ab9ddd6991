/*
 * Opens the allergen and claim control windows, refreshes the nutrient, allergen and claim
 * controls, switches a recipe's active product master, and refreshes composition and analysis for
 * the formula being edited. Both control windows follow the same path: reuse the window already
 * held by Controller, otherwise check permissions, lazily create and initialize the shared
 * consolidated composition view model, rebuild the composition, initialize the recipe allergens or
 * claims view model, then build, register and show the window. The window's close callback clears
 * its Controller slot, and the Refresh methods act only while that slot is set. Switching the
 * active product master goes through a reentrancy flag, fetches the active product from the API,
 * hydrates it on the client, rebuilds composition and analysis, and then recalculates analysis and
 * prices.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.AllergenControl;
using Bestmix.Frontend.ViewModels.Main.Formulas.ClaimControl;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Norrorel.Framework.Security;
using Bestmix.Business.SharedFunctionExecutors;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public abstract partial class FormulaEditViewModel<TFormula> : EditViewModelBase<TFormula>,
        ISharedFormula, IFormulaCompositionViewModelConductor<TFormula>, IFormulaEditViewModel,
        IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
        where TFormula : Formula
    {
        /// <summary>
        /// Only one allergen control window exists per editor. Controller.AllergenControl holds the
        /// open window, so a second request just brings that window forward instead of building a
        /// new one.
        /// </summary>
        private async Task ShowAllergenControl()
        {
            if (Controller.AllergenControl != null)
            {
                ActivateChildWindow((ViewModelBase)Controller.AllergenControl);

                return;
            }

            var recipeAllergensViewModel = FormulaAllergensViewModel as RecipeAllergensViewModel;

            // When the recipe-level checks fail or the allergens tab is hidden, the user gets a
            // warning box and no window is built.
            if (!HasAllergenControlPermissions())
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_AllergenControlNoPermissions,
                    BestmixToken.Button_AllergenControl, MsgBoxButton.OK, MsgBoxImage.Warning);

                return;
            }

            // The consolidated composition view model is created on first use and is then shared
            // with the claim control and the Refresh methods. UpdateEntity binds it to the current
            // entity only at creation.
            if (FormulaConsolidatedCompositionViewModel == null)
            {
                FormulaConsolidatedCompositionViewModel = GetFormulaConsolidatedCompositionViewModel(); 

                FormulaConsolidatedCompositionViewModel.UpdateEntity(Entity);
            }

            if (!FormulaConsolidatedCompositionViewModel.IsInitialized)
            {
                await FormulaConsolidatedCompositionViewModel.OnInitialized();
            }

            // The consolidated composition is rebuilt every time a window opens, even when the
            // view model already existed, so the control starts from the formula's current state.
            await FormulaConsolidatedCompositionViewModel.CreateConsolidatedComposition(Entity as Formula);

            if (!recipeAllergensViewModel.IsInitialized)
            {
                await recipeAllergensViewModel.OnInitialized();
            }

            // The callback passed here clears Controller.AllergenControl when the window closes,
            // which lets the next call build a fresh window instead of activating a closed one.
            var formulaAllergenControlViewModel = new FormulaAllergenControlViewModel(recipeAllergensViewModel.Entity,
                recipeAllergensViewModel.IsActive, () =>
                {
                    Controller.AllergenControl = null;
                }, Controller.CompositionDecimals);

            // Most inputs are passed as delegates, so the control reads the current composition,
            // filters, allergen values and sequencer at each access. The two SelectedItem values
            // are captured once, at this point.
            var tabData = new FormulaAllergenControlConsolidatedCompositionTabData(() => FormulaConsolidatedCompositionViewModel.ConsolidatedComposition,
                () => FormulaConsolidatedCompositionViewModel.ConsolidatedCompositionContext.FixedFilter,
                FormulaConsolidatedCompositionViewModel.ConsolidatedCompositionContext.SelectedItem,
                () => recipeAllergensViewModel.Entity.AllergenValues,
                () => recipeAllergensViewModel.AllergensFilter,
                () => recipeAllergensViewModel.AllergenContextSequencer,
                recipeAllergensViewModel.AllergensGridContext.SelectedItem);

            await formulaAllergenControlViewModel.Initialize(tabData);

            formulaAllergenControlViewModel.SetParentConductor(this);

            // Registration happens only after initialization and just before the window is shown.
            // From then on RefreshAllergenControl treats the window as open and rebuilds the
            // composition for it.
            Controller.AllergenControl = formulaAllergenControlViewModel;

            await DialogProvider.ShowWindow(formulaAllergenControlViewModel, false, this, null);
        }

        /// <summary>
        /// Mirrors ShowAllergenControl step for step for claims, using Controller.ClaimControl, the
        /// recipe claims view model and the claim permission check.
        /// </summary>
        private async Task ShowClaimControl()
        {
            if (Controller.ClaimControl != null)
            {
                ActivateChildWindow((ViewModelBase)Controller.ClaimControl);

                return;
            }

            var recipeClaimsViewModel = FormulaClaimsViewModel as RecipeClaimsViewModel;

            if (!HasClaimControlPermissions())
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ClaimControlNoPermissions,
                    BestmixToken.Button_ClaimControl, MsgBoxButton.OK, MsgBoxImage.Warning);

                return;
            }

            if (FormulaConsolidatedCompositionViewModel == null)
            {
                FormulaConsolidatedCompositionViewModel = GetFormulaConsolidatedCompositionViewModel();
                FormulaConsolidatedCompositionViewModel.UpdateEntity(Entity);
            }

            if (!FormulaConsolidatedCompositionViewModel.IsInitialized)
            {
                await FormulaConsolidatedCompositionViewModel.OnInitialized();
            }

            await FormulaConsolidatedCompositionViewModel.CreateConsolidatedComposition(Entity as Formula);

            if (!recipeClaimsViewModel.IsInitialized)
            {
                await recipeClaimsViewModel.OnInitialized();
            }

            var formulaClaimControlViewModel = new FormulaClaimControlViewModel(recipeClaimsViewModel.Entity,
                recipeClaimsViewModel.IsActive, () =>
                {
                    Controller.ClaimControl = null;
                }, Controller.CompositionDecimals);

            var tabData = new FormulaClaimControlConsolidatedCompositionTabData(() => FormulaConsolidatedCompositionViewModel.ConsolidatedComposition,
                () => FormulaConsolidatedCompositionViewModel.ConsolidatedCompositionContext.FixedFilter,
                FormulaConsolidatedCompositionViewModel.ConsolidatedCompositionContext.SelectedItem,
                () => recipeClaimsViewModel.Entity.ClaimValues,
                () => recipeClaimsViewModel.ClaimsFilter,
                () => recipeClaimsViewModel.ClaimContextSequencer,
                recipeClaimsViewModel.ClaimsGridContext.SelectedItem);

            await formulaClaimControlViewModel.Initialize(tabData);

            formulaClaimControlViewModel.SetParentConductor(this);

            Controller.ClaimControl = formulaClaimControlViewModel;

            await DialogProvider.ShowWindow(formulaClaimControlViewModel, false, this);
        }

        /// <summary>
        /// Access needs both the recipe-level checks and a visible allergens tab.
        /// </summary>
        private bool HasAllergenControlPermissions()
        {
            return HasRecipesPermissions() && IsAllergensVisible;
        }

        /// <summary>
        /// Access needs both the recipe-level checks and a visible claims tab.
        /// </summary>
        private bool HasClaimControlPermissions()
        {
            return HasRecipesPermissions() && IsClaimsVisible;
        }

        /// <summary>
        /// Two conditions deny access. Blocked included formulas count only when the user lacks the
        /// IgnoreBlockedRecipe function permission, and any included sub formula the user cannot
        /// read also denies access. For example, a user who holds the ignore permission and can
        /// read every sub formula passes even if blocked formulas are present.
        /// </summary>
        private bool HasRecipesPermissions()
        {
            var hasBlockedFormulas = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false) == false && BlockedRecipeHelper.HasBlockedIncludedFormulas(Entity as Formula);

            // Sub formulas with Id -1 are left out of the read check. With
            // throwExceptionIfNoPermission set to false, a missing permission yields false instead
            // of an exception.
            var hasMissingSubFormulaReadPermissions = Entity.IncludedSubFormulas.Where(x => x.Id != -1).Any(subFormula => Permissions.HasDataPermission(subFormula, EntityPermission.Read, throwExceptionIfNoPermission: false) == false);

            return !hasBlockedFormulas && !hasMissingSubFormulaReadPermissions;
        }

        /// <summary>
        /// Only an explicit BlockedBySecurity of true denies access. A null Entity or a null
        /// equation makes the null-conditional chain yield null, and null != true is true, so the
        /// result falls back to HasAccessRead alone.
        /// </summary>
        public bool HasAccessRunReqEquation => HasAccessRead && Entity?.RequirementsEquation?.BlockedBySecurity != true;
        public bool HasAccessRunEvalEquation => HasAccessRead && Entity?.EvaluationEquation?.BlockedBySecurity != true;
        public bool HasAccessRunFinaEquation => HasAccessRead && Entity?.FinancialEquation?.BlockedBySecurity != true;
        public bool HasAccessRunOptimEquation => HasAccessRead && Entity?.OptimizationEquation?.BlockedBySecurity != true;

        /// <summary>
        /// Each Refresh method does nothing unless its control window is open. It rebuilds the
        /// consolidated composition before invalidating the control, so the control reloads from
        /// fresh data.
        /// </summary>
        private async Task RefreshNutrientControl()
        {
            if (Controller.NutrientControl != null)
            {
                await FormulaConsolidatedCompositionViewModel.CreateConsolidatedComposition(Entity as Formula);
                await Controller.InvalidateNutrientControl(false);
            }
        }
        private async Task RefreshAllergenControl()
        {
            if (Controller.AllergenControl != null)
            {
                await FormulaConsolidatedCompositionViewModel.CreateConsolidatedComposition(Entity as Formula);
                await Controller.InvalidateAllergenControl(false);
            }
        }

        private async Task RefreshClaimControl()
        {
            if (Controller.ClaimControl != null)
            {
                await FormulaConsolidatedCompositionViewModel.CreateConsolidatedComposition(Entity as Formula);
                await Controller.InvalidateClaimControl(false);
            }
        }
        
        /// <summary>
        /// Resolves the formula's template typed id and loads that template through ApiClient using
        /// its domain object type and id. It then copies the loaded ReportDefinitionSelections onto
        /// Controller.FormulaRelatedTemplate, so the cached template takes the freshly loaded
        /// selections.
        /// </summary>
        protected async Task RefreshTemplateReportDefinitions()
        {
            var templateTypedId = (Entity as Formula).GetTemplateTypedId();
            var templateDomainObject = (IFormulaTemplate)(await ApiClient.Get(templateTypedId.DomainType.DomainObjectType, templateTypedId.Id));
            ((IHasReportDefinitionSelections)Controller.FormulaRelatedTemplate).ReportDefinitionSelections = ((IHasReportDefinitionSelections)templateDomainObject).ReportDefinitionSelections;
        }
        /// <summary>
        /// Price comparison is gated on read access alone.
        /// </summary>
        public bool PriceComparisonEnabled => HasAccessRead;

        /// <summary>
        /// The base handler runs first. Only the ApplyIntegerConstraintsDuringOptimization key
        /// raises change notifications for the optimize tokens and image, so bound controls re-read
        /// their text and icon.
        /// </summary>
        public override async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
        {
            await base.HandleAsync(key, cancellationToken);

            if (key == BestmixWorkingDatasetKey.ApplyIntegerConstraintsDuringOptimization)
            {
                NotifyOfPropertyChange(nameof(OptimizeToken));
                NotifyOfPropertyChange(nameof(OptimizeWithCostConstraintsToken));
                NotifyOfPropertyChange(nameof(OptimizeImage));
            }
        }

        /// <summary>
        /// _inHandleActiveProductMasterChanged makes nested calls that arrive while this one is
        /// awaiting return at once. The finally block resets the flag even when the API call or
        /// hydration throws.
        /// </summary>
        public async Task HandleActiveProductMasterChanged(Recipe recipe, int? activeProductProductMasterId)
        {
            if (!_inHandleActiveProductMasterChanged)
            {
                _inHandleActiveProductMasterChanged = true;
                try
                {
                    // The new id is stored on the recipe before the API call, so it stays set even
                    // if a later step fails.
                    recipe.ActiveProductProductMasterId = activeProductProductMasterId;

                    var getActiveProductResultJson = await ExecuteFunction(
                        ApiFunction.FormulaGetActiveProduct,
                        new FormulaGetActiveProductArg(recipe.Id, activeProductProductMasterId), null);

                    var getActiveProductResult =
                        getActiveProductResultJson.Result.Json
                            .FromJson<FormulaGetActiveProductResult>();

                    var bestmixSharedBusinessServices =
                        new BestmixSharedBusinessServices(SharedBusinessServices);

                    // The previous linked product and product data are cleared first. When no
                    // product is linked, or the entity cannot use products, the editor ends up
                    // with none instead of keeping the old ones.
                    LinkedActiveProduct = null;
                    Entity.FormulaRelatedData.ProductData = null;

                    // A LinkedActiveProductId equal to default means the result carries no linked
                    // product.
                    if (getActiveProductResult.LinkedActiveProductId != default &&
                        Entity.CanUseProduct(SharedBusinessServices.Context.Permissions))
                    {
                        LinkedActiveProductInitializationData linkedActiveProductInitializationData;

                        using (NorrorelTracker.StartRequest("FormulaEditViewModel MapToLinkedActiveProductInitializationData"))
                        {
                            linkedActiveProductInitializationData =
                                MapToLinkedActiveProductInitializationData(getActiveProductResult);
                        }

                        using (NorrorelTracker.StartRequest("RecipeEditViewModel InitializeEntity"))
                        {
                            await new FormulaInitializeOnClientHelper(bestmixSharedBusinessServices)
                                .HydrateLinkedActiveProduct(Entity as Formula,
                                    recipe, linkedActiveProductInitializationData);
                        }

                        LinkedActiveProduct = linkedActiveProductInitializationData.LinkedActiveProduct;
                        // The newly linked product's General changes are marked dirty.
                        LinkedActiveProduct.ChangeManagement.FormulaChanges
                            .MakeDirty(SingleFormulaChanges.General);
                    }
                    

                    // The composition is rebuilt whether a product was linked or cleared. Analysis
                    // and nutritional charts follow only when an analysis control exists.
                    await FormulaCompositionViewModel.BuildComposition(false);

                    if (FormulaAnalysisControl != null)
                    {
                        await FormulaAnalysisControl.BuildAnalysis(true);
                        await FormulaAnalysisControl.RefreshNutritionalInfoCharts();
                    }
                }
                finally
                {
                    _inHandleActiveProductMasterChanged = false;
                }
            }
        }

        /// <summary>
        /// For a ration formulated as a concentrate, the first included sub recipe flagged
        /// IsConcentrate is used. Otherwise the entity is cast with as, which gives null when it is
        /// not a Recipe.
        /// </summary>
        public async Task HandleActiveProductMasterChanged(bool force = false)
        {
            Recipe formulaToUse = Entity as Recipe;

            var ration = Entity as Ration;

            if (ration != null && ration.FormulateAsConcentrate)
            {
                formulaToUse = Entity.IncludedSubRecipes.FirstOrDefault(x => x.IsConcentrate);
            }

            // With force set, this runs even when formulaToUse has no product master id. It never
            // runs when formulaToUse is null.
            if (formulaToUse != null && (formulaToUse.ActiveProductProductMasterId != null || force))
            {
                await HandleActiveProductMasterChanged(formulaToUse, formulaToUse.ActiveProductProductMasterId);

                // Once the product master is handled, analysis and prices are recalculated through
                // a shared function that takes the two automatic equation flags, and the result
                // goes through the usual post-function handling.
                var args = new FormulaCalculateAnalysisAndPricesArg(
                    AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation);

                var executedFormulaFunctionResult = (await ExecuteSharedFunction(
                    SharedFunction.FormulaCalculateAnalysisAndPrices,
                Entity,
                args)).Result.Json.FromJson<ExecutedFormulaFunctionResult>();

                await OnAfterExecutedFormulaFunction(executedFormulaFunctionResult);
            }
        }

        /// <summary>
        /// Converts the product and ingredient row models to domain objects. Each product gets its
        /// production property dictionaries, looked up by the string form of its typed id, and a
        /// missing entry falls back to an empty dictionary.
        /// </summary>
        public LinkedActiveProductInitializationData MapToLinkedActiveProductInitializationData(
            FormulaGetActiveProductResult getActiveProductResult)
        {
            var products = getActiveProductResult.ProductRowModels.Select(x => x.ToDomainObject())
                .ToList();
            var ingredients = getActiveProductResult
                .IngredientRowModels.Select(x => x.ToDomainObject()).ToList();
            foreach (var product in products)
            {
                product.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite =
                    getActiveProductResult.IngredientProductionPropertiesPerIngIdPerFormula.GetValueForKey(
                        product.GetTypedId().ToString()) ??
                    new Dictionary<int, ProductionProperties>();

                product.FormulaRelatedData.CustomerProductionProperties =
                    getActiveProductResult.CustomerProductionPropertiesPerDomainKeyPerFormula.GetValueForKey(
                        product.GetTypedId().ToString()) ??
                    new Dictionary<string, ProductionProperties>();
            }

            // Single throws unless exactly one product has the linked id. A default id yields null
            // instead.
            var linkedActiveProduct = getActiveProductResult.LinkedActiveProductId == default
                ? null
                : products.Single(x => x.Id == getActiveProductResult.LinkedActiveProductId);

            return new LinkedActiveProductInitializationData()
            {
                LinkedActiveProduct = linkedActiveProduct,
                Products = products,
                Ingredients = ingredients,
            };
        }

        /// <summary>
        /// Marks the parameter values dirty and flags the automatic equations to run, then
        /// refreshes the extra information view when one exists.
        /// </summary>
        public void OnParameterValueChanged()
        {
            Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.ParameterValues);
            AutomaticEquationsNeedToRun = true;
            ExtraInformationViewModel?.RefreshData();
        }

        private bool _automaticEquationsNeedToRun;
        /// <summary>
        /// The setter raises PropertyChanged only when the value actually changes, so repeated
        /// parameter edits that each set true notify just once.
        /// </summary>
        public bool AutomaticEquationsNeedToRun 
        {
            get => _automaticEquationsNeedToRun;
            set
            {
                if (_automaticEquationsNeedToRun == value) return;

                _automaticEquationsNeedToRun = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AutomaticEquationsNeedToRun)));
            }
        }

        /// <summary>
        /// The order matters: the reference nutrient on top is filled first, then a concentrate
        /// ration gets its general constraint values calculated, then extra information refreshes,
        /// and composition and analysis refresh last so they show the updated values.
        /// </summary>
        public async Task RefreshInformationOnTopCompositionAndAnalysis(bool rebuildCompositionGrid = false, bool updateFormulaAnalysisToo = true)
        {
            SharedFormulaHelper.FillReferenceNutrientOnTop(Entity, FormulaRelatedTemplate);

            if (Entity is Ration ration && ration.FormulateAsConcentrate)
            {
                await ExecuteSharedFunction(SharedFunction.RationCalculateGeneralConstraintValues, Entity);
            }
            RefreshExtraInformation();
            await RefreshCompositionAndAnalysis(rebuildCompositionGrid, updateFormulaAnalysisToo);
        }

        /// <summary>
        /// Does nothing when no analysis control exists.
        /// </summary>
        public async Task BuildAnalysisButtons()
        {
            if (FormulaAnalysisControl != null)
            {
                await FormulaAnalysisControl.BuildAnalysisButtons(Entity as Formula);
            }
        }

        /// <summary>
        /// Each part refreshes only if its view model has been created. Allergens and claims are
        /// recalculated by a single shared function call when either of their view models exists.
        /// </summary>
        private async Task RefreshCompositionAndAnalysis(bool rebuildCompositionGrid = false, bool updateFormulaAnalysisToo = true)
        {
            if (FormulaCompositionViewModel != null)
            {
                await FormulaCompositionViewModel.RefreshCompositionAndAnalysis(rebuildCompositionGrid, updateFormulaAnalysisToo);
            }

            if (FormulaConsolidatedCompositionViewModel != null)
            {
                await FormulaConsolidatedCompositionViewModel.RefreshComposition();
            }

            if (FormulaAllergensViewModel != null || FormulaClaimsViewModel != null)
            {
                await ExecuteSharedFunction(SharedFunction.FormulaCalculateAllergensAndClaims, Entity);
            }
        }
    }
}
