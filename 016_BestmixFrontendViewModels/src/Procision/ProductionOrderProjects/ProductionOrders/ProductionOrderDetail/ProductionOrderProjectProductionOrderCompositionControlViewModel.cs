/*
 * Shows one production order's composition as a materials grid and a lots grid, and turns the
 * selected material into a filter on the lots grid. The constructor builds both child controls
 * from their grid and filter setting keys and places them in an all-active conductor.
 * InitializeComposition fills the lots grid, then the materials grid, once; Clear empties both.
 * The Initialized flag gates saving and restoring the selection, view-switch notifications and
 * re-applying the lots filter. OnSelectedMaterialChanged normalizes the selected id and passes it
 * to SetLotsFilter, which writes the combined filter into the lots control's composition context.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Frontend.ViewModels.Interfaces.Procision;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders.ProductionOrderDetail;

/// <summary>
/// Serves as its own shell and hands the orders controller to its children, so both grids work
/// against the same controller.
/// </summary>
public sealed class ProductionOrderProjectProductionOrderCompositionControlViewModel : ViewModelBase, IProductionOrderProjectProductionOrderCompositionControlViewModel, Norrorel.Framework.Frontend.Interfaces.ViewModels.ICanHaveMultipleViews
{
    private readonly IProductionOrderProjectProductionOrdersController _productionOrdersController;

    private readonly NorrorelUserSettingKey _layoutControlUserSettingKey;

    private readonly NorrorelUserSettingKey _lotCompositionGridSettingKey;
    private readonly NorrorelUserSettingKey _lotCompositionViewFilterSettingKey;
    private readonly List<NorrorelGridTemplateSetting> _lotGridTemplateSettings;

    private readonly NorrorelUserSettingKey _materialCompositionGridSettingKey;
    private readonly NorrorelUserSettingKey _materialCompositionViewFilterSettingKey;
    private readonly List<NorrorelGridTemplateSetting> _materialGridTemplateSettings;

    /// <summary>
    /// Stays false until InitializeComposition has filled both grids, and goes back to false in
    /// Clear.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// NorrorelTypedId.None means no material is selected; GetSelectedRows also reports None when
    /// the view model is not initialized.
    /// </summary>
    private NorrorelTypedId _selectedMaterialTypedId = NorrorelTypedId.None;
    private ProductionOrderCompositionMaterialsControlViewModel? _compositionMaterialsControl;
    private ProductionOrderCompositionLotsControlViewModel? _compositionLotsControl;
    private IControlUserSetting? _controlUserSetting;

    private BestmixProductionOrderCompositionView _compositionView;
    private string? _currentView;

    public ProductionOrderProjectProductionOrderCompositionControlViewModel(IProductionOrderProjectProductionOrdersController productionOrdersController,
        BestmixProductionOrderCompositionView compositionView,
        NorrorelUserSettingKey layoutControlUserSettingKey,
        NorrorelUserSettingKey lotCompositionGridSettingKey, NorrorelUserSettingKey lotCompositionViewFilterSettingKey, List<NorrorelGridTemplateSetting> lotGridTemplateSettings,
        NorrorelUserSettingKey materialCompositionGridSettingKey, NorrorelUserSettingKey materialCompositionViewFilterSettingKey, List<NorrorelGridTemplateSetting> materialGridTemplateSettings,
        ITemplateWithNutrientSelections template,
        bool isSingleLevel)
    {
        // Assigned first because OnSelectedMaterialChanged and SetLotsFilter branch on it.
        IsSingleLevel = isSingleLevel;

        _productionOrdersController = productionOrdersController;

        _layoutControlUserSettingKey = layoutControlUserSettingKey;

        _lotCompositionGridSettingKey = lotCompositionGridSettingKey;
        _lotCompositionViewFilterSettingKey = lotCompositionViewFilterSettingKey;
        _lotGridTemplateSettings = lotGridTemplateSettings;

        _materialCompositionGridSettingKey = materialCompositionGridSettingKey;
        _materialCompositionViewFilterSettingKey = materialCompositionViewFilterSettingKey;
        _materialGridTemplateSettings = materialGridTemplateSettings;

        // Runs before the child controls exist; Initialized is still false, so it only records
        // CompositionView and CurrentView and does not touch the children or the filter. If the
        // passed view equals the field's initial value, nothing is assigned and CurrentView stays
        // null.
        SwitchCompositionView(compositionView);

        // The materials control gets the material grid keys and templates; the lots control below
        // also gets the nutrient template. Both receive this instance as their parent.
        CompositionMaterialsControl = new ProductionOrderCompositionMaterialsControlViewModel(this, _productionOrdersController, _materialCompositionGridSettingKey, _materialCompositionViewFilterSettingKey, _materialGridTemplateSettings, false, false);
        CompositionLotsControl = new ProductionOrderCompositionLotsControlViewModel(this, _productionOrdersController, _lotCompositionGridSettingKey, _lotCompositionViewFilterSettingKey, _lotGridTemplateSettings, template, false, true);

        // Loads the stored layout for the key, or creates a new setting if none exists yet.
        CompositionLayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(_layoutControlUserSettingKey);

        // An AllActive conductor keeps both grids active at the same time instead of switching
        // between them.
        ActiveItem = new Caliburn.Micro.Conductor<Caliburn.Micro.IScreen>.Collection.AllActive()
        {
            Items =
            {
                CompositionMaterialsControl,
                CompositionLotsControl
            }
        };

        Shell = this;

        ProductionOrderCompositionController = productionOrdersController;
    }

    public bool IsSingleLevel { get; }

    public IProductionOrderCompositionController ProductionOrderCompositionController { get; }

    public Task InitializeComposition(ProductionOrder mainProductionOrder,
        ProductionOrderMaterialCompositionRowCollection compositionMaterialRows, ProductionOrderLotCompositionRowCollection compositionLotRows)
    {
        // The timer logs each IntermediateResult and a final measurement when disposed, under the
        // Performance category.
        using (var timer = new StopWatchTimer(description: "ProductionOrderCompositionControlViewModel InitializeComposition Finished", overrideCategory: NorrorelTrackCategory.Performance))
        {
            // While already initialized, further calls do nothing, so Clear must run before new
            // rows can be loaded.
            if (Initialized == false)
            {
                timer.IntermediateResult("ProductionOrderCompositionControlViewModel InitializeComposition Starting");

                // The lots grid is filled before the materials grid; the main order is passed both
                // as the order and as the root order.
                CompositionLotsControl!.InitializeLotsComposition(mainProductionOrder, mainProductionOrder, compositionLotRows);
                timer.IntermediateResult("ProductionOrderCompositionControlViewModel InitializeComposition Lots initialized");

                CompositionMaterialsControl!.InitializeMaterialsComposition(mainProductionOrder, compositionMaterialRows);
                timer.IntermediateResult("ProductionOrderCompositionControlViewModel InitializeComposition Materials initialized");

                Initialized = true;
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the materials grid is told about the sync state.
    /// </summary>
    public void SyncStateChanged(bool synced)
    {
        CompositionMaterialsControl!.SyncStateChanged(synced);
    }

    /// <summary>
    /// Does nothing when the view model is not initialized; otherwise it empties lots, then
    /// materials, and resets the flag.
    /// </summary>
    public void Clear()
    {
        if (Initialized)
        {
            CompositionLotsControl!.Clear();
            CompositionMaterialsControl!.Clear();

            Initialized = false;
        }
    }

    public bool Initialized
    {
        get => _initialized;
        // Raises PropertyChanged only on an actual change, so bindings are not refreshed for
        // repeated values.
        private set
        {
            if (_initialized == value)
            {
                return;
            }

            _initialized = value;
            OnPropertyChanged();
        }
    }

    public NorrorelTypedId SelectedMaterialTypedId
    {
        get => _selectedMaterialTypedId;
        private set
        {
            if (_selectedMaterialTypedId == value)
            {
                return;
            }

            _selectedMaterialTypedId = value;
            OnPropertyChanged();
        }
    }

    public IProductionOrderShellViewModel Shell { get; }

    /// <summary>
    /// Returns 0 when there is no materials control or it has no production order yet.
    /// </summary>
    public int EntityId => CompositionMaterialsControl?.ProductionOrder?.Id ?? 0;

    public Task ReinitializeProductionOrder()
    {
        return Task.CompletedTask;
    }

    public Task ReinitializeLots()
    {
        return Task.CompletedTask;
    }

    public void UpdateOptimizationStatus(BestmixFormulaOptimizationStatus optimizationStatus)
    {
    }

    /// <summary>
    /// Takes a snapshot that SetSelectedRows can restore later. Before initialization it is (None,
    /// 0, 0); afterwards, for example, ingredient 7 with lot 15 selected and a material parent of 3
    /// gives (Ingredient 7, 15, 3).
    /// </summary>
    public ProductionOrderCompositionSelectedRows GetSelectedRows()
    {
        ProductionOrderCompositionSelectedRows selectedRows;

        if (Initialized)
        {
            var selectedMaterialTypedId = SelectedMaterialTypedId;
            var selectedLotId = CompositionLotsControl?.SelectedLotRow?.Id ?? 0; //when selection is None, the selected row is null
            // The parent id comes from the materials grid's selected item and is 0 when nothing is
            // selected.
            var selectedMaterialParentId = CompositionMaterialsControl?.CompositionContext?.SelectedItem?.ParentId ?? 0;

            selectedRows = new ProductionOrderCompositionSelectedRows(selectedMaterialTypedId, selectedLotId, selectedMaterialParentId);
        }
        else
        {
            selectedRows = new ProductionOrderCompositionSelectedRows(NorrorelTypedId.None, 0, 0);
        }

        return selectedRows;
    }

    /// <summary>
    /// Ignored until initialized, because the grids have no rows to select before that.
    /// </summary>
    public void SetSelectedRows(ProductionOrderCompositionSelectedRows selectedRows)
    {
        if (Initialized)
        {
            CompositionMaterialsControl?.SelectMaterialRow(selectedRows.SelectedMaterialTypedId, selectedRows.SelectedMaterialParentId);
            CompositionLotsControl?.SelectLotRow(selectedRows.SelectedLotId);
        }
    }

    public ProductionOrderCompositionMaterialsControlViewModel? CompositionMaterialsControl
    {
        get => _compositionMaterialsControl;
        private set
        {
            if (Equals(_compositionMaterialsControl, value))
            {
                return;
            }

            _compositionMaterialsControl = value;
            OnPropertyChanged();
        }
    }

    public ProductionOrderCompositionLotsControlViewModel? CompositionLotsControl
    {
        get => _compositionLotsControl;
        private set
        {
            if (Equals(_compositionLotsControl, value))
            {
                return;
            }

            _compositionLotsControl = value;
            OnPropertyChanged();
        }
    }
    public IControlUserSetting? CompositionLayoutControlUserSetting
    {
        get => _controlUserSetting;
        set
        {
            if (Equals(_controlUserSetting, value))
            {
                return;
            }

            _controlUserSetting = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Setting this alone does not refresh the children or the filter; SwitchCompositionView does
    /// both.
    /// </summary>
    public BestmixProductionOrderCompositionView CompositionView
    {
        get => _compositionView;
        private set
        {
            if (Equals(_compositionView, value))
            {
                return;
            }

            _compositionView = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Does nothing for the current view. Otherwise it stores the view, notifies both toggle
    /// controls only once initialized, then updates CurrentView, which re-applies the lots filter.
    /// </summary>
    public void SwitchCompositionView(BestmixProductionOrderCompositionView compositionView)
    {
        if (CompositionView != compositionView)
        {
            CompositionView = compositionView;

            if (Initialized)
            {
                CompositionLotsControl.ToggleViewControl.NotifyCompositionViewChanged();
                CompositionMaterialsControl.ToggleViewControl.NotifyCompositionViewChanged();
            }
            SetCurrentView(compositionView);
        }
    }

    /// <summary>
    /// Normalizes the selection. None and Ingredient ids are kept as they are. A Product id is kept
    /// in multi-level mode, but in single-level mode it is replaced by a ProductMaster id; for
    /// example, Product 12 with productMasterId 42 becomes ProductMaster 42. Any other domain type
    /// throws.
    /// </summary>
    public Task OnSelectedMaterialChanged(NorrorelTypedId materialTypedId, int parentProductionOrderId, int parentNodeId, int productMasterId)
    {
        if (materialTypedId == NorrorelTypedId.None)
        {
            SelectedMaterialTypedId = materialTypedId;
        }
        else if (materialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name)
        {
            SelectedMaterialTypedId = materialTypedId;
        }
        else if (materialTypedId.DomainTypeName == BestmixDomainType.Product.Name)
        {
            if (IsSingleLevel)
            {
                SelectedMaterialTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductMaster.Name, productMasterId);
            }
            else
            {
                SelectedMaterialTypedId = materialTypedId;
            }
        }
        else
        {
            throw new NotImplementedException($"{nameof(BestmixDomainType)} {materialTypedId.DomainTypeName}");
        }

        // Uses the normalized id, so single-level lots are filtered by product master.
        SetLotsFilter(SelectedMaterialTypedId);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Outside the "PerMaterial" view the filter stays empty and IsIncludeSelected stays false, so
    /// all lots pass.
    /// </summary>
    public void SetLotsFilter(NorrorelTypedId selectedMaterialTypedId)
    {
        var lotsFilter = new NorrorelFilter<ProductionOrderLotCompositionRow>();
        var isIncludeSelected = false;

        if (CurrentView == "PerMaterial" && selectedMaterialTypedId != null)
        {
            // With no material selected, only lots linked to no material (type and id of None)
            // pass.
            if (selectedMaterialTypedId == NorrorelTypedId.None)
            {
                lotsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.LinkedMaterialTypedId.DomainTypeName, NorrorelFilterOperator.Equal, NorrorelTypedId.None.DomainTypeName);
                lotsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.LinkedMaterialTypedId.Id, NorrorelFilterOperator.Equal, NorrorelTypedId.None.Id);
            }
            else if (selectedMaterialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name)
            {
                lotsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.LinkedMaterialTypedId.DomainTypeName, NorrorelFilterOperator.Equal, BestmixDomainType.Ingredient.Name);
                lotsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.LinkedMaterialTypedId.Id, NorrorelFilterOperator.Equal, selectedMaterialTypedId.Id);
            }
            else if (IsSingleLevel && selectedMaterialTypedId.DomainTypeName == BestmixDomainType.ProductMaster.Name)
            {
                lotsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.LinkedMaterialTypedId.DomainTypeName, NorrorelFilterOperator.Equal, BestmixDomainType.Product.Name);
                lotsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.LinkedProductMasterId, NorrorelFilterOperator.Equal, selectedMaterialTypedId.Id);
            }
            else if (!IsSingleLevel && selectedMaterialTypedId.DomainTypeName == BestmixDomainType.Product.Name)
            {
                isIncludeSelected = true;

                lotsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.LinkedMaterialTypedId.DomainTypeName, NorrorelFilterOperator.Equal, NorrorelTypedId.None.DomainTypeName);
                lotsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.LinkedMaterialTypedId.Id, NorrorelFilterOperator.Equal, NorrorelTypedId.None.Id);
            }
            else
            {
                // Combinations not handled above throw, for example a Product id in single-level
                // mode, which OnSelectedMaterialChanged never produces.
                throw new NotImplementedException($"{nameof(BestmixDomainType)} {selectedMaterialTypedId.DomainTypeName}");
            }
        }

        // Both values are set on the lots control before its filters are combined below.
        CompositionLotsControl!.IsIncludeSelected = isIncludeSelected;
        CompositionLotsControl!.LotsFilter = lotsFilter;

        // Combines the lots control's materials filter and the lots filter just built with And, so
        // a row must pass both.
        var compositionContextFilter = new NorrorelFilter<ProductionOrderLotCompositionRow>(NorrorelBooleanOperator.And,
            CompositionLotsControl.MaterialsFilter, CompositionLotsControl.LotsFilter);

        // Becomes the fixed filter of the lots grid's composition context, replacing the previous
        // one.
        CompositionLotsControl.CompositionContext.FixedFilter = compositionContextFilter;
    }

    /// <summary>
    /// Compared ordinally; this holds the view's Name, which SetLotsFilter checks against
    /// "PerMaterial".
    /// </summary>
    public string? CurrentView
    {
        get => _currentView;
        set
        {
            if (String.Equals(_currentView, value, StringComparison.Ordinal))
            {
                return;
            }

            _currentView = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Exposes the inherited Views through the multiple-views interface.
    /// </summary>
    IDictionary<object, object?> Norrorel.Framework.Frontend.Interfaces.ViewModels.ICanHaveMultipleViews.Views => Views;

    private void SetCurrentView(BestmixProductionOrderCompositionView compositionView)
    {
        CurrentView = compositionView.Name;

        // The filter is re-applied only once the lots grid has been filled.
        if (Initialized)
        {
            SetLotsFilter(SelectedMaterialTypedId);
        }
    }
}
