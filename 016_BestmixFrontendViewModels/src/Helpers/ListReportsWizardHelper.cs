/*
 * Builds the report menu buttons for the recipe, ingredient, product and ration overviews and
 * opens the configuration-driven list-report wizards behind them. Each button appears only when
 * the matching function permission holds, and its command starts one wizard method. Each wizard
 * method first puts a new shared-state object into _sharedState and loads the saved configurations
 * and a default configuration. It then builds the ordered pages, which all share that state, and
 * adds plugins that save the configuration and the spreadsheet definition. It closes or keeps the
 * calling view model and shows the wizard owned by _wizardOwner. Several paths then close the
 * configuration and set both view-model fields to null, after which the helper cannot build
 * buttons or start another wizard.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Frontend.ViewModels.Main.Products;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.ListReports.RecipeNutrientDeviations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Bestmix.Business.Helpers;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

    /// <summary>
    /// Works from two view models: _viewModelBase supplies permissions, the command builder and the
    /// client context, and is usually closed before a wizard opens, while _wizardOwner owns the
    /// wizard dialog and supplies the tab manager. An instance holds one _sharedState at a time,
    /// and each wizard start replaces it.
    /// </summary>
    public class ListReportsWizardHelper
    {
        /// <summary>
        /// Source of Permissions, CommandBuilder, ClientContext, UserSettingsService and
        /// DialogProvider. Several wizard paths set it to null when they end, and after that every
        /// permission getter and button method on this instance throws when it reads it.
        /// </summary>
        private ViewModelBase _viewModelBase;
        /// <summary>
        /// Set at the start of each wizard method, before any page is built, because every page,
        /// both plugins and ConfigurationHelper.CloseConfiguration receive this same object. It
        /// stays null until the first wizard starts.
        /// </summary>
        private ISharedConfiguration _sharedState;
        /// <summary>
        /// Passed as the owner to DialogProvider.ShowWizard. The Has...Closed checks cast it to a
        /// concrete overview type, so it must match the menu it serves: RecipeOverviewViewModel for
        /// the recipe buttons, IngredientOverviewViewModel for the ingredient buttons and
        /// ProductOverviewViewModel for the product buttons.
        /// </summary>
        private ViewModelBase _wizardOwner;

        /// <summary>
        /// Each HasFunction getter asks the current permissions every time it is read and caches
        /// nothing, so a button list reflects the permissions at the moment its Get...Buttons
        /// method runs.
        /// </summary>
        public bool HasFunctionIngredientAnalysisValues
        {
            get { return _viewModelBase.Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_AnalysisValues); }
        }

        public bool HasFunctionIngredientOverviewReport
        {
            get { return _viewModelBase.Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_OverviewReport); }
        }

        public bool HasFunctionIngredientPricesReport
        {
            get { return _viewModelBase.Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_PricesReport); }
        }

        public bool HasFunctionIngredientDeclarationReport
        {
            get { return _viewModelBase.Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_DeclarationReport); }
        }

        /// <summary>
        /// Gated by the ingredient allergen-values permission, although the property and its button
        /// speak of allergens and claims.
        /// </summary>
        public bool HasFunctionIngredientAllergensAndClaimsReport
        {
            get { return _viewModelBase.Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_AllergenValuesReport); }
        }

        public bool HasFunctionProductCompareReport
        {
            get { return _viewModelBase.Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_CompareReport); }
        }

        public bool HasFunctionRecipeMaterialConsumptionReport
        {
            get { return _viewModelBase.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_MaterialConsumptionReport); }
        }

        public bool HasFunctionRecipeOverviewReport
        {
            get { return _viewModelBase.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_OverviewReport); }
        }

        public bool HasFunctionRecipeCompareReport
        {
            get { return _viewModelBase.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_CompareReport); }
        }

        public bool HasFunctionRationCompareReport
        {
            get { return _viewModelBase.Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_CompareReport); }
        }

        public bool HasFunctionRationOverviewReport
        {
            get { return _viewModelBase.Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_OverviewReport); }
        }
        public bool HasFunctionRecipePricesReport
        {
            get { return _viewModelBase.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_PricesReport); }
        }

        public bool HasFunctionProductPricesReport
        {
            get { return _viewModelBase.Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_PricesReport); }
        }

        /// <summary>
        /// Gates the forecast list compare button in both the recipe and the ration menu. The
        /// ration menu also requires the ShowHidden feature.
        /// </summary>
        public bool HasFunctionForecastListCompareReport
        {
            get { return _viewModelBase.Permissions.HasFunctionPermission(BestmixFunctionPermission.ForecastListFunction_CompareReport); }
        }

        /// <summary>
        /// Backed by a recipe function permission and used only in the recipe menu.
        /// </summary>
        public bool HasFunctionNutrientDeviationReport
        {
            get { return _viewModelBase.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_NutrientDeviationReport); }
        }

        /// <summary>
        /// Read after a wizard closes to decide whether to call CloseConfiguration. A null
        /// Configuration or null Settings yields false because of the null-conditional chain, so
        /// only an explicit ShowReportPreview of true closes the configuration. _sharedState itself
        /// must already be set.
        /// </summary>
        private bool CanCloseConfiguration
        {
            get { return _sharedState.Configuration?.Settings?.ShowReportPreview == true; }
        }

        /// <summary>
        /// Only stores the two view models. _sharedState stays unset until a wizard method assigns
        /// it. Both arguments may be the same view model or different ones.
        /// </summary>
        public ListReportsWizardHelper(ViewModelBase viewModelBase, ViewModelBase wizardOwner)
        {
            _viewModelBase = viewModelBase;
            _wizardOwner = wizardOwner;
        }

        /// <summary>
        /// Used as the can-execute check of the recipe buttons, so they are disabled while the
        /// owner shows a report wizard. If _wizardOwner is not a RecipeOverviewViewModel, the
        /// as-cast yields null and reading HasReportWizardOpen throws a NullReferenceException.
        /// </summary>
        private bool HasRecipeReportWizardsClosed()
        {
            return !((_wizardOwner as RecipeOverviewViewModel).HasReportWizardOpen);
        }

        /// <summary>
        /// Adds buttons in a fixed order (compare, prices, overview, material consumption, forecast
        /// lists, nutrient deviation) and skips any the user lacks permission for, so the
        /// collection can be empty. The lambdas capture the selectedIds reference rather than a
        /// copy of its items, so the wizard sees the list as it stands when the command runs.
        /// Shortcuts: Ctrl+P compare, Ctrl+Q prices, Ctrl+D overview, Ctrl+M consumption; the last
        /// two buttons have none.
        /// </summary>
        public NorrorelMenuItemCollection GetRecipeListReportsButtons(List<int> selectedIds)
        {
            var result = new NorrorelMenuItemCollection();

            if (this.HasFunctionRecipeCompareReport)
            {
                result.Add(new NorrorelMenuButton(BestmixToken.UILabel_RecipeCompare, BestmixImage.CompareReport,
                        _viewModelBase.CommandBuilder.CreateAsync(() => this.ShowRecipeCompareReportWizard(selectedIds), this.HasRecipeReportWizardsClosed, Key.P, ModifierKeys.Control)));
            }

            if (this.HasFunctionRecipePricesReport)
            {
                // This button passes null as its can-execute check, so unlike its siblings it does
                // not wait for the owner's report wizard to close.
                result.Add(new NorrorelMenuButton(BestmixToken.UiLabel_RecipePricesReport, BestmixImage.Price,
                    _viewModelBase.CommandBuilder.CreateAsync(() => this.ShowRecipePricesReportWizard(selectedIds), null, Key.Q, ModifierKeys.Control)));
            }

            if (this.HasFunctionRecipeOverviewReport)
            {
                // Passes the method group directly because the overview report does not use the
                // selected ids.
                result.Add(new NorrorelMenuButton(
                    BestmixToken.UILabel_OverviewReport, BestmixImage.OverviewReports,
                    _viewModelBase.CommandBuilder.CreateAsync(ShowRecipeOverviewReportWizard, this.HasRecipeReportWizardsClosed, Key.D, ModifierKeys.Control)));
            }

            if (this.HasFunctionRecipeMaterialConsumptionReport)
            {
                result.Add(new NorrorelMenuButton(
                    BestmixToken.UILabel_MaterialConsumption, BestmixImage.MaterialConsumption,
                    _viewModelBase.CommandBuilder.CreateAsync(() => this.ShowRecipeMaterialConsumptionWizard(selectedIds), this.HasRecipeReportWizardsClosed, Key.M, ModifierKeys.Control)));
            }

            if (this.HasFunctionForecastListCompareReport)
            {
                // The label depends on the session permission set: ForecastLists when
                // IsProductSpecification is true, CompareForecastLists otherwise. Recipe ids are
                // passed with RecipeOverview as the origin, so ShowForecastListCompareWizard
                // treats them as preselected recipes.
                result.Add(new NorrorelMenuButton(
                    ((_viewModelBase.ClientContext as INorrorelContext).Session.PermissionSet).IsProductSpecification()
                        ? BestmixToken.UiLabel_ForecastLists
                        : BestmixToken.UiLabel_CompareForecastLists, BestmixImage.CompareForecastList,
                    _viewModelBase.CommandBuilder.CreateAsync(() => this.ShowForecastListCompareWizard(selectedIds, ForecastListCompareReportOpenedFrom.RecipeOverview),
                        this.HasRecipeReportWizardsClosed, Key.None, ModifierKeys.None))
                    );
            }

            if (this.HasFunctionNutrientDeviationReport)
            {
                result.Add(new NorrorelMenuButton(
                    BestmixToken.UiLabel_NutrientDeviation, BestmixImage.NutrientDeviationReport,
                    _viewModelBase.CommandBuilder.CreateAsync(() => this.ShowRecipeNutrientDeviationReportWizard(selectedIds), this.HasRecipeReportWizardsClosed, Key.None, ModifierKeys.None))
                    );
            }
            

            return result;
        }

        /// <summary>
        /// Closes the calling view model first, then lets the recipe overview open its own report
        /// wizard.
        /// </summary>
        private async Task ShowRecipeOverviewReportWizard()
        {
            await _viewModelBase.TryCloseAsync();
            await (_wizardOwner as RecipeOverviewViewModel).ShowReportWizard(false);
        }

        /// <summary>
        /// Pages are config selection, recipes (Main slot), settings, then spreadsheet.
        /// ShowMaterialConsumptionWizard depends on this order because it casts the first page to
        /// SelectConfigurationViewModel and the last to the recipe-consumption spreadsheet.
        /// </summary>
        async Task ShowRecipeMaterialConsumptionWizard(List<int> selectedIds)
        {
            // A new state object for each run, so the pages and plugins built below share nothing
            // with a previous wizard.
            _sharedState = new SharedRecipeConsumption();
            var configurations = (await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.ListReportRecipeMaterialConsumption)).ToList();

            // A null id list becomes an empty list, so the configuration starts with no
            // preselected recipes instead of receiving null.
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(selectedIds ?? new List<int>(), null, false);
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.ListReportRecipeMaterialConsumption, selectedEntitiesForConfiguration);

            var configurationNavigationKey = UserSettingKey.CreateSelectConfigurationUserSettingKeysForListReports(BestmixDomainType.Recipe.Name);
            // Unlike the recipe compare and prices wizards, this one uses GetRecipeFilter, which
            // may also hide blocked recipes.
            NorrorelFilter<ListRecipe> recipeFilter = GetRecipeFilter();

            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, configurationNavigationKey, _wizardOwner.TabManager)                 { 
                            // The set-configuration page is given the shared list-report
                            // navigation key, while the constructor receives the recipe-specific
                            // key built above.
                            Header = BestmixToken.Select_Configuration,
                            DisplayIsPublic = false,
                            ConfigurationNavigationKey = UserSettingKey.ListReportsConfigurationNavigation
                    },
                 new SelectWithListControlViewModel<ListRecipe>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, null, recipeFilter),
                new SettingsViewModel(_sharedState, BestmixToken.UiLabel_Settings, null, defaultConfiguration),
                new SpreadsheetControlViewModel<ISharedRecipeConsumption>((ISharedRecipeConsumption)_sharedState)
            };

            // The window-size setting key combines the Recipe and Site domain names with the
            // ProductionProperties custom type, so this wizard remembers its own size.
            await ShowMaterialConsumptionWizard(wizardPages, BestmixToken.UILabel_RecipesMaterialConsumption,
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(
                    BestmixDomainType.Recipe.Name, BestmixDomainType.Site.Name, null, BestmixConfigurationCustomType.ProductionProperties.Name),
                defaultConfiguration);
        }

        /// <summary>
        /// Shared tail of the material consumption wizard: it wraps the pages with the two save
        /// plugins, closes the calling view model, shows the wizard, closes the configuration if
        /// preview is on, and then clears both view-model fields.
        /// </summary>
        private async Task ShowMaterialConsumptionWizard(
            List<IWizardPageViewModel> wizardPages,
            NorrorelTranslateToken displayToken,
            NorrorelUserSettingKey userSettingKey,
            Configuration defaultConfiguration)
        {
            var selectConfigurationPage = (SelectConfigurationViewModel)wizardPages.First();
            // OfType keeps only the pages that implement IHasSelection, in page order. Those pages
            // are the selections the save plugin stores into the configuration.
            var wizardControls = wizardPages.OfType<IHasSelection>().ToList();

            var saveConfigurationPlugin = new SaveConfigurationPlugin(selectConfigurationPage, wizardControls);
            // Both casts throw InvalidCastException unless the last page is a
            // SpreadsheetControlViewModel<ISharedRecipeConsumption> and _sharedState implements
            // ISharedRecipeConsumption.
            var savePageDefinitionConfigurationPlugin = new SaveSpreadsheetDefinitionConfigurationPlugin<ISharedRecipeConsumption>((SpreadsheetControlViewModel<ISharedRecipeConsumption>)wizardPages.Last(), (ISharedRecipeConsumption)_sharedState, BestmixSpreadsheetDefinitionType.RecipeMaterialConsumption);

            // The stored window setting is used when one exists; otherwise the window opens at
            // 1400 by 800.
            var wizardSettings = new WizardSettings(
                displayToken,
                BestmixImage.MaterialConsumption,
                _viewModelBase.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(userSettingKey, defaultwidth: 1400, defaultheight: 800), UserSettingKey.WizardProgressBarIsCollapsed);

            var wizardContext = new WizardContext(wizardPages, new List<IWizardPlugin>
                    {
                        saveConfigurationPlugin,
                        savePageDefinitionConfigurationPlugin,
                    }, wizardSettings);

            // Closes the calling view model before the modal wizard opens, so the wizard is owned
            // only by _wizardOwner.
            await _viewModelBase.TryCloseAsync();

            // The result of ShowWizard does not change what follows: execution goes on to the
            // configuration close in either case.
            if (await _viewModelBase.DialogProvider.ShowWizard(wizardContext, _wizardOwner))
            {
                await Task.CompletedTask;
            }

            // Closes the configuration only when report preview is enabled in its settings.
            if (CanCloseConfiguration)
            {
                await ConfigurationHelper.CloseConfiguration(_sharedState, defaultConfiguration);
            }
            // Both fields become null, so this helper instance cannot start another wizard or
            // build buttons after this point.
            _viewModelBase = null;
            _wizardOwner = null;
        }

        /// <summary>
        /// Builds the pages and plugins directly with the Perf page variants instead of going
        /// through a shared tail. It neither closes the configuration nor clears the view-model
        /// fields afterwards. selectedIds is passed as received here, without the null-to-empty
        /// replacement other wizards apply.
        /// </summary>
        private async Task ShowRecipeNutrientDeviationReportWizard(List<int> selectedIds)
        {
            _sharedState = new SharedRecipeNutrientDeviations();
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(selectedIds, null, false);

            // The third argument passes the composed type's own Name, which the other overload
            // calls omit.
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.ListReportRecipeNutrientDeviation, selectedEntitiesForConfiguration, BestmixConfigurationComposedType.ListReportRecipeNutrientDeviation.Name);
            var configurationNavigationKey = UserSettingKey.CreateSelectConfigurationUserSettingKeysForListReports(BestmixDomainType.Recipe.Name);

            var configurations = await ConfigurationHelper.GetConfigurations(
                BestmixConfigurationComposedType.ListReportRecipeNutrientDeviation);

            //Wizardstappen
            var selectConfigPage = new SelectConfigurationPerfViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration,
                 configurationNavigationKey, _wizardOwner.TabManager);

            NorrorelFilter<ListRecipe> recipeFilter = GetRecipeFilter();

            // Recipes come from the Main slot and allow multi-select in folder navigation. The
            // filter may exclude blocked recipes, depending on the user's permissions.
            var selectRecipesPage = new SelectWithListControlPerfViewModel<ListRecipe>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, multiSelectFolderNavigation: true, filter: recipeFilter);
            var settingsConfigurationPage = new ConfigurationSettingsPerfViewModel(_sharedState, BestmixToken.UiLabel_Settings);
            // Uses a spreadsheet page specific to nutrient deviations instead of the generic
            // SpreadsheetControlViewModel.
            var spreadsheetControlpage =
                new RecipeNutrientDeviationsSpreadsheetControlViewModel((SharedRecipeNutrientDeviations) _sharedState);

            //Plugins
            var wizardControls = new List<IHasSelection> { selectRecipesPage };
            // Only the recipe page's selection is saved into the configuration. The settings page
            // is not in this list.
            var saveConfigurationPlugin = new SaveConfigurationPerfPlugin(selectConfigPage, wizardControls);
            var savePageDefinitionConfigurationPlugin = new SaveSpreadsheetDefinitionConfigurationPlugin<SharedRecipeNutrientDeviations>(spreadsheetControlpage, (SharedRecipeNutrientDeviations)_sharedState, BestmixSpreadsheetDefinitionType.RecipeNutrientDeviation);
            var wizardPlugins = new List<IWizardPlugin>(2)
            {
                saveConfigurationPlugin,
                savePageDefinitionConfigurationPlugin
            };

            // The window size is keyed by the Recipe and Nutrient domain names and read through
            // _wizardOwner's user settings service.
            var wizardSettings = new WizardSettings(BestmixToken.UiLabel_NutrientDeviation, BestmixImage.NutrientDeviationReport, _wizardOwner.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                    UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Recipe.Name, BestmixDomainType.Nutrient.Name), defaultwidth: 1400, defaultheight: 800), UserSettingKey.WizardProgressBarIsCollapsed);

            // The page order here is the order the wizard shows. It matches the order the pages
            // were built in above.
            var wizardPages = new List<IWizardPageViewModel>(4) { selectConfigPage, selectRecipesPage, settingsConfigurationPage, spreadsheetControlpage};

            var wizardContext = new WizardContext(wizardPages, wizardPlugins, wizardSettings);
            // The calling view model is closed before the owner's dialog provider shows the
            // wizard.
            await _viewModelBase.TryCloseAsync();
            await _wizardOwner.DialogProvider.ShowWizard(wizardContext, _wizardOwner);
        }

        /// <summary>
        /// Returns the default recipe filter. If the user lacks the ignore-blocked-recipe
        /// permission, it ANDs that filter with BlockedRecipe == false. Without the permission,
        /// only unblocked recipes are offered; with it, blocked recipes are listed too.
        /// </summary>
        private NorrorelFilter<ListRecipe> GetRecipeFilter()
        {
            NorrorelFilter<ListRecipe> recipeFilter = this.GetDefaultEntityFilter<ListRecipe>();
            if (!_viewModelBase.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
            {
                recipeFilter = new NorrorelFilter<ListRecipe>(
                    NorrorelBooleanOperator.And,
                    recipeFilter,
                    new NorrorelFilter<ListRecipe>(x => x.BlockedRecipe, NorrorelFilterOperator.Equal, false));
            }

            return recipeFilter;
        }

        /// <summary>
        /// Can-execute check for the ingredient buttons. If _wizardOwner is not an
        /// IngredientOverviewViewModel, the cast yields null and the property read throws.
        /// </summary>
        private bool HasIngredientReportWizardsClosed()
        {
            return !((_wizardOwner as IngredientOverviewViewModel).HasReportWizardOpen);
        }

        /// <summary>
        /// Order: analysis values (Ctrl+T), declaration, allergens and claims, overview (Ctrl+D),
        /// prices (Ctrl+P). The declaration and allergen buttons use the CreateAsync overload
        /// without a shortcut. All five wait until the owner's report wizard has closed.
        /// </summary>
        public NorrorelMenuItemCollection GetIngredientListReportsButtons(List<int> selectedIds)
        {
            var result = new NorrorelMenuItemCollection();

            if (HasFunctionIngredientAnalysisValues)
            {
                result.Add(new NorrorelMenuButton(BestmixToken.UILabel_IngredientAnalysisValues, BestmixImage.IngredientAnalysisValues, _viewModelBase.CommandBuilder.CreateAsync(() => this.ShowIngredientAnalysisValuesWizard(selectedIds), this.HasIngredientReportWizardsClosed, Key.T, ModifierKeys.Control)));
            }

            if (this.HasFunctionIngredientDeclarationReport)
            {
                result.Add(new NorrorelMenuButton(BestmixToken.Navigation_Declaration, Bestmix.Domain.NorrorelEnums.BestmixImage.DeclarationSet, _viewModelBase.CommandBuilder.CreateAsync(() => this.ShowIngredientDeclarationWizard(selectedIds), this.HasIngredientReportWizardsClosed)));
            }

            if (this.HasFunctionIngredientAllergensAndClaimsReport)
            {
                result.Add(new NorrorelMenuButton(BestmixToken.Navigation_AllergensAndClaims, Bestmix.Domain.NorrorelEnums.BestmixImage.IngredientAllergenValues, _viewModelBase.CommandBuilder.CreateAsync(() => this.ShowIngredientAllergensAndClaimsWizard(selectedIds), this.HasIngredientReportWizardsClosed)));
            }

            if (this.HasFunctionIngredientOverviewReport)
            {
                result.Add(new NorrorelMenuButton(BestmixToken.UILabel_OverviewReport, BestmixImage.OverviewReports, _viewModelBase.CommandBuilder.CreateAsync(ShowIngredientOverviewReportWizard, this.HasIngredientReportWizardsClosed, Key.D, ModifierKeys.Control)));
            }

            if (this.HasFunctionIngredientPricesReport)
            {
                result.Add(new NorrorelMenuButton(BestmixToken.UiLabel_IngredientPricesReport, BestmixImage.Price, _viewModelBase.CommandBuilder.CreateAsync(() => this.ShowIngredientPricesWizard(selectedIds), this.HasIngredientReportWizardsClosed, Key.P, ModifierKeys.Control)));
            }

            return result;
        }

        /// <summary>
        /// Same pattern as the recipe overview: the caller is closed, then the ingredient overview
        /// opens its own report wizard.
        /// </summary>
        private async Task ShowIngredientOverviewReportWizard()
        {
            await _viewModelBase.TryCloseAsync();
            await (_wizardOwner as IngredientOverviewViewModel).ShowReportWizard(false);
        }

        /// <summary>
        /// Pages are config, ingredients (Main), settings, nutrients (Index2), spreadsheet.
        /// ShowAnalysisValuesWizard depends on the config page being first and the spreadsheet
        /// being last.
        /// </summary>
        private async Task ShowIngredientAnalysisValuesWizard(List<int> selectedIds)
        {
            _sharedState = new SharedIngredientAnalysis();
            var configurations = (await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.ListReportIngredientAnalysisValues))
                .ToList();

            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(selectedIds??new List<int>(), null, false);
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.ListReportIngredientAnalysisValues, selectedEntitiesForConfiguration);
            var configurationNavigationKey = UserSettingKey.CreateSelectConfigurationUserSettingKeysForListReports(BestmixDomainType.Ingredient.Name);

            // This ingredient filter ANDs the customer filter with the site filters and is not
            // built on GetDefaultEntityFilter, so unlike the other ingredient wizards it has no
            // read-permission term. When GetCustomerFilter returns null, that null is added to the
            // list as it is.
            var filters = new List<INorrorelFilter>();
            filters.Add(GetCustomerFilter<ListIngredient>(new WorkingDataSet(_viewModelBase.ClientContext)));
            filters.Add(FilterHelper.GetIngredientSiteFilters<ListIngredient>());

            var ingredientFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, filters);
            // The nutrient page is built ahead of the list and inserted fourth, after settings.
            // Its Index2 slot is separate from its position in the page list.
            var selectNutrientPage = new SelectWithListControlViewModel<ListNutrient>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, true);

            var wizardPages = new List<IWizardPageViewModel>
                {
                    new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, configurationNavigationKey, _wizardOwner.TabManager)                 { 
                            // DisplayIsPublic is true here, while the recipe consumption and PO
                            // project wizards set it to false.
                            Header = BestmixToken.Select_Configuration,
                            DisplayIsPublic = true,
                            ConfigurationNavigationKey = UserSettingKey.ListReportsConfigurationNavigation
                    },
                    new SelectWithListControlViewModel<ListIngredient>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, filter: ingredientFilter),
                    new SettingsViewModel(_sharedState, BestmixToken.UiLabel_Settings, null, defaultConfiguration),
                    selectNutrientPage,
                    new SpreadsheetControlViewModel<SharedIngredientAnalysis>((SharedIngredientAnalysis)_sharedState)
                };

            // Uses the same Ingredient/Site/ProductionProperties key shape for the window size as
            // the material consumption wizard uses with Recipe.
            await ShowAnalysisValuesWizard(wizardPages, BestmixToken.UILabel_ListReportIngredientAnalysisValues,
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(
                    BestmixDomainType.Ingredient.Name, BestmixDomainType.Site.Name, null, BestmixConfigurationCustomType.ProductionProperties.Name),
                defaultConfiguration);
        }

        /// <summary>
        /// Same tail as ShowMaterialConsumptionWizard, typed to SharedIngredientAnalysis, with the
        /// analysis-values icon and spreadsheet definition type. It also clears both view-model
        /// fields at the end.
        /// </summary>
        private async Task ShowAnalysisValuesWizard(
            List<IWizardPageViewModel> wizardPages,
            NorrorelTranslateToken displayToken,
            NorrorelUserSettingKey userSettingKey,
            Configuration defaultConfiguration)
        {
            var selectConfigurationPage = (SelectConfigurationViewModel) wizardPages.First();
            var wizardControls = wizardPages.OfType<IHasSelection>().ToList();

            var saveConfigurationPlugin = new SaveConfigurationPlugin(selectConfigurationPage, wizardControls);
            // Throws InvalidCastException unless the last page is the SharedIngredientAnalysis
            // spreadsheet and _sharedState is a SharedIngredientAnalysis.
            var savePageDefinitionConfigurationPlugin = new SaveSpreadsheetDefinitionConfigurationPlugin<SharedIngredientAnalysis>((SpreadsheetControlViewModel<SharedIngredientAnalysis>) wizardPages.Last(), (SharedIngredientAnalysis) _sharedState, BestmixSpreadsheetDefinitionType.IngredientAnalysisValues);

            var wizardSettings = new WizardSettings(
                displayToken,
                BestmixImage.IngredientAnalysisValues,
                _viewModelBase.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(userSettingKey, defaultwidth: 1400, defaultheight: 800), UserSettingKey.WizardProgressBarIsCollapsed);

            var wizardContext = new WizardContext(wizardPages, new List<IWizardPlugin>
                {
                    saveConfigurationPlugin,
                    savePageDefinitionConfigurationPlugin,
                }, wizardSettings);

            await _viewModelBase.TryCloseAsync();

            // Continues to the configuration close whether ShowWizard returns true or false.
            if (await _viewModelBase.DialogProvider.ShowWizard(wizardContext, _wizardOwner))
            {
                await Task.CompletedTask;
            }

            if (CanCloseConfiguration)
            {
                await ConfigurationHelper.CloseConfiguration(_sharedState, defaultConfiguration);
            }

            // Clearing the fields ends this instance's use, the same as in the material
            // consumption path.
            _viewModelBase = null;
            _wizardOwner = null;
        }

        /// <summary>
        /// Appends Perf pages one at a time in display order: config, ingredients (Main),
        /// declaration sets (Index2), settings, spreadsheet. After the wizard it closes the
        /// configuration when preview is on, but it leaves both view-model fields set.
        /// </summary>
        private async Task ShowIngredientDeclarationWizard(List<int> selectedIds)
        {
            _sharedState = new SharedIngredientDeclaration();
            var wizardPages = new List<IWizardPageViewModel>();
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(selectedIds, null, false);
            var configurationNavigationKey = UserSettingKey.CreateSelectConfigurationUserSettingKeysForListReports(BestmixDomainType.Ingredient.Name);
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.ListReportIngredientDeclaration, selectedEntitiesForConfiguration, BestmixConfigurationComposedType.ListReportIngredientDeclaration.Name);

            var configurations = await ConfigurationHelper.GetConfigurations(
                BestmixConfigurationComposedType.ListReportIngredientDeclaration);

            var selectConfigPage = new SelectConfigurationPerfViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration,
                    configurationNavigationKey, _wizardOwner.TabManager);
            wizardPages.Add(selectConfigPage);

            // The default ingredient filter (read permission plus working-set site and customer
            // terms, where they apply) ANDed with the ingredient site filters.
            var ingredientFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And,
                this.GetDefaultEntityFilter<ListIngredient>(),
                FilterHelper.GetIngredientSiteFilters<ListIngredient>()
                );

            var selectIngredientsPage = new SelectWithListControlPerfViewModel<ListIngredient>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, filter: ingredientFilter);
            wizardPages.Add(selectIngredientsPage);

            // Declaration sets are limited only by the default filter for their list type.
            var selectDeclarationSetPage = new SelectWithListControlPerfViewModel<ListDeclarationSet>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, true, filter: this.GetDefaultEntityFilter<ListDeclarationSet>());
            wizardPages.Add(selectDeclarationSetPage);

            // Only this wizard's settings page receives the default configuration, in the fifth
            // position, with the two slots before it left null.
            var settingsConfigurationPage = new ConfigurationSettingsPerfViewModel(_sharedState, BestmixToken.UiLabel_Settings, null, null, defaultConfiguration);
            wizardPages.Add(settingsConfigurationPage);

            var spreadsheetControlPage = new SpreadsheetControlViewModel<SharedIngredientDeclaration>(_sharedState as SharedIngredientDeclaration);
            wizardPages.Add(spreadsheetControlPage);

            // Both the ingredient and the declaration-set selections are saved into the
            // configuration.
            var wizardControls = new List<IHasSelection>{selectIngredientsPage, selectDeclarationSetPage};
            var saveConfigurationPlugin = new SaveConfigurationPerfPlugin(selectConfigPage, wizardControls);
            var saveSpreadsheetDefinitionPlugin = new SaveSpreadsheetDefinitionConfigurationPlugin<SharedIngredientDeclaration>(spreadsheetControlPage, _sharedState as SharedIngredientDeclaration, BestmixSpreadsheetDefinitionType.IngredientDeclaration);
            var wizardPlugins = new List<IWizardPlugin>{saveConfigurationPlugin, saveSpreadsheetDefinitionPlugin};

            var wizardSettings = new WizardSettings(
                BestmixToken.UILabel_ListReportIngredientDeclaration,
                BestmixImage.DeclarationSet,
                _wizardOwner.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                    UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ingredient.Name, BestmixDomainType.DeclarationSet.Name), defaultwidth: 1400, defaultheight: 800), UserSettingKey.WizardProgressBarIsCollapsed
                );

            var wizardContext = new WizardContext(wizardPages, wizardPlugins, wizardSettings);
            // Closes the caller first, then shows the wizard through the owner's dialog provider.
            await _viewModelBase.TryCloseAsync();
            await _wizardOwner.DialogProvider.ShowWizard(wizardContext, _wizardOwner);

            // Runs after the modal wizard returns, whatever its result.
            if (CanCloseConfiguration)
            {
                await ConfigurationHelper.CloseConfiguration(_sharedState, defaultConfiguration);
            }
        }

        /// <summary>
        /// Pages are config, ingredients (Main), settings, allergens (Index2), claims (Index3),
        /// spreadsheet. The claims page alone receives defaultConfiguration. The configuration is
        /// closed afterwards only when preview is on, and the fields are not cleared.
        /// </summary>
        private async Task ShowIngredientAllergensAndClaimsWizard(List<int> selectedIds)
        {
            _sharedState = new SharedIngredientAllergensAndClaims();
            var wizardPages = new List<IWizardPageViewModel>();
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(selectedIds, null, false);
            var configurationNavigationKey = UserSettingKey.CreateSelectConfigurationUserSettingKeysForListReports(BestmixDomainType.Ingredient.Name);
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.ListReportIngredientAllergensAndClaims, selectedEntitiesForConfiguration, BestmixConfigurationComposedType.ListReportIngredientAllergensAndClaims.Name);

            var configurations = await ConfigurationHelper.GetConfigurations(
                BestmixConfigurationComposedType.ListReportIngredientAllergensAndClaims);

            var selectConfigPage = new SelectConfigurationPerfViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration,
                configurationNavigationKey, _wizardOwner.TabManager);
            wizardPages.Add(selectConfigPage);

            // Same ingredient filter as the declaration wizard: the default filter ANDed with the
            // site filters.
            var ingredientFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And,
                this.GetDefaultEntityFilter<ListIngredient>(),
                FilterHelper.GetIngredientSiteFilters<ListIngredient>()
                );

            var selectIngredientsPage = new SelectWithListControlPerfViewModel<ListIngredient>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, filter: ingredientFilter);
            wizardPages.Add(selectIngredientsPage);

            var settingsConfigurationPage = new ConfigurationSettingsPerfViewModel(_sharedState, BestmixToken.UiLabel_Settings);
            wizardPages.Add(settingsConfigurationPage);

            // Allergens fill the Index2 slot and use only the default allergen filter.
            var selectAllergensPage = new SelectWithListControlPerfViewModel<ListAllergen>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, true, null, this.GetDefaultEntityFilter<ListAllergen>(), null, null, false);
            wizardPages.Add(selectAllergensPage);

            var selectClaimsPage = new SelectWithListControlPerfViewModel<ListClaim>(_sharedState, ConfigurationObjectIndex.Index3, EntityPermission.Read, true, null, this.GetDefaultEntityFilter<ListClaim>(), null, null, false, defaultConfiguration: defaultConfiguration);
            wizardPages.Add(selectClaimsPage);

            // The as-cast cannot yield null here because _sharedState was just set to a
            // SharedIngredientAllergensAndClaims.
            var spreadsheetControlPage = new SpreadsheetControlViewModel<SharedIngredientAllergensAndClaims>(_sharedState as SharedIngredientAllergensAndClaims);
            wizardPages.Add(spreadsheetControlPage);

            var wizardControls = new List<IHasSelection>{selectIngredientsPage, selectAllergensPage}; // claim doesn't get saved in the configuration
            var saveConfigurationPlugin = new SaveConfigurationPerfPlugin(selectConfigPage, wizardControls);
            var saveSpreadsheetDefinitionPlugin = new SaveSpreadsheetDefinitionConfigurationPlugin<SharedIngredientAllergensAndClaims>(spreadsheetControlPage, _sharedState as SharedIngredientAllergensAndClaims, BestmixSpreadsheetDefinitionType.IngredientAllergensAndClaims);
            var wizardPlugins = new List<IWizardPlugin>{saveConfigurationPlugin, saveSpreadsheetDefinitionPlugin};

            var wizardSettings = new WizardSettings(
                BestmixToken.UILabel_ListReportIngredientAllergensAndClaims,
                BestmixImage.IngredientAllergenValues,
                _wizardOwner.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                    UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ingredient.Name, BestmixDomainType.Allergen.Name), defaultwidth: 1400, defaultheight: 800), UserSettingKey.WizardProgressBarIsCollapsed
                );

            var wizardContext = new WizardContext(wizardPages, wizardPlugins, wizardSettings);
            // The calling view model is closed before the wizard opens.
            await _viewModelBase.TryCloseAsync();
            await _wizardOwner.DialogProvider.ShowWizard(wizardContext, _wizardOwner);

            if (CanCloseConfiguration)
            {
                await ConfigurationHelper.CloseConfiguration(_sharedState, defaultConfiguration);
            }
        }

        /// <summary>
        /// Unlike the other wizards, the selected ids go in the second argument of
        /// SelectedEntitiesForConfiguration and the first is null. Pages are config, price lists
        /// (Main), ingredients (Index2), settings, spreadsheet, and the generic ShowWizard then
        /// handles closing.
        /// </summary>
        private async Task ShowIngredientPricesWizard(List<int> selectedIds)
        {
            _sharedState = new SharedIngredientPrices();

            var configuration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.ListReportIngredientPrices, new SelectedEntitiesForConfiguration(null, selectedIds, false));
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.ListReportIngredientPrices);

            // Default ingredient filter ANDed with the site filters, as in the other ingredient
            // wizards.
            NorrorelFilter<ListIngredient> ingredientFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And,
                this.GetDefaultEntityFilter<ListIngredient>(),
                FilterHelper.GetIngredientSiteFilters<ListIngredient>()
            );

            // The config page uses the overload without selected entities and keys its navigation
            // by the ingredient prices configuration step.
            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, configuration, configurations, UserSettingKey.GetOrCreateKeyForEntityPricesConfigurationStep(BestmixDomainType.Ingredient), _wizardOwner.TabManager),
                new SelectWithListControlViewModel<ListIngredientPricelist>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, filter: this.GetDefaultEntityFilter<ListIngredientPricelist>()),
                new SelectWithListControlViewModel<ListIngredient>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, true, filter: ingredientFilter),
                new SettingsViewModel(_sharedState, BestmixToken.UiLabel_Settings, defaultConfiguration: configuration),
                new SpreadsheetControlViewModel<SharedIngredientPrices>(_sharedState as SharedIngredientPrices)
            };

            // GetWizardImage maps IngredientPrices to the price icon. Without that mapping the
            // call would throw before anything is closed.
            await ShowWizard<SharedIngredientPrices>(wizardPages, BestmixConfigurationComposedType.ListReportIngredientPrices.DisplayToken, UserSettingKey.GetOrCreateKeyForEntityPricesWizard(BestmixDomainType.Ingredient), configuration, BestmixSpreadsheetDefinitionType.IngredientPrices);
        }

        /// <summary>
        /// Public entry point for the production order project item report. It requires
        /// _viewModelBase to be a ProductionOrderProjectEditViewModel, because the direct cast
        /// throws otherwise. The state wraps that view model's entity together with the given
        /// project shared state.
        /// </summary>
        public async Task ShowPOProjectItemReportWizard(ProductionOrderProjectSharedState sharedState)
        {
            _sharedState = new SharedPOProject_ML_Composition
            {
                ProductionOrderProject = ((ProductionOrderProjectEditViewModel)_viewModelBase).Entity,
                SharedState = sharedState
            };

            var configurations = await ConfigurationHelper.GetConfigurations(
                BestmixConfigurationComposedType.ListReportProductionOrderProjects);

            // Starts with an empty selection because this wizard has no entity selection page.
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(new List<int>(), null, false);
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.ListReportProductionOrderProjects, selectedEntitiesForConfiguration);
            var configurationNavigationKey = UserSettingKey.CreateSelectConfigurationUserSettingKeysForListReports(BestmixDomainType.ProductionOrderProject.Name);

            // Only three pages: config, settings, spreadsheet. OpenWizardForPoProjectItemReport
            // casts the first and the last of them.
            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, configurationNavigationKey, _wizardOwner.TabManager)
                {
                    Header = BestmixToken.Select_Configuration,
                    DisplayIsPublic = false,
                    ConfigurationNavigationKey = UserSettingKey.ListReportsConfigurationNavigation
                },
                new SettingsViewModel(_sharedState, BestmixToken.UiLabel_Settings),
                new SpreadsheetControlViewModel<ISharedPOProjectComposition>((ISharedPOProjectComposition)_sharedState)
            };

            // Window size keyed by the ProductionOrderProject and Site domain names with the
            // ProductionProperties custom type.
            await OpenWizardForPoProjectItemReport(wizardPages,
                BestmixToken.UILabel_ItemReportProductionOrderProjects,
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(
                    BestmixDomainType.ProductionOrderProject.Name, BestmixDomainType.Site.Name, null, BestmixConfigurationCustomType.ProductionProperties.Name),
                defaultConfiguration);
        }

        /// <summary>
        /// Unlike the other tails, it does not close _viewModelBase before showing the wizard. It
        /// closes the configuration without checking the preview setting, then clears both fields.
        /// </summary>
        private async Task OpenWizardForPoProjectItemReport(
            List<IWizardPageViewModel> wizardPages,
            NorrorelTranslateToken displayToken,
            NorrorelUserSettingKey userSettingKey,
            Configuration defaultConfiguration)
        {
            var selectConfigurationPage = (SelectConfigurationViewModel)wizardPages.First();
            // With no selection pages, this list is empty unless a config, settings or spreadsheet
            // page implements IHasSelection.
            var wizardControls = wizardPages.OfType<IHasSelection>().ToList();

            var saveConfigurationPlugin = new SaveConfigurationPlugin(selectConfigurationPage, wizardControls);
            // The state is cast to ISpreadsheetState for the plugin. The page must be a
            // SpreadsheetControlViewModel<ISharedPOProjectComposition>.
            var savePageDefinitionConfigurationPlugin = new SaveSpreadsheetDefinitionConfigurationPlugin<ISharedPOProjectComposition>((SpreadsheetControlViewModel<ISharedPOProjectComposition>)wizardPages.Last(), (ISpreadsheetState)_sharedState, BestmixSpreadsheetDefinitionType.ProductionOrderProjectItemReport);

            var wizardSettings = new WizardSettings(
                displayToken,
                BestmixImage.Report,
                _viewModelBase.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(userSettingKey, defaultwidth: 1400, defaultheight: 800), UserSettingKey.WizardProgressBarIsCollapsed);

            var wizardContext = new WizardContext(wizardPages, new List<IWizardPlugin>
            {
                saveConfigurationPlugin,
                savePageDefinitionConfigurationPlugin,
            }, wizardSettings);

            await _viewModelBase.DialogProvider.ShowWizard(wizardContext, _wizardOwner);
            // Runs after every wizard close, whatever ShowWizard returned.
            await ConfigurationHelper.CloseConfiguration(_sharedState, defaultConfiguration);
            _viewModelBase = null;
            _wizardOwner = null;
        }

        /// <summary>
        /// Can-execute check for the product buttons. If _wizardOwner is not a
        /// ProductOverviewViewModel, the cast yields null and the read throws.
        /// </summary>
        private bool HasProductReportWizardClosed()
        {
            return !((_wizardOwner as ProductOverviewViewModel).HasReportWizardOpen);
        }
        /// <summary>
        /// Takes no selection: both product wizards start from an empty selection. Shortcuts are
        /// Ctrl+P for compare and Ctrl+Q for prices.
        /// </summary>
        public NorrorelMenuItemCollection GetProductListReportButtons()
        {
            var result = new NorrorelMenuItemCollection();

            if (this.HasFunctionProductCompareReport)
            {
                result.Add(new NorrorelMenuButton(BestmixToken.UILabel_ProductCompare, BestmixImage.CompareReport,
                     _viewModelBase.CommandBuilder.CreateAsync(ShowProductCompareWizard, this.HasProductReportWizardClosed, Key.P, ModifierKeys.Control)));
            }

            if (this.HasFunctionProductPricesReport)
            {
                result.Add(new NorrorelMenuButton(BestmixToken.UiLabel_Prices, BestmixImage.Price,
                        _viewModelBase.CommandBuilder.CreateAsync(ShowProductPricesWizard, this.HasProductReportWizardClosed, Key.Q, ModifierKeys.Control)));
            }

            return result;
        }

        /// <summary>
        /// Pages are config, recipes (Main), products (Index3), price lists (Index2), settings,
        /// spreadsheet. The slot index is independent of page position, so here the Index3 page
        /// comes before the Index2 page.
        /// </summary>
        private async Task ShowProductPricesWizard()
        {
            _sharedState = new SharedProductPrices();
            var configurations = (await ConfigurationHelper.GetConfigurations(
                BestmixConfigurationComposedType.ListReportProductPrices)).ToList();

            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(new List<int>(), null, false);
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.ListReportProductPrices, selectedEntitiesForConfiguration);

            var configurationNavigationKey = UserSettingKey.GetOrCreateKeyForEntityPricesConfigurationStep(BestmixDomainType.Product);
            // A recipe filter on product reports, built from the default filter only, with no
            // blocked-recipe term.
            NorrorelFilter<ListRecipe> recipeFilter = this.GetDefaultEntityFilter<ListRecipe>();

            var wizardPages = new List<IWizardPageViewModel>
                {
                    new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, configurationNavigationKey, _wizardOwner.TabManager),
                    new SelectRecipesPerfViewModel(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, null, recipeFilter),
                    new SelectProductsPerfViewModel(_sharedState, ConfigurationObjectIndex.Index3, EntityPermission.Read),
                    new SelectWithListControlViewModel<ListIngredientPricelist>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, true, filter: this.GetDefaultEntityFilter<ListIngredientPricelist>()),
                    new SettingsViewModel(_sharedState, BestmixToken.UiLabel_Settings, defaultConfiguration: defaultConfiguration),
                    new SpreadsheetControlViewModel<SharedProductPrices>((SharedProductPrices)_sharedState)
                };

            // Goes through the generic ShowWizard, which maps ProductPrices to the price icon.
            await this.ShowWizard<SharedProductPrices>(wizardPages, BestmixConfigurationComposedType.ListReportProductPrices.DisplayToken, UserSettingKey.GetOrCreateKeyForEntityPricesWizard(BestmixDomainType.Product), defaultConfiguration, BestmixSpreadsheetDefinitionType.ProductPrices);
        }

        /// <summary>
        /// Pages are config, recipes (Main), products (Index3), settings, nutrients (Index2),
        /// spreadsheet. The config page takes its tab manager from _viewModelBase, while most other
        /// wizards take it from _wizardOwner.
        /// </summary>
        private async Task ShowProductCompareWizard()
        {
            _sharedState = new SharedProductCompare();
            var configurations = (await ConfigurationHelper.GetConfigurations(
                BestmixConfigurationComposedType.ListReportProductCompare)).ToList();

            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(new List<int>(), null, false);
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.ListReportProductCompare, selectedEntitiesForConfiguration);

            var configurationNavigationKey = UserSettingKey.CreateSelectConfigurationUserSettingKeysForListReports(BestmixDomainType.Product.Name);
            NorrorelFilter<ListRecipe> recipeFilter = this.GetDefaultEntityFilter<ListRecipe>();

            var wizardPages = new List<IWizardPageViewModel>
                {
                    new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, configurationNavigationKey, _viewModelBase.TabManager)                 { 
                            Header = BestmixToken.Select_Configuration,
                            DisplayIsPublic = true,
                            ConfigurationNavigationKey = UserSettingKey.ListReportsConfigurationNavigation
                     },
                    new SelectRecipesPerfViewModel(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, null, recipeFilter),
                    new SelectProductsPerfViewModel(_sharedState, ConfigurationObjectIndex.Index3, EntityPermission.Read),                    
                    new SettingsViewModel(_sharedState, BestmixToken.UiLabel_Settings),
                    new SelectWithListControlViewModel<ListNutrient>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, true, null, null, null, false, defaultConfiguration: defaultConfiguration),                    
                    new SpreadsheetControlViewModel<SharedProductCompare>((SharedProductCompare)_sharedState)
                };

            // Window size keyed by the Recipe and Product domain names with ProductionProperties,
            // and the ProductCompare definition type selects the compare icon.
            await this.ShowWizard<SharedProductCompare>(wizardPages, BestmixToken.UILabel_ListReportProductCompare, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Recipe.Name, BestmixDomainType.Product.Name, null, BestmixConfigurationCustomType.ProductionProperties.Name), defaultConfiguration, BestmixSpreadsheetDefinitionType.ProductCompare);
        }

        /// <summary>
        /// Generic tail for wizards whose first page is a SelectConfigurationViewModel, whose last
        /// page is a SpreadsheetControlViewModel&lt;SharedTCompare&gt; and whose _sharedState is a
        /// SharedTCompare. The context is built before TryCloseAsync, so a cast failure or an
        /// unmapped icon throws while the caller is still open. The configuration close and the
        /// field clearing happen only when ShowWizard returns false.
        /// </summary>
        private async Task ShowWizard<SharedTCompare>(
            List<IWizardPageViewModel> wizardPages, 
            NorrorelTranslateToken displayToken,
            NorrorelUserSettingKey userSettingKey,
            Configuration defaultConfiguration, 
            BestmixSpreadsheetDefinitionType definitionType) where SharedTCompare: class, ISharedConfiguration, ISpreadsheetState
        {
            WizardContext wizardContext = CreateWizardContext<SharedTCompare>(wizardPages, displayToken, userSettingKey, definitionType);

            await _viewModelBase.TryCloseAsync();

            // When ShowWizard returns true, the configuration stays open and both fields stay set.
            if (!await _viewModelBase.DialogProvider.ShowWizard(wizardContext, _wizardOwner))
            {
                if (CanCloseConfiguration)
                {
                    await ConfigurationHelper.CloseConfiguration(_sharedState, defaultConfiguration);
                }

                _viewModelBase = null;
                _wizardOwner = null;
            }
        }

        /// <summary>
        /// Like ShowWizard, but the calling view model is never closed and the fields are never
        /// cleared, so the helper stays usable. The configuration is closed only when the wizard
        /// returns false and preview is on.
        /// </summary>
        private async Task ShowWizardWithoutClosing<SharedTCompare>(
            List<IWizardPageViewModel> wizardPages,
            NorrorelTranslateToken displayToken,
            NorrorelUserSettingKey userSettingKey,
            Configuration defaultConfiguration,
            BestmixSpreadsheetDefinitionType definitionType) where SharedTCompare : class, ISharedConfiguration, ISpreadsheetState
        {
            WizardContext wizardContext = CreateWizardContext<SharedTCompare>(wizardPages, displayToken, userSettingKey, definitionType);

            if (!await _viewModelBase.DialogProvider.ShowWizard(wizardContext, _wizardOwner))
            {
                if (CanCloseConfiguration)
                {
                    await ConfigurationHelper.CloseConfiguration(_sharedState, defaultConfiguration);
                }
            }
        }

        /// <summary>
        /// Shared builder of the wizard context. It looks up the icon, casts the first and last
        /// pages, collects the IHasSelection pages for the save plugin and attaches the spreadsheet
        /// definition plugin.
        /// </summary>
        private WizardContext CreateWizardContext<SharedTCompare>(
            List<IWizardPageViewModel> wizardPages,
            NorrorelTranslateToken displayToken,
            NorrorelUserSettingKey userSettingKey,
            BestmixSpreadsheetDefinitionType definitionType) where SharedTCompare: class, ISharedConfiguration, ISpreadsheetState
        {
            // Looked up first, so an unmapped definition type throws NotImplementedException
            // before any page is cast.
            NorrorelImage wizardIcon = GetWizardImage(definitionType.Name);
            var selectConfigurationPage = (SelectConfigurationViewModel)wizardPages.First();
            var wizardControls = wizardPages.OfType<IHasSelection>().ToList();

            var saveConfigurationPlugin = new SaveConfigurationPlugin(selectConfigurationPage, wizardControls);
            // Throws InvalidCastException if the last page or _sharedState does not match
            // SharedTCompare.
            var savePageDefinitionConfigurationPlugin = new SaveSpreadsheetDefinitionConfigurationPlugin<SharedTCompare>((SpreadsheetControlViewModel<SharedTCompare>)wizardPages.Last(), (SharedTCompare)_sharedState, definitionType);

            var wizardSettings = new WizardSettings(
                displayToken,
                wizardIcon,
                _viewModelBase.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(userSettingKey, defaultwidth: 1400, defaultheight: 800), UserSettingKey.WizardProgressBarIsCollapsed);

            var wizardContext = new WizardContext(wizardPages, new List<IWizardPlugin>
                    {
                        saveConfigurationPlugin,
                        savePageDefinitionConfigurationPlugin,
                    }, wizardSettings);
            return wizardContext;
        }

        /// <summary>
        /// Matches the definition type's Name against the nameof strings of its members.
        /// RecipePrices gives the price icon, RationCompare the compare icon and
        /// SpreadsheetLotAnalysis the lot overview icon. Any other name throws, so a new type sent
        /// through CreateWizardContext must be added here.
        /// </summary>
        private NorrorelImage GetWizardImage(string definitionTypeName)
        {
            switch (definitionTypeName)
            {
                case nameof(BestmixSpreadsheetDefinitionType.ProductCompare):
                case nameof(BestmixSpreadsheetDefinitionType.RecipeCompare):
                case nameof(BestmixSpreadsheetDefinitionType.RationCompare):
                case nameof(BestmixSpreadsheetDefinitionType.ForecastListCompare):
                    return BestmixImage.CompareReport;
                case nameof(BestmixSpreadsheetDefinitionType.SpreadsheetLotAnalysis):
                    return BestmixImage.ItemReportsLotOverview;
                case nameof(BestmixSpreadsheetDefinitionType.ProductPrices):
                case nameof(BestmixSpreadsheetDefinitionType.RecipePrices):
                case nameof(BestmixSpreadsheetDefinitionType.IngredientPrices):
                    return BestmixImage.Price;
                default:
                    throw new NotImplementedException($"Did you forget to extend this method for the Wizard image for type: {definitionTypeName}");
            }
        }

        /// <summary>
        /// Ration buttons have no can-execute check, because null is passed. Compare uses Ctrl+P,
        /// overview Ctrl+D, and the forecast button has no shortcut.
        /// </summary>
        public NorrorelMenuItemCollection GetRationListReportsButtons(List<int> selectedIds)
        {
            var result = new NorrorelMenuItemCollection();

            if (this.HasFunctionRationCompareReport)
            {
                result.Add(new NorrorelMenuButton(BestmixToken.UILabel_RationCompare, BestmixImage.CompareReport,
                    _viewModelBase.CommandBuilder.CreateAsync(() => this.ShowRationCompareReportWizard(selectedIds), null, Key.P, ModifierKeys.Control)));
            }

            if (this.HasFunctionRationOverviewReport)
            {
                result.Add(new NorrorelMenuButton(
                    BestmixToken.UILabel_OverviewReport, BestmixImage.OverviewReports,
                    _viewModelBase.CommandBuilder.CreateAsync(ShowRationOverviewReportWizard, null, Key.D, ModifierKeys.Control)));
            }

            // The forecast compare button needs both the permission and the ShowHidden feature,
            // the feature being read from _wizardOwner's permissions.
            if (this.HasFunctionForecastListCompareReport && _wizardOwner.Permissions.HasFeature(BestmixFeature.ShowHidden))
            {
                result.Add(new NorrorelMenuButton(
                    ((_viewModelBase.ClientContext as INorrorelContext).Session.PermissionSet).IsProductSpecification()
                        ? BestmixToken.UiLabel_ForecastLists
                        : BestmixToken.UiLabel_CompareForecastLists, BestmixImage.CompareForecastList,
                    _viewModelBase.CommandBuilder.CreateAsync(() => this.ShowForecastListCompareWizard(selectedIds, ForecastListCompareReportOpenedFrom.RationOverview),
                        null, Key.None, ModifierKeys.None))
                    );
            }

            return result;
        }

        /// <summary>
        /// Same pattern as the other overview wizards, closing the caller first.
        /// </summary>
        private async Task ShowRationOverviewReportWizard()
        {
            await _viewModelBase.TryCloseAsync();
            await (_wizardOwner as RationOverviewViewModel).ShowReportWizard(false);
        }

        /// <summary>
        /// Recipe variant of the shared formula compare wizard, with its own composed type, domain
        /// type, title and definition type.
        /// </summary>
        private Task ShowRecipeCompareReportWizard(List<int> selectedIds)
        {
            return ShowFormulaCompareReportWizard<ListRecipe>(
                selectedIds,
                BestmixConfigurationComposedType.ListReportRecipeCompare,
                BestmixDomainType.Recipe,
                BestmixToken.UILabel_ListReportRecipeCompare,
                BestmixSpreadsheetDefinitionType.RecipeCompare);
        }

        /// <summary>
        /// Ration variant of the same wizard. RationCompare is mapped to the compare icon in
        /// GetWizardImage.
        /// </summary>
        private Task ShowRationCompareReportWizard(List<int> selectedIds)
        {
            return ShowFormulaCompareReportWizard<ListRation>(
                selectedIds,
                BestmixConfigurationComposedType.ListReportRationCompare,
                BestmixDomainType.Ration,
                BestmixToken.UILabel_ListReportRationCompare,
                BestmixSpreadsheetDefinitionType.RationCompare);
        }
        /// <summary>
        /// Pages are config, formulas of type ListFormula (Main), settings, nutrients (Index2),
        /// spreadsheet, all sharing one SharedFormulaCompare. The default configuration receives
        /// selectedIds as passed, which may be null, while the config page gets a null-safe copy.
        /// </summary>
        private async Task ShowFormulaCompareReportWizard<ListFormula>(
            List<int> selectedIds,
            NorrorelEnum composedType,
            NorrorelDomainType domainType,
            NorrorelTranslateToken token,
            BestmixSpreadsheetDefinitionType definitionType)
            where ListFormula: class, IListFormula, new()
        {
            _sharedState = new SharedFormulaCompare();
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(composedType, new SelectedEntitiesForConfiguration(selectedIds, null, false));

            var configurations = await ConfigurationHelper.GetConfigurations(composedType);

            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(selectedIds ?? new List<int>(), null, false);

            var wizardPages = new List<IWizardPageViewModel>
                {
                    new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, UserSettingKey.GetOrCreateKeyForEntityCompareConfigurationStep(domainType), _wizardOwner.TabManager),
                    new SelectWithListControlViewModel<ListFormula>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, filter: this.GetDefaultEntityFilter<ListFormula>()),
                    new SettingsViewModel(_sharedState, BestmixToken.UiLabel_Settings),
                    new SelectWithListControlViewModel<ListNutrient>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, true, null, null, null, false, defaultConfiguration: defaultConfiguration),
                    new SpreadsheetControlViewModel<SharedFormulaCompare>((SharedFormulaCompare)_sharedState)
                };

            await this.ShowWizard<SharedFormulaCompare>(wizardPages, token, UserSettingKey.GetOrCreateKeyForEntityCompareWizard(domainType), defaultConfiguration, definitionType);
        }

        /// <summary>
        /// Pages are config, recipes (Main), price lists (Index2), settings, spreadsheet. The
        /// recipe filter is the default one, without the blocked-recipe term GetRecipeFilter can
        /// add.
        /// </summary>
        private async Task ShowRecipePricesReportWizard(List<int> selectedIds)
        {
            _sharedState = new SharedRecipePrices();
            var configuration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.ListReportRecipePrices, new SelectedEntitiesForConfiguration(selectedIds, null, false));
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.ListReportRecipePrices);
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(selectedIds??new List<int>(), null, false);

            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, configuration, configurations, selectedEntitiesForConfiguration, UserSettingKey.GetOrCreateKeyForEntityPricesConfigurationStep(BestmixDomainType.Recipe), _wizardOwner.TabManager),
                new SelectWithListControlViewModel<ListRecipe>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, filter: this.GetDefaultEntityFilter<ListRecipe>()),
                new SelectWithListControlViewModel<ListIngredientPricelist>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, true, filter: this.GetDefaultEntityFilter<ListIngredientPricelist>()),
                new SettingsViewModel(_sharedState, BestmixToken.UiLabel_Settings, defaultConfiguration: configuration),
                new SpreadsheetControlViewModel<SharedRecipePrices>((SharedRecipePrices)_sharedState)
            };

            await this.ShowWizard<SharedRecipePrices>(wizardPages, BestmixConfigurationComposedType.ListReportRecipePrices.DisplayToken, UserSettingKey.GetOrCreateKeyForEntityPricesWizard(BestmixDomainType.Recipe), configuration, BestmixSpreadsheetDefinitionType.RecipePrices);
        }

        /// <summary>
        /// Public entry point for lot analysis. Pages are config, lots (Main), settings, nutrients
        /// (Index2), spreadsheet. It uses ShowWizardWithoutClosing, so the calling view model stays
        /// open and this helper stays usable.
        /// </summary>
        public async Task ShowLotAnalysisValuesWizard(List<int> selectedIds)
        {
            _sharedState = new SharedLotAnalysis();
            var configurations = (await ConfigurationHelper.GetConfigurations(
                BestmixConfigurationComposedType.LotAnalysis)).ToList();

            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(selectedIds ?? new List<int>(), null, false);
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.LotAnalysis, selectedEntitiesForConfiguration);
            var configurationNavigationKey = UserSettingKey.CreateSelectConfigurationUserSettingKeysForListReports(BestmixDomainType.Lot.Name);

            var selectNutrientPage = new SelectWithListControlViewModel<ListNutrient>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, true, defaultConfiguration: defaultConfiguration);

            NorrorelFilter<ListLot> lotFilter = this.GetDefaultEntityFilter<ListLot>();
            // GetDefaultEntityFilter returns a new filter on each call, so adding IsArchived ==
            // false here changes only this wizard's lot filter.
            lotFilter.AddFilterField(NorrorelBooleanOperator.And, nameof(ListLot.IsArchived), NorrorelFilterOperator.Equal, false);

            var wizardPages = new List<IWizardPageViewModel>
                {
                    new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, configurationNavigationKey, _wizardOwner.TabManager)                 { 
                         ConfigurationNavigationKey = UserSettingKey.ListReportsConfigurationNavigation
                    },
                    new SelectWithListControlViewModel<ListLot>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, filter: lotFilter),
                    new SettingsViewModel(_sharedState, BestmixToken.UiLabel_Settings),
                    selectNutrientPage,
                    new SpreadsheetControlViewModel<SharedLotAnalysis>((SharedLotAnalysis)_sharedState)
                };

            // SpreadsheetLotAnalysis maps to the lot overview icon in GetWizardImage.
            await ShowWizardWithoutClosing<SharedLotAnalysis>(wizardPages, BestmixConfigurationComposedType.LotAnalysis.DisplayToken,
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(
                    BestmixDomainType.Lot.Name, BestmixDomainType.Nutrient.Name),
                defaultConfiguration, 
                BestmixSpreadsheetDefinitionType.SpreadsheetLotAnalysis);
        }

        /// <summary>
        /// Routes selectedIds by origin. From ForecastListOverview they are forecast list ids and
        /// the recipe ids are empty; from any other origin they are recipe ids and the forecast
        /// list ids are empty. Example: opened from RecipeOverview with [4, 7], forecast lists are
        /// [] and recipes are [4, 7].
        /// </summary>
        public async Task ShowForecastListCompareWizard(List<int> selectedIds, ForecastListCompareReportOpenedFrom openedFrom)
        {
            _sharedState = new SharedForecastListCompare();

            var configurations =
                (await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.ListReportForecastListCompare)).ToList();

            List<int> selectedForecastListIds = openedFrom != ForecastListCompareReportOpenedFrom.ForecastListOverview ? new List<int>() : (selectedIds ?? new List<int>());
            List<int> selectedRecipeIds = openedFrom == ForecastListCompareReportOpenedFrom.ForecastListOverview ? new List<int>() : (selectedIds ?? new List<int>());
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(selectedForecastListIds, selectedRecipeIds, false);

            // The configuration type name is the composed type's Name followed by the enum member
            // name, such as RecipeOverview, so each origin keeps its own default configuration.
            var configType = BestmixConfigurationComposedType.ListReportForecastListCompare.Name + Enum.GetName(typeof(ForecastListCompareReportOpenedFrom), openedFrom);
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.ListReportForecastListCompare,
                selectedEntitiesForConfiguration,
                configType);

            // The navigation key is built the same way, with the origin name appended to the
            // ForecastList domain name.
            var configurationNavigationKey = UserSettingKey.CreateSelectConfigurationUserSettingKeysForListReports(BestmixDomainType.ForecastList.Name + Enum.GetName(typeof(ForecastListCompareReportOpenedFrom), openedFrom));
            ((SharedForecastListCompare)_sharedState).OpenedFrom = openedFrom;
            SelectConfigurationPerfViewModel selectConfigurationPage = new SelectConfigurationPerfViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration,
                configurationNavigationKey, _wizardOwner.TabManager)
            {
                Header = BestmixToken.Select_Configuration,
                DisplayIsPublic = false,
                ConfigurationNavigationKey = UserSettingKey.ListReportsConfigurationNavigation
            };

            NorrorelFilter<ListForecastList> forecastListFilter = this.GetDefaultEntityFilter<ListForecastList>();
            // Limits the list to forecast lists whose sub type is General, on top of the default
            // filter.
            forecastListFilter.AddFilterField(NorrorelBooleanOperator.And, nameof(ListForecastList.DomainSubTypeName), NorrorelFilterOperator.Equal, BestmixForecastListType.General.Name);
            var selectForecastListsPage = new SelectWithListControlPerfViewModel<ListForecastList>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, multiSelectFolderNavigation: true, filter: forecastListFilter);
            var settingsConfigurationPage =
                new ConfigurationSettingsPerfViewModel(_sharedState, BestmixToken.UiLabel_Settings);


            NorrorelFilter<ListRecipe> recipeFilter = this.GetDefaultEntityFilter<ListRecipe>();
            // The recipe page (Index2) hides the Forecast column through the grid options, and it
            // also receives defaultConfiguration.
            var selectRecipesPage = new SelectWithListControlPerfViewModel<ListRecipe>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, true, null, recipeFilter, null, null, true, false, null, null, false, false, null, new SelectGridOptions().WithExcludeHeaders(new NorrorelTranslateToken[] { BestmixToken.Field_Forecast }), defaultConfiguration: defaultConfiguration);

            NorrorelFilter<ListRation> rationFilter = this.GetDefaultEntityFilter<ListRation>();
            // The ration page fills the Index3 slot. Both it and the recipe page are built, but
            // only one of them is shown.
            var selectRationsPage = new SelectWithListControlPerfViewModel<ListRation>(_sharedState, ConfigurationObjectIndex.Index3, EntityPermission.Read, true, filter: rationFilter, defaultConfiguration: defaultConfiguration);
            var spreadsheetControlpage = new SpreadsheetControlViewModel<SharedForecastListCompare>(_sharedState as SharedForecastListCompare);

            //Plugins
            var wizardControls = new List<IHasSelection>
            {
                 selectForecastListsPage
                 , selectRecipesPage
                 , selectRationsPage
            };
            var saveConfigurationPlugin = new SaveConfigurationPerfPlugin(selectConfigurationPage, wizardControls);
            var saveSpreadsheetDefinitionPlugin = new SaveSpreadsheetDefinitionConfigurationPlugin<SharedForecastListCompare>(spreadsheetControlpage, _sharedState as SharedForecastListCompare, BestmixSpreadsheetDefinitionType.ForecastListCompare);
            var wizardPlugins = new List<IWizardPlugin>
            {
                saveConfigurationPlugin,
                saveSpreadsheetDefinitionPlugin
            };

            // Window size keyed by the ForecastList and Recipe domain names plus the ListReport
            // configuration type, whatever the origin.
            var wizardSettings = new WizardSettings(BestmixToken.UILabel_ListReportForecastListCompare, BestmixImage.CompareForecastList, _wizardOwner.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                    UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.ForecastList.Name, BestmixDomainType.Recipe.Name, BestmixConfigurationType.ListReport.Name), defaultwidth: 1400, defaultheight: 800), 
                UserSettingKey.WizardProgressBarIsCollapsed);

            // The fourth page is the ration page when opened from the ration overview and the
            // recipe page for every other origin.
            var wizardContext = new WizardContext(new List<IWizardPageViewModel>
                              {
                                selectConfigurationPage   
                                , selectForecastListsPage
                                , settingsConfigurationPage
                                , openedFrom == ForecastListCompareReportOpenedFrom.RationOverview ? (IWizardPageViewModel)selectRationsPage : selectRecipesPage
                                , spreadsheetControlpage
                              }, wizardPlugins, wizardSettings);

            // From the forecast list overview the caller stays open; from the recipe or ration
            // overview it is closed before the wizard opens.
            if (openedFrom != ForecastListCompareReportOpenedFrom.ForecastListOverview)
            {
                await _viewModelBase.TryCloseAsync();
            }

            await _wizardOwner.DialogProvider.ShowWizard(wizardContext, _wizardOwner);

            // Closes the configuration after the wizard when preview is on. The fields are never
            // cleared on this path.
            if (CanCloseConfiguration)
            {
                 await ConfigurationHelper.CloseConfiguration(_sharedState, defaultConfiguration);
            }
        }

        /// <summary>
        /// Every filter contains HasReadPermission == true. A site term is added from the working
        /// data set when TList implements IHasSite, and a customer term when it implements
        /// IHasCustomer, and all terms are ANDed. A list type implementing both yields three terms.
        /// Each call creates a new WorkingDataSet from the client context and returns a new filter.
        /// </summary>
        private NorrorelFilter<TList> GetDefaultEntityFilter<TList>()
            where TList : class, IListObject, new()
        {
            WorkingDataSet workingDataSet = new WorkingDataSet(_viewModelBase.ClientContext);
            var filters = new List<INorrorelFilter>();
            filters.Add((NorrorelFilter<TList>)ExpressionHelper.CreateFilter<TList, bool, ISecurityItem>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true));

            if (typeof(TList).Is<IHasSite>())
            {
                FilterHelper.AddWorkingDataSetSiteFilter(workingDataSet, filters);
            }

            if (typeof(TList).Is<IHasCustomer>())
            {
                FilterHelper.AddWorkingDataSetCustomerFilter(workingDataSet, filters);
            }
            return new NorrorelFilter<TList>(NorrorelBooleanOperator.And, filters.ToArray());
        }

        /// <summary>
        /// Matches CustomerId against a set of ids. For a working-set CustomerId of 5 the set is
        /// {-1, 5}, for -1 it is {-1}, and for -2 no filter is made and null is returned. The
        /// expression casts each item to IHasCustomerId, so matching items must also implement that
        /// interface.
        /// </summary>
        private NorrorelFilter<THasCustomer> GetCustomerFilter<THasCustomer>(WorkingDataSet wds) where THasCustomer : IHasCustomer
        {
            if (wds.CustomerId != -2)
            {
                // -1 is always in the set. The HashSet keeps it from being added twice when
                // CustomerId is itself -1.
                var ids = new HashSet<int> { -1 };

                if (wds.CustomerId != -1)
                {
                    ids.Add(wds.CustomerId);
                }

                return new NorrorelFilter<THasCustomer>(x => ((IHasCustomerId)x).CustomerId, ids);
            }

            return null;
        }
    }
}
