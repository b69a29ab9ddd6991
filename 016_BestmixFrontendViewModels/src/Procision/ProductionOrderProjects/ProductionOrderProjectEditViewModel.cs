/*
 * Edits one production order project. Tab view models for general data, parameters, production
 * orders, consolidated materials, materials and nutrients are created or removed according to
 * permissions and the project template. Their controllers' events are routed back here and passed
 * on to the other tabs. One shared state built in the constructor goes into a helper that every
 * tab receives, so change tracking, the project phase and the production orders by id are common
 * to all tabs. Opening the entity loads the template, builds or refreshes the tabs, initializes
 * the shared state and recomputes the approval flags. Toolbar commands then drive optimization,
 * equations, approval, reports and export, and Save writes the project before the production
 * orders marked as changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Events;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Trackers.Procision;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ConsolidatedMaterials;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Materials;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Nutrients;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Helpers;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Optimization.Solvers;
using OptimizationStatusChangedEventArgs = Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Business.OptimizationStatusChangedEventArgs;
using ConsolidatedMaterialConstraintValueChangedEventArgs = Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Business.ConsolidatedMaterialConstraintValueChangedEventArgs;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects
{
    /// <summary>
    /// Entity is the opened project. Entity, Save, HasPendingChanges, AddEditViewModelParts and
    /// ActivateItemAsync come from the generic base class, and the overrides here extend their
    /// behaviour.
    /// </summary>
    public sealed class ProductionOrderProjectEditViewModel : EditViewModelBase<ProductionOrderProject>
    {
        /// <summary>
        /// Built once in the constructor and used for optimizing, equations, approval and saving
        /// production orders even when the production orders tab is hidden. Its events are
        /// subscribed only while that tab exists.
        /// </summary>
        private readonly IProductionOrderProjectProductionOrdersController _productionOrdersController;
        private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;
        private readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// Read from the application settings once at construction. ApprovePO refuses to approve
        /// while the project's optimization status does not meet this minimum.
        /// </summary>
        private readonly BestmixFormulaOptimizationStatus _minimalStatusForApproval;
        /// <summary>
        /// Passed in from outside. OnInitialized preloads it with all production orders by calling
        /// it with a null folder and false.
        /// </summary>
        private readonly CustomProductionOrdersCache _customProductionOrdersCache;

        /// <summary>
        /// False until the first OnAfterEntityOpened has built the tabs. Later opens take the
        /// refresh branch instead of rebuilding tabs.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// User setting key that stores the chosen nutrient selection table id. It is assigned in
        /// OnAfterEntityOpened before the first SetNutrientSelectionTable call there.
        /// </summary>
        private NorrorelUserSettingKey _analysisNstKey;

        /// <summary>
        /// Whether the project counts as in sync with its optimization result. CanApprove depends
        /// on it, and so does the calculate-equation command's can-execute check.
        /// </summary>
        private bool _synced;
        /// <summary>
        /// Mirrors whether the shared set of approved or archived production order ids is
        /// non-empty. While true, optimizing, adding extra materials, calculating and saving
        /// production orders are all blocked.
        /// </summary>
        private bool _isAnyProductionOrderApprovedOrArchived;
        private bool _areAllProductionOrdersApproved;
        private ProductionOrderProjectTemplate? _template;
        private bool _canUnapprove;
        private bool _canExportProductionOrders;
        private ProductionOrderProjectGeneralViewModel? _generalViewModel;
        private ProductionOrderProjectParameterViewModel? _parameterViewModel;
        private ProductionOrderProjectProductionOrdersViewModel? _productionOrdersViewModel;
        private ProductionOrderProjectConsolidatedMaterialsViewModel? _consolidatedMaterialsViewModel;
        private ProductionOrderProjectMaterialsViewModel? _materialsViewModel;
        private ProductionOrderProjectNutrientsViewModel? _nutrientsViewModel;

        public ProductionOrderProjectEditViewModel(CustomProductionOrdersCache customProductionOrdersCache)
        {
            // ClientContext is read from the base class here, so these settings are available to
            // the rest of the constructor.
            _applicationSettings = new ApplicationSettings(ClientContext);

            // Construction fails with ArgumentNullException when the settings have no dry matter
            // nutrient id, because the shared state cannot be built without it.
            int systemNutrientDryMatterId = _applicationSettings.SystemNutrientDryMatterId ?? throw new ArgumentNullException("SystemNutrientDryMatterId");
            // ToDictionary throws if the cache ever returns two nutrients with the same id. The
            // same holds for selection tables on the next statement.
            Dictionary<int, ListNutrient> listNutrientsById = ApiClient.ListObjectCache.Get<ListNutrient>()
                .ToDictionary(x => x.Id);
            Dictionary<int, ListNutrientSelectionTable> nutrientSelectionTablesById = ApiClient.ListObjectCache.Get<ListNutrientSelectionTable>()
                .ToDictionary(x => x.Id);

            // The site list is copied once into the shared state. Sites added to the cache later
            // are not seen by this view model.
            List<ListSite> allSites = ApiClient.ListObjectCache.Get<ListSite>().ToList();
            // This single shared state is the only instance. Every tab gets it through
            // _viewModelHelper, so edits in one tab are visible to the others.
            ProductionOrderProjectSharedState sharedState = new(
                systemNutrientDryMatterId,
                listNutrientsById: listNutrientsById,
                listNutrientSelectionTablesById: nutrientSelectionTablesById,
                listSites: allSites);

            // The helper receives this view model and the shared state. Every tab view model and
            // the controller below are built from this one helper.
            _viewModelHelper = new ProductionOrderProjectViewModelHelper(this, sharedState);

            // production order editing

            sharedState.ProductionOrderProjectRelatedData.ApprovedOrArchivedProductionOrderIds
                .OnNotification += ApprovedOrArchivedProductionOrdersChanged;

            // Resolved once per view model, so changing the configured solver takes effect only
            // for newly opened projects.
            var solverKind = GetSolverKind();

            _minimalStatusForApproval = _applicationSettings.MinimalStatusForApproval;

            _customProductionOrdersCache = customProductionOrdersCache;

            // The controller needs the helper and the solver kind, so it is created last, after
            // both exist.
            _productionOrdersController = new ProductionOrderProjectProductionOrdersController(
                this, _viewModelHelper, solverKind);
        }

        /// <summary>
        /// The setter is private. It changes only through SyncStateChanged, which notifies every
        /// tab before flipping the flag.
        /// </summary>
        public bool Synced
        {
            get => _synced;
            private set
            {
                if (_synced == value) return;
                _synced = value;
                // CanApprove is computed from Synced, so it gets its own notification whenever
                // Synced changes.
                OnPropertyChanged(nameof(CanApprove));
                OnPropertyChanged(nameof(Synced));
            }
        }

        public bool IsAnyProductionOrderApprovedOrArchived
        {
            get => _isAnyProductionOrderApprovedOrArchived;
            private set
            {
                if (_isAnyProductionOrderApprovedOrArchived == value) return;
                _isAnyProductionOrderApprovedOrArchived = value;
                OnPropertyChanged(nameof(IsAnyProductionOrderApprovedOrArchived));
            }
        }

        /// <summary>
        /// Set only from the overview-rows refresh. Because CanApprove negates it, it also notifies
        /// CanApprove.
        /// </summary>
        public bool AreAllProductionOrdersApproved
        {
            get => _areAllProductionOrdersApproved;
            private set
            {
                if (_areAllProductionOrdersApproved == value) return;
                _areAllProductionOrdersApproved = value;
                OnPropertyChanged(nameof(CanApprove));
                OnPropertyChanged(nameof(AreAllProductionOrdersApproved));
            }
        }

        public override bool ShouldBuildEntityHeaderForm => false;

        /// <summary>
        /// The five Is*ViewVisible properties read the template, so each of them is notified on
        /// change. The notifications do not by themselves add or remove tabs.
        /// </summary>
        public ProductionOrderProjectTemplate? Template
        {
            get => _template;
            private set
            {
                if (Equals(_template, value)) return;
                _template = value;
                OnPropertyChanged(nameof(IsParameterViewVisible));
                OnPropertyChanged(nameof(IsProductionOrdersViewVisible));
                OnPropertyChanged(nameof(IsConsolidatedMaterialsViewVisible));
                OnPropertyChanged(nameof(IsMaterialsViewVisible));
                OnPropertyChanged(nameof(IsNutrientsViewVisible));
                OnPropertyChanged(nameof(Template));
            }
        }

        /// <summary>
        /// Example: a user with update access, Synced true and two of three orders approved gives
        /// true. Once all three are approved, the result is false.
        /// </summary>
        public bool CanApprove => HasAccessUpdate && Synced && !AreAllProductionOrdersApproved;

        /// <summary>
        /// Written by OnOverviewRowsRefreshed and used as the Unapprove button's can-execute
        /// predicate.
        /// </summary>
        public bool CanUnapprove
        {
            get => _canUnapprove;
            set
            {
                if (_canUnapprove == value) return;
                _canUnapprove = value;
                OnPropertyChanged(nameof(CanUnapprove));
            }
        }

        /// <summary>
        /// Set true after a successful optimization and false when the entity is refreshed. It
        /// gates the export button.
        /// </summary>
        public bool CanExportProductionOrders
        {
            get => _canExportProductionOrders;
            set
            {
                if (_canExportProductionOrders == value) return;
                _canExportProductionOrders = value;
                OnPropertyChanged(nameof(CanExportProductionOrders));
            }
        }

        /// <inheritdoc />
        public override async Task OnInitialized()
        {
            // Loads the production line list objects and preloads the production order cache in
            // parallel before the base initialization runs.
            await Task.WhenAll(
                ApiClient.GetListObjects<ListProductionLine>(),
                _customProductionOrdersCache.GetAllProductionOrdersForFolder(null, false));

            await base.OnInitialized();

            // Subscribed only after base initialization, and removed again in OnCleanup.
            _viewModelHelper.ChangeManagement.ProjectPhase.ValueChanged += ProjectPhaseChanged;
        }

        /// <inheritdoc />
        protected override async Task OnCleanup()
        {
            await base.OnCleanup();

            _viewModelHelper.ChangeManagement.ProjectPhase.ValueChanged -= ProjectPhaseChanged;

            // Removing a handler that was never added leaves a .NET event unchanged. That makes
            // these removals harmless when the production orders tab was never created.
            _productionOrdersController.OptimizationStatusChanged -= OnOptimizationStatusChanged;
            _productionOrdersController.ProductionOrdersOverviewRowsRefreshed -= OnOverviewRowsRefreshed;
            _productionOrdersController.ProductionOrderAddedOrRemoved -= OnProductionOrderAddedOrRemoved;
            _productionOrdersController.MainProductionOrderChanged -= OnMainProductionOrderChanged;
            _productionOrdersController.SelectedMaterialChanged -= OnSelectedMaterialChanged;

            _productionOrdersController.MaterialConstraintValueEdited -= OnLocalMaterialConstraintValueEdited;
            _productionOrdersController.LotConstraintValueEdited -= OnLocalMaterialConstraintValueEdited;
            _productionOrdersController.NutrientSelectionTableSelected -= OnNutrientSelectionTableSelected;

            _productionOrdersController.NutrientConstraintValueEdited -= OnNutrientConstraintValueEdited;

            // Tab controllers exist only for tabs that were created. Each tab is checked before
            // its handlers are detached.
            if (ConsolidatedMaterialsViewModel?.ConsolidatedMaterialsController is not null)
            {
                ConsolidatedMaterialsViewModel.ConsolidatedMaterialsController.GlobalConsolidatedMaterialConstraintValueEdited -=
                    OnGlobalMaterialConstraintValueEdited;
                ConsolidatedMaterialsViewModel.ConsolidatedMaterialsController.ConsolidatedMaterialConstraintValueEdited -=
                    OnConsolidatedMaterialConstraintValueEdited;
            }

            if (MaterialsViewModel?.MaterialsController is not null)
            {
                MaterialsViewModel.MaterialsController.GlobalMaterialConstraintValueEdited -=
                    OnGlobalMaterialConstraintValueEdited;
                MaterialsViewModel.MaterialsController.GlobalLotConstraintValueEdited -=
                    OnGlobalMaterialConstraintValueEdited;
            }

            if (NutrientsViewModel?.NutrientsController is not null)
            {
                NutrientsViewModel.NutrientsController.NutrientSelectionTableSelected -=
                    OnNutrientSelectionTableSelected;
                NutrientsViewModel.NutrientsController.NutrientConstraintValueEdited -=
                    OnNutrientConstraintValueEdited;
            }
        }

        /// <summary>
        /// The six tab properties share one pattern. Each is null while its tab is absent, and
        /// AddPoEditViewModelParts alone assigns them.
        /// </summary>
        public ProductionOrderProjectGeneralViewModel? GeneralViewModel
        {
            get => _generalViewModel;
            private set
            {
                if (Equals(_generalViewModel, value)) return;
                _generalViewModel = value;
                OnPropertyChanged(nameof(GeneralViewModel));
            }
        }

        public ProductionOrderProjectParameterViewModel? ParameterViewModel
        {
            get => _parameterViewModel;
            private set
            {
                if (Equals(_parameterViewModel, value)) return;
                _parameterViewModel = value;
                OnPropertyChanged(nameof(ParameterViewModel));
            }
        }

        public ProductionOrderProjectProductionOrdersViewModel? ProductionOrdersViewModel
        {
            get => _productionOrdersViewModel;
            private set
            {
                if (Equals(_productionOrdersViewModel, value)) return;
                _productionOrdersViewModel = value;
                OnPropertyChanged(nameof(ProductionOrdersViewModel));
            }
        }

        public ProductionOrderProjectConsolidatedMaterialsViewModel? ConsolidatedMaterialsViewModel
        {
            get => _consolidatedMaterialsViewModel;
            private set
            {
                if (Equals(_consolidatedMaterialsViewModel, value)) return;
                _consolidatedMaterialsViewModel = value;
                OnPropertyChanged(nameof(ConsolidatedMaterialsViewModel));
            }
        }

        public ProductionOrderProjectMaterialsViewModel? MaterialsViewModel
        {
            get => _materialsViewModel;
            private set
            {
                if (Equals(_materialsViewModel, value)) return;
                _materialsViewModel = value;
                OnPropertyChanged(nameof(MaterialsViewModel));
            }
        }

        public ProductionOrderProjectNutrientsViewModel? NutrientsViewModel
        {
            get => _nutrientsViewModel;
            private set
            {
                if (Equals(_nutrientsViewModel, value)) return;
                _nutrientsViewModel = value;
                OnPropertyChanged(nameof(NutrientsViewModel));
            }
        }

        /// <summary>
        /// A tab is visible only when the user has its function permission and the template's tab
        /// settings show it. Example: with the permission but no template loaded yet, the ?? false
        /// makes it false. The same holds for the four properties below.
        /// </summary>
        public bool IsParameterViewVisible => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.ProductionOrderProjectEdit_Tab_Parameters) &&
            (Template?.TemplateSettings?.TabSettings?.IsTabVisible(
                ProductionOrderProjectTabKey.Parameters.Name) ?? false);
        public bool IsProductionOrdersViewVisible => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.ProductionOrderProjectEdit_Tab_ProductionOrders) &&
            (Template?.TemplateSettings?.TabSettings?.IsTabVisible(
                ProductionOrderProjectTabKey.ProductionOrders.Name) ?? false);
        public bool IsConsolidatedMaterialsViewVisible => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.ProductionOrderProjectEdit_Tab_ConsolidatedMaterials) &&
            (Template?.TemplateSettings?.TabSettings?.IsTabVisible(
                ProductionOrderProjectTabKey.ConsolidatedMaterials.Name) ?? false);
        public bool IsMaterialsViewVisible => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.ProductionOrderProjectEdit_Tab_Materials) &&
            (Template?.TemplateSettings?.TabSettings?.IsTabVisible(
                ProductionOrderProjectTabKey.Materials.Name) ?? false);
        public bool IsNutrientsViewVisible => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.ProductionOrderProjectEdit_Tab_Nutrients) &&
            (Template?.TemplateSettings?.TabSettings?.IsTabVisible(
                ProductionOrderProjectTabKey.Nutrients.Name) ?? false);

        // production order editing
        public async void ProjectPhaseChanged(object? sender, ProductionOrderProjectPhaseChangedEventArgs e)
        {
            // Runs on every project phase change. It moves the view to synced only when it is not
            // synced yet and the Synced phase is no longer dirty. A true-to-false change is never
            // made here.
            if (!Synced && !_viewModelHelper.ChangeManagement.ProjectPhase.IsDirty(ProductionOrderProjectPhase.Synced))
            {
                await SyncStateChanged(true);
            }
        }

        // production order editing
        public async Task SyncStateChanged(bool synced)
        {
            // Acts only on a real change. Every tab is told first and Synced is set last, so
            // CanApprove changes only after the tabs have updated.
            if (Synced != synced)
            {
                ProductionOrdersViewModel?.SyncStateChanged(synced);
                ConsolidatedMaterialsViewModel?.SyncStateChanged(synced);
                if (MaterialsViewModel is not null) await MaterialsViewModel.SyncStateChanged(synced);
                if (NutrientsViewModel is not null) await NutrientsViewModel.SyncStateChanged(synced);

                Synced = synced;
            }
        }

        /// <summary>
        /// Raised by the shared approved-or-archived id collection. CollectionIsEmpty false means
        /// at least one order is approved or archived.
        /// </summary>
        private async void ApprovedOrArchivedProductionOrdersChanged(object? sender, CollectionIsEmptyChangedEventArgs e)
        {
            bool isAnyProductionOrderApprovedOrArchived = !e.CollectionIsEmpty;
            // Work runs only on a change. Values are recalculated, the production orders and
            // nutrients tabs are told, and the flag is stored last.
            if (IsAnyProductionOrderApprovedOrArchived != isAnyProductionOrderApprovedOrArchived)
            {
                _viewModelHelper.EnsureVisualValueRecalculation();

                if (ProductionOrdersViewModel is not null) await ProductionOrdersViewModel.ApprovedOrArchivedProductionOrdersChanged(isAnyProductionOrderApprovedOrArchived);
                if (NutrientsViewModel is not null) await NutrientsViewModel.ApprovedOrArchivedProductionOrdersChanged(isAnyProductionOrderApprovedOrArchived);

                IsAnyProductionOrderApprovedOrArchived = isAnyProductionOrderApprovedOrArchived;
            }
        }

        private void OnOptimizationStatusChanged(object? sender, OptimizationStatusChangedEventArgs e)
        {
            ProductionOrdersViewModel?.OnOptimizationStatusChanged(e);
        }

        /// <summary>
        /// Example: every order approved gives AreAllProductionOrdersApproved true, which disables
        /// Approve. CanUnapprove is true when the user has update access and at least one order is
        /// not unapproved.
        /// </summary>
        private void OnOverviewRowsRefreshed(object? sender, ProductionOrderOverviewRowsRefreshedEventArgs e)
        {
            AreAllProductionOrdersApproved = e.AllProductionOrdersInProjectAreApproved;
            CanUnapprove = HasAccessUpdate && !e.AllProductionOrdersInProjectAreUnapproved;
        }

        /// <summary>
        /// Adding or removing an order invalidates the last optimization and the collected
        /// materials, so those are reset and the consolidated materials tab is told.
        /// </summary>
        private void OnProductionOrderAddedOrRemoved(object? sender, EventArgs e)
        {
            ProductionOrdersViewModel?.ResetOptimizationStatusToLoaded();
            _viewModelHelper.ResetMaterials();
            ConsolidatedMaterialsViewModel?.OnAfterProductionOrderAddedOrRemoved();
        }

        /// <summary>
        /// Marks only the order as changed and resets the displayed optimization status. No change
        /// step is recorded for it.
        /// </summary>
        private void OnMainProductionOrderChanged(object? sender, MainProductionOrderChangedEventArgs e)
        {
            SetMainProductionOrderChanged(e.ProductionOrderId);
        }

        /// <summary>
        /// Forwards the selection to the production order detail view. The call is skipped when the
        /// production orders tab does not exist.
        /// </summary>
        private async void OnSelectedMaterialChanged(object? sender, ProductionOrderSelectedMaterialChangedEventArgs e)
        {
            if (ProductionOrdersViewModel is not null)
                await ProductionOrdersViewModel.ProductionOrderDetailViewModel.SelectedMaterialChanged(e.MaterialTypedId, e.ParentProductionOrderId, e.ParentNodeId, e.ProductMasterId);
        }

        /// <summary>
        /// Shared by local material and lot constraint edits. The main order is marked with a
        /// MaterialConstraints change and its optimization phase becomes dirty.
        /// </summary>
        private void OnLocalMaterialConstraintValueEdited(
            object? sender, MaterialConstraintValueChangedEventArgs e)
        {
            int mainPoId = e.MainFormulaTypedId.Id;
            SetMainProductionOrderChanged(mainPoId, ProductionOrderChanges.MaterialConstraints);
            _viewModelHelper.MakeDirty(mainPoId, ProductionOrderInitializationPhase.Optimization);
            // The entry becomes true only if the stored value is not false and this edit is to the
            // Use field. After any edit to another field it stays false, and a later Use edit
            // cannot turn it back to true.
            _viewModelHelper.OnlyExtraMaterialsChangedByProductionOrderId[mainPoId] = (_viewModelHelper.OnlyExtraMaterialsChangedByProductionOrderId.GetValueOrDefault(mainPoId) != false && e.FieldName == nameof(Bestmix.Domain.Blobs.MaterialConstraint.Use));
        }

        /// <summary>
        /// Consolidated edits mark the main order the same way as local edits. They always clear
        /// the only-extra-materials flag, whichever field changed.
        /// </summary>
        private void OnConsolidatedMaterialConstraintValueEdited(
            object? sender, ConsolidatedMaterialConstraintValueChangedEventArgs e)
        {
            int mainPoId = e.MainProductionOrderId;
            SetMainProductionOrderChanged(mainPoId, ProductionOrderChanges.MaterialConstraints);
            _viewModelHelper.MakeDirty(mainPoId, ProductionOrderInitializationPhase.Optimization);
            _viewModelHelper.OnlyExtraMaterialsChangedByProductionOrderId[mainPoId] = false;
        }

        /// <summary>
        /// A global constraint edit changes no single order. Only the optimization status shown in
        /// the production orders tab is reset.
        /// </summary>
        private void OnGlobalMaterialConstraintValueEdited(
            object? sender, GlobalMaterialConstraintValueChangedEventArgs e)
        {
            ProductionOrdersViewModel?.ResetOptimizationStatusToLoaded();
        }

        /// <summary>
        /// Nutrient edits are accepted only for formulas, never for products. The order is then
        /// marked changed and dirty for optimization.
        /// </summary>
        private void OnNutrientConstraintValueEdited(object? sender, NutrientValueChangedEventArgs e)
        {
            if (e.MainFormulaTypedId.IsProduct())
                throw new InvalidOperationException("Product values can not be changed, can not set material FieldName");

            int mainPoId = e.MainFormulaTypedId.Id;
            SetMainProductionOrderChanged(mainPoId, ProductionOrderChanges.NutrientConstraint);
            _viewModelHelper.MakeDirty(mainPoId, ProductionOrderInitializationPhase.Optimization);

            // The edit is passed to the tab it did not come from. A formula-detail edit refreshes
            // the nutrients tab and a nutrient-detail edit refreshes the production orders tab. An
            // unknown origin throws after the order is already marked changed, so the flag below
            // is then left as it was.
            switch (e.Origin)
            {
                case NutrientChangeOrigin.FormulaDetail:
                    NutrientsViewModel?.OnNutrientConstraintValueChanged(e.NutrientId, e.ConstraintTypeName);
                    break;
                case NutrientChangeOrigin.NutrientDetail:
                    ProductionOrdersViewModel?.OnNutrientConstraintValueChanged(mainPoId);
                    break;
                default:
                    throw new NotImplementedException($"{nameof(NutrientChangeOrigin)} {e.Origin}");
            }

            _viewModelHelper.OnlyExtraMaterialsChangedByProductionOrderId[mainPoId] = false;
        }

        private void OnNutrientSelectionTableSelected(object? sender, NutrientSelectionTableSelectedEventArgs e)
        {
            SetNutrientSelectionTable(e.NutrientSelectionTable);
        }

        /// <summary>
        /// Applies the table to both tabs that show nutrients and stores its id as a string in the
        /// user settings. A null table stores a null value under the key.
        /// </summary>
        private void SetNutrientSelectionTable(ListNutrientSelectionTable? nutrientSelectionTable)
        {
            if (ProductionOrdersViewModel is not null)
                ProductionOrdersViewModel?.OnAfterNutrientSelectionTableSelected(nutrientSelectionTable);
            if (NutrientsViewModel is not null)
                NutrientsViewModel?.OnAfterNutrientSelectionTableSelected(nutrientSelectionTable);

            UserSettingsService.Data.SetValueForKey(_analysisNstKey.Name, nutrientSelectionTable?.Id.ToString());
        }

        /// <summary>
        /// Adds the id to the collection of changed orders. HasPendingChanges counts it and Save
        /// saves from it, and the displayed optimization status goes back to Loaded.
        /// </summary>
        public void SetMainProductionOrderChanged(int productionOrderId)
        {
            _viewModelHelper.ChangeManagement.ProductionOrderIdsWithChanges.Add(productionOrderId);
            ProductionOrdersViewModel?.ResetOptimizationStatusToLoaded();
        }

        /// <summary>
        /// Example: the first material edit of order 12 creates a tracker for 12 through GetOrAdd
        /// and marks the MaterialConstraints step dirty on it. Later edits reuse the same tracker.
        /// </summary>
        public void SetMainProductionOrderChanged(int productionOrderId, ProductionOrderChanges step)
        {
            SetMainProductionOrderChanged(productionOrderId);
            _viewModelHelper.ChangeManagement.ChangesByProductionOrderId
                .GetOrAdd(productionOrderId, _ => new ProductionOrderTracker())
                .MakeDirty(step);
        }

        /// <summary>
        /// Marks every order in the project as changed without resetting any status. It is used
        /// after a new solution, which can touch all orders.
        /// </summary>
        public void SetMainProductionOrdersChanged()
        {
            _viewModelHelper.ChangeManagement.ProductionOrderIdsWithChanges.AddRange(
                Entity.ProductionOrders.Select(po => po.Id));
        }

        // production order editing
        private async Task OnAfterSolutionChanged()
        {
            SetMainProductionOrdersChanged();

            if (ProductionOrdersViewModel is not null) await ProductionOrdersViewModel.OnAfterSolutionChanged();
            if (ConsolidatedMaterialsViewModel is not null) await ConsolidatedMaterialsViewModel.OnAfterSolutionChanged();

            if (MaterialsViewModel is not null) await MaterialsViewModel.OnAfterSolutionChanged();
            if (NutrientsViewModel is not null) await NutrientsViewModel.OnAfterSolutionChanged();
        }

        /// <summary>
        /// Each permission property is evaluated afresh on every read, so a permission change
        /// applies to the next button build or command run.
        /// </summary>
        private bool HasFunctionOptimize => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.ProductionOrderProjectFunction_Optimize);
        private bool HasFunctionPOItemReport => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.ProductionOrderProjectFunction_POItemReport);
        private bool HasFunctionPOProjectItemReport => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.ProductionOrderProjectFunction_POProjectItemReport);
        private bool HasFunctionApprove => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.ProductionOrderFunction_Approve_Project);
        private bool HasFunctionUnapprove => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.ProductionOrderFunction_Unapprove_Project);
        private bool HasFunctionAddExtraMaterials => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.ProductionOrderProjectFunction_AddExtraMaterials);
        /// <summary>
        /// Needs the calculate-equation permission plus both the equation feature and the Procision
        /// feature.
        /// </summary>
        private bool HasFunctionToCalculate =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderProjectFunction_CalculateEquation) &&
            Permissions.HasFeature(BestmixFeature.UseEquations) &&
            Permissions.HasFeature(BestmixFeature.Procision);

        private bool HasFunctionExport => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.ProductionOrderFunction_Export);

        // production order editing
        /// <inheritdoc />
        public override async Task OnAfterEntityOpened()
        {
        // Times the whole open for the performance category. The timer reports when the using
        // block disposes it, and the intermediate results mark the steps in between.
        using (StopWatchTimer sw = new("ProductionOrderProjectEditViewModel OnAfterEntityOpened Finished", NorrorelTrackCategory.Performance))
            {
            sw.IntermediateResult("ProductionOrderProjectEditViewModel OnAfterEntityOpened Starting");
            await base.OnAfterEntityOpened();

            // The helper runs its own after-open work before the template is read, since the later
            // steps use its shared state.
            _viewModelHelper.OnAfterEntityOpened();

            // The template is fetched on every open and given to both the helper and Template.
            // Template raises the visibility notifications that AddPoEditViewModelParts relies on.
            Template = _viewModelHelper.ProjectTemplate =
                await ApiClient.Get<ProductionOrderProjectTemplate>(Entity.TemplateId);

            // On the first open the tabs are built and the default tab is activated. Later opens
            // keep the existing tab set and refresh the shared data instead.
            if (!_isInitialized)
            {
                sw.IntermediateResult("ProductionOrderProjectEditViewModel OnAfterEntityOpened Before AddPoEditViewModelParts");
                AddPoEditViewModelParts();

                sw.IntermediateResult("ProductionOrderProjectEditViewModel OnAfterEntityOpened Before ActivateDefaultTab");
                await ActivateDefaultTab();
                _isInitialized = true;
            }
            else
            {
                // After a refresh the project is out of sync and export stays disabled until the
                // next successful optimization.
                await _viewModelHelper.OnAfterEntityRefresh();
                await ActivateDefaultTab();
                await SyncStateChanged(false);

                CanExportProductionOrders = false;
            }

            // production order editing refresh view models
            await _productionOrdersController.InitializeSharedState();

            // Resetting to false makes the next call see a change when any order is approved or
            // archived. Example: with one approved order the argument is CollectionIsEmpty false,
            // so the tabs are told and the flag becomes true. With none, nothing happens.
            IsAnyProductionOrderApprovedOrArchived = false;

            ApprovedOrArchivedProductionOrdersChanged(this,
                new CollectionIsEmptyChangedEventArgs(
                    !(Entity.ProductionOrders?.Any(po => po.ProductionOrder!.IsApproved || po.ProductionOrder.IsArchived) ?? false)));

            // Runs after the approval state is known, so the helper sees the final flags.
            _viewModelHelper.OnAfterProductionOrdersAdded();

            // Tells the user straight away that a project containing approved or archived orders
            // cannot be run.
            if (IsAnyProductionOrderApprovedOrArchived) ShowArchiveOrApproveInfoDialog();

            _analysisNstKey = UserSettingKey.UserSettingsProductionOrderProject_AnalysisNutrientSelectionTable;

            // The candidate tables come from the template. The chosen one is taken from the
            // candidates and the stored user setting, then applied to the tabs and saved back.
            NutrientSelectionTableSelectionValueCollection nutrientSelectionTables =
                NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(_viewModelHelper.ProjectTemplate);
            ListNutrientSelectionTable? selectedNutrientSelectionTable =
                await NutrientSelectionTableHelper.GetSelectedNutrientSelectionTable(this, nutrientSelectionTables, _analysisNstKey);
            SetNutrientSelectionTable(selectedNutrientSelectionTable);
        }
        }

        // production order editing
        private void AddPoEditViewModelParts()
        {
            // The general tab is created once and never removed. Each other tab is created when it
            // is visible and absent, and removed with its handlers when it is hidden and present.
            // A new form context helper is made on each call and given to the general and
            // parameter tabs built in that call.
            ProductionOrderProjectFormContextHelper helper = new();
            if (GeneralViewModel is null)
            {
                GeneralViewModel = new(_viewModelHelper, helper);
                AddEditViewModelParts([GeneralViewModel]);
            }
            if (IsParameterViewVisible && ParameterViewModel is null)
            {
                ParameterViewModel = new(_viewModelHelper, helper);
                AddEditViewModelParts([ParameterViewModel]);
            }
            else if (!IsParameterViewVisible && ParameterViewModel is not null)
            {
                RemoveEditViewModelParts([ParameterViewModel]);
                ParameterViewModel = null;
            }
            if (IsProductionOrdersViewVisible && ProductionOrdersViewModel is null)
            {
                ProductionOrderProjectExtraInformationViewModel extraInformationViewModel =
                    new(Entity, _viewModelHelper);
                // The last argument is true when the project does not allow multilevel orders.
                ProductionOrdersViewModel = new(TabManager, _viewModelHelper, _productionOrdersController,
                    extraInformationViewModel, !Entity.AllowMultilevel);

                // The controller's events are wired only while this tab exists. The removal branch
                // below and OnCleanup detach the same set.
                _productionOrdersController.OptimizationStatusChanged += OnOptimizationStatusChanged;
                _productionOrdersController.ProductionOrdersOverviewRowsRefreshed += OnOverviewRowsRefreshed;
                _productionOrdersController.ProductionOrderAddedOrRemoved += OnProductionOrderAddedOrRemoved;
                _productionOrdersController.MainProductionOrderChanged += OnMainProductionOrderChanged;
                _productionOrdersController.SelectedMaterialChanged += OnSelectedMaterialChanged;

                // Material and lot constraint edits go to the same handler, so both mark the main
                // order the same way.
                _productionOrdersController.MaterialConstraintValueEdited += OnLocalMaterialConstraintValueEdited;
                _productionOrdersController.LotConstraintValueEdited += OnLocalMaterialConstraintValueEdited;
                _productionOrdersController.NutrientSelectionTableSelected += OnNutrientSelectionTableSelected;

                _productionOrdersController.NutrientConstraintValueEdited += OnNutrientConstraintValueEdited;

                AddEditViewModelParts([ProductionOrdersViewModel]);
            }
            else if (!IsProductionOrdersViewVisible && ProductionOrdersViewModel is not null)
            {
                if (_productionOrdersController is not null)
                {
                    _productionOrdersController.OptimizationStatusChanged -= OnOptimizationStatusChanged;
                    _productionOrdersController.ProductionOrdersOverviewRowsRefreshed -= OnOverviewRowsRefreshed;
                    _productionOrdersController.ProductionOrderAddedOrRemoved -= OnProductionOrderAddedOrRemoved;
                    _productionOrdersController.MainProductionOrderChanged -= OnMainProductionOrderChanged;
                    _productionOrdersController.SelectedMaterialChanged -= OnSelectedMaterialChanged;

                    _productionOrdersController.MaterialConstraintValueEdited -= OnLocalMaterialConstraintValueEdited;
                    _productionOrdersController.LotConstraintValueEdited -= OnLocalMaterialConstraintValueEdited;
                    _productionOrdersController.NutrientSelectionTableSelected -= OnNutrientSelectionTableSelected;

                    _productionOrdersController.NutrientConstraintValueEdited -= OnNutrientConstraintValueEdited;
                }

                RemoveEditViewModelParts([ProductionOrdersViewModel]);
                ProductionOrdersViewModel = null;
            }
            if (IsConsolidatedMaterialsViewVisible && ConsolidatedMaterialsViewModel is null)
            {
                ConsolidatedMaterialsViewModel = new(_viewModelHelper);
                // Global and consolidated edits go to different handlers. A global edit only
                // resets the status, while a consolidated edit marks its main order changed.
                ConsolidatedMaterialsViewModel.ConsolidatedMaterialsController.GlobalConsolidatedMaterialConstraintValueEdited +=
                    OnGlobalMaterialConstraintValueEdited;
                ConsolidatedMaterialsViewModel.ConsolidatedMaterialsController.ConsolidatedMaterialConstraintValueEdited +=
                    OnConsolidatedMaterialConstraintValueEdited;
                AddEditViewModelParts([ConsolidatedMaterialsViewModel]);
            }
            else if (!IsConsolidatedMaterialsViewVisible && ConsolidatedMaterialsViewModel is not null)
            {
                if (ConsolidatedMaterialsViewModel?.ConsolidatedMaterialsController is not null)
                {
                    ConsolidatedMaterialsViewModel.ConsolidatedMaterialsController.GlobalConsolidatedMaterialConstraintValueEdited -=
                        OnGlobalMaterialConstraintValueEdited;
                    ConsolidatedMaterialsViewModel.ConsolidatedMaterialsController.ConsolidatedMaterialConstraintValueEdited -=
                        OnConsolidatedMaterialConstraintValueEdited;
                }

                RemoveEditViewModelParts([ConsolidatedMaterialsViewModel]);
                ConsolidatedMaterialsViewModel = null;
            }
            if (IsMaterialsViewVisible && MaterialsViewModel is null)
            {
                MaterialsViewModel = new(_viewModelHelper);
                // Global material and global lot edits both only reset the optimization status.
                MaterialsViewModel.MaterialsController.GlobalMaterialConstraintValueEdited +=
                    OnGlobalMaterialConstraintValueEdited;
                MaterialsViewModel.MaterialsController.GlobalLotConstraintValueEdited +=
                    OnGlobalMaterialConstraintValueEdited;
                AddEditViewModelParts([MaterialsViewModel]);
            }
            else if(!IsMaterialsViewVisible && MaterialsViewModel is not null)
            {
                if (MaterialsViewModel?.MaterialsController is not null)
                {
                    MaterialsViewModel.MaterialsController.GlobalMaterialConstraintValueEdited -=
                        OnGlobalMaterialConstraintValueEdited;
                    MaterialsViewModel.MaterialsController.GlobalLotConstraintValueEdited -=
                        OnGlobalMaterialConstraintValueEdited;
                }

                RemoveEditViewModelParts([MaterialsViewModel]);
                MaterialsViewModel = null;
            }
            if (IsNutrientsViewVisible && NutrientsViewModel is null)
            {
                NutrientsViewModel = new(_viewModelHelper);
                // The nutrients tab can also choose the nutrient selection table, so its choice
                // reaches the production orders tab through the shared handler.
                NutrientsViewModel.NutrientsController.NutrientSelectionTableSelected +=
                    OnNutrientSelectionTableSelected;
                NutrientsViewModel.NutrientsController.NutrientConstraintValueEdited +=
                    OnNutrientConstraintValueEdited;
                AddEditViewModelParts([NutrientsViewModel]);
            }
            else if (!IsNutrientsViewVisible && NutrientsViewModel is not null)
            {
                if (NutrientsViewModel?.NutrientsController is not null)
                {
                    NutrientsViewModel.NutrientsController.NutrientSelectionTableSelected -=
                        OnNutrientSelectionTableSelected;
                    NutrientsViewModel.NutrientsController.NutrientConstraintValueEdited -=
                        OnNutrientConstraintValueEdited;
                }

                RemoveEditViewModelParts([NutrientsViewModel]);
                NutrientsViewModel = null;
            }
        }

        private Task ActivateDefaultTab()
        {
            // The null-forgiving operators assume the template and its tab settings are loaded. A
            // missing part throws a NullReferenceException.
            string defaultTab = Template!.TemplateSettings!.TabSettings!.DefaultTabName;
            // Only three tab names map to a view model. Example: "Materials", or "Parameters"
            // while that tab is hidden, gives null, and the general tab is activated instead.
            ViewModelBase? activeViewModel = defaultTab switch
            {
                "General" => GeneralViewModel,
                "Parameters" => ParameterViewModel,
                "ProductionOrders" => ProductionOrdersViewModel,
                _ => null
            };
            return ActivateItemAsync(activeViewModel ?? GeneralViewModel!);
        }

        /// <inheritdoc />
        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            // Each button is added only when the matching function permission is present. The
            // buttons go into numbered groups after the base buttons are in place.
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

            if (HasFunctionOptimize)
            {
                buttonGroupsCollection.AddToSpecificGroup(40,
                    new NorrorelMenuButton(BestmixToken.Button_Optimize, BestmixImage.Optimize,
                        CommandBuilder.CreateAsync(OnOptimizeClicked, null, Key.F5),
                        () => HasAccessRead, 110
                    ));
            }

            // production order editing project report
            if (HasFunctionPOProjectItemReport)
            {
                buttonGroupsCollection.AddToSpecificGroup(70,
                    new NorrorelMenuButton(BestmixToken.UILabel_ItemReport, BestmixImage.Report,
                        CommandBuilder.CreateAsync(ShowProductionOrderProjectItemReportWizard, null, Key.D, ModifierKeys.Control),
                        () => true, 210
                    ));
            }

            // production order editing report
            if (HasFunctionPOItemReport)
            {
                buttonGroupsCollection.AddToSpecificGroup(70,
                    new NorrorelMenuButton(BestmixToken.UILabel_ItemReportPO, BestmixImage.ItemReportsPO,
                        CommandBuilder.CreateAsync(ShowProductionOrderItemReportWizard, null, Key.R, ModifierKeys.Control),
                        () => true, 211
                    ));
            }

            if (HasFunctionAddExtraMaterials)
            {
                buttonGroupsCollection.AddToSpecificGroup(40,
                    new NorrorelMenuButton(BestmixToken.UILabel_ExtraMaterials, BestmixImage.AddExtraMaterials,
                        CommandBuilder.CreateAsync(AddExtraMaterials), () => true, 112));
            }

            if (HasFunctionApprove)
            {
                buttonGroupsCollection.AddToSpecificGroup(45,
                    new NorrorelMenuButton(BestmixToken.UILabel_Approve, BestmixImage.Approve,
                        CommandBuilder.CreateAsync(ApprovePO, () => CanApprove), () => true, 114));
            }

            if (HasFunctionUnapprove)
            {
                buttonGroupsCollection.AddToSpecificGroup(45,
                    new NorrorelMenuButton(BestmixToken.UILabel_Unapprove, BestmixImage.Unapprove,
                        CommandBuilder.CreateAsync(UnapprovePO, () => CanUnapprove), () => true, 115));
            }

            if (HasFunctionToCalculate)
            {
                buttonGroupsCollection.AddToSpecificGroup(40,
                    new NorrorelMenuButton(BestmixToken.Button_Equation_Calculate, BestmixImage.Equation,
                        CommandBuilder.CreateAsync(OnCalculateEquationClicked, () => Synced, Key.F2, ModifierKeys.Shift),
                        () => true, 170));
            }

            if (HasFunctionExport)
            {
                buttonGroupsCollection.AddToSpecificGroup(80,
                    new NorrorelMenuButton(BestmixToken.Button_ExportProductionOrder, BestmixImage.ExportProductionOrders,
                        CommandBuilder.CreateAsync(ExportProductionOrderProject, () => CanExportProductionOrders),
                        () => HasAccessRead, 230
                    ));
            }
        }

        /// <summary>
        /// An option in the Procision solver options string wins, then the application config
        /// entry, then an empty string. Matching ignores case and falls back to Lindo. Example:
        /// "HiGHS" becomes "highs" and then SolverKind.HiGHS, while "" or an unknown name stays
        /// Lindo.
        /// </summary>
        private static SolverKind GetSolverKind()
        {
            SolverKind solverKind = SolverKind.Lindo;
            string? solverOptions = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext).ProcisionOptimizationSolverOptions!;
            string? projectSolverName = SolverHelper.GetStringSolverOption("ProductionOrderProjectSolver", ref solverOptions)
                                         ?? ConfigurationAppSettings.Get("ProductionOrderProjectSolver") ?? "";
            switch (projectSolverName.ToLowerInvariant())
            {
                case "lpsolve":
                    solverKind = SolverKind.Lpsolve;
                    break;
                case "highs":
                    solverKind = SolverKind.HiGHS;
                    break;
                case "scip":
                    solverKind = SolverKind.Scip;
                    break;
                case "lindo":
                    solverKind = SolverKind.Lindo;
                    break;
                case "gurobi":
                    solverKind = SolverKind.Gurobi;
                    break;
            }

            return solverKind;
        }

        /// <summary>
        /// The run stops early when any order is approved or archived, or when the project has no
        /// orders.
        /// </summary>
        private async Task OnOptimizeClicked()
        {
            if (IsAnyProductionOrderApprovedOrArchived)
            {
                ShowArchiveOrApproveInfoDialog();
                return;
            }

            if (!Entity.ProductionOrders!.Any())
            {
                ShowNoProductionOrdersToOptimizeInfoDialog();
                return;
            }

            // execute equation before optimization if the template asks for it
            if (ProcisionExecuteEquationTrigger.ExecuteBeforeOptimization(Template!.ExecuteEquationTriggerName!))
            {
                // A failed pre-optimization equation cancels the optimization.
                if (!await ExecuteEquation())
                    return;
            }

            if (await OptimizeCommand())
            {
                // execute equation after optimization if the template asks for it
                if (ProcisionExecuteEquationTrigger.ExecuteAfterOptimization(Template!.ExecuteEquationTriggerName!))
                {
                    // The post-optimization equation result is ignored. The success steps run in
                    // either case.
                    await ExecuteEquation();
                }

                await AfterOptimizationSuccess();
            }
        }

        /// <summary>
        /// Values are recalculated, export is enabled, and all orders are marked changed with every
        /// tab refreshed.
        /// </summary>
        private async Task AfterOptimizationSuccess()
        {
            _viewModelHelper.EnsureVisualValueRecalculation();
            CanExportProductionOrders = true;
            await OnAfterSolutionChanged();
        }

        /// <summary>
        /// Returns false when the data could not be prepared or no production line rules were
        /// found. The first attempt uses all rules with no relaxation, and !Synced is passed as the
        /// first argument.
        /// </summary>
        private async Task<bool> OptimizeCommand()
        {
            List<ProductionOrderApplyConstraintsFromProductResult>? applyConstraintsFromProductResults =
                await _productionOrdersController.EnsureDataForOptimize();
            if (applyConstraintsFromProductResults is null)
            {
                return false;
            }

            RulesAndSettingsForProductionLine productionRulesAndSettings = await _productionOrdersController.GetRulesAndSettingsForProductionLine(Entity);
            if (productionRulesAndSettings is null)
            {
                return false;
            }

            ProductionOrderProjectOptimizeResult result = await _productionOrdersController.Optimize(
                !Synced,
                productionRulesAndSettings.ProductionRules,
                subOptimal: SubOptimal.None,
                ignoredProductionRules: false,
                ignoreCombinationConstraints: false,
                oneByOne: false);

            if (!result.ValidationErrors)
            {
                // Orders can still be optimized when some materials are unavailable. Those
                // materials are shown in a messages dialog.
                if (result.ReportedUnavailableMaterials.Count > 0) // report unavailable materials
                    await ReportUnavailableMaterials(result.ReportedUnavailableMaterials);

                BestmixFormulaOptimizationStatus? optimizationStatus = result.OptimizationStatus;
                if (optimizationStatus != null && optimizationStatus.Name == BestmixFormulaOptimizationStatus.Infeasible.Name)
                {
                    // True when more orders exist than ignore combination constraints, and at
                    // least one order has internal or external material constraints. The
                    // infeasible dialog receives this value.
                    bool nonIgnoringRulesPresent = Entity.ProductionOrders.Count > _viewModelHelper.ProductionOrderIdsWithIgnoredCombinationConstraints.Count &&
                                                   _viewModelHelper.ProductionOrdersById.Values.Any(x => x.ProductionOrderInternalMaterialConstraints!.Count > 0 || x.ProductionOrderExternalMaterialConstraints!.Count > 0);
                    ProductionOrderOptimizationInfeasibleDialogViewModel infeasibleDialog =
                        new(productionRulesAndSettings, nonIgnoringRulesPresent)
                        {
                            SubOptimal = productionRulesAndSettings.AllowConstraintRelaxation,
                        };
                    bool isDialogConfirmed = await DialogProvider.ShowDialog(infeasibleDialog, this);
                    // Each confirmed dialog with an option selected runs the optimization again.
                    // OneByOne shows a message and ends the loop. A result that is still
                    // infeasible reopens the dialog with SubOptimal cleared. Confirming with no
                    // option shows the infeasible error and ends the loop.
                    while (isDialogConfirmed)
                    {
                        isDialogConfirmed = false;
                        if (infeasibleDialog.IgnoredProductionRules.Any(x => x.IsSelected) || infeasibleDialog.SubOptimal || infeasibleDialog.IgnoreCombinationConstraints || infeasibleDialog.OneByOne)
                        {
                            // Selected rules are the ones to drop, so the rules passed on are the
                            // unselected ones. Example: 5 rules with 2 selected gives 3 rules and
                            // ignoredProductionRules true.
                            List<ProductionRule> ignoredRules = infeasibleDialog.IgnoredProductionRules
                                .Where(x => !x.IsSelected).Select(x => x.Value).ToList();
                            result = await _productionOrdersController.Optimize(
                                !Synced,
                                ignoredRules,
                                subOptimal: infeasibleDialog.SubOptimal ? SubOptimal.NutrientConstraints : SubOptimal.None,
                                ignoredProductionRules: productionRulesAndSettings.ProductionRules.Count != ignoredRules.Count,
                                ignoreCombinationConstraints: infeasibleDialog.IgnoreCombinationConstraints,
                                oneByOne: infeasibleDialog.OneByOne);

                            optimizationStatus = result.OptimizationStatus;
                            if (infeasibleDialog.OneByOne)
                            {
                                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_POOptimizeOneByOne);
                            }
                            else if (optimizationStatus != null && optimizationStatus.Name == BestmixFormulaOptimizationStatus.Infeasible.Name)
                            {
                                infeasibleDialog.SubOptimal = false;
                                isDialogConfirmed = await DialogProvider.ShowDialog(infeasibleDialog, this);
                                // When the user chooses to ignore combination constraints again,
                                // the tab applies this before the next attempt.
                                if (isDialogConfirmed && infeasibleDialog.IgnoreCombinationConstraints)
                                {
                                    await ProductionOrdersViewModel!.IgnoreCombinationConstraints();
                                }
                            }
                        }
                        else
                        {
                            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_OptimizeInfeasible, image: MsgBoxImage.Error);
                        }
                    }
                }
            }
            else if (result.OptimizationStatusName == null)
            {
                // Reached when validation errors occurred. A missing status name is treated as
                // Loaded before the statuses are stored.
                result.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name;
            }

            // The final result, including any retries, is written to the orders whatever the
            // outcome.
            await _productionOrdersController.SetOptimizationStatusForProductionOrders(result);

            // Returns false for validation errors or a Loaded status, unless the status is
            // Infeasible. So an infeasible result still syncs and returns true.
            if (result.ValidationErrors || result.OptimizationStatus.Name == BestmixFormulaOptimizationStatus.Loaded.Name)
            {
                if (result.OptimizationStatus.Name != BestmixFormulaOptimizationStatus.Infeasible.Name)
                    return false;
            }

            // Clears the Synced phase's dirty flag, then syncs only the orders that appear in the
            // optimization results.
            _viewModelHelper.ChangeManagement.ProjectPhase.ClearDirty(ProductionOrderProjectPhase.Synced);
            var activeProductionOrderCalculationIds = result.ProductionOrderOptimizationResults!
                .Select(x => x.ProductionOrderId).ToList();
            await _productionOrdersController.SyncAfterOptimize(activeProductionOrderCalculationIds);
            return true;
        }

        private async Task ReportUnavailableMaterials(List<ProductionOrderReportUnavailableMaterialsResult> resultReportedUnavailableMaterials)
        {
            // The shared function builds the message rows and returns them as JSON, which is
            // deserialized into a row collection for the dialog.
            ProductionOrderFormulaMessagesDialogViewModel messagesDialogViewModel = new(
                (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectBuildUnavailableMaterialsMessageRows, new ProductionOrderProjectBuildUnavailableMaterialsMessageRowsArg(resultReportedUnavailableMaterials))).Result!.Json!
                .FromJson<ProductionOrderFormulaMessageRowCollection>()!,
                BestmixToken.Optimization_Messages, UserSettingKey.Multiblend_OptimizeResult_GridControl, BestmixImage.Optimize);
            await DialogProvider.ShowDialog(messagesDialogViewModel, this);
        }

        private async Task ReportUnsupportedConstraintsFromProducts(List<ProductionOrderApplyConstraintsFromProductResult> applyConstraintsFromProductResults)
        {
            ProductionOrderFormulaMessagesDialogViewModel messagesDialogViewModel = new(
                (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectBuildUnsupportedConstraintsMessageRows, new ProductionOrderProjectBuildUnsupportedConstraintsMessageRowsArg(applyConstraintsFromProductResults))).Result!.Json!
                .FromJson<ProductionOrderFormulaMessageRowCollection>()!,
                BestmixToken.Optimization_Messages, UserSettingKey.Multiblend_OptimizeResult_GridControl, BestmixImage.Optimize);
            await DialogProvider.ShowDialog(messagesDialogViewModel, this);
        }

        private void ShowArchiveOrApproveInfoDialog()
        {
            DialogProvider.ShowMessageBox(this,
                BestmixToken.MsgBox_TryingToRunProjectWithArchivedOrApprovedPOs,
                BestmixDomainType.ProductionOrderProject.TranslateToken);
        }

        private void ShowNoProductionOrdersToOptimizeInfoDialog()
        {
            DialogProvider.ShowMessageBox(this,
                BestmixToken.MsgBox_ThereAreNoProductionOrdersToOptimize,
                BestmixDomainType.ProductionOrderProject.TranslateToken);
        }

        /// <summary>
        /// The orders' own change list counts only when the base reports nothing pending and no
        /// order is approved or archived.
        /// </summary>
        public override async Task<bool> HasPendingChanges()
        {
            bool b = await base.HasPendingChanges();
            if (!b && !IsAnyProductionOrderApprovedOrArchived)
            {
                b = _viewModelHelper.ChangeManagement.ProductionOrderIdsWithChanges.Count > 0;
            }
            return b;
        }

        public override async Task<bool> OnBeforeEntitySave()
        {
            // When the settings require a reason for change, cancelling that dialog cancels the
            // save.
            bool executeSave = await base.OnBeforeEntitySave();
            if (executeSave && _viewModelHelper.AskReasonForChange(_applicationSettings))
            {
                ReasonForChangeViewModel reasonForChange = new(_viewModelHelper.ReasonForChange);
                if (!await DialogProvider.ShowDialog(reasonForChange, this))
                    executeSave = false;
            }

            return executeSave;
        }

        /// <inheritdoc />
        public override async Task<bool> Save()
        {
            // An allowed deviation is kept only for the Target optimization type. For any other
            // type it is cleared before saving.
            if (Entity.OptimizationTypeName != BestmixFormulaOptimizationType.Target.Name)
                Entity.AllowedDeviation = null;

            // Analysis values are recalculated only when something is pending and the project was
            // optimized, meaning its status is not Loaded.
            bool wasProjectOptimized = _viewModelHelper.ProjectOptimizationStatus.Name != BestmixFormulaOptimizationStatus.Loaded.Name;
            bool optimizeRecalcNecessary = await HasPendingChanges() && wasProjectOptimized;

            if (optimizeRecalcNecessary)
            {
                await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectCalculateAnalysisValues);
            }

            bool saved = await base.Save();
            // Changed orders are saved after the project, and only if that save succeeded. The id
            // list is copied before it is cleared.
            if (saved && !IsAnyProductionOrderApprovedOrArchived && _viewModelHelper.ChangeManagement.ProductionOrderIdsWithChanges.Count > 0)
            {
                await _productionOrdersController.SaveProductionOrders(_viewModelHelper.ChangeManagement.ProductionOrderIdsWithChanges.ToList());
                _viewModelHelper.ChangeManagement.ProductionOrderIdsWithChanges.Clear();
            }

            return saved;
        }

        private async Task ShowProductionOrderItemReportWizard()
        {
            // Saves first so the report wizard works on stored data.
            await Save();

            // production order editing
            List<int> productionOrderIds = Entity.ProductionOrders!.Select(x => x.ProductionOrder!)
                .OrderBySortingMethod(Entity.OptimizationTypeName!, Template!.SortingMethodName).Select(x => x.Id)
                .ToList();

            NorrorelFilter<ListReportDefinition> reportDefinitionFilter = new(x => x.Id,
                Template!.ReportDefinitionSelections!.Select(rd => rd.ReportDefinitionId).ToList());
            NorrorelFilter<ListProductionOrder> productionOrderFilter = new(x => x.Id, productionOrderIds);
            await _viewModelHelper.ItemReportWizardHelper.ShowReportWizard(Entity, reportDefinitionFilter, sideLoadedData: null, productionOrderFilter, productionOrderIds);
        }

        private async Task ShowProductionOrderProjectItemReportWizard()
        {
            // Saves first, then lets the helper show the project report wizard.
            await Save();

            await _viewModelHelper.ShowProjectItemReportWizard();
        }

        private async Task AddExtraMaterials()
        {
            // The permission is checked again here, in addition to the button's visibility check.
            if (!HasFunctionAddExtraMaterials) return;

            if (IsAnyProductionOrderApprovedOrArchived)
            {
                ShowArchiveOrApproveInfoDialog();
                return;
            }

            // The cached list objects are filtered down to the project's own orders for the
            // dialog.
            HashSet<int> productionOrderIds = Entity.ProductionOrders!.Select(x => x.Id).ToHashSet();

            IEnumerable<ListProductionOrder> productionOrders = (await ApiClient.GetListObjects<ListProductionOrder>()).Where(x => productionOrderIds.Contains(x.Id));

            ProductionOrderProjectExtraMaterialsDialogViewModel extraMaterialsDialogViewModel
                = new(productionOrders, _viewModelHelper, _applicationSettings);
            // A confirmed dialog counts as a new solution, so all orders are marked changed and
            // every tab is refreshed.
            if (await DialogProvider.ShowDialog(extraMaterialsDialogViewModel, this))
            {
                await OnAfterSolutionChanged();
            }
        }

        private async Task OnCalculateEquationClicked()
        {
            // Equations cannot change approved or archived orders, so the user is told and nothing
            // runs.
            if (IsAnyProductionOrderApprovedOrArchived)
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_CannotUpdateApprovedProductionOrder,
                    BestmixToken.MsgBox_CalculateProductionOrder_Title);
                return;
            }

            await ExecuteEquation();
        }

        /// <summary>
        /// Prepares the optimization data, runs the equation and reports any product constraints
        /// that could not be fully applied. Only the production orders tab is refreshed. Returns
        /// false when the data could not be prepared, otherwise the response's Success value.
        /// </summary>
        private async Task<bool> ExecuteEquation()
        {
            List<ProductionOrderApplyConstraintsFromProductResult>? applyConstraintsFromProductResults =
                await _productionOrdersController.EnsureDataForOptimize();
            if (applyConstraintsFromProductResults is null)
            {
                return false;
            }

            FunctionResponse response = await _productionOrdersController.ExecuteEquation();
            if (applyConstraintsFromProductResults.Count > 0) // report products from which constraints cannot be fully applied
                await ReportUnsupportedConstraintsFromProducts(applyConstraintsFromProductResults);

            if (ProductionOrdersViewModel is not null)
                await ProductionOrdersViewModel.OnAfterSolutionChanged();

            return response.Success;
        }

        /// <summary>
        /// The guards run in order: permission, minimal optimization status, no approved or
        /// archived orders, then a Yes/No confirmation. A successful approval is saved at once.
        /// </summary>
        private async Task ApprovePO()
        {
            if (!HasFunctionApprove)
            {
                return;
            }

            // Example: if the minimal status is Optimal and the project is only Loaded, the
            // message names the required status and approval stops.
            if (!BestmixFormulaOptimizationStatus.CheckStatusForApproval(_minimalStatusForApproval, _viewModelHelper.ProjectOptimizationStatus))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ProjectMinimalStatusForApproval.WithParamsToLower(_minimalStatusForApproval.TranslateToken),
                    BestmixDomainType.ProductionOrderProject.TranslateToken);
                return;
            }

            if (IsAnyProductionOrderApprovedOrArchived)
            {
                ShowArchiveOrApproveInfoDialog();
                return;
            }

            // A closed message box returns null, which counts as No.
            if (!(DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ApprovePO,
                    BestmixToken.UILabel_ApprovePO, MsgBoxButton.YesNo, MsgBoxImage.Question) ?? false))
            {
                return;
            }
            List<int> productionOrderIds = Entity.ProductionOrders!.Select(x => x.Id).ToList();
            if (await HandleApproval(approve: true, productionOrderIds))
            {
                await Save();
            }
        }

        private async Task UnapprovePO()
        {
            if (!HasFunctionUnapprove)
            {
                return;
            }

            if (!(DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_UnapprovePO,
                    BestmixToken.UILabel_UnapprovePO, MsgBoxButton.YesNo, MsgBoxImage.Question) ?? false))
            {
                return;
            }
            List<int> productionOrderIds = Entity.ProductionOrders!.Select(x => x.Id).ToList();
            await HandleApproval(approve: false, productionOrderIds);

            // in function the productions orders are saved so if the view has pending changes it is unnecessary to save at this point
        }

        /// <summary>
        /// An empty id list skips the controller and returns false. The controller approves the
        /// whole project. The id list is used only to reinitialize the lots afterwards.
        /// </summary>
        private async Task<bool> HandleApproval(bool approve, List<int> productionOrderIds)
        {
            bool approvalChanged = false;
            if (productionOrderIds.Count > 0)
            {
                ProductionOrderProjectApprovalResult result = await _productionOrdersController.HandleApproval(approve);
                NorrorelTranslateToken msgBoxTitle = approve
                    ? BestmixToken.MsgBox_ApprovalCancelled
                    : BestmixToken.MsgBox_UnapprovalCancelled;

                // The checks run in order, and only the first failure is reported. Approval counts
                // as changed only when none of the flags is set.
                if (result.InsufficientPermissionsLots)
                {
                    NorrorelTranslateToken message = approve
                        ? BestmixToken.MsgBox_ProductionOrdersHaveNotBeenApproved_LotPermissions
                        : BestmixToken.MsgBox_ProductionOrdersHaveNotBeenUnapproved_LotPermissions;
                    DialogProvider.ShowMessageBox(this, message, msgBoxTitle);
                }
                else if (result.LotsHaveInsufficientAvailableAmounts)
                {
                    DialogProvider.ShowMessageBox(this,
                        BestmixToken.MsgBox_ProductionOrdersHaveNotBeenApproved_CanNotAllocateLotAmounts,
                        BestmixToken.MsgBox_ApprovalCancelled);
                }
                else if (result.InsufficientPermissionsProductionOrders)
                {
                    NorrorelTranslateToken message = approve ?
                        BestmixToken.MsgBox_OneOrMoreProductionOrderHaveNotBeenApproved_ProductionOrderPermissions :
                        BestmixToken.MsgBox_OneOrMoreProductionOrderHaveNotBeenUnapproved_ProductionOrderPermissions;
                    DialogProvider.ShowMessageBox(this, message);
                }
                else
                {
                    approvalChanged = true;
                }
            }

            if (approvalChanged)
            {
                // After a change the lots of the given orders are reinitialized and the production
                // orders tab is refreshed. That tab is assumed to exist.
                await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.Procision_ReinitializeLots, Entity, new ReinitializeLotsArg(productionOrderIds, false));
                await ProductionOrdersViewModel!.RefreshInstantlyOrDelayed();
            }

            return approvalChanged;
        }

        private async Task ExportProductionOrderProject()
        {
            ProductionOrderProjectPOCollection productionOrders = Entity.ProductionOrders;
            // A null or empty order collection exports nothing.
            if (productionOrders.IsNullOrEmpty())
            {
                return;
            }

            // Export requires every order to be approved. One unapproved order stops it with a
            // message.
            if (productionOrders.Any(po => !po.ProductionOrder!.IsApproved))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ApproveAllFirstToExportProductionOrderProject,
                    BestmixToken.MsgBox_ExportProductionOrderTitle, MsgBoxButton.OK);
                return;
            }

            // Pending changes are handled first. The view closes only when the export wizard
            // reports success.
            if (await HandlePendingChanges())
            {
                if (await _viewModelHelper.ShowExportWizard(productionOrders.Select(x => x.Id).ToArray()))
                {
                    await TryCloseAsync();
                }
            }
        }
    }
}
