/*
 * Runs the export of production orders: it builds a five-page wizard, shows it through
 * ImportExportWizardHelper, and then exports the orders using the configuration chosen in the
 * wizard. One SharedImportExport object is created per helper. It is handed to the wizard helper
 * and to every page, and the completion callback later reads its Configuration, so the pages and
 * the export work on the same selections. The constructor that is called decides the export path:
 * a project state, a single order state, or states rebuilt for each production order id selected
 * in the wizard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers.ImportExport.Export;
using Bestmix.Frontend.ViewModels.Wizard;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// Each instance holds at most one of the two state fields; both stay null when only the base
    /// constructor is used, which makes the completion callback rebuild states from the wizard
    /// selection.
    /// </summary>
    public sealed class ImportExportProductionOrdersHelper
    {
        private readonly ViewModelBase _ownerViewModel;
        private readonly ProductionOrderSharedState? _sharedState;
        private readonly ProductionOrderProjectSharedState? _projectSharedState;
        /// <summary>
        /// Created once in the base constructor and never replaced, so the wizard pages and the
        /// export callback share one configuration object.
        /// </summary>
        private readonly ISharedImportExport _sharedImportExport;
        private readonly ImportExportWizardHelper _importExportWizardHelper;

        public ImportExportProductionOrdersHelper(
            ViewModelBase ownerViewModel,
            Func<Task>? actionBeforeWizardStart = null)
        {
            _ownerViewModel = ownerViewModel;
            _sharedImportExport = new SharedImportExport();
            // OnAfterExportWizardCompleted is registered here as the wizard helper's completion
            // callback; actionBeforeWizardStart is passed through as given and may be null.
            _importExportWizardHelper = new ImportExportWizardHelper(
                _ownerViewModel,
                _sharedImportExport,
                OnAfterExportWizardCompleted,
                actionBeforeWizardStart);
        }

        /// <summary>
        /// Chains to the base constructor without an actionBeforeWizardStart, so no pre-start
        /// action is registered on this path; _projectSharedState stays null.
        /// </summary>
        public ImportExportProductionOrdersHelper(
            ViewModelBase ownerViewModel,
            ProductionOrderSharedState sharedState)
            : this(ownerViewModel)
        {
            _sharedState = sharedState;
        }

        /// <summary>
        /// Like the single-state constructor, this leaves actionBeforeWizardStart unset, and
        /// _sharedState stays null so the callback exports this project state.
        /// </summary>
        public ImportExportProductionOrdersHelper(
            ViewModelBase ownerViewModel,
            ProductionOrderProjectSharedState projectSharedState)
            : this(ownerViewModel)
        {
            _projectSharedState = projectSharedState;
        }

        /// <summary>
        /// The wizard result from the wizard helper is returned unchanged. Called with no ids, the
        /// params array is empty and the order list is narrowed to approved, non-archived orders;
        /// with ids {5, 9} it is narrowed to Id In ["5", "9"] instead, and the approval and archive
        /// conditions are not applied.
        /// </summary>
        public async Task<bool> ShowExportWizard(params int[] productionOrderIds)
        {
            var configurationComposedType = BestmixConfigurationComposedType.ExportProductionOrders;
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(productionOrderIds);
            var configurations = await ConfigurationHelper.GetConfigurations(configurationComposedType);
            var configurationBasedOn = await ConfigurationHelper.GetDefaultConfiguration(configurationComposedType, selectedEntitiesForConfiguration);

            var useExistingConfigurationKeys = new SelectConfigurationUserSettingKeys(
                UserSettingKey.ProductionOrder_Export_Wizard_UseExistingConfiguration.Name,
                UserSettingKey.ProductionOrder_Export_Wizard_ChosenConfiguration.Name);

            // Only parameters the user may read are offered; this list is passed as the fixed item
            // source of the parameter selection page.
            var listParameters = _ownerViewModel.SharedBusinessServices.ListObjectCache.Get<ListParameter>()
                .Where(x => x.HasReadPermission).ToList();

            List<INorrorelFilter> filters;
            if (productionOrderIds.Length == 0)
            {
                filters = new List<INorrorelFilter>(2)
                {
                    new NorrorelFilter<ListProductionOrder>(po => po.IsApproved, NorrorelFilterOperator.Equal, true),
                    new NorrorelFilter<ListProductionOrder>(po => po.IsArchived, NorrorelFilterOperator.Equal, false),
                };
            }
            else
            {
                filters= new List<INorrorelFilter>(1)
                {
                    new NorrorelFilter<ListProductionOrder>(po => po.Id, NorrorelFilterOperator.In,
                        productionOrderIds.Select(x => x.ToString()).ToList()),
                };
            }

            // The site filter is added to the same list before it is turned into an array, so it
            // must stay ahead of the And combination below or it would be left out of the page
            // filter.
            FilterHelper.AddWorkingDataSetSiteFilter( new WorkingDataSet(_ownerViewModel.ClientContext), filters);
            // All collected conditions must hold together, for example Id In [...] And the working
            // data set site condition.
            var filter = new NorrorelFilter<ListProductionOrder>(NorrorelBooleanOperator.And, filters.ToArray());

            // The pages run in this order: choose a configuration, edit its settings, pick orders,
            // pick parameters, map cross references. After a configuration is chosen, the order
            // page also applies a filter built from that configuration's
            // ExportMimimumOptimizationStatus setting.
            var pagesData = new List<IWizardPageViewModel>(5)
            {
                new SelectConfigurationPerfViewModel(_sharedImportExport, configurationBasedOn,
                    configurations, selectedEntitiesForConfiguration, useExistingConfigurationKeys, _ownerViewModel.TabManager),
                new ConfigurationSettingsPerfViewModel(_sharedImportExport, BestmixToken.UILabel_SetTheExportSettings),
                new SelectWithListControlPerfViewModel<ListProductionOrder>(_sharedImportExport,
                    ConfigurationObjectIndex.Main, EntityPermission.Read, true, null, filter, null, null, true, false, null,
                    getFilterAfterConfigurationSelected: configuration =>
                        FilterHelper.GetMinimalOptimizationStatusFilter<ListProductionOrder>(
                            configuration.Settings.ExportMimimumOptimizationStatus)),
                new SelectWithListControlPerfViewModel<ListParameter>(_sharedImportExport,
                    ConfigurationObjectIndex.Index2, EntityPermission.Read, true, listParameters, null, null, null, false),
                new CrossReferenceTableViewModel(_sharedImportExport, BestmixToken.UILabel_SelectTheCrossReferences, isImport: false),
            };

            // The first argument is false, in line with isImport: false on the cross-reference
            // page, and the key is tied to the production order domain type name.
            var importExportSettingKeyForExport = UserSettingKey.GetOrCreateKeyForImportExportWizard(false, BestmixDomainType.ProductionOrder.Name);
            var result = await _importExportWizardHelper.ShowWizard(pagesData,
                BestmixToken.UiLabel_ExportProductionOrders, importExportSettingKeyForExport,
                BestmixImage.ExportProductionOrders);
            return result;
        }

        /// <summary>
        /// The wait cursor is held by the using declaration until the whole export finishes. A
        /// project state takes precedence over a single state, and only when neither was supplied
        /// are states built from the wizard's selected ids.
        /// </summary>
        private async Task OnAfterExportWizardCompleted()
        {
            using var overlay = _ownerViewModel.WaitCursor.CreateWaitCursor();
            if (_projectSharedState != null)
            {
                await ExportProductionOrders(_projectSharedState);
                return;
            }

            if (_sharedState != null)
            {
                // The single held state is wrapped in a one-element list so that the list overload
                // can be reused.
                await ExportProductionOrders([_sharedState]);
                return;
            }

            var sharedStates = await BuildSharedStatesForSelection();
            await ExportProductionOrders(sharedStates);
        }

        /// <summary>
        /// Fails with ArgumentNullException before any API call if the dry matter nutrient setting
        /// has no value. ToDictionary throws if the nutrient cache holds duplicate Ids. Orders are
        /// opened one after another, each with its own new state that is filled in place and then
        /// collected.
        /// </summary>
        private async Task<List<ProductionOrderSharedState>> BuildSharedStatesForSelection()
        {
            var dryMatterId = new ApplicationSettings(_ownerViewModel.ClientContext).SystemNutrientDryMatterId
                              ?? throw new ArgumentNullException(nameof(ApplicationSettings.SystemNutrientDryMatterId));

            var listNutrientsById = _ownerViewModel.SharedBusinessServices.ListObjectCache.Get<ListNutrient>()
                .ToDictionary(x => x.Id);
            var listSites = _ownerViewModel.SharedBusinessServices.ListObjectCache.Get<ListSite>()
                .ToList();

            var sharedStates = new List<ProductionOrderSharedState>(_sharedImportExport.Configuration.Selections.ObjectCollection1.EntityIds.Count);
            foreach (var productionOrderId in _sharedImportExport.Configuration.Selections.ObjectCollection1.EntityIds)
            {
                var sharedState = new ProductionOrderSharedState(dryMatterId, listNutrientsById);
                // Opens the order through the API; the returned JSON is mapped together with the
                // cached sites into initialization data, which then fills the fresh state.
                var initializationJsonResult = await _ownerViewModel.ApiClient.ExecuteFunction(
                    ApiFunction.ProductionOrderOpenEntity,
                    BestmixDomainType.ProductionOrder,
                    productionOrderId);
                var initializationData = ProductionOrderInitializationHelper.MapToProductionOrdersInitializationData(
                    initializationJsonResult.Result.Json!.FromJson<OpenProductionOrdersResult>()!,
                    listSites);
                ProductionOrderInitializationHelper.RefreshProductionOrderSharedState(
                    productionOrderId,
                    initializationData,
                    sharedState);

                // Read after the refresh, so this is the order loaded from the initialization data
                // rather than an empty default.
                var productionOrder = sharedState.ProductionOrder;
                // The three shared functions run in this fixed sequence, and each receives the
                // same state as its pass-through object; the initialize call also gets the order
                // id serialized as JSON.
                await _ownerViewModel.ExecuteSharedFunction(
                    SharedFunction.Procision_HydrateSharedStateWithStableDependencies,
                    productionOrder,
                    new FunctionArgument { PassThroughObject = sharedState });
                await _ownerViewModel.ExecuteSharedFunction(
                    SharedFunction.ProductionOrderInitializeOnClient,
                    productionOrder,
                    new FunctionArgument
                    {
                        Json = new ProductionOrderInitializeOnClientArg(productionOrderId).ToJson(),
                        PassThroughObject = sharedState,
                    });
                await _ownerViewModel.ExecuteSharedFunction(
                    SharedFunction.ProductionOrderBuildCompositionState,
                    productionOrder,
                    new FunctionArgument { PassThroughObject = sharedState });
                sharedStates.Add(sharedState);
            }

            return sharedStates;
        }

        /// <summary>
        /// Forwards the list together with the configuration the wizard filled in; with an empty
        /// selection the list passed on is empty.
        /// </summary>
        private Task ExportProductionOrders(List<ProductionOrderSharedState> sharedStates)
        {
            return ExportProductionOrderHelper.ExportProductionOrders(_ownerViewModel, _sharedImportExport.Configuration,
                sharedStates);
        }

        /// <summary>
        /// Overload for a project state, which is exported as one object instead of a list of order
        /// states.
        /// </summary>
        private Task ExportProductionOrders(ProductionOrderProjectSharedState sharedState)
        {
            return ExportProductionOrderHelper.ExportProductionOrders(_ownerViewModel, _sharedImportExport.Configuration, sharedState);
        }
    }
}
