/*
 * Gathers the state and actions that the parts of a production order edit screen share, and hands
 * most of the work to the shell view model and the shared state it is built with. Function calls
 * go through the shell view model, and some attach the shared state as a pass-through object.
 * Pending changes are found first from the dirty flags in change management, then by a JSON diff
 * against a cloned checkpoint of the main order. The diff therefore reports nothing until
 * ResetPendingChangesCheckpoint has run. Included orders are kept in a list that is rebuilt from
 * the main order's material tree.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.JsonDiffPatch;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.Trackers.Procision;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.ImportExport.Export;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState
{
    public sealed class ProductionOrderStateHelper : IProductionOrderStateHelper
    {
        private readonly ProductionOrderEditViewModel _shellViewModel;
        private readonly ProductionOrderSharedState _sharedState;
        private readonly BestmixSharedBusinessServices _businessServices;
        /// <summary>
        /// Deep clone of the main order, taken by ResetPendingChangesCheckpoint. While it is null,
        /// HasPendingChanges relies only on the dirty flags.
        /// </summary>
        private ProductionOrder _pendingChangesCheckpointForMainProductionOrder;
        /// <summary>
        /// Built on first use by UpdateBasalQuantityForIncludes or
        /// GetLotCompositionRowsForNutrientControl, then reused by later calls.
        /// </summary>
        private UnitConverter _unitConverter;
        /// <summary>
        /// The most recent disabler handed out. When it is replaced, the bar stays disabled, so
        /// only the newest disabler re-enables it.
        /// </summary>
        private ButtonBarDisabler _buttonBarDisabler;
        /// <summary>
        /// Serialises the replacement of the current disabler.
        /// </summary>
        private readonly object _buttonBarDisablerLock = new object();

        public ProductionOrderStateHelper(ProductionOrderEditViewModel shellViewModel,
                                          ProductionOrderSharedState sharedState)
        {
            _shellViewModel = shellViewModel;
            _sharedState = sharedState;
            // Wraps the shell's shared business services. The wrapper is passed to the unit
            // converter factories and supplies the working data set's unit system.
            _businessServices = new BestmixSharedBusinessServices(_shellViewModel.SharedBusinessServices);
            ProductsFromMaster = new List<ListProduct>();
            IncludedProductionOrders = new List<ProductionOrder>();
            ProductionOrderPricesById = new ConcurrentDictionary<int, ProductionOrderPrices>();

            var itemReportsConfiguration = new SharedProcisionItemReportsConfiguration(_sharedState);

            // Item reports use a configuration built from the same shared state, so they read the
            // order as it is held there.
            ItemReportWizardHelper = new ReportWizardHelper<ProductionOrder, ListProductionOrder>(_shellViewModel,
                itemReportsConfiguration, true, _shellViewModel);
        }

        public ProductionOrderChangeManagement ChangeManagement => _sharedState.ChangeManagement;

        public AuditTrailReasonForChange ReasonForChange => _sharedState.ReasonForChange;

        public int DryMatterId { get; set; }

        /// <summary>
        /// The shell's entity, read apart from MainProductionOrderFromSharedState. The function
        /// calls and change checks in this class use this one.
        /// </summary>
        public ProductionOrder MainProductionOrder => _shellViewModel.Entity;

        public ProductionOrderTemplate Template => _sharedState.Template;

        public ProductionOrder MainProductionOrderFromSharedState => _sharedState.ProductionOrder;

        public Product Product => _sharedState.Product;

        public ProductionOrder PreviousProductionOrder => _sharedState.PreviousProductionOrder;

        public List<int> LotIds => _sharedState.LotIds;

        public IDisposable CreateButtonBarDisabler()
        {
            // Each call disables the bar. A previous disabler is closed without re-enabling, so
            // the bar returns only when the newest one is disposed. Example: A is created, then B;
            // disposing A does nothing, and disposing B re-enables the bar.
            lock (_buttonBarDisablerLock)
            {
                _buttonBarDisabler?.DisposeButKeepDisabled();
                _buttonBarDisabler = new ButtonBarDisabler(_shellViewModel);
            }

            return _buttonBarDisabler;
        }

        public ConcurrentDictionary<int, ProductionOrderPrices> ProductionOrderPricesById { get;}

        public List<ListProduct> ProductsFromMaster { get; }

        public List<ProductionOrder> IncludedProductionOrders { get; }

        public EFocusedScreenSection LastFocusedScreenSection { get; set; }

        public EFocusedTabSection LastFocusedTabSection { get; set; }
        public ReportWizardHelper<ProductionOrder, ListProductionOrder> ItemReportWizardHelper { get; }

        public Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apiFunction,
                                                      FunctionArgument functionArgument = null)
        {
            // Runs the function against the shell's current main order.
            return _shellViewModel.ExecuteFunction(apiFunction, MainProductionOrder, functionArgument);
        }

        public Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apiFunction, IDomainObject domainObject,
                                                      FunctionArgument functionArgument = null,
                                                      IProgressNotificationHandler progressHandler = null)
        {
            return _shellViewModel.ExecuteFunction(apiFunction, domainObject, functionArgument, progressHandler);
        }

        public Task<FunctionResponse> ExecuteSharedFunction<T>(NorrorelSharedFunction sharedFunction, T domainObject, FunctionArgument arg = null)
        {
            return _shellViewModel.ExecuteSharedFunction(sharedFunction, domainObject, arg);
        }

        public Task<FunctionResponse> ExecuteFunctionPassingSharedState(NorrorelSharedFunction sharedFunction,
                                                                        FunctionArgument arg = null)
        {
            // When arg is null a new one is created. Any pass-through object already on arg is
            // replaced by the shared state, so the shared function receives the whole shared state
            // along with the main order.
            arg ??= new FunctionArgument();
            arg.PassThroughObject = _sharedState;
            return _shellViewModel.ExecuteSharedFunction(sharedFunction, MainProductionOrder, arg);
        }

        public Task<FunctionResponse> ExecuteFunctionPassingSharedState(NorrorelSharedFunction sharedFunction,
                                                                        ProductionOrder productionOrder,
                                                                        FunctionArgument arg = null)
        {
            // Same as the overload above, but the function targets the given order instead of the
            // main one.
            arg ??= new FunctionArgument();
            arg.PassThroughObject = _sharedState;
            return _shellViewModel.ExecuteSharedFunction(sharedFunction, productionOrder, arg);
        }

        public async Task ExportProductionOrder(Configuration exportConfiguration)
        {
            // The using declaration keeps the wait cursor until the export has finished at the end
            // of the method.
            using var _ = _shellViewModel.WaitCursor.CreateWaitCursor();

            // Only this screen's shared state is exported, wrapped in a one-item list.
            await ExportProductionOrderHelper.ExportProductionOrders(_shellViewModel, exportConfiguration,
                new List<ProductionOrderSharedState> { _sharedState });
        }

        public void HydrateProductionOrderSharedState(int entityId,
                                                      ProductionOrdersInitializationData productionOrderInitializationData)
        {
            // Refreshes the existing shared state object in place, so the reference held here is
            // the one that gets updated.
            ProductionOrderInitializationHelper.RefreshProductionOrderSharedState(entityId,
                productionOrderInitializationData, _sharedState);
        }

        public void ResetPendingChangesCheckpoint(ProductionOrder mainProductionOrder)
        {
            // Precondition: the order must be the main one. The clone becomes the baseline for the
            // diff in HasPendingChanges, and clearing the dirty flags means an unchanged order
            // then reports no pending changes.
            Ensure.That(mainProductionOrder.IsMain, "Main production order checkpoint should not be set" +
                                                    " to an included production order.");
            _pendingChangesCheckpointForMainProductionOrder = NorrorelCloner.Clone(mainProductionOrder);
            ChangeManagement.Changes.Reset();
        }

        public async Task<bool> ShowExportWizard(int entityId)
        {
            var exportHelper =
                new ImportExportProductionOrdersHelper(_shellViewModel, _sharedState);
            return await exportHelper.ShowExportWizard(new[] { entityId });
        }

        public bool HasDataPermissionOnProductionOrder(int productionOrderId, EntityPermission permission)
        {
            // Looks the order up in the shared state, so only orders held there can be checked.
            var productionOrder = _sharedState.ProductionOrdersById[productionOrderId];
            return _shellViewModel.Permissions.HasDataPermission(productionOrder, permission);
        }

        public IncludeProductionOrderEditDialogViewModel CreateIncludeProductionOrderEditDialog(int productionOrderId)
        {
            var productionOrder = _sharedState.ProductionOrdersById[productionOrderId];
            // Copies the main order's ingredient price list onto the order before the dialog
            // opens. The value becomes null when the shell has no entity.
            productionOrder.IngredientPricelistId = _shellViewModel.Entity?.IngredientPricelistId;
            return new IncludeProductionOrderEditDialogViewModel(productionOrder, _shellViewModel, this);
        }

        public IncludeProductionOrderPendingChangesCheckpoint
            CreatePendingChangesCheckpointForInclude(ProductionOrder includeProductionOrder)
        {
            // Captures the included order, every included order with the same product id, and the
            // current change tracker.
            return new(includeProductionOrder,
                IncludedProductionOrders.Where(x => x.ProductId == includeProductionOrder.ProductId),
                ChangeManagement.Changes);
        }

        public async Task UpdateBasalQuantityForIncludes(int productId, double? visualBasalQuantity)
        {
            // The input is in the working unit system's composition unit. BasalQuantity gets the
            // value converted to the base unit, while VisualBasalQuantity keeps the value as
            // given.
            _unitConverter ??= await UnitConverterFactory.BuildUnitConverter(_businessServices);
            var basalQuantity = _unitConverter.ConvertValueFromUnitToBase(visualBasalQuantity,
                _businessServices.WorkingDataSet.UnitSystem.CompositionUnitId);

            // Every included order with this product id gets the same pair of values; if none
            // match, nothing changes.
            var includeProductionOrders = IncludedProductionOrders.Where(x => x.ProductId == productId);
            foreach (var includeProductionOrder in includeProductionOrders)
            {
                includeProductionOrder.BasalQuantity = basalQuantity;
                includeProductionOrder.VisualBasalQuantity = visualBasalQuantity;
            }
        }

        public void UpdateIncludedProductionOrders()
        {
            // Cleared first so that the list follows the current main order. It stays empty when
            // multilevel is off or the main order has no includes.
            IncludedProductionOrders.Clear();
            if (MainProductionOrder.AllowMultilevel && MainProductionOrder.HasIncludedProductionOrders)
            {
                var includedProductionOrders =
                    ProductionOrderMaterialTreeHelper.GetIncludedProductionOrdersForMainProductionOrder(
                        MainProductionOrder, _sharedState);
                IncludedProductionOrders.AddRange(includedProductionOrders);
            }
        }

        public Task<List<IngredientAnalysisValues>> GetLotAnalysis(ProductionOrder productionOrder)
        {
            return ProductionOrderReportDataHelper.GetLotAnalysis(_businessServices, _sharedState,
                productionOrder);
        }

        public async ValueTask<ProductionOrderNutrientControlLotCompositionRowCollection>
            GetLotCompositionRowsForNutrientControl(ProductionOrder productionOrder,
                                                    IEnumerable<ProductionOrderLotCompositionRow> lotCompositionRows)
        {
            // Single-level case: each row is wrapped directly, with no unit conversion. Otherwise
            // the composition is built across all levels.
            if (!MainProductionOrder.AllowMultilevel || !MainProductionOrder.HasIncludedProductionOrders)
            {
                return new ProductionOrderNutrientControlLotCompositionRowCollection(
                    lotCompositionRows.Select(x => new ProductionOrderNutrientControlLotCompositionRow(x)));
            }

            _unitConverter ??= await UnitConverterFactory.BuildUnitConverter(_businessServices);
            // The general converter is cached in a field, but the composition converter is built
            // again on every call.
            var unitCompositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            var productionOrderCompositionHelper =
                new ProductionOrderCompositionHelper(_unitConverter, unitCompositionConverter);

            // The main order's id is passed alongside the order whose rows are requested.
            return ProductionOrderCompositionHelper.BuildNutrientControlLotCompositionForAllLevels(productionOrder,
                _sharedState, productionOrderCompositionHelper, MainProductionOrder.Id);
        }

        public bool HasPendingChanges(ProductionOrder mainProductionOrder)
        {
            // Precondition: only the main order may be compared with the checkpoint.
            Ensure.That(mainProductionOrder.IsMain,
                "Included production orders should not be compared to the main production order" +
                " for pending changes.");
            // In view mode there are never pending changes, whatever the flags or the diff would
            // show.
            if (_shellViewModel.IsViewMode)
            {
                return false;
            }

            // A dirty flag on any of these areas is enough to report changes. The JSON diff runs
            // only when none of them is set.
            if (ChangeManagement.Changes.IsDirty(ProductionOrderChanges.ParameterValues) ||
                ChangeManagement.Changes.IsDirty(ProductionOrderChanges.Composition) ||
                ChangeManagement.Changes.IsDirty(ProductionOrderChanges.MaterialConstraints) ||
                ChangeManagement.Changes.IsDirty(ProductionOrderChanges.Prices) ||
                ChangeManagement.Changes.IsDirty(ProductionOrderChanges.NutrientConstraints) ||
                ChangeManagement.Changes.IsDirty(ProductionOrderChanges.MaterialConstraints) ||
                ChangeManagement.Changes.IsDirty(ProductionOrderChanges.LotConstraints))
            {
                return true;
            }

            // Without a checkpoint there is no baseline to diff against, so no changes are
            // reported.
            if (_pendingChangesCheckpointForMainProductionOrder == null)
            {
                return false;
            }

            NorrorelJsonDiffPatcher jsonDiffPatcher = new(NorrorelJsonMode.FullJsonDiffPatch, false, true);

            // Any difference between the checkpoint clone and the current order counts as a
            // pending change.
            var changes =
                jsonDiffPatcher.GetChanges(_pendingChangesCheckpointForMainProductionOrder, mainProductionOrder);

            return changes.Count > 0;
        }

        /// <summary>
        /// Null means unknown. Only an explicit true suppresses the reason prompt in
        /// AskReasonForChange.
        /// </summary>
        public bool? OnlyExtraMaterialsChanged { get; set; }

        /// <summary>
        /// Asks only when the audit trail and its reason prompt are both on, and only for the
        /// constraint kinds the settings enable. Material changes count through the material
        /// constraints or prices.
        /// </summary>
        public bool AskReasonForChange(ApplicationSettings applicationSettings)
        {
            if (!applicationSettings.ProductionOrderAuditTrailActive ||
                !applicationSettings.ProductionOrderAuditTrailAskReasonForChange)
            {
                return false;
            }

            // The && binds tighter than ||, so this reads as (material setting and material
            // constraints or prices dirty) or (nutrient setting and nutrient constraints dirty).
            // Example: material setting on, nutrient setting off, only nutrient constraints dirty
            // gives false.
            var askReasonForChange =
                applicationSettings.ProductionOrderAuditTrailMaterialConstraints &&
                    (ChangeManagement.Changes.IsDirty(ProductionOrderChanges.MaterialConstraints) ||
                     ChangeManagement.Changes.IsDirty(ProductionOrderChanges.Prices)) ||
                applicationSettings.ProductionOrderAuditTrailNutrientConstraints &&
                ChangeManagement.Changes.IsDirty(ProductionOrderChanges.NutrientConstraints);

            // When extra materials are excluded and only extra materials changed, this returns
            // false whatever was computed above. With the exclusion off, the flag is ignored.
            if (applicationSettings.ProductionOrderAuditTrailExcludeExtraMaterials)
            {
                if (OnlyExtraMaterialsChanged == true)
                {
                    return false;
                }
            }

            return askReasonForChange;
        }

        public NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            // The key is found or created under the production order category, using the string
            // form of the given key.
            var keyForProductionOrder =
                NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.ProductionOrder, $"{userSettingKey}");
            return keyForProductionOrder;
        }

        public List<ProductionOrderSnapshotContext> GetSnapshotContexts()
        {
            return _sharedState.Snapshots.SnapshotContexts;
        }

        public bool TakeSnapshotAutomatically
        {
            get
            {
                var settingsVault = _shellViewModel.UserSettingsService.Data;
                var jsonString = settingsVault.GetValueForKey(UserSettingKey.UserSettingsProductionOrder_TakeSnapshotAutomatically.Name);
                // When the stored JSON yields no value the default is true, so snapshots are taken
                // automatically unless the user stored false.
                return jsonString.FromJson<bool?>() ?? true;
            }
        }

        /// <summary>
        /// Disables the shell's button bar when created and re-enables it on the first Dispose,
        /// unless DisposeButKeepDisabled ran first.
        /// </summary>
        private class ButtonBarDisabler : IDisposable
        {
            private readonly ProductionOrderEditViewModel _editViewModel;
            private bool _isDisposed = false;
            private bool _keepDisabled = false;

            internal ButtonBarDisabler(ProductionOrderEditViewModel editViewModel)
            {
                _editViewModel = editViewModel;
                _editViewModel.IsButtonBarEnabled = false;
            }

            public void DisposeButKeepDisabled()
            {
                // Marks the disabler so that the Dispose below, and any later one, leaves the bar
                // disabled for the newer disabler to restore.
                _keepDisabled = true;
                Dispose();
            }

            public void Dispose()
            {
                // After the first call, later calls do nothing, so disposing again cannot
                // re-enable a bar that a newer disabler has turned off.
                if (!_isDisposed && !_keepDisabled)
                {
                    _editViewModel.IsButtonBarEnabled = true;
                }

                _isDisposed = true;
            }
        }
    }
}
