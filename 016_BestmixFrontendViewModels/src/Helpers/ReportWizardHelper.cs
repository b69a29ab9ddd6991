/*
 * Builds and shows the report wizard for the list type TList. It loads saved configurations and
 * the report definitions that can be read for that domain type, and it takes default definitions
 * from the edited entity's template. It then assembles the wizard pages and opens them in a
 * dialog. All pages of one run share the ISharedConfiguration held in _sharedState, and each
 * selection page is bound to a ConfigurationObjectIndex slot of it. The three public Show methods
 * share one order: gather data, build filters, build pages, show the dialog, clear the entity's
 * report data, then close the configuration.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NewtonsoftJson = Newtonsoft.Json;
using Bestmix.Domain;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.Report;


namespace Bestmix.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// TDomain is the edited domain object, used to find the template and user setting keys. TList
    /// is the list object offered on the entity selection page.
    /// </summary>
    public class ReportWizardHelper<TDomain, TList>
        where TDomain : class, IDomainObject, new()
        where TList : class, IListObject, new()
    {
        /// <summary>
        /// Supplies ApiClient, DialogProvider, UserSettingsService and ClientContext. Its runtime
        /// type decides whether template defaults apply: it must be an IEditViewModel, or an
        /// EditViewModelBase&lt;TDomain&gt; for the user template key.
        /// </summary>
        private readonly ViewModelBase _viewModelBase;
        /// <summary>
        /// Not readonly because ShowProductReportWizard swaps in a SharedProductState. The swapped
        /// instance stays in the field for any later call on this helper.
        /// </summary>
        private          ISharedConfiguration _sharedState;
        private readonly bool _isItemReport;
        /// <summary>
        /// Parent of the wizard dialog. It also provides the TabManager handed to the configuration
        /// page.
        /// </summary>
        private readonly ViewModelBase _wizardOwner;
        /// <summary>
        /// Computed on each read, so it always matches _isItemReport. It feeds the user setting
        /// keys for the configuration page and the wizard window.
        /// </summary>
        private string _configurationTypeName => _isItemReport ? BestmixConfigurationType.ItemReport.Name : BestmixConfigurationType.OverviewReport.Name;

        /// <summary>
        /// Starts with a fresh SharedConfiguration, so this helper's wizard pages share state only
        /// with each other.
        /// </summary>
        public ReportWizardHelper(ViewModelBase viewModelBase, bool isItemReport, ViewModelBase wizardOwner)
        {
            _viewModelBase = viewModelBase;
            _sharedState = new SharedConfiguration();
            _isItemReport = isItemReport;
            _wizardOwner = wizardOwner;
        }

        /// <summary>
        /// Lets the caller supply the shared state, so it can read what the wizard pages wrote once
        /// the dialog closes.
        /// </summary>
        public ReportWizardHelper(ViewModelBase viewModelBase, ISharedConfiguration sharedState, bool isItemReport, ViewModelBase wizardOwner)
        {
            _viewModelBase = viewModelBase;
            _sharedState = sharedState;
            _isItemReport = isItemReport;
            _wizardOwner = wizardOwner;
        }

        /// <summary>
        /// Runs the generic report wizard. Every argument is optional. A null selectedEntityItems
        /// becomes an empty list, and a null reportEntityFilter falls back to the default read,
        /// site and customer filters.
        /// </summary>
        public async Task ShowReportWizard(IDomainObject reportEntity = null, NorrorelFilter<ListReportDefinition> reportDefinitionFilter = null, IReportSideLoadedData sideLoadedData = null, NorrorelFilter<TList> reportEntityFilter = null, IList<int> selectedEntityItems = null, Func<ISharedConfiguration, NorrorelObservableCollection<TList>, IList<NorrorelTranslateToken>, bool> executeCustomValidation = null)
        {
            var domainType = NorrorelDomainType.GetByType<TList>();
            var configurationComposedType = BestmixConfigurationComposedType.GetConfigurationComposedTypeReport(domainType.Name, _isItemReport);
            var configurations = await ConfigurationHelper.GetConfigurations(configurationComposedType);

            // Keeps definitions for the same domain type, with read permission, whose overview
            // flag is the opposite of _isItemReport. For an item report (_isItemReport true), only
            // definitions with IsOverviewReport false stay.
            var reportDefinitions = (await _viewModelBase.ApiClient.GetListObjects<ListReportDefinition>()).Where(x => x.HasReadPermission && x.IsOverviewReport == !_isItemReport && x.DomainTypeName == domainType.Name).ToList();
            // Null unless the view model edits an entity whose template carries report definition
            // selections. An unsupported entity type throws NotSupportedException here, before the
            // dialog opens.
            var defaultReportDefinitions = await GetDefaultReportDefinitions(domainType);
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(defaultReportDefinitions, selectedEntityItems ?? new List<int>(), false);
            // Only item reports opened from an EditViewModelBase<TDomain> get a per-template key
            // name. Everything else passes null to GetDefaultConfiguration.
            var userTemplateKey = _isItemReport && _viewModelBase is EditViewModelBase<TDomain> editViewModelBase ? GetOrCreateUserTemplateKey(editViewModelBase.Entity)?.Name : null;
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(configurationComposedType, selectedEntitiesForConfiguration, null, userTemplateKey);
            var selectConfigurationUserSettingKeysForBatchProcessing = UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.ReportDefinition.Name, domainType.Name, _configurationTypeName);

            // Read permission is always required. A caller filter is ANDed with it, so it can only
            // narrow the list and never widen it.
            var reportDefinitionFilterCombined = reportDefinitionFilter == null
                ? new NorrorelFilter<ListReportDefinition>(x => x.HasReadPermission, NorrorelFilterOperator.Equals, true)
                : new NorrorelFilter<ListReportDefinition>(NorrorelBooleanOperator.And, reportDefinitionFilter, new NorrorelFilter<ListReportDefinition>(x => x.HasReadPermission, NorrorelFilterOperator.Equals, true));

            NorrorelFilter<TList> reportEntityFilterCombined = null;
            if (reportEntityFilter == null)
                reportEntityFilterCombined = GetDefaultEntityFilter();
            else
            {
                // The caller filter is appended to the default filters, and all of them are ANDed,
                // so the read, site and customer restrictions still apply.
                var filters = GetDefaultEntityFilterList();
                filters.Add(reportEntityFilter);
                reportEntityFilterCombined = new NorrorelFilter<TList>(NorrorelBooleanOperator.And, filters.ToArray());
            }

            // Page order matters: the configuration page must be first because it is cast below.
            // The settings page gets the same index (Index2) as the entity selection page, and the
            // report definitions go to Main.
            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, selectConfigurationUserSettingKeysForBatchProcessing, _wizardOwner.TabManager),
                new SelectWithListControlViewModel<TList>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, multiSelectFolderNavigation: true, filter: reportEntityFilterCombined, executeCustomValidation: executeCustomValidation),
                new SelectWithListControlViewModel<ListReportDefinition>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, multiSelectFolderNavigation: false, entities: reportDefinitions, filter: reportDefinitionFilterCombined, gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()),
                new ReportSettingsViewModel(_sharedState, BestmixToken.UiLabel_Settings, ConfigurationObjectIndex.Index2),
                new ReportPreviewViewModel(_sharedState, reportEntity, sideLoadedData: sideLoadedData),
            };

            // The direct cast throws InvalidCastException if another page is moved to the front of
            // the list.
            var configurationSelectPage = (SelectConfigurationViewModel)wizardPages.First();
            // The plugin collects selections from every page implementing IHasSelection, in page
            // order.
            var selectPages = wizardPages.OfType<IHasSelection>().ToList();
            var saveConfigurationPlugin = new SaveConfigurationPlugin(configurationSelectPage, selectPages);

            var wizardContext = SetWizardContext(domainType, wizardPages, saveConfigurationPlugin);

            if (await _viewModelBase.DialogProvider.ShowWizard(wizardContext, _wizardOwner)) { }

            // Runs after the dialog has closed, whatever its result, so report data held on the
            // entity is released.
            if (reportEntity is IHasReportData)
                await _viewModelBase.ExecuteSharedFunction(SharedFunction.ClearReportData, reportEntity);

            // Closes the configuration last, after the pages have finished with the shared state.
            await ConfigurationHelper.CloseConfiguration(_sharedState, defaultConfiguration);
        }

        /// <summary>
        /// Variant for products. A recipe page and a product page replace the single entity page,
        /// and the settings page reads Index3, the slot of the product page.
        /// </summary>
        public async Task ShowProductReportWizard(IDomainObject reportEntity = null, NorrorelFilter<ListReportDefinition> reportDefinitionFilter = null, IReportSideLoadedData sideLoadedData = null, NorrorelFilter<TList> reportEntityFilter = null, IList<int> selectedEntityItems = null, Func<ISharedConfiguration, NorrorelObservableCollection<TList>, IList<NorrorelTranslateToken>, bool> executeCustomValidation = null)
        {
            // Replaces the field before any page is built, so every page and the final
            // CloseConfiguration use this SharedProductState.
            _sharedState = new SharedProductState();
            var domainType = NorrorelDomainType.GetByType<TList>();
            var configurationComposedType = BestmixConfigurationComposedType.GetConfigurationComposedTypeReport(domainType.Name, _isItemReport);
            var configurations = await ConfigurationHelper.GetConfigurations(configurationComposedType);

            var reportDefinitions = (await _viewModelBase.ApiClient.GetListObjects<ListReportDefinition>()).Where(x => x.HasReadPermission && x.IsOverviewReport == !_isItemReport && x.DomainTypeName == domainType.Name).ToList();
            var defaultReportDefinitions = await GetDefaultReportDefinitions(domainType);
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(defaultReportDefinitions, selectedEntityItems ?? new List<int>(), false);
            var userTemplateKey = _isItemReport && _viewModelBase is EditViewModelBase<TDomain> editViewModelBase ? GetOrCreateUserTemplateKey(editViewModelBase.Entity)?.Name : null;
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(configurationComposedType, selectedEntitiesForConfiguration, null, userTemplateKey);
            var selectConfigurationUserSettingKeysForBatchProcessing = UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.ReportDefinition.Name, domainType.Name, _configurationTypeName);

            var reportDefinitionFilterCombined = reportDefinitionFilter == null
                ? new NorrorelFilter<ListReportDefinition>(x => x.HasReadPermission, NorrorelFilterOperator.Equals, true)
                : new NorrorelFilter<ListReportDefinition>(NorrorelBooleanOperator.And, reportDefinitionFilter, new NorrorelFilter<ListReportDefinition>(x => x.HasReadPermission, NorrorelFilterOperator.Equals, true));

            // The `as` cast yields a filter only when TList is ListRecipe; for any other TList it
            // yields null. Here the caller's reportEntityFilter is not combined in.
            var reportEntityFilterCombined = GetDefaultEntityFilter() as NorrorelFilter<ListRecipe>;

            // Recipes go to Index2 and products to Index3. The settings page is given Index3, and
            // the configuration page stays first for the cast below.
            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, selectConfigurationUserSettingKeysForBatchProcessing, _wizardOwner.TabManager),
                new SelectRecipesPerfViewModel(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, filter: reportEntityFilterCombined),
                new SelectProductsPerfViewModel(_sharedState, ConfigurationObjectIndex.Index3, EntityPermission.Read),
                new SelectWithListControlViewModel<ListReportDefinition>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, multiSelectFolderNavigation: false, entities: reportDefinitions, filter: reportDefinitionFilterCombined, gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()),
                new ReportSettingsViewModel(_sharedState, BestmixToken.UiLabel_Settings, ConfigurationObjectIndex.Index3),
                new ReportPreviewViewModel(_sharedState, reportEntity, sideLoadedData: sideLoadedData),
            };

            var configurationSelectPage = (SelectConfigurationViewModel)wizardPages.First();
            var selectPages = wizardPages.OfType<IHasSelection>().ToList();
            var saveConfigurationPlugin = new SaveConfigurationPlugin(configurationSelectPage, selectPages);

            var wizardContext = SetWizardContext(domainType, wizardPages, saveConfigurationPlugin);

            if (await _viewModelBase.DialogProvider.ShowWizard(wizardContext, _wizardOwner)) { }

            if (reportEntity is IHasReportData)
                await _viewModelBase.ExecuteSharedFunction(SharedFunction.ClearReportData, reportEntity);

            await ConfigurationHelper.CloseConfiguration(_sharedState, defaultConfiguration);
        }

        /// <summary>
        /// Same flow as ShowReportWizard. The only difference is that the caller's entities are
        /// passed to the entity selection page as its items.
        /// </summary>
        public async Task ShowProductionOrderReportWizard(IDomainObject reportEntity = null, NorrorelFilter<ListReportDefinition> reportDefinitionFilter = null, IReportSideLoadedData sideLoadedData = null, IEnumerable<TList> entities = null, NorrorelFilter<TList> reportEntityFilter = null, IList<int> selectedEntityItems = null, Func<ISharedConfiguration, NorrorelObservableCollection<TList>, IList<NorrorelTranslateToken>, bool> executeCustomValidation = null)
        {
            var domainType = NorrorelDomainType.GetByType<TList>();
            var configurationComposedType = BestmixConfigurationComposedType.GetConfigurationComposedTypeReport(domainType.Name, _isItemReport);
            var configurations = await ConfigurationHelper.GetConfigurations(configurationComposedType);

            var reportDefinitions = (await _viewModelBase.ApiClient.GetListObjects<ListReportDefinition>()).Where(x => x.HasReadPermission && x.IsOverviewReport == !_isItemReport && x.DomainTypeName == domainType.Name).ToList();
            var defaultReportDefinitions = await GetDefaultReportDefinitions(domainType);
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(defaultReportDefinitions, selectedEntityItems ?? new List<int>(), false);
            var userTemplateKey = _isItemReport && _viewModelBase is EditViewModelBase<TDomain> editViewModelBase ? GetOrCreateUserTemplateKey(editViewModelBase.Entity)?.Name : null;
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(configurationComposedType, selectedEntitiesForConfiguration, null, userTemplateKey);
            var selectConfigurationUserSettingKeysForBatchProcessing = UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.ReportDefinition.Name, domainType.Name, _configurationTypeName);

            var reportDefinitionFilterCombined = reportDefinitionFilter == null
                ? new NorrorelFilter<ListReportDefinition>(x => x.HasReadPermission, NorrorelFilterOperator.Equals, true)
                : new NorrorelFilter<ListReportDefinition>(NorrorelBooleanOperator.And, reportDefinitionFilter, new NorrorelFilter<ListReportDefinition>(x => x.HasReadPermission, NorrorelFilterOperator.Equals, true));

            NorrorelFilter<TList> reportEntityFilterCombined = null;
            if (reportEntityFilter == null)
                reportEntityFilterCombined = GetDefaultEntityFilter();
            else
            {
                var filters = GetDefaultEntityFilterList();
                filters.Add(reportEntityFilter);
                reportEntityFilterCombined = new NorrorelFilter<TList>(NorrorelBooleanOperator.And, filters.ToArray());
            }

            // The entity selection page gets both `entities` and the combined filter. The settings
            // page shares Index2 with it.
            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, selectConfigurationUserSettingKeysForBatchProcessing, _wizardOwner.TabManager),
                new SelectWithListControlViewModel<TList>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, multiSelectFolderNavigation: true, entities: entities, filter:reportEntityFilterCombined, executeCustomValidation: executeCustomValidation),
                new SelectWithListControlViewModel<ListReportDefinition>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, multiSelectFolderNavigation: false, entities: reportDefinitions, filter: reportDefinitionFilterCombined, gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()),
                new ReportSettingsViewModel(_sharedState, BestmixToken.UiLabel_Settings, ConfigurationObjectIndex.Index2),
                new ReportPreviewViewModel(_sharedState, reportEntity, sideLoadedData: sideLoadedData),
            };

            var configurationSelectPage = (SelectConfigurationViewModel)wizardPages.First();
            var selectPages = wizardPages.OfType<IHasSelection>().ToList();
            var saveConfigurationPlugin = new SaveConfigurationPlugin(configurationSelectPage, selectPages);

            var wizardContext = SetWizardContext(domainType, wizardPages, saveConfigurationPlugin);

            if (await _viewModelBase.DialogProvider.ShowWizard(wizardContext, _wizardOwner)) { }

            if (reportEntity is IHasReportData)
                await _viewModelBase.ExecuteSharedFunction(SharedFunction.ClearReportData, reportEntity);

            await ConfigurationHelper.CloseConfiguration(_sharedState, defaultConfiguration);
        }

        /// <summary>
        /// Builds the dialog settings. The title token depends on item or overview mode, with the
        /// plural translated domain type name as its parameter via WithParamsToLower. The window
        /// user setting is keyed by report definition type, domain type and configuration type. The
        /// only plugin is the save-configuration plugin.
        /// </summary>
        private WizardContext SetWizardContext(NorrorelDomainType domainType, List<IWizardPageViewModel> wizardPages, SaveConfigurationPlugin saveConfigurationPlugin)
        {
            var wizardSettings = new WizardSettings(
                                                    (_isItemReport ? BestmixToken.UILabel_ItemReportEntities : BestmixToken.UILabel_OverviewReportEntities).WithParamsToLower(domainType.TranslateTokenPlural.TokenTranslatedValue),
                                                    _isItemReport ? BestmixImage.Report : BestmixImage.OverviewReports,
                                                    _viewModelBase.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.ReportDefinition.Name, domainType.Name, _configurationTypeName)),
                                                    UserSettingKey.WizardProgressBarIsCollapsed
                                                   );

            var wizardContext = new WizardContext(wizardPages, new List<IWizardPlugin> { saveConfigurationPlugin }, wizardSettings);
            return wizardContext;
        }

        /// <summary>
        /// Returns null when the entity has no template. Otherwise the key lives in the entity's
        /// user setting category. Entity types without a case in GetUserSettingKey throw
        /// NotSupportedException.
        /// </summary>
        private NorrorelUserSettingKey GetOrCreateUserTemplateKey(TDomain entity)
        {
            var templateTypedId = GetTemplateTypedId(entity);
            if (templateTypedId == null) return null;
            var userSettingsCategory = GetUserSettingsCategory(entity);
            var userSettingKey = GetUserSettingKey(entity);
            // Production orders leave out the domain type name. For template id 42, a
            // ProductionOrder gets "<key>_42", while a Formula whose template domain type name is
            // T gets "<key>_42_T".
            return entity is ProductionOrder ? NorrorelUserSettingKey.GetOrCreateKey(userSettingsCategory, $"{userSettingKey.Name}_{templateTypedId.Id}") :
                                               NorrorelUserSettingKey.GetOrCreateKey(userSettingsCategory, $"{userSettingKey.Name}_{templateTypedId.Id}_{templateTypedId.DomainTypeName}");
        }
        /// <summary>
        /// ANDs the default read, site and customer filters into a single filter for TList.
        /// </summary>
        private NorrorelFilter<TList> GetDefaultEntityFilter()
        {
            var filters = GetDefaultEntityFilterList();
            return new NorrorelFilter<TList>(NorrorelBooleanOperator.And, filters.ToArray());
        }

        /// <summary>
        /// Always contains the read permission filter. The site and customer filters from the
        /// current working data set are added only when TList implements those interfaces.
        /// </summary>
        private List<INorrorelFilter> GetDefaultEntityFilterList()
        {
            var workingDataSet = new WorkingDataSet(_viewModelBase.ClientContext);
            var filters = new List<INorrorelFilter>();
            // The cast sits inside the filter expression. It assumes every TList is an
            // ISecurityItem, or the filter cannot evaluate HasReadPermission.
            filters.Add(new NorrorelFilter<TList>(x => ((ISecurityItem)x).HasReadPermission, NorrorelFilterOperator.Equals, true));
            if (typeof(TList).Is<IHasSite>())
                FilterHelper.AddWorkingDataSetSiteFilter(workingDataSet, filters);
            if (typeof(TList).Is<IHasCustomer>())
                FilterHelper.AddWorkingDataSetCustomerFilter(workingDataSet, filters);
            return filters;
        }

        /// <summary>
        /// Finds the ids of report definitions preselected in the entity's template. Returns null
        /// in three cases: the view model does not edit an entity, there is no template, or the
        /// template has no report definition selections.
        /// </summary>
        private async Task<List<int>> GetDefaultReportDefinitions(NorrorelDomainType subType)
        {
            if (_viewModelBase is not IEditViewModel editViewModel)
                return null;

            var templateTypedId = GetTemplateTypedId(editViewModel.Entity);
            if (templateTypedId == null) return null;

            // Fetches the template through the API. The pattern match yields null when the
            // template does not implement IHasReportDefinitionSelections.
            if(await GetTemplateAsync(templateTypedId) is not IHasReportDefinitionSelections hasReportDefinitionSelections)
                return null;


            //Get the report type 
            return hasReportDefinitionSelections.ReportDefinitionSelections
                                          .Where(x => x.ReportDefinition.ReportTypeName == BestmixReportDefinitionType.GetReportDefinitionType(subType, !_isItemReport).Name)
                                          .Where(x => x.Default)
                                          .Select(x => x.ReportDefinitionId).ToList();
        }

        /// <summary>
        /// Product master templates are fetched through an API function and deserialized from its
        /// JSON result. Any other template type is a plain Get by domain object type and id.
        /// </summary>
        private async Task<IDomainObject> GetTemplateAsync(NorrorelTypedId templateTypedId)
        {
            if (templateTypedId.DomainType == BestmixDomainType.ProductMasterTemplate)
                return (await _viewModelBase.ApiClient.ExecuteFunction(ApiFunction.ProductMasterGetTemplate, new ProductMaster(), new FunctionArgument().WithTypedId(templateTypedId)))
                       .Result.Json.FromJson<ProductMasterTemplate>();

            return await _viewModelBase.ApiClient.Get(templateTypedId.DomainType.DomainObjectType, templateTypedId.Id);
        }

        /// <summary>
        /// Maps a supported entity to the typed id of its template. Parametrics exposes this as a
        /// property, while the other types compute it. Any other entity type throws
        /// NotSupportedException.
        /// </summary>
        private static NorrorelTypedId GetTemplateTypedId(IDomainObject entity)
        {
            return entity switch
            {
                Formula             formula             => formula.GetTemplateTypedId(),
                FormulaProject      formulaProject      => formulaProject.GetTemplateTypedId(),
                Parametrics         parametrics         => parametrics.TemplateTypedId,
                Ingredient          ingredient          => ingredient.GetTemplateTypedId(),
                ProductionOrder     productionOrder     => productionOrder.GetTemplateTypedId(),
                ProductionOrderProject productionOrderProject => productionOrderProject.GetTemplateTypedId(),
                _ => throw new NotSupportedException($"{entity.GetMappedDomainType().DisplayValue} is not yet supported!")
            };
        }

        /// <summary>
        /// Only Formula, FormulaProject, Ingredient and ProductionOrder have a key. Parametrics and
        /// ProductionOrderProject fall to the throwing default branch.
        /// </summary>
        private static NorrorelUserSettingKey GetUserSettingKey(TDomain entity)
        {
            return entity switch
            {
                Formula => UserSettingKey.UserSettingsFormula_NutrientSelectionTable,
                FormulaProject => UserSettingKey.FP_Edit_Formulas_AnalysisNst,
                Ingredient => UserSettingKey.UserSettingsIngredient_NutrientSelectionTable,
                ProductionOrder => UserSettingKey.UserSettingsProductionOrder_NutrientSelectionTable,
                _ => throw new NotSupportedException($"{entity.GetMappedDomainType().DisplayValue} is not yet supported!")
            };
        }

        /// <summary>
        /// The category comes from the entity's mapped domain type, so all entities of one type
        /// share it.
        /// </summary>
        private static NorrorelUserSettingCategory GetUserSettingsCategory(TDomain entity)
        {
           return entity.GetMappedDomainType().UserSettingCategory;
        }

        /// <summary>
        /// Fits the executeCustomValidation delegate when TList is ListRecipe. It only checks when
        /// the shared configuration is an item report. On failure it adds one error token and
        /// returns false, however many recipes fail.
        /// </summary>
        public static bool ExecuteCustomValidationForStatus(ISharedConfiguration sharedState, NorrorelObservableCollection<ListRecipe> selectedItems, IList<NorrorelTranslateToken> errors)
        {
            if (sharedState.Configuration.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name)
            {
                // The check stops at the first recipe that StatusSettingsHelper.CanPrintItemReport
                // rejects.
                if (selectedItems.Any(x => !StatusSettingsHelper.CanPrintItemReport(x)))
                {
                    errors.Add(BestmixToken.ErrMsg_NotEnabledStatusSetting_CannotPrintItemReports);
                    return false;
                }
            }

            // Overview reports, an empty selection and selections where every recipe may be
            // printed all pass.
            return true;
        }
    }
}
