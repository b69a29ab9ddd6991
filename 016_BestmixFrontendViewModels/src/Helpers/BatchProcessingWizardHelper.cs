/*
 * Builds permission-gated batch-processing menu buttons for several overviews and opens the
 * multi-page wizards those buttons start. Each Show method fetches the saved configurations and a
 * default configuration for the current selection, prepares entity lists and filters, and builds
 * pages that all share one SharedConfiguration, with a SelectConfigurationViewModel first.
 * ShowWizard or ShowWizardThatFinishes then closes the calling view model, shows the dialog, may
 * save the processing page, closes the configuration and clears the stored view models. The
 * customer overlay reset instead goes through dialogs and a queued backend call tracked as a
 * running task. The static CreateFilter overloads compose And-combined list filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Sites;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// The attribute marks the class obsolete, so the compiler raises warning CS0618 wherever it is
    /// referenced. An instance carries the selection and the view models for one wizard invocation.
    /// The Show methods null out _viewModelBase and _wizardOwner when they finish, so each wizard
    /// needs its own instance.
    /// </summary>
    [Obsolete("The batch processing wizards are under performance revision. New wizards should be implemented according to for ex. the lot analysis and added under BatchProcessingPerfWizardHelper")]
    public class BatchProcessingWizardHelper
    {
        /// <summary>
        /// The view model that created the helper. It is closed before a wizard or reset dialog
        /// appears, used as the owner of message boxes, and set to null at the end of a flow, which
        /// is why the field is not readonly.
        /// </summary>
        private ViewModelBase _viewModelBase;
        /// <summary>
        /// One configuration object per helper. Every page of a wizard receives this same instance,
        /// and ConfigurationHelper.CloseConfiguration gets it again once the dialog has closed.
        /// </summary>
        private ISharedConfiguration _sharedState;
        private readonly IList<IListObject> _selectedItems;
        /// <summary>
        /// Ids of the selected items, copied once in the constructor. They seed
        /// SelectedEntitiesForConfiguration, so the default configuration starts from the current
        /// overview selection.
        /// </summary>
        private readonly IList<int> _selectedItemIds;
        /// <summary>
        /// Handed to ResetOverlaysWithSelectFromListDialogViewModel with a null-forgiving operator.
        /// Callers that expose the overlay reset button must pass it, or that dialog receives null.
        /// </summary>
        private readonly IList<int>? _selectedItemIdsForResetOverlays;
        /// <summary>
        /// Owner of the wizard dialog and source of the TabManager given to every
        /// SelectConfigurationViewModel. ShowWizard and ShowWizardThatFinishes clear it after the
        /// dialog closes.
        /// </summary>
        private ViewModelBase _wizardOwner;
        /// <summary>
        /// Optional in the constructor, but ResetOverlaysForCustomers dereferences it with !, so
        /// the overlay reset path needs a non-null client.
        /// </summary>
        private readonly IQueuedBackendClient? _queuedBackendClient;
        /// <summary>
        /// Read by ResetCustomersOverlays, where its two ingredient audit-trail flags decide
        /// whether a reason-for-change dialog is shown.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// These helper properties read the static ViewModelBase.ApplicationServices and Builders
        /// on every access. They therefore return whatever is registered at call time, and null
        /// when no services are set.
        /// </summary>
        private INorrorelClientContext? ClientContext => ViewModelBase.ApplicationServices?.ClientContext;
        /// <summary>
        /// Falls back to PermissionSet.Unauthorized when there is no client context, so the
        /// permission checks in the button builders still have a set to query instead of hitting
        /// null.
        /// </summary>
        private PermissionSet Permissions => ClientContext?.Permissions ?? PermissionSet.Unauthorized;
        /// <summary>
        /// Comes from the current application rather than from ApplicationServices. Every call site
        /// uses it with !, so it must be set before any wizard is opened.
        /// </summary>
        private INorrorelApiClient? ApiClient => NorrorelApplication.CurrentApplication.ApiClient;
        private ICommandBuilder? CommandBuilder => ViewModelBase.Builders?.CommandBuilder;
        private IUserSettingsService? UserSettingsService => ViewModelBase.ApplicationServices?.UserSettingsService;
        private IDialogProvider? DialogProvider => ViewModelBase.ApplicationServices?.DialogProvider;

        /// <summary>
        /// Stores the inputs and derives the id list. A new SharedConfiguration is created per
        /// instance. ClientContext must already be available, because ApplicationSettings is built
        /// from it here with a null-forgiving operator.
        /// </summary>
        public BatchProcessingWizardHelper(ViewModelBase viewModelBase, IList<IListObject> selectedItems, ViewModelBase wizardOwner, IList<int>? selectedItemIdsForResetOverlays = null, IQueuedBackendClient? queuedBackendClient = null)
        {
            _viewModelBase = viewModelBase;
            _sharedState = new SharedConfiguration();
            _selectedItems = selectedItems;
            // With ?. a null selectedItems gives a null list, not an empty one. The trailing !
            // only silences the nullable warning, so later uses of _selectedItemIds would get
            // null.
            _selectedItemIds = selectedItems?.Select(x => x.Id).ToList()!;
            _selectedItemIdsForResetOverlays = selectedItemIdsForResetOverlays;
            _wizardOwner = wizardOwner;
            _queuedBackendClient = queuedBackendClient;
            _applicationSettings = new ApplicationSettings(ClientContext!);
        }

        /// <summary>
        /// Returns two buttons: the customer detail wizard and the overlay reset. Both are always
        /// added to the collection. IsVisible is computed once, here, from the current permissions,
        /// so hidden buttons stay in the collection and later permission changes do not update it.
        /// </summary>
        public NorrorelMenuItemCollection GetCustomerBatchProcessingButtons()
        {
            var buttons = new NorrorelMenuItemCollection();

            buttons.Add(new NorrorelMenuButton(BestmixToken.UiLabel_Detail, BestmixImage.Customer, CommandBuilder!.CreateAsync(ShowCustomerDetailWizard)) { IsVisible = Permissions.HasFunctionPermission(BestmixFunctionPermission.CustomerFunction_BpDetail) });
            buttons.Add(new NorrorelMenuButton(BestmixToken.UILabel_ResetOverlays, BestmixImage.ResetOverlay, CommandBuilder!.CreateAsync(ResetCustomersOverlays)) { IsVisible = Permissions.HasFunctionPermission(BestmixFunctionPermission.CustomerFunction_BpResetOverlays) });

            return buttons;
        }

        #region GetButtons

        /// <summary>
        /// All three commands pass true for calledFromIngredientPricelist. The wizards therefore
        /// put the selected ids in the price-list slot of the configuration and pick the price-list
        /// variant of the title. The site-price button also needs the ManageSites feature, not just
        /// its function permission.
        /// </summary>
        public NorrorelMenuItemCollection GetIngredientPricelistBatchProcessingButtons()
        {
            var buttons = new NorrorelMenuItemCollection();

            buttons.Add(new NorrorelMenuButton(BestmixToken.Batchprocessing_IngredientPricelistBasePrices, BestmixImage.IngredientPriceList, CommandBuilder!.CreateAsync(_ => ShowIngredientPricelistBasePricesWizard(true))) { IsVisible = Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientPricelist_BpBasePrices) });
            buttons.Add(new NorrorelMenuButton(BestmixToken.Batchprocessing_IngredientPricelistSitePrices, BestmixImage.SitePrice, CommandBuilder!.CreateAsync(_ => ShowIngredientPricelistSitePricesWizard(true))) { IsVisible = Permissions.HasFeature(BestmixFeature.ManageSites) && Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientPricelist_BpSitePrices) });
            buttons.Add(new NorrorelMenuButton(BestmixToken.Batchprocessing_IngredientPricelistCustomerPrices, BestmixImage.CustomerPrice, CommandBuilder!.CreateAsync(_ => ShowIngredientPricelistCustomerPricesWizard(true))) { IsVisible = Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientPricelist_BpCustomerPrices) });

            return buttons;
        }

        /// <summary>
        /// entityName selects the context. Empty: both buttons, gated by UnitSystem_BpNutrient and
        /// UnitSystem_BpParameter and labelled by nutrient or parameter. The nutrient domain type's
        /// name: only the nutrient button, gated by the nutrient function permission and labelled
        /// as unit systems. The parameter name works the same way. Any other non-empty name: an
        /// empty collection.
        /// </summary>
        public NorrorelMenuItemCollection GetUnitSystemBatchProcessingButtons(string entityName)
        {
            var buttons = new NorrorelMenuItemCollection();

            // The lambdas below capture these flags and pass them on to the wizards. There they
            // choose the slot for the selected ids, the page order and the title token.
            bool isOpenedFromNutrientOverview = entityName == BestmixDomainType.Nutrient.Name;
            bool isOpenedFromParameterOverview = entityName == BestmixDomainType.Parameter.Name;

#pragma warning disable CS0618
            if ((entityName.IsNullOrEmpty()) || (isOpenedFromNutrientOverview))
            {
                // Example: with entityName empty, visibility comes from UnitSystem_BpNutrient.
                // With entityName equal to the nutrient type name, it comes from
                // NutrientFunction_BatchProcessingUnitSystems, and the label and image switch to
                // the unit-system variants.
                bool isButtonVisible = entityName.IsNullOrEmpty() ? Permissions.HasFunctionPermission(BestmixFunctionPermission.UnitSystem_BpNutrient) : Permissions.HasFunctionPermission(BestmixFunctionPermission.NutrientFunction_BatchProcessingUnitSystems);
                buttons.Add(new NorrorelMenuButton(isOpenedFromNutrientOverview ? BestmixToken.BatchProcessing_UnitSystems : BestmixToken.BatchProcessing_UnitSystem_Nutrient, isOpenedFromNutrientOverview ? BestmixImage.UnitSystem : BestmixImage.Nutrient, CommandBuilder!.CreateAsync(() => ShowUnitSystemNutrientsWizard(isOpenedFromNutrientOverview))) { IsVisible = isButtonVisible });
            }

            if ((entityName.IsNullOrEmpty()) || (isOpenedFromParameterOverview))
            {
                // Mirrors the nutrient case. Empty entityName checks UnitSystem_BpParameter, and
                // the parameter overview checks ParameterFunction_BpUnitSystems.
                bool isButtonVisible = entityName.IsNullOrEmpty() ? Permissions.HasFunctionPermission(BestmixFunctionPermission.UnitSystem_BpParameter) : Permissions.HasFunctionPermission(BestmixFunctionPermission.ParameterFunction_BpUnitSystems);
                buttons.Add(new NorrorelMenuButton(isOpenedFromParameterOverview ? BestmixToken.BatchProcessing_UnitSystems : BestmixToken.BatchProcessing_UnitSystem_Parameter, isOpenedFromParameterOverview ? BestmixImage.UnitSystem : BestmixImage.Parameter, CommandBuilder!.CreateAsync(() => ShowUnitSystemParametersWizard(isOpenedFromParameterOverview))) { IsVisible = isButtonVisible });
            }
#pragma warning restore CS0618

            return buttons;
        }

        /// <summary>
        /// A single button for the functional security-role wizard, built with a collection
        /// initializer. Its visibility is fixed when the collection is built, like the other
        /// builders.
        /// </summary>
        public NorrorelMenuItemCollection GetSecurityRoleBatchProcessingButtons()
        {
            return new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(BestmixToken.Button_BatchProcessing_Functional, BestmixImage.FunctionalAuthorization, CommandBuilder!.CreateAsync(ShowSecurityRoleFunctionalWizardAsync)) { IsVisible = Permissions.HasFunctionPermission(BestmixFunctionPermission.SecurityRoleFunction_BpFunctional) }
            };
        }

        /// <summary>
        /// Builds one detail-wizard button, visible only with SampleFunction_BpDetail.
        /// </summary>
        public NorrorelMenuItemCollection GetSampleBatchProcessingButtons()
        {
            var buttons = new NorrorelMenuItemCollection();

            buttons.Add(new NorrorelMenuButton(BestmixToken.UiLabel_Detail, BestmixImage.Sample, CommandBuilder!.CreateAsync(ShowSampleDetailWizard)) { IsVisible = Permissions.HasFunctionPermission(BestmixFunctionPermission.SampleFunction_BpDetail) });

            return buttons;
        }

        /// <summary>
        /// Builds one detail-wizard button, visible only with ProductionOrderFunction_BpDetail.
        /// </summary>
        public NorrorelMenuItemCollection GetProductionOrderBatchProcessingButtons()
        {
            var buttons = new NorrorelMenuItemCollection();

            buttons.Add(new NorrorelMenuButton(BestmixToken.UiLabel_Detail, BestmixImage.ProductionOrder, CommandBuilder!.CreateAsync(ShowProductionOrderDetailWizard)) { IsVisible = Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_BpDetail) });

            return buttons;
        }
        #endregion

        #region Show Wizards

        /// <summary>
        /// Five pages: configuration, ingredients needing update permission at Main, nutrients from
        /// a preloaded readable list at Index2, settings, and the analysis processing page. It ends
        /// through ShowWizardThatFinishes, so this helper never calls Save on the processing page
        /// after the dialog returns.
        /// </summary>
        public async Task ShowIngredientBaseAnalysisWizard()
        {
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingIngredientsBaseAnalysis);

            // Fetches every nutrient in one call and keeps only those with read permission. The
            // nutrient page then shows exactly this list instead of querying the backend itself.
            IList<ListNutrient> nutrients = await ApiClient!.GetListObjects<ListNutrient>();
            List<ListNutrient> basisNutrients = nutrients.Where(x => x.HasReadPermission).ToList();

            // The selected ids go into the first slot of SelectedEntitiesForConfiguration. In this
            // class that slot is used when the selection's entity matches the Main page, which
            // here lists ingredients.
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingIngredientsBaseAnalysis, selectedEntitiesForConfiguration);
            var ingredientFilter = FilterHelper.CreateFilter<ListIngredient>(EntityPermission.Update);

            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState,
                    defaultConfiguration,
                    configurations,
                    selectedEntitiesForConfiguration,
                    UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name),
                    _wizardOwner.TabManager),

                new SelectWithListControlViewModel<ListIngredient>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Update, multiSelectFolderNavigation: true, filter: ingredientFilter),
                new SelectWithListControlViewModel<ListNutrient>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, multiSelectFolderNavigation: false, entities: basisNutrients, gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()),

                new SettingsViewModel(_sharedState, BestmixToken.UILabel_SetTheSettings),
                new IngredientAnalysisProcessingViewModel(_sharedState, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name))
            };

            await ShowWizardThatFinishes(wizardPages, BestmixToken.UILabel_BatchProcessingIngredientAnalysis, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name), defaultConfiguration);
        }

        /// <summary>
        /// Site variant of the analysis wizard. The ingredient page shows lock images for the site
        /// overlay, the nutrient page works as in the base analysis, and an optional site page
        /// lists permitted sites. It also ends through ShowWizardThatFinishes.
        /// </summary>
        public async Task ShowIngredientSiteAnalysisWizard()
        {
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingIngredientsSiteAnalysis);

            IList<ListNutrient> nutrients = await ApiClient!.GetListObjects<ListNutrient>();
            List<ListNutrient> basisNutrients = nutrients.Where(x => x.HasReadPermission).ToList();

            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingIngredientsSiteAnalysis, selectedEntitiesForConfiguration);
            // CreateIngredientFilter adds a CustomerId condition against -1 to the security and
            // site filters, unlike FilterHelper.CreateFilter in the base analysis wizard.
            var ingredientFilter = CreateIngredientFilter<ListIngredient>(_viewModelBase, EntityPermission.Read);
            // Excludes unreadable sites and the site with Id -1. It then keeps only the sites for
            // which the user may update the ingredient site overlay, checked through its SiteId
            // security property.
            var sites = (await ApiClient!.GetListObjects<ListSite>()).Where(s => s.HasReadPermission && s.Id != -1).ToList();
            sites = Permissions.FilterForGivenDomainTypeSecurityProperty(sites, BestmixDomainType.IngredientSiteOverlay, "SiteId", EntityPermission.Update);

            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name, BestmixOverlayType.Site.Name), _wizardOwner.TabManager),
                new SelectIngredientWithLockAnalysisViewModel(_sharedState, ConfigurationObjectIndex.Main, BestmixDomainType.Site, EntityPermission.Read, filter: ingredientFilter, contextOverride: CreateIngredientGridOverrideContext(BestmixDomainType.Site)),
                new SelectWithListControlViewModel<ListNutrient>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, multiSelectFolderNavigation: false, entities: basisNutrients, gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()),
                new SelectWithListControlViewModel<ListSite>(_sharedState, ConfigurationObjectIndex.Index3, EntityPermission.Read, multiSelectFolderNavigation: false, mandatory: false, entities: sites, gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()),

                new SettingsViewModel(_sharedState, BestmixToken.UILabel_SetTheSettings),
                new IngredientOverlayAnalysisProcessingViewModel<ListSite>(_sharedState, BestmixDomainType.Site, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name, BestmixOverlayType.Site.Name))
            };

            await ShowWizardThatFinishes(wizardPages, BestmixToken.UILabel_BatchProcessingIngredientSiteAnalysis, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name, BestmixOverlayType.Site.Name), defaultConfiguration);
        }

        /// <summary>
        /// Customer variant of the analysis wizard. Customers come preloaded and are filtered like
        /// the sites in the site variant. The customer page does not pass mandatory: false, unlike
        /// the optional site page in that variant.
        /// </summary>
        public async Task ShowIngredientCustomerAnalysisWizard()
        {
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingIngredientsCustomerAnalysis);

            IList<ListNutrient> nutrients = await ApiClient!.GetListObjects<ListNutrient>();
            List<ListNutrient> basisNutrients = nutrients.Where(x => x.HasReadPermission).ToList();

            IList<ListCustomer> customers = await ApiClient!.GetListObjects<ListCustomer>();
            // Excludes unreadable customers and the customer with Id -1. The next line keeps only
            // those the user may update on the ingredient customer overlay, via CustomerId.
            List<ListCustomer> allowedCustomers = customers.Where(x => x.HasReadPermission && x.Id != -1).ToList();
            allowedCustomers = Permissions.FilterForGivenDomainTypeSecurityProperty(allowedCustomers, BestmixDomainType.IngredientCustomerOverlay, "CustomerId", EntityPermission.Update);

            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingIngredientsCustomerAnalysis, selectedEntitiesForConfiguration);
            var ingredientFilter = CreateIngredientFilter<ListIngredient>(_viewModelBase, EntityPermission.Read);

            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name, BestmixOverlayType.Customer.Name), _wizardOwner.TabManager),
                new SelectIngredientWithLockAnalysisViewModel(_sharedState, ConfigurationObjectIndex.Main, BestmixDomainType.Customer, EntityPermission.Read, filter: ingredientFilter, contextOverride: CreateIngredientGridOverrideContext(BestmixDomainType.Customer)),
                new SelectWithListControlViewModel<ListNutrient>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, multiSelectFolderNavigation: false, entities: basisNutrients, gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()),
                new SelectWithListControlViewModel<ListCustomer>(_sharedState, ConfigurationObjectIndex.Index3, EntityPermission.Read, multiSelectFolderNavigation: false, entities: allowedCustomers, gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()),
                
                new SettingsViewModel(_sharedState, BestmixToken.UILabel_SetTheSettings),
                new IngredientOverlayAnalysisProcessingViewModel<ListCustomer>(_sharedState, BestmixDomainType.Customer, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name, BestmixOverlayType.Customer.Name))
            };

            await ShowWizardThatFinishes(wizardPages, BestmixToken.UILabel_BatchProcessingIngredientCustomerAnalysis, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name, BestmixOverlayType.Customer.Name), defaultConfiguration);
        }

        /// <summary>
        /// Ingredient parameter values: configuration, ingredients needing update permission,
        /// parameters from ParameterFilterNoTableNoReport, and the processing page, with no
        /// settings page. ShowWizard saves that processing page only when the dialog returns true.
        /// </summary>
        public async Task ShowIngredientParameterWizard()
        {
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingIngredientsParameterValues);
            Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingIngredientsParameterValues, selectedEntitiesForConfiguration);

            var ingredientFilter = FilterHelper.CreateFilter<ListIngredient>(EntityPermission.Update);

            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.Ingredient.Name, BestmixDomainType.Parameter.Name), _wizardOwner.TabManager),

                new SelectWithListControlViewModel<ListIngredient>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Update, multiSelectFolderNavigation: true, filter: ingredientFilter),
                new SelectWithListControlViewModel<ListParameter>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, multiSelectFolderNavigation: true, filter: ParameterFilterHelper.ParameterFilterNoTableNoReport()),

                new IngredientParameterProcessingViewModel(_sharedState, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Ingredient.Name, BestmixDomainType.Parameter.Name))
            };

            await ShowWizard<IngredientParameterProcessingViewModel>(wizardPages, BestmixToken.UILabel_BatchProcessingIngredientParameterValues, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ingredient.Name, BestmixDomainType.Parameter.Name), defaultConfiguration);
        }

        /// <summary>
        /// Production parameters wizard. Ingredients need only read permission, the site page is
        /// optional, and SelectProductionParametersViewModel comes before the generic processing
        /// page for Ingredient. The user-setting keys use the ProductionProperties custom type name
        /// as the overlay name.
        /// </summary>
        public async Task ShowIngredientProductionParametersWizard()
        {
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingIngredientsProductionParameters);
            Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingIngredientsProductionParameters, selectedEntitiesForConfiguration);

            var ingredientFilter = FilterHelper.CreateFilter<ListIngredient>(EntityPermission.Read);
            // Keeps readable sites other than Id -1 whose UseProductionParametersFromSiteId has no
            // value. Sites pointing at another site for their production parameters are left out
            // of the list.
            var mainSites = (await ApiClient!.GetListObjects<ListSite>()).Where(s => s.HasReadPermission && s.Id != -1 && !s.UseProductionParametersFromSiteId.HasValue).ToList();

            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.Ingredient.Name, BestmixDomainType.Site.Name, overlayTypeName: BestmixConfigurationCustomType.ProductionProperties.Name), _wizardOwner.TabManager),

                new SelectWithListControlViewModel<ListIngredient>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, multiSelectFolderNavigation: true, filter: ingredientFilter),
                new SelectWithListControlViewModel<ListSite>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, multiSelectFolderNavigation: false, mandatory: false, entities: mainSites, gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()),

                new SelectProductionParametersViewModel(_sharedState),
                new ProductionParametersProcessingViewModel<Ingredient>(_sharedState)
            };

            await ShowWizard<ProductionParametersProcessingViewModel<Ingredient>>(wizardPages, BestmixToken.UILabel_BatchProcessingIngredientsProductionParameters, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ingredient.Name, BestmixDomainType.Site.Name, overlayTypeName: BestmixConfigurationCustomType.ProductionProperties.Name), defaultConfiguration);
        }

        /// <summary>
        /// Starts from the standard ingredient overview grid context. For the site or customer
        /// overlay, when the user lacks the matching ignore-lock permission, it swaps the Code
        /// column for an image-label column. In every case it drops the customer column before
        /// returning.
        /// </summary>
        private NorrorelGridContext<ListIngredient> CreateIngredientGridOverrideContext(NorrorelDomainType overlayType)
        {
            var gridContext = new GridContextBuilder(UserSettingsService!).CreateOverviewContext<ListIngredient>();

            // FirstOrDefault gives null when the grid has no Code field. IndexOf then runs with
            // that null value, and the removals below are guarded for it.
            var fieldToken  = gridContext.GridFields.FirstOrDefault(x => x.Token == NorrorelTranslateToken.Field_Code);
            int indexOfField = gridContext.GridFields.IndexOf(fieldToken!);

            //lock images are also visible in overview, but they require a lot of addition checks for the current site or customer id
            //its easier to just replace the  standard field with a field with an image, and some messages if ingredient is locked
            if (overlayType.Name == BestmixDomainType.Site.Name && !Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_IgnoreLockSiteAnalysis))
            {
                // The image field goes directly after the original Code field, which is then
                // removed, so it takes the original position. Example: Code at index 2, the new
                // field is inserted at 3, and removing Code moves it to 2.
                gridContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.LockSiteAnalysisImage, indexOfField + 1);

                if (fieldToken != null)
                {
                    gridContext.GridFields.Remove(fieldToken);
                }
            }
            else if (overlayType.Name == BestmixDomainType.Customer.Name && !Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_IgnoreLockCustomerAnalysis))
            {
                // Same replacement for the customer overlay, using LockCustomerAnalysisImage and
                // the customer ignore-lock permission.
                gridContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.LockCustomerAnalysisImage, indexOfField + 1);

                if (fieldToken != null)
                {
                    gridContext.GridFields.Remove(fieldToken);
                }
            }

            // Runs for every overlay type and whether or not a lock branch applied, so the
            // returned grid never shows the customer column.
            var customerField = gridContext.GridFields.FirstOrDefault(x => x.Token == BestmixToken.Field_Customer);
            if (customerField != null)
            {
                gridContext.GridFields.Remove(customerField);
            }

            return gridContext;
        }

        /// <summary>
        /// Ingredient detail wizard: configuration, ingredients needing update permission, an
        /// actions page, and the detail processing page. That page is saved through ShowWizard when
        /// the dialog is confirmed.
        /// </summary>
        public async Task ShowIngredientDetailWizard()
        {
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingIngredientsDetail);
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);

            Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingIngredientsDetail, selectedEntitiesForConfiguration);
            var ingredientFilter = FilterHelper.CreateFilter<ListIngredient>(EntityPermission.Update);

            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name), _wizardOwner.TabManager),
                new SelectWithListControlViewModel<ListIngredient>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Update, multiSelectFolderNavigation: true, filter: ingredientFilter),

                new SettingsViewModel(_sharedState, BestmixToken.UILabel_SetTheActions),
                new IngredientDetailProcessingViewModel(_sharedState, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Ingredient.Name))
            };

            await ShowWizard<IngredientDetailProcessingViewModel>(wizardPages, BestmixToken.UiLabel_BatchProcessingIngredientsDetail, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ingredient.Name), defaultConfiguration);
        }

        /// <summary>
        /// Base prices per price list. Main lists price lists the user may update, and Index2 lists
        /// readable ingredients. calledFromIngredientPricelist decides which slot gets the selected
        /// ids and which title appears.
        /// </summary>
        public async Task ShowIngredientPricelistBasePricesWizard(bool calledFromIngredientPricelist = false)
        {
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingIngredientPricelistsIngredientBasePrices);

            IList<ListIngredientPricelist> ingredientPricelists = await ApiClient!.GetListObjects<ListIngredientPricelist>();
            // Only price lists with update permission reach the page. The page also gets an
            // update-permission filter, so the list and the filter apply the same permission
            // level.
            List<ListIngredientPricelist> modifiableIngredientPricelists = ingredientPricelists.Where(x => x.HasUpdatePermission).ToList();

            var selectedEntitiesForConfiguration = CreateSelectedEntitiesForIngredient(calledFromIngredientPricelist);
            Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingIngredientPricelistsIngredientBasePrices, selectedEntitiesForConfiguration);

            var ingredientFilter = FilterHelper.CreateFilter<ListIngredient>(EntityPermission.Read);
            var ingredientPricelistFilter = FilterHelper.CreateFilter<ListIngredientPricelist>(EntityPermission.Update);

            var wizardPages = new List<IWizardPageViewModel>();

            wizardPages.Add(new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration,
                                                             UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.IngredientPricelist.Name, BestmixDomainType.Ingredient.Name),
                                                             _wizardOwner.TabManager));

            // The grid is limited to code, description, extended description and customer columns.
            wizardPages.Add(new SelectWithListControlViewModel<ListIngredientPricelist>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Update, multiSelectFolderNavigation: false, entities: modifiableIngredientPricelists, filter: ingredientPricelistFilter,
                                                                                        gridOptions: new SelectGridOptions().WithOnlyHeaders(NorrorelTranslateToken.Field_Code, NorrorelTranslateToken.Field_Description, NorrorelTranslateToken.Field_ExtendedDescription, BestmixToken.Field_Customer)));
            wizardPages.Add(new SelectWithListControlViewModel<ListIngredient>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, multiSelectFolderNavigation: true, filter: ingredientFilter));
            wizardPages.Add(new IngredientPricesProcessingViewModel(_sharedState, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.IngredientPricelist.Name, BestmixDomainType.Ingredient.Name)));

            // Example: opened from the price-list buttons (true), the title is
            // UILabel_BatchProcessingIngredientPricelistPrices. Opened with the default false, it
            // is UILabel_BatchProcessingIngredientPrices.
            NorrorelTranslateToken displayToken = calledFromIngredientPricelist ? BestmixToken.UILabel_BatchProcessingIngredientPricelistPrices : BestmixToken.UILabel_BatchProcessingIngredientPrices;
            await ShowWizard<IngredientPricesProcessingViewModel>(wizardPages, displayToken, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.IngredientPricelist.Name, BestmixDomainType.Ingredient.Name), defaultConfiguration);
        }

        /// <summary>
        /// Site prices: one price list at Main, optional ingredients at Index2, optional permitted
        /// sites at Index3, then the site overlay price processing page, saved through ShowWizard.
        /// </summary>
        public async Task ShowIngredientPricelistSitePricesWizard(bool calledFromIngredientPricelist = false)
        {
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingIngredientPricelistsIngredientSitePrices);

            IList<ListIngredientPricelist> ingredientPricelists = await ApiClient!.GetListObjects<ListIngredientPricelist>();
            // Only readable price lists whose CustomerId equals -1 are offered. Price lists tied
            // to another customer id are left out.
            List<ListIngredientPricelist> modifiableMainIngredientPricelists = ingredientPricelists.Where(x => x.HasReadPermission && x.CustomerId == -1).ToList();

            var selectedEntitiesForConfiguration = CreateSelectedEntitiesForIngredient(calledFromIngredientPricelist);
            Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingIngredientPricelistsIngredientSitePrices, selectedEntitiesForConfiguration);

            var ingredientFilter = CreateIngredientFilter<ListIngredient>(_viewModelBase, EntityPermission.Read);
            var sites = (await ApiClient!.GetListObjects<ListSite>()).Where(s => s.HasReadPermission && s.Id != -1).ToList();
            // Keeps only sites the user may update on the price-list site overlay, checked through
            // SiteId, after dropping unreadable sites and Id -1.
            sites = Permissions.FilterForGivenDomainTypeSecurityProperty(sites, BestmixDomainType.IngredientPricelistSiteOverlay, "SiteId", EntityPermission.Update);

            var wizardPages = new List<IWizardPageViewModel>();

            wizardPages.Add(new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration,
                                                             UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.IngredientPricelist.Name, BestmixDomainType.Ingredient.Name, BestmixOverlayType.Site.Name),
                                                             _wizardOwner.TabManager));

            wizardPages.Add(new SelectWithListControlViewModel<ListIngredientPricelist>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, multiSelectFolderNavigation: false, entities: modifiableMainIngredientPricelists, gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()));
            // Ingredients are optional here and the customer column is hidden. The ingredient
            // filter is CreateIngredientFilter, so it includes the CustomerId condition against
            // -1.
            wizardPages.Add(new SelectWithListControlViewModel<ListIngredient>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, multiSelectFolderNavigation: true, mandatory: false, filter: ingredientFilter,
                                                                               gridOptions: new SelectGridOptions().WithExcludeHeaders(BestmixToken.Field_Customer)));
            wizardPages.Add(new SelectWithListControlViewModel<ListSite>(_sharedState, ConfigurationObjectIndex.Index3, EntityPermission.Read, multiSelectFolderNavigation: false, mandatory: false, entities: sites, gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()));

            wizardPages.Add(new IngredientPricelistOverlayPricesProcessingViewModel<ListSite>(_sharedState, BestmixDomainType.Site, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.IngredientPricelist.Name, BestmixDomainType.Ingredient.Name, BestmixOverlayType.Site.Name)));

            NorrorelTranslateToken displayToken = calledFromIngredientPricelist ? BestmixToken.UILabel_BatchProcessingIngredientPricelistSitePrices : BestmixToken.UILabel_BatchProcessingIngredientSitePrices;
            await ShowWizard<IngredientPricelistOverlayPricesProcessingViewModel<ListSite>>(wizardPages, displayToken, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.IngredientPricelist.Name, BestmixDomainType.Ingredient.Name, BestmixOverlayType.Site.Name), defaultConfiguration);
        }

        /// <summary>
        /// Customer prices: same layout as the site-price wizard, but the third page lists
        /// customers filtered by the price-list customer overlay permission, and processing is
        /// generic over ListCustomer.
        /// </summary>
        public async Task ShowIngredientPricelistCustomerPricesWizard(bool calledFromIngredientPricelist = false)
        {
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingIngredientPricelistsIngredientCustomerPrices);

            IList<ListIngredientPricelist> ingredientPricelists = await ApiClient!.GetListObjects<ListIngredientPricelist>();
            // Same restriction as the site-price wizard: readable price lists whose CustomerId is
            // -1.
            List<ListIngredientPricelist> mainIngredientPricelists = ingredientPricelists.Where(x => x.HasReadPermission && x.CustomerId == -1).ToList();

            IList<ListCustomer> customer = await ApiClient!.GetListObjects<ListCustomer>();
            List<ListCustomer> allowedCustomers = customer.Where(x => x.HasReadPermission && x.Id != -1).ToList();
            allowedCustomers = Permissions.FilterForGivenDomainTypeSecurityProperty(allowedCustomers, BestmixDomainType.IngredientPricelistCustomerOverlay, "CustomerId", EntityPermission.Update);

            // Price-list or ingredient slot, depending on where the wizard was opened.
            var selectedEntitiesForConfiguration = CreateSelectedEntitiesForIngredient(calledFromIngredientPricelist);
            Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingIngredientPricelistsIngredientCustomerPrices, selectedEntitiesForConfiguration);

            var ingredientFilter = CreateIngredientFilter<ListIngredient>(_viewModelBase, EntityPermission.Read);

            var wizardPages = new List<IWizardPageViewModel>();

            wizardPages.Add(new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration,
                                                             UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.IngredientPricelist.Name, BestmixDomainType.Ingredient.Name, BestmixOverlayType.Customer.Name),
                                                             _wizardOwner.TabManager));

            wizardPages.Add(new SelectWithListControlViewModel<ListIngredientPricelist>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, multiSelectFolderNavigation: false, entities: mainIngredientPricelists, gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()));
            wizardPages.Add(new SelectWithListControlViewModel<ListIngredient>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, multiSelectFolderNavigation: true, mandatory: false, filter: ingredientFilter,
                                                                               gridOptions: new SelectGridOptions().WithExcludeHeaders(BestmixToken.Field_Customer)));
            wizardPages.Add(new SelectWithListControlViewModel<ListCustomer>(_sharedState, ConfigurationObjectIndex.Index3, EntityPermission.Read, multiSelectFolderNavigation: false, entities: allowedCustomers, gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()));

            wizardPages.Add(new IngredientPricelistOverlayPricesProcessingViewModel<ListCustomer>(_sharedState, BestmixDomainType.Customer, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.IngredientPricelist.Name, BestmixDomainType.Ingredient.Name, BestmixOverlayType.Customer.Name)));

            NorrorelTranslateToken displayToken = calledFromIngredientPricelist ? BestmixToken.UILabel_BatchProcessingIngredientPricelistCustomerPrices : BestmixToken.UILabel_BatchProcessingIngredientCustomerPrices;
            await ShowWizard<IngredientPricelistOverlayPricesProcessingViewModel<ListCustomer>>(wizardPages, displayToken, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.IngredientPricelist.Name, BestmixDomainType.Ingredient.Name, BestmixOverlayType.Customer.Name), defaultConfiguration);
        }

        /// <summary>
        /// Puts the selected ids in the slot that matches the overview the wizard came from.
        /// Example: from the ingredient overview with ids [5, 8], it returns new
        /// SelectedEntitiesForConfiguration(null, [5, 8]), the second slot, which pairs with the
        /// Index2 ingredient page. From the price-list overview, the same ids fill the first slot,
        /// which pairs with the Main price-list page.
        /// </summary>
        SelectedEntitiesForConfiguration CreateSelectedEntitiesForIngredient(bool calledFromIngredientPricelist)
        {
            SelectedEntitiesForConfiguration selectedEntitiesForConfiguration;
            if (calledFromIngredientPricelist)
            {
                selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            }
            else
            {
                selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(null, _selectedItemIds);
            }

            return selectedEntitiesForConfiguration;
        }

        /// <summary>
        /// Customer detail wizard: configuration, customers, an actions page, and the detail
        /// processing page, saved through ShowWizard. The customer domain type's Name keys both the
        /// processing-page and window user settings.
        /// </summary>
        private async Task ShowCustomerDetailWizard()
        {
            // Looked up from the fully qualified CLR type, and only its Name is used below.
            NorrorelDomainType customerDomainType = NorrorelDomainType.GetByType(typeof(Bestmix.Domain.DomainObjects.Customer));

            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingCustomersDetail);
            Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingCustomersDetail, selectedEntitiesForConfiguration);

            // All customers except Id -1 are preloaded without a permission check. The
            // update-permission filter passed with them, while the page itself asks for Read.
            var mainCustomers = (await ApiClient!.GetListObjects<ListCustomer>()).Where(x => x.Id != -1).ToList();
            var customerFilter = FilterHelper.CreateFilter<ListCustomer>(EntityPermission.Update);

            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.Customer.Name), _wizardOwner.TabManager),

                new SelectWithListControlViewModel<ListCustomer>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, multiSelectFolderNavigation: true, entities: mainCustomers, filter: customerFilter),

                new SettingsViewModel(_sharedState, BestmixToken.UILabel_SetTheActions),
                new CustomerDetailProcessingViewModel(_sharedState, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(customerDomainType.Name))
            };

            await ShowWizard<CustomerDetailProcessingViewModel>(wizardPages, BestmixToken.UILabel_BatchProcessingCustomerDetail, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(customerDomainType.Name), defaultConfiguration);
        }
        
         /// <summary>
         /// Closes the caller, then lets the user pick customers and an overlay type. The server
         /// checks through CanResetAllOverlaysForCustomers whether the reset is allowed, and the
         /// audit trail may require a reason. The reset then starts as a background task registered
         /// with the TaskManager. If the selection dialog is cancelled, nothing runs and the field
         /// is cleared.
         /// </summary>
         private async Task ResetCustomersOverlays()
         {
            // The caller is closed before any dialog opens. Its reference stays in _viewModelBase
            // and is still used as owner of the message box, the reason dialog and the background
            // task.
            await _viewModelBase.TryCloseAsync();

            var selectionDialog = new ResetOverlaysWithSelectFromListDialogViewModel<ListCustomer>(_selectedItemIdsForResetOverlays!, BestmixToken.MsgBox_ResetOverlaysWarningWithParams, true, BestmixResetOverlaysType.GetAll());
            if (await DialogProvider!.ShowDialog(selectionDialog)) 
            {
                var selectedCustomerIds = selectionDialog.SelectedItems.Select(x => x.Id).ToList();

                var canResetOverlaysArg = new CanResetAllOverlaysArg(selectionDialog.ResetOverlaysTypeName, selectedCustomerIds);
                var resultOverlayCanReset = await _viewModelBase.ExecuteFunction(ApiFunction.CanResetAllOverlaysForCustomers, canResetOverlaysArg);
                // When the server reports false, an information box is shown and the flow stops.
                // The field is cleared here because this return skips the clearing at the end of
                // the method.
                if (resultOverlayCanReset.ResultTo<bool>() == false)
                {
                    DialogProvider.ShowMessageBox(_viewModelBase, BestmixToken.MsgBox_ResetOverlaysInsufficientPermissions, BestmixToken.UILabel_ResetOverlays, MsgBoxButton.Ok, MsgBoxImage.Information);
                    _viewModelBase = null!;
                    return;
                }

                var auditTrailReasonForChange = new AuditTrailReasonForChange();

                // The reason dialog appears only when both the ask-reason and the analysis-values
                // audit settings are on. Cancelling it returns before any reset starts.
                if (_applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailAnalysisValues)
                {
                    ReasonForChangeViewModel reasonDialog = new ReasonForChangeViewModel(auditTrailReasonForChange);
                    if (await DialogProvider.ShowDialog(reasonDialog, _viewModelBase) == false)
                    {
                        return;
                    }
                }

                // The local copy is needed because _viewModelBase is set to null right after this
                // block while the task is still running. The task uses owner for its completion
                // dialog.
                var owner = _viewModelBase;
                // Not awaited. ResetOverlaysForCustomers runs synchronously up to its first await
                // and then continues on its own. RegisterRunningTask tracks it under the
                // Button_ResetOverlays label.
                Task task = ResetOverlaysForCustomers(owner, selectionDialog.ResetOverlaysTypeName, selectedCustomerIds, auditTrailReasonForChange);
                ViewModelBase.ApplicationServices.TaskManager.RegisterRunningTask(BestmixToken.Button_ResetOverlays, task);
            }
            _viewModelBase = null!;
        }

        /// <summary>
        /// Enqueues the reset for the customer domain type on the queued backend client and awaits
        /// the Task of the returned handle, so the finish dialog appears only after the queued job
        /// completes. The reason text is whatever the dialog stored, or the initial value of
        /// AuditTrailReasonForChange when no dialog was shown.
        /// </summary>
        private async Task ResetOverlaysForCustomers(ViewModelBase owner, String resetOverlaysTypeName, List<int> selectedCustomerIds, AuditTrailReasonForChange auditTrailReasonForChange)
        {
            var resetOverlaysArg = new ResetOverlaysArg(resetOverlaysTypeName, selectedCustomerIds, auditTrailReasonForChange.ReasonForChange);
            var asyncTask = await _queuedBackendClient!.EnqueueFunction(BestmixDomainType.Customer, ApiFunction.ResetOverlaysForCustomers, resetOverlaysArg);
            await asyncTask.Task;

            DialogProvider.ShowHideableDialog(owner, BestmixDomainType.Customer.TranslateToken, BestmixToken.MsgBox_ResetOverlaysFinished, BestmixToken.Button_ResetOverlays, MsgBoxButton.Ok, MsgBoxImage.Information);
        }

        /// <summary>
        /// Unit systems and nutrients. From the unit-system overview the order is unit systems then
        /// nutrients. From the nutrient overview the two selection pages trade places, the selected
        /// ids move to the second slot, and the title changes.
        /// </summary>
        private async Task ShowUnitSystemNutrientsWizard(bool isOpenedFromNutrientOverview)
        {
            // Example: from the nutrient overview, the selected ids are nutrients and go in the
            // second slot. Otherwise they are unit systems and go in the first.
            var selectedEntitiesForConfiguration = isOpenedFromNutrientOverview ? new SelectedEntitiesForConfiguration(null, _selectedItemIds) : new SelectedEntitiesForConfiguration(_selectedItemIds);
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingUnitSystemsNutrients);
            Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingUnitSystemsNutrients, selectedEntitiesForConfiguration);

            var unitSystemFilter = FilterHelper.CreateFilter<ListUnitSystem>(EntityPermission.Update);

            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.UnitSystem.Name, BestmixDomainType.Nutrient.Name), _wizardOwner.TabManager),

                new SelectWithListControlViewModel<ListUnitSystem>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Update, multiSelectFolderNavigation: true, filter: unitSystemFilter),
                new SelectWithListControlViewModel<ListNutrient>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, multiSelectFolderNavigation: true),

                new UnitSystemNutrientProcessingViewModel(_sharedState, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.UnitSystem.Name, BestmixDomainType.Nutrient.Name))
            };

            if (isOpenedFromNutrientOverview)
            {
                // Swap(1, 2) turns [configuration, unit systems, nutrients, processing] into
                // [configuration, nutrients, unit systems, processing]. Each page keeps the
                // ConfigurationObjectIndex it was built with, so only the order in which the user
                // visits them changes.
                wizardPages.Swap(1, 2);
            }

            await ShowWizard<UnitSystemNutrientProcessingViewModel>(wizardPages, isOpenedFromNutrientOverview ? BestmixToken.UILabel_BatchProcessingNutrientUnitSystems : BestmixToken.UILabel_BatchProcessingUnitSystemNutrients, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.UnitSystem.Name, BestmixDomainType.Nutrient.Name), defaultConfiguration);
        }

        /// <summary>
        /// Parameter counterpart of the nutrient unit-system wizard, with the same slot choice,
        /// page swap and title switch, driven by isOpenedFromParameterOverview.
        /// </summary>
        private async Task ShowUnitSystemParametersWizard(bool isOpenedFromParameterOverview)
        {
            var selectedEntitiesForConfiguration = isOpenedFromParameterOverview ? new SelectedEntitiesForConfiguration(null, _selectedItemIds) : new SelectedEntitiesForConfiguration(_selectedItemIds);
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingUnitSystemsParameters);
            Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingUnitSystemsParameters, selectedEntitiesForConfiguration);

            var unitSystemFilter = FilterHelper.CreateFilter<ListUnitSystem>(EntityPermission.Update);

            // Only parameters whose IsNumeric is true are listed.
            var parameterFilter = new NorrorelFilter<ListParameter>(x => x.IsNumeric, true);

            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.UnitSystem.Name, BestmixDomainType.Parameter.Name), _wizardOwner.TabManager),

                new SelectWithListControlViewModel<ListUnitSystem>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Update, multiSelectFolderNavigation: true, filter: unitSystemFilter),
                new SelectWithListControlViewModel<ListParameter>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, multiSelectFolderNavigation: true, filter: parameterFilter),

                new UnitSystemParameterProcessingViewModel(_sharedState, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.UnitSystem.Name, BestmixDomainType.Parameter.Name))
            };

            if (isOpenedFromParameterOverview)
            {
                wizardPages.Swap(1, 2);
            }

            await ShowWizard<UnitSystemParameterProcessingViewModel>(wizardPages, isOpenedFromParameterOverview ? BestmixToken.UILabel_BatchProcessingParameterUnitSystems : BestmixToken.UILabel_BatchProcessingUnitSystemParameters, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.UnitSystem.Name, BestmixDomainType.Parameter.Name), defaultConfiguration);
        }

        /// <summary>
        /// Lot detail wizard. The two configuration requests start without await, so they overlap,
        /// and are awaited where the first page is constructed.
        /// </summary>
        public async Task ShowLotDetailWizardAsync()
        {
            // The same defaultConfiguration task is awaited again at the end. Awaiting a completed
            // task returns the result it already produced, so no second request is made.
            var configurations = ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingLotsDetail);

            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            var defaultConfiguration = ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingLotsDetail, selectedEntitiesForConfiguration);

            // Lot filter requiring update permission, built through FilterHelper.
            var mainFilter = FilterHelper.CreateFilter<ListLot>(EntityPermission.Update);

            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, await defaultConfiguration, await configurations, selectedEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.Lot.Name, BestmixDomainType.Status.Name), _wizardOwner.TabManager),

                new SelectWithListControlViewModel<ListLot>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Update, multiSelectFolderNavigation: true, filter: mainFilter),

                new SettingsViewModel(_sharedState, BestmixToken.UILabel_SetTheSettings),
                new LotDetailProcessingViewModel(_sharedState, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Lot.Name, BestmixDomainType.Status.Name))
            };

            await ShowWizard<LotDetailProcessingViewModel>(wizardPages, BestmixToken.UiLabel_BatchProcessingLotsDetail, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Lot.Name, BestmixDomainType.Status.Name), await defaultConfiguration);
        }

        /// <summary>
        /// Functional security-role wizard. Configurations load concurrently as in the lot wizard.
        /// SelectFunctionPermissionViewModel sits between the role selection and the processing
        /// page.
        /// </summary>
        private async Task ShowSecurityRoleFunctionalWizardAsync()
        {
            var configurations = ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingSecurityRolesFunctional);

            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            var defaultConfiguration = ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingSecurityRolesFunctional, selectedEntitiesForConfiguration);

            // Keeps roles with Id greater than -1 and HasUpdatePermission equal to true. The
            // filter is built here directly rather than through FilterHelper.
            var mainFilter = new NorrorelFilter<ListSecurityRole>(x => x.Id, NorrorelFilterOperator.GreaterThan, -1);
            mainFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasUpdatePermission, NorrorelFilterOperator.EqualTo, true);

            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, await defaultConfiguration, await configurations, selectedEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.SecurityRole.Name, null, null, null), _wizardOwner.TabManager),

                new SelectWithListControlViewModel<ListSecurityRole>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Update, multiSelectFolderNavigation: true, filter: mainFilter),
                new SelectFunctionPermissionViewModel(_sharedState),

                new SecurityRoleFunctionalProcessingViewModel(_sharedState, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.SecurityRole.Name))
            };

            await ShowWizard<SecurityRoleFunctionalProcessingViewModel>(wizardPages, BestmixToken.UILabel_BatchProcessingSecurityRolesFunctional, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.SecurityRole.Name), await defaultConfiguration);
        }

        /// <summary>
        /// Sample detail wizard: configuration, samples, an actions page, and the detail processing
        /// page, saved through ShowWizard.
        /// </summary>
        private async Task ShowSampleDetailWizard()
        {
            NorrorelDomainType sampleDomainType = NorrorelDomainType.GetByType(typeof(Sample));

            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingSamplesDetail);
            Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingSamplesDetail, selectedEntitiesForConfiguration);

            // The filter requires update permission, while the selection page itself is created
            // with Read.
            var mainSamples = FilterHelper.CreateFilter<ListSample>(EntityPermission.Update);

            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.Sample.Name), _wizardOwner.TabManager),

                new SelectWithListControlViewModel<ListSample>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, multiSelectFolderNavigation: true, filter: mainSamples),

                new SettingsViewModel(_sharedState, BestmixToken.UILabel_SetTheActions),
                new SampleDetailProcessingViewModel(_sharedState, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(sampleDomainType.Name))
            };

            await ShowWizard<SampleDetailProcessingViewModel>(wizardPages, BestmixToken.UILabel_BatchProcessingSamplesDetail, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(sampleDomainType.Name), defaultConfiguration);
        }

        /// <summary>
        /// Production order detail wizard, with the same four-page layout as the sample wizard.
        /// </summary>
        private async Task ShowProductionOrderDetailWizard()
        {
            NorrorelDomainType productionOrderDomainType = NorrorelDomainType.GetByType(typeof(ProductionOrder));

            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingProductionOrdersDetail);
            Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingProductionOrdersDetail, selectedEntitiesForConfiguration);

            var mainProductionOrders = FilterHelper.CreateFilter<ListProductionOrder>(EntityPermission.Update);
            // These conditions name properties by string, so the compiler does not check them
            // against ListProductionOrder. Orders that are approved or archived are excluded.
            mainProductionOrders.AddFilterField(NorrorelBooleanOperator.And, "IsApproved", NorrorelFilterOperator.EqualTo, false);
            mainProductionOrders.AddFilterField(NorrorelBooleanOperator.And, "IsArchived", NorrorelFilterOperator.EqualTo, false);

            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.ProductionOrder.Name, null, null, null), _wizardOwner.TabManager),

                new SelectWithListControlViewModel<ListProductionOrder>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, multiSelectFolderNavigation: true, filter: mainProductionOrders),

                new SettingsViewModel(_sharedState, BestmixToken.UILabel_SetTheActions),
                new ProductionOrderDetailProcessingViewModel(_sharedState, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(productionOrderDomainType.Name))
            };

            await ShowWizard<ProductionOrderDetailProcessingViewModel>(wizardPages, BestmixToken.UILabel_BatchProcessingProductionOrdersDetail, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(productionOrderDomainType.Name), defaultConfiguration);
        }
        #endregion

        /// <summary>
        /// Builds an And-combined filter from runtime type checks on TList. A security filter is
        /// always added. Customer and site working-data-set filters are added for IHasCustomer and
        /// IHasSite types, and fixed conditions for recipes, lots and ingredients. The
        /// userSettingsService parameter is not read in the method body.
        /// </summary>
        public static NorrorelFilter<TList> CreateFilter<TList>(INorrorelClientContext clientContext, IUserSettingsService userSettingsService, EntityPermission requiredEntityPermission, bool addBlockedRecipeFilter = false) where TList : IListObject
        {
            // The working data set, built from the client context, supplies the customer and site
            // restrictions added below.
            var workingDataSet    = new WorkingDataSet(clientContext);
            var baseFilters = new List<INorrorelFilter>();
            FilterHelper.AddSecurityFilter<TList>(requiredEntityPermission, baseFilters);
            

            // Add the BP filters
            if (typeof(IHasCustomer).IsAssignableFrom(typeof(TList)))
                FilterHelper.AddWorkingDataSetCustomerFilter(workingDataSet, baseFilters);

            if (typeof(IHasSite).IsAssignableFrom(typeof(TList)))
                FilterHelper.AddWorkingDataSetSiteFilter(workingDataSet, baseFilters);

            if (typeof(IListFormula).IsAssignableFrom(typeof(TList)) && addBlockedRecipeFilter)
            {
#pragma warning disable CS0618 // Type or member is obsolete
                // The blocked-recipe condition is added only when TList implements IListFormula,
                // addBlockedRecipeFilter is true, the user lacks
                // RecipeFunction_IgnoreBlockedRecipe, and TList is ListRecipe or derives from it.
                // Missing any one of these skips it.
                if (!clientContext.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
                {
                    //filter out blocked recipes
                    if (typeof(ListRecipe).IsAssignableFrom(typeof(TList)))
                    {
                        var recipeFilter = new NorrorelFilter<ListRecipe>(x => x.BlockedRecipe,
                                                                       NorrorelFilterOperator.EqualTo, false);
                        baseFilters.Add(recipeFilter);
                    }
                }
#pragma warning restore CS0618
            }

            // Applies to ListLot and derived types regardless of any flag, so archived lots never
            // pass this filter.
            if (typeof(ListLot).IsAssignableFrom(typeof(TList)))
            {
                //filter out archived lots
                var lotFilter = new NorrorelFilter<ListLot>(ll => ll.IsArchived,
                                                               NorrorelFilterOperator.EqualTo, false);
                baseFilters.Add(lotFilter);
            }

            // Ingredients also get the shared ingredient site filters from FilterHelper.
            if (typeof(ListIngredient).IsAssignableFrom(typeof(TList)))
            {
                baseFilters.Add(FilterHelper.GetIngredientSiteFilters<ListIngredient>());
            }

            // Example: for ListLot the array holds the security filter, the site filter if ListLot
            // implements IHasSite, and the IsArchived condition. All are joined with And, so a row
            // must pass every one.
            return new NorrorelFilter<TList>(NorrorelBooleanOperator.And, baseFilters.ToArray());
        }

        /// <summary>
        /// Convenience overload that takes the client context and user settings service from the
        /// view model, both with null-forgiving operators.
        /// </summary>
        public static NorrorelFilter<TList> CreateFilter<TList>(ViewModelBase viewModelBase, EntityPermission requiredEntityPermission, bool addBlockedRecipeFilter = false) where TList : IListObject
        {
            return CreateFilter<TList>(viewModelBase.ClientContext!, viewModelBase.UserSettingsService!, requiredEntityPermission, addBlockedRecipeFilter);
        }

        /// <summary>
        /// Ingredient filter for the overlay wizards. It has a CustomerId condition against -1, the
        /// security filter for the requested permission and the ingredient site filters, joined
        /// with And. The viewModelBase argument is not read.
        /// </summary>
        private NorrorelFilter<TList> CreateIngredientFilter<TList>(ViewModelBase viewModelBase, EntityPermission requiredEntityPermission) where TList : IListObject, IHasCustomer
        {
            var filters = new List<INorrorelFilter>();

            filters.Add(new NorrorelFilter<TList>(x => x.CustomerId, -1));
            // The security and site parts are built for ListIngredient whatever TList is. Only the
            // CustomerId condition uses TList.
            FilterHelper.AddSecurityFilter<ListIngredient>(requiredEntityPermission, filters);
            filters.Add(FilterHelper.GetIngredientSiteFilters<ListIngredient>());

            return new NorrorelFilter<TList>(NorrorelBooleanOperator.And, filters.ToArray());
        }

        /// <summary>
        /// Shows a wizard whose result is saved through its processing page. TProcessingViewModel
        /// must be the type of a page in wizardPages, or GetPage has nothing to return. The
        /// configuration is closed whatever the dialog result, and both view-model fields are
        /// cleared at the end.
        /// </summary>
        public async Task ShowWizard<TProcessingViewModel>(List<IWizardPageViewModel> wizardPages, NorrorelTranslateToken displayToken, NorrorelUserSettingKey userSettingKey, Configuration defaultConfiguration) where TProcessingViewModel : class, ICanSave, IWizardPageViewModel
        {
            var wizardContext = CreateWizardContext(wizardPages, displayToken, userSettingKey);

            // The calling view model is closed before the dialog opens, and _wizardOwner, not the
            // caller, owns the wizard.
            await _viewModelBase.TryCloseAsync();
            // Save runs only when the dialog returns true. On false, nothing is persisted by this
            // method.
            if (await DialogProvider!.ShowWizard(wizardContext, _wizardOwner))
            {
                var wizardPage = wizardContext.GetPage<TProcessingViewModel>();
                await wizardPage.Save();
            }

            // Runs after both confirm and cancel, so the shared configuration and the default
            // configuration are always handed back to ConfigurationHelper.
            await ConfigurationHelper.CloseConfiguration(_sharedState, defaultConfiguration);

            // Once both fields are null, another ShowWizard call on this instance would fail at
            // TryCloseAsync. Each wizard therefore needs a new helper.
            _viewModelBase = null!;
            _wizardOwner = null!;
        }

        /// <summary>
        /// Same sequence as ShowWizard, but the dialog result is ignored and no page is saved here.
        /// The analysis wizards use it.
        /// </summary>
        public async Task ShowWizardThatFinishes(List<IWizardPageViewModel> wizardPages, NorrorelTranslateToken displayToken, NorrorelUserSettingKey userSettingKey, Configuration defaultConfiguration)
        {
            var wizardContext = CreateWizardContext(wizardPages, displayToken, userSettingKey);

            await _viewModelBase.TryCloseAsync();
            await DialogProvider!.ShowWizard(wizardContext, _wizardOwner);

            await ConfigurationHelper.CloseConfiguration(_sharedState, defaultConfiguration);

            _viewModelBase = null!;
            _wizardOwner = null!;
        }

        /// <summary>
        /// Shared by both show methods. It attaches a SaveConfigurationPlugin that links the
        /// configuration page to every page implementing IHasSelection. The window settings are
        /// looked up per user-setting key.
        /// </summary>
        private WizardContext CreateWizardContext(List<IWizardPageViewModel> wizardPages, NorrorelTranslateToken displayToken, NorrorelUserSettingKey userSettingKey)
        {
            // First() throws on an empty list, and the cast throws InvalidCastException unless the
            // first page is a SelectConfigurationViewModel. Every Show method therefore puts that
            // page first.
            var selectConfigurationPage = (SelectConfigurationViewModel)wizardPages.First();

            // Only pages implementing IHasSelection reach the plugin. Settings and processing
            // pages that do not implement it are left out.
            var page = wizardPages.OfType<IHasSelection>().ToList();

            var plugin = new SaveConfigurationPlugin(selectConfigurationPage, page, 1);
            // Window settings are fetched or created under userSettingKey with the numbers 1400
            // and 800 passed along. The progress-bar state uses the shared
            // WizardProgressBarIsCollapsed key for every wizard.
            var wizardSettings = new WizardSettings(displayToken, BestmixImage.BatchProcessing, UserSettingsService!.Controls.GetOrCreateUserSettingForWindow(userSettingKey, 1400, 800), UserSettingKey.WizardProgressBarIsCollapsed);
            var wizardContext = new WizardContext(wizardPages, new List<IWizardPlugin> { plugin }, wizardSettings);

            return wizardContext;
        }
    }
}
