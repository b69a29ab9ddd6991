/*
 * Builds a materials-stock screen from an overview child and, when the project is multi-site,
 * multi-dimension or calculates with transfer, a detail child. Both children sit in one all-active
 * conductor, which becomes this view model's active item. Calls arriving from other view models
 * (solution availability, site and dimension filters, constraint and price edits, refreshes and
 * clears) go first to the overview and, where HasDetail is true, then to the detail. Most of these
 * are skipped until IsInitialized. The overview's selection reaches the detail through an
 * OnSelectedMaterialChanged subscription that OnInitialized adds and OnCleanup removes under the
 * same HasDetail condition.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock;

public class MultiblendMaterialsStockControlViewModel : ViewModelBase, IMultiblendMaterialsStockControlViewModel,
    ICanHaveMultipleViews
{
    /// <summary>
    /// Both children receive this same controller, so overview and detail work through one shared
    /// controller instance.
    /// </summary>
    private readonly IMultiblendMaterialsController _controller;
    /// <summary>
    /// Read only in OnInitialized, and only when HasDetail is true.
    /// </summary>
    private readonly NorrorelUserSettingKey _layoutControlUserSettingKey;

    /// <summary>
    /// Changes only through SolutionAvailabilityChanged. It gates the forwarding of constraint
    /// edits to the detail.
    /// </summary>
    private bool _solutionAvailable;

    private NorrorelTypedId _selectedMaterialTypedId;

    private int _formulaSiteIdForFilter;

    private int _dimensionIdForFilter;

    public MultiblendMaterialsStockControlViewModel(IMultiblendMaterialsController
            materialsController,
        RecipeMultiblendViewModelHelper viewModelHelper,
        NorrorelUserSettingKey materialsOverviewViewFilterSettingKey,
        NorrorelUserSettingKey materialsOverviewGridSettingKey,
        NorrorelUserSettingKey materialsDetailPerSiteGridSettingKey,
        NorrorelUserSettingKey materialsDetailTransferGridSettingKey,
        NorrorelUserSettingKey materialsDetailTransferViewFilterSettingKey,
        NorrorelUserSettingKey layoutControlUserSettingKey, bool showCompareWithProductionColumns,
        bool showCompareWithPreviousSolutionColumns, bool isMultiDimension, bool isMultiSite,
        bool calculateWithTransfer)
    {
        _controller = materialsController;
        _layoutControlUserSettingKey = layoutControlUserSettingKey;

        //Filters
        FormulaSiteIdForFilter = -1;
        // Both filter ids start at -1 until OnAfterSiteFilterSelected or
        // OnAfterDimensionFilterSelected stores a chosen id.
        DimensionIdForFilter = -1;

        // Any one of the three flags is enough. For example, a single-site, single-dimension
        // project without transfer gets false and shows only the overview.
        HasDetail = isMultiSite || isMultiDimension || calculateWithTransfer;

        // The view name follows HasDetail, so the overview-only layout is used when no detail
        // child exists.
        CurrentView = HasDetail
            ? MultiblendMaterialsStockView.OverviewAndDetail.Name
            : MultiblendMaterialsStockView.Overview.Name;

        // An AllActive conductor keeps every item it holds active at once, so overview and detail
        // are live side by side rather than one replacing the other.
        Conductor<IScreen>.Collection.AllActive conductorItems =
            new();

        MultiblendMaterialsStockOverviewControlViewModel overviewControlViewModel = new(_controller,
            viewModelHelper, materialsOverviewViewFilterSettingKey, materialsOverviewGridSettingKey,
            showCompareWithProductionColumns, showCompareWithPreviousSolutionColumns);

        conductorItems.Items.Add(overviewControlViewModel);
        // MaterialsOverviewControl is always set. MaterialsDetailControl stays null when HasDetail
        // is false, which is why every detail call below sits behind HasDetail.
        MaterialsOverviewControl = overviewControlViewModel;

        if (HasDetail)
        {
            MultiblendMaterialsStockDetailControlViewModel stockDetailControlViewModel = new(_controller,
                viewModelHelper, materialsDetailPerSiteGridSettingKey, materialsDetailTransferGridSettingKey,
                materialsDetailTransferViewFilterSettingKey, showCompareWithProductionColumns,
                showCompareWithPreviousSolutionColumns, isMultiSite, isMultiDimension, calculateWithTransfer);
            conductorItems.Items.Add(stockDetailControlViewModel);
            MaterialsDetailControl = stockDetailControlViewModel;
        }

        ActiveItem = conductorItems;
    }

    public bool SolutionAvailable
    {
        get => _solutionAvailable;
        private set
        {
            if (_solutionAvailable == value)
            {
                return;
            }

            _solutionAvailable = value;
            OnPropertyChanged(nameof(SolutionAvailable));
        }
    }

    public bool HasDetail { get; }

    public bool IsVisible { get; }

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
            OnPropertyChanged(nameof(SelectedMaterialTypedId));
        }
    }

    public int FormulaSiteIdForFilter
    {
        get => _formulaSiteIdForFilter;
        set
        {
            if (_formulaSiteIdForFilter == value)
            {
                return;
            }

            _formulaSiteIdForFilter = value;
            OnPropertyChanged(nameof(FormulaSiteIdForFilter));
        }
    }

    public int DimensionIdForFilter
    {
        get => _dimensionIdForFilter;
        set
        {
            if (_dimensionIdForFilter == value)
            {
                return;
            }

            _dimensionIdForFilter = value;
            OnPropertyChanged(nameof(DimensionIdForFilter));
        }
    }

    public IMultiblendMaterialsStockOverviewControlViewModel MaterialsOverviewControl { get; }

    public IMultiblendMaterialsStockDetailControlViewModel MaterialsDetailControl { get; }

    /// <summary>
    /// Remains null when HasDetail is false, because OnInitialized loads it only in that case.
    /// </summary>
    private IControlUserSetting _layoutControlUserSetting;

    public IControlUserSetting LayoutControlUserSetting
    {
        get => _layoutControlUserSetting;
        set
        {
            if (Equals(_layoutControlUserSetting, value))
            {
                return;
            }

            _layoutControlUserSetting = value;
            OnPropertyChanged(nameof(LayoutControlUserSetting));
        }
    }

    /// <summary>
    /// Reads the layout user setting and subscribes to overview selection changes, but only when a
    /// detail pane exists to act on them.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        if (HasDetail)
        {
            LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(_layoutControlUserSettingKey);

            // HasDetail is get-only and set in the constructor, so this subscription and the
            // removal in OnCleanup always apply under the same condition.
            MaterialsOverviewControl.OnSelectedMaterialChanged += OnSelectedMaterialChanged;
        }
    }

    protected override async Task OnCleanup()
    {
        await base.OnCleanup();

        if (HasDetail)
        {
            MaterialsOverviewControl.OnSelectedMaterialChanged -= OnSelectedMaterialChanged;
        }
    }

    /// <summary>
    /// Only the overview is refreshed here. The detail reloads when the selection changes.
    /// </summary>
    public async Task OnAfterEntityRefresh()
    {
        if (IsInitialized)
        {
            await MaterialsOverviewControl.OnAfterEntityRefresh();
        }
    }

    /// <summary>
    /// As an event handler this is async void, so the overview raising the event does not wait for
    /// the detail rows to finish loading.
    /// </summary>
    private async void OnSelectedMaterialChanged(object sender, SelectedMaterialChangedEventArgs e)
    {
        if (HasDetail)
        {
            await MaterialsDetailControl.SelectedMaterialChanged(e.MaterialTypedId);
        }
    }

    /// <summary>
    /// Stores the flag before awaiting the overview and then the detail. Constraint routing below
    /// reads SolutionAvailable, and the detail uses its own copy to decide whether to load rows.
    /// </summary>
    public async Task SolutionAvailabilityChanged(bool available)
    {
        SolutionAvailable = available;

        await MaterialsOverviewControl.SolutionAvailabilityChanged(available);

        if (HasDetail)
        {
            await MaterialsDetailControl.SolutionAvailabilityChanged(available);
        }
    }

    /// <summary>
    /// Routes a constraint edit by the name of the grid it came from. An edit in "Overview"
    /// schedules a full overview refresh. "StockPerSite" patches the overview in place.
    /// "StockOverview" and "ConsumptionTransfer" go to the detail. Any other name throws, but only
    /// once initialized.
    /// </summary>
    public void OnGlobalMaterialStockConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
    {
        if (IsInitialized) //because this method can be called from another viewmodel
        {
            switch (eventSourceName)
            {
                case "Overview":
                    //need full refresh
                    RefreshOnNextActivate();
                    break;
                case "StockPerSite":
                    MaterialsOverviewControl.OnGlobalMaterialStockConstraintValueChangedFromDetailScreen(
                        eventSourceName, globalConstraintDomainKey);
                    //overview not need full refresh
                    break;
                case "StockOverview":
                    if (HasDetail && SolutionAvailable) //when solution not available, material detail not initialized
                    {
                        MaterialsDetailControl.OnGlobalMaterialStockConstraintValueChanged(
                            eventSourceName, globalConstraintDomainKey);
                    }

                    break;
                case "ConsumptionTransfer":
                    if (HasDetail && SolutionAvailable) //when solution not available, material detail not initialized
                    {
                        MaterialsDetailControl.OnGlobalMaterialStockConstraintValueChanged(
                            eventSourceName, globalConstraintDomainKey);
                    }

                    break;
                default:
                    throw new NotImplementedException(
                        $"RecipeMultiblendGlobalMaterialConstraintChangedEventSource {eventSourceName} for Stock");
            }
        }
    }

    /// <summary>
    /// No SolutionAvailable check here, unlike constraint edits. Price edits go to the detail
    /// whenever it exists.
    /// </summary>
    public void OnMaterialsStockPriceValueChanged(GlobalMaterialStockPriceValueEditedEventArgs eventArgs)
    {
        if (IsInitialized) //because this method can be called from another viewmodel
        {
            MaterialsOverviewControl.OnMaterialsStockPriceValueChanged(eventArgs);
            if (HasDetail)
            {
                MaterialsDetailControl.OnMaterialsStockPriceValueChanged(eventArgs);
            }
        }
    }

    /// <summary>
    /// The id is stored before the children are awaited, the overview first and then the detail.
    /// </summary>
    public async Task OnAfterSiteFilterSelected(int selectedSiteId)
    {
        FormulaSiteIdForFilter = selectedSiteId;

        await MaterialsOverviewControl.OnAfterSiteFilterSelected(selectedSiteId);

        if (HasDetail)
        {
            await MaterialsDetailControl.OnAfterSiteFilterSelected(selectedSiteId);
        }
    }

    public async Task OnAfterDimensionFilterSelected(int selectedDimensionId)
    {
        DimensionIdForFilter = selectedDimensionId;

        await MaterialsOverviewControl.OnAfterDimensionFilterSelected(selectedDimensionId);
        if (HasDetail)
        {
            await MaterialsDetailControl.OnAfterDimensionFilterSelected(selectedDimensionId);
        }
    }

    /// <summary>
    /// Dimension changes, batch weight changes, solution changes and next-activation refreshes
    /// reach only the overview.
    /// </summary>
    public async Task OnAfterDimensionChange()
    {
        if (IsInitialized) //because this method can be called from another viewmodel
        {
            await MaterialsOverviewControl.OnAfterDimensionChange();
        }
    }

    public void OnAfterBatchWeightChanged()
    {
        if (IsInitialized) //because this method can be called from another viewmodel
        {
            MaterialsOverviewControl.OnAfterBatchWeightChanged();
        }
    }

    public async Task OnAfterSolutionChanged()
    {
        if (IsInitialized) //because this method can be called from another viewmodel
        {
            await MaterialsOverviewControl.OnAfterSolutionChanged();
        }
    }

    public void RefreshOnNextActivate()
    {
        if (IsInitialized) //because this method can be called from another viewmodel
        {
            MaterialsOverviewControl.RefreshOnNextActivate();
        }
    }

    /// <summary>
    /// The detail's counterpart has a different name, ClearAllSensitivity, and clears all of its
    /// own tabs.
    /// </summary>
    public void ClearSensitivity()
    {
        if (IsInitialized) //because this method can be called from another viewmodel
        {
            MaterialsOverviewControl.ClearSensitivity();
            if (HasDetail)
            {
                MaterialsDetailControl.ClearAllSensitivity();
            }
        }
    }

    public void ClearPreviousSolution()
    {
        if (IsInitialized) //because this method can be called from another viewmodel
        {
            MaterialsOverviewControl.ClearPreviousSolution();
            if (HasDetail)
            {
                MaterialsDetailControl.ClearPreviousSolution();
            }
        }
    }

    /// <summary>
    /// Unlike most forwarders, this has no IsInitialized guard, and only the overview receives the
    /// constraints.
    /// </summary>
    public void LoadConstraints(FormulaProjectMaterialStockConstraintCollection
        formulaProjectMaterialConstraints)
    {
        MaterialsOverviewControl.LoadConstraints(formulaProjectMaterialConstraints);
    }

    private string _currentView;

    /// <summary>
    /// Compared ordinally, so setting the same view name again raises no change notification.
    /// </summary>
    public string CurrentView
    {
        get => _currentView;

        set
        {
            if (string.Equals(_currentView, value, StringComparison.Ordinal))
            {
                return;
            }

            _currentView = value;
            OnPropertyChanged(nameof(CurrentView));
        }
    }

    /// <summary>
    /// Explicit implementation that exposes the base class's Views dictionary through
    /// ICanHaveMultipleViews.
    /// </summary>
    IDictionary<object, object> ICanHaveMultipleViews.Views => Views;
}
