/*
 * Manages the production order detail pane of a production order project. It holds a composition,
 * an analysis and a parameters child view model as tab items, and loads each one only when its tab
 * is shown for the current main production order. Callers pass a new order to
 * SelectedMainProductionOrderChanged, which clears the children, stores the order and loads the
 * selected tab. Each tab load fetches data through the shared controller, reloads the order with
 * EnsureInitializedProductionOrder, and then initializes the child with that reloaded instance.
 * Sync state and optimization status are stored here and forwarded to one child each, and
 * multilevel orders rebuild their lot rows when the selected material's parent node changes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Procision;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders.ProductionOrderDetail;

public sealed class ProductionOrderProjectProductionOrderDetailViewModel
    : ViewModelBase, IProductionOrderProjectProductionOrderDetailViewModel
{
    /// <summary>
    /// These indices match the order in which the constructor adds the children to Items, and
    /// SelectedDetailTabChanged switches on them; that switch also accepts -1 as "no tab".
    /// </summary>
    private const int TabComposition = 0;
    private const int TabAnalysis = 1;
    private const int TabParameters = 2;

    private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;
    private readonly IProductionOrderProjectProductionOrdersController _productionOrdersController;

    /// <summary>
    /// Setting this through SelectedDetailTab only raises a notification; the data for the tab is
    /// loaded later, in SelectedDetailTabChanged.
    /// </summary>
    private int _selectedDetailTab;
    private bool _synced;
    /// <summary>
    /// Parent node id of the last multilevel lot load, where 0 means none has been loaded yet; it
    /// lets SelectedMaterialChanged skip rebuilding lots for materials under the same parent node.
    /// </summary>
    private int _previousParentNodeId;
    private ProductionOrder? _mainProductionOrder;
    private BestmixFormulaOptimizationStatus _optimizationStatus;
    
    public ProductionOrderProjectProductionOrderDetailViewModel(
        ProductionOrderProjectViewModelHelper viewModelHelper, 
        IProductionOrderProjectProductionOrdersController productionOrdersController,
        bool isSingleLevel)
    {
        _viewModelHelper = viewModelHelper;
        _productionOrdersController = productionOrdersController;

        var applicationSettings = new ApplicationSettings(ClientContext);

        // The analysis control needs the dry matter nutrient id, so without that setting
        // construction fails with InvalidOperationException.
        var drugDryMatter = applicationSettings.SystemNutrientDryMatterId
                            ?? throw new InvalidOperationException("Dry matter nutrient not set");

        // The composition wrapper gets its layout and grid keys from the helper's user template
        // keys and its column settings from the project template.
        var productionOrderCompositionControl = new ProductionOrderProjectProductionOrderCompositionWrapperViewModel(
            _productionOrdersController,
            _viewModelHelper.ProjectTemplate.CompositionView,
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Composition_MaterialsView_LayoutControl),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrderProject_PODetail_Lots_Grid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrderProject_PODetail_CompositionMaterialView),
            TemplateSettingsHelper.GetCompositionGridSettings<ProductionOrderLotCompositionGridFieldKey>(_viewModelHelper.ProjectTemplate.TemplateSettings.CompositionLotGridSettings),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrderProject_PODetail_Materials_Grid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrderProject_PODetail_CompositionLotView),
            TemplateSettingsHelper.GetCompositionGridSettings<ProductionOrderMaterialCompositionGridFieldKey>(_viewModelHelper.ProjectTemplate.TemplateSettings.CompositionMaterialGridSettings),
            _viewModelHelper.ProjectTemplate,
            isSingleLevel);

        var productionOrderAnalysisControl =
            new ProductionOrderProjectProductionOrderAnalysisControlViewModel(
                _productionOrdersController,
                drugDryMatter,
                _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrderProject_PODetail_AnalysisGrid),
                _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrderProject_PODetail_AnalysisViewFilter),
                _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrderProject_PODetail_AnalysisTypeFilter),
                TemplateSettingsHelper.GetCompositionGridSettings<ProductionOrderAnalysisGridFieldKey>(_viewModelHelper.ProjectTemplate.TemplateSettings.AnalysisGridSettings));

        var productionOrderParametersControl =
            new ProductionOrderProjectProductionOrderParametersControlViewModel(_productionOrdersController);

        // Items are added in the same order as the tab constants, and composition starts as both
        // the active item and the selected tab.
        Items.Add(productionOrderCompositionControl);
        Items.Add(productionOrderAnalysisControl);
        Items.Add(productionOrderParametersControl);
        ActiveItem = productionOrderCompositionControl;
        ProductionOrderCompositionControl = productionOrderCompositionControl;
        ProductionOrderAnalysisControl = productionOrderAnalysisControl;
        ProductionOrderParametersControl = productionOrderParametersControl;
        
        // The shell is the inner composition control of the wrapper, not the wrapper itself.
        ProductionOrderShell = productionOrderCompositionControl.ProductionOrderCompositionControl;
        SelectedDetailTab = TabComposition;
        // With no main order, SelectedDetailTabChanged does nothing until an order is selected.
        MainProductionOrder = null;
        PreviousParentNodeId = 0;
    }
    
    /// <summary>
    /// Falls back to an empty token while no order is selected, and is re-announced by the
    /// MainProductionOrder setter.
    /// </summary>
    public NorrorelTranslateToken ProductionOrderDetailHeader 
        => MainProductionOrder?.DisplayToken ?? NorrorelTranslateToken.Empty;
    public IProductionOrderProjectProductionOrderCompositionDecoratorViewModel ProductionOrderCompositionControl { get; }
    public IProductionOrderProjectProductionOrderAnalysisControlViewModel ProductionOrderAnalysisControl { get; }
    public IProductionOrderProjectProductionOrderParametersControlViewModel ProductionOrderParametersControl { get; }

    public int SelectedDetailTab
    {
        get => _selectedDetailTab;
        set
        {
            // Assigning the same index raises no notification.
            if (_selectedDetailTab == value) return;
            _selectedDetailTab = value;
            OnPropertyChanged(nameof(SelectedDetailTab));
        }
    }
    
    public bool Synced
    {
        get => _synced;
        private set
        {
            if (_synced == value) return;
            _synced = value;
            OnPropertyChanged(nameof(Synced));
        }
    }

    public int PreviousParentNodeId
    {
        get => _previousParentNodeId;
        private set
        {
            if (_previousParentNodeId == value) return;
            _previousParentNodeId = value;
            OnPropertyChanged(nameof(PreviousParentNodeId));
        }
    }

    public ProductionOrder? MainProductionOrder
    {
        get => _mainProductionOrder;
        private set
        {
            if (Equals(_mainProductionOrder, value)) return;
            _mainProductionOrder = value;
            // The header is derived from this order, so its change is raised together with the
            // order's own.
            OnPropertyChanged(nameof(ProductionOrderDetailHeader));
            OnPropertyChanged(nameof(MainProductionOrder));
        }
    }

    public BestmixFormulaOptimizationStatus OptimizationStatus
    {
        get => _optimizationStatus;
        private set
        {
            // The stored status is passed to the parameters child later, when that tab is loaded.
            if (Equals(_optimizationStatus, value)) return;
            _optimizationStatus = value;
            OnPropertyChanged(nameof(OptimizationStatus));
        }
    }

    public void OnAfterNutrientSelectionTableSelected(ListNutrientSelectionTable nutrientSelectionTable)
    {
        // Only the analysis child receives the nutrient selection table.
        ProductionOrderAnalysisControl.OnAfterNutrientSelectionTableSelected(nutrientSelectionTable);
    }

    /// <summary>
    /// Clears the children and forgets the order and the parent node, so the next material
    /// selection rebuilds lots again; nothing is awaited, so it returns a completed task.
    /// </summary>
    public Task OnAfterEntityRefresh()
    {
        Clear();
        MainProductionOrder = null;
        PreviousParentNodeId = 0;
        return Task.CompletedTask;
    }

    public void SyncStateChanged(bool synced)
    {
        // Only the composition child is told about the sync state.
        Synced = synced;
        ProductionOrderCompositionControl.SyncStateChanged(synced);
    }

    public void UpdateOptimizationStatus(BestmixFormulaOptimizationStatus optimizationStatus)
    {
        OptimizationStatus = optimizationStatus;
        // When the parameters child has no extra information view model, the status is only stored
        // here.
        ProductionOrderParametersControl.ExtraInformationViewModel?.UpdateOptimizationStatus(optimizationStatus);
    }

    public async Task SelectedMainProductionOrderChanged(ProductionOrder mainProductionOrder)
    {
        // Calls made before initialization are ignored.
        if (!IsInitialized) return;
        Clear();
        MainProductionOrder = mainProductionOrder;
        await SelectedDetailTabChanged();
    }

    public async Task SelectedMaterialChanged(NorrorelTypedId materialTypedId, int parentProductionOrderId, int parentNodeId, int productMasterId)
    {
        if (!IsInitialized) return;

        // The composition control always hears about the material change, even when no lot rebuild
        // follows.
        await ProductionOrderCompositionControl.OnSelectedMaterialChanged(materialTypedId, parentProductionOrderId, parentNodeId, productMasterId);

        // Selected material changed
        if (MainProductionOrder is { AllowMultilevel: true }
            && materialTypedId != NorrorelTypedId.None
            && parentNodeId != PreviousParentNodeId)
        {
            // Recorded before the awaited calls. For example, two materials under node 5 rebuild
            // the lots once, and then a material under node 7 rebuilds them again.
            PreviousParentNodeId = parentNodeId;

            // Lot rows are built for the parent production order at this node, any missing prices
            // are then filled in, and the lots control receives the main order, the parent order
            // and the priced rows.
            var result = await _productionOrdersController
                .BuildLotRowsForParentProductionOrder(MainProductionOrder, parentProductionOrderId, parentNodeId);

            var missingPricesResult = 
                await _productionOrdersController.UpdateLotRowsWithMissingPrices(MainProductionOrder, result.CompositionLotRows);

            ProductionOrderCompositionControl.CompositionLotsControl.InitializeLotsComposition(
                MainProductionOrder, result.ParentProductionOrder, missingPricesResult);
        }
        
    }
    
    public IProductionOrderShellViewModel ProductionOrderShell { get; }

    public void Clear()
    {
        // Before initialization the children are left untouched.
        if (!IsInitialized) return;
        ProductionOrderCompositionControl.Clear();
        ProductionOrderAnalysisControl.Clear();
        ProductionOrderParametersControl.Clear();
    }

    public async Task SelectedDetailTabChanged()
    {
        // With no main order, switching tabs loads nothing.
        if (MainProductionOrder is not null)
        {
            switch (SelectedDetailTab)
            {
                // -1 means no tab is selected, so nothing is loaded.
                case -1:
                    break;
                case TabComposition:
                    // Each tab loads only while its child reports that it is not Initialized, so
                    // returning to an already loaded tab does not fetch its data again.
                    if (!ProductionOrderCompositionControl.Initialized)
                    {
                        // The busy indicator covers both the materials and the lots contexts;
                        // either may be null if its control is absent. Disposal ends the indicator
                        // once initialization finishes or an exception is thrown.
                        using (var _ = new BusyIndicator(this,
                                   ProductionOrderCompositionControl.CompositionMaterialsControl?.CompositionContext,
                                   ProductionOrderCompositionControl.CompositionLotsControl?.CompositionContext))
                        {
                            // Composition rows are built first, then the lot rows get missing
                            // prices, and only then is the order reloaded.
                            var compositionRowsResult = await _productionOrdersController.BuildCompositionRows(MainProductionOrder);

                            var lotCompositionLotRows = await _productionOrdersController.UpdateLotRowsWithMissingPrices(MainProductionOrder,
                                compositionRowsResult.CompositionLotRows);

                            // The child receives the order returned here rather than the one
                            // passed in; assigning it raises the header notification when it
                            // differs.
                            MainProductionOrder = await _productionOrdersController.EnsureInitializedProductionOrder(MainProductionOrder.Id);
                            
                            await ProductionOrderCompositionControl.InitializeComposition(MainProductionOrder,
                                compositionRowsResult.CompositionMaterialRows,
                                lotCompositionLotRows);
                        }
                    }
                    break;
                case TabAnalysis:
                {
                    if (!ProductionOrderAnalysisControl.Initialized)
                    {
                        using var _ = new BusyIndicator(this, ProductionOrderAnalysisControl.AnalysisContext);
                        // Analysis rows and the product linked to the order are fetched by the
                        // order's id.
                        var analysisRows = await _productionOrdersController.BuildAnalysisRows(MainProductionOrder.Id);
                        var drugProduct = await _productionOrdersController.GetProductLinkedToProductionOrder(MainProductionOrder.Id);

                        MainProductionOrder = await _productionOrdersController.EnsureInitializedProductionOrder(MainProductionOrder.Id);
                        
                        await ProductionOrderAnalysisControl.InitializeAnalysis(MainProductionOrder,
                            drugProduct, analysisRows);
                    }
                    break;
                }
                case TabParameters:
                {
                    if (!ProductionOrderParametersControl.Initialized)
                    {
                        // The busy indicator is tied to the parameters child's extra information
                        // view model.
                        using var _ = new BusyIndicator(this, ProductionOrderParametersControl.ExtraInformationViewModel);
                        
                        // Always build composition to make sure that operation product is initialized and set in the production order
                        await _productionOrdersController.BuildCompositionRows(MainProductionOrder);
                        
                        // Always calculate the prices
                        await _productionOrdersController.EnsureAnalysisForProductionOrder(MainProductionOrder.Id);
                        // Prices are calculated only after analysis has been ensured for the
                        // order.
                        var productionOrderPrices =
                            await _productionOrdersController.CalculatePricesForProductionOrder(MainProductionOrder.Id);

                        MainProductionOrder = await _productionOrdersController.EnsureInitializedProductionOrder(MainProductionOrder.Id);
                        
                        // The stored OptimizationStatus is passed in, so a status received before
                        // this tab loads still reaches the parameters child.
                        await ProductionOrderParametersControl.InitializeParameters(MainProductionOrder,
                            OptimizationStatus, productionOrderPrices);
                    }
                    break;
                }
                default:
                    // Any index other than -1 or the three tab constants throws.
                    throw new NotImplementedException("SelectedDetailTab");
            }
        }
    }
}
