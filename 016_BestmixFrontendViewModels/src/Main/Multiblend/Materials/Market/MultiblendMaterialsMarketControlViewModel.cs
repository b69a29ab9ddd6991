/*
 * Builds the market part of the multiblend materials screen from an overview child view model,
 * plus a detail child only when the blend is multi-site, multi-dimension or calculated with
 * transfer. Both children sit together under one Caliburn.Micro conductor that keeps every item
 * active at once. Notifications from outside are forwarded to the overview, and to the detail only
 * when it exists; most of them are dropped until the view model is initialized. Once initialized
 * with a detail, material selection changes raised by the overview are relayed to the detail, and
 * OnCleanup removes that handler under the same condition.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market;

public class MultiblendMaterialsMarketControlViewModel
    : ViewModelBase, IMultiblendMaterialsMarketControlViewModel, ICanHaveMultipleViews
{
    private readonly IMultiblendMaterialsController _controller;
    private readonly NorrorelUserSettingKey _layoutControlUserSettingKey;

    public MultiblendMaterialsMarketControlViewModel(
        IMultiblendMaterialsController materialsController,
        RecipeMultiblendViewModelHelper viewModelHelper,
        NorrorelUserSettingKey materialsOverviewViewFilterSettingKey,
        NorrorelUserSettingKey materialsOverviewGridSettingKey,
        NorrorelUserSettingKey materialsDetailPerSiteGridSettingKey,
        NorrorelUserSettingKey materialsDetailTransferGridSettingKey,
        NorrorelUserSettingKey materialsDetailTransferViewFilterSettingKey,
        NorrorelUserSettingKey layoutControlUserSettingKey,
        bool showCompareWithProductionColumns,
        bool showCompareWithPreviousSolutionColumns,
        bool isMultiDimension,
        bool isMultiSite,
        bool calculateWithTransfer)
    {
        _controller = materialsController;
        _layoutControlUserSettingKey = layoutControlUserSettingKey;

        // Both filters start at -1 and only change when OnAfterSiteFilterSelected or
        // OnAfterDimensionFilterSelected passes a real id.
        FormulaSiteIdForFilter = -1;
        DimensionIdForFilter = -1;

        // For example, a single site, a single dimension and no transfer give false, so only the
        // overview is built and the view name is Overview.
        HasDetail = isMultiSite || isMultiDimension || calculateWithTransfer;

        CurrentView = HasDetail
            ? MultiblendMaterialsMarketView.OverviewAndDetail.Name
            : MultiblendMaterialsMarketView.Overview.Name;

        // AllActive keeps all of its items active at the same time, so the overview and detail
        // grids live side by side instead of being switched between.
        var all = new Conductor<IScreen>.Collection.AllActive();

        var overviewScreen = new MultiblendMaterialsMarketOverviewControlViewModel(
            _controller,
            viewModelHelper,
            materialsOverviewViewFilterSettingKey,
            materialsOverviewGridSettingKey,
            showCompareWithProductionColumns,
            showCompareWithPreviousSolutionColumns,
            isMultiDimension,
            isMultiSite
        );
        all.Items.Add(overviewScreen);

        MaterialsOverviewControl = overviewScreen;

        if (HasDetail)
        {
            var detailScreen = new MultiblendMaterialsMarketDetailControlViewModel(
                _controller,
                materialsDetailPerSiteGridSettingKey,
                materialsDetailTransferGridSettingKey,
                materialsDetailTransferViewFilterSettingKey,
                showCompareWithProductionColumns,
                showCompareWithPreviousSolutionColumns,
                isMultiSite,
                isMultiDimension,
                calculateWithTransfer
            );
            all.Items.Add(detailScreen);
            // This is the only assignment, so without detail the property stays null, and every
            // later call to the detail is guarded by HasDetail.
            MaterialsDetailControl = detailScreen;
        }

        // The conductor, not either child, becomes the active item, so both children are activated
        // through it.
        ActiveItem = all;
    }

    /// <summary>
    /// Set only by SolutionAvailabilityChanged; the equality check skips change notifications when
    /// the value does not change. Constraint routing reads it before forwarding to the detail.
    /// </summary>
    public bool SolutionAvailable
    {
        get;
        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(SolutionAvailable));
        }
    }

    public bool HasDetail { get; }

    public bool IsVisible { get; }

    public NorrorelTypedId SelectedMaterialTypedId
    {
        get;
        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(SelectedMaterialTypedId));
        }
    }

    public int FormulaSiteIdForFilter
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(FormulaSiteIdForFilter));
        }
    }

    public int DimensionIdForFilter
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(DimensionIdForFilter));
        }
    }

    public IMultiblendMaterialsMarketOverviewControlViewModel MaterialsOverviewControl { get; }

    public IMultiblendMaterialsMarketDetailControlViewModel MaterialsDetailControl { get; }

    /// <summary>
    /// Loaded in OnInitialized only when there is a detail screen; without detail it keeps whatever
    /// value was assigned from outside.
    /// </summary>
    public IControlUserSetting LayoutControlUserSetting
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(LayoutControlUserSetting));
        }
    }

    /// <summary>
    /// Compared ordinally, so only an exact change in the view name raises a notification.
    /// </summary>
    public string CurrentView
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CurrentView));
        }
    }

    /// <summary>
    /// Explicit interface implementation that exposes the base class view map under
    /// ICanHaveMultipleViews.
    /// </summary>
    IDictionary<object, object> ICanHaveMultipleViews.Views => base.Views;

    /// <summary>
    /// Base initialization runs first; the subscription here uses the same HasDetail condition as
    /// the removal in OnCleanup, so the add and the remove always balance.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        if (HasDetail)
        {
            LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(_layoutControlUserSettingKey);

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

    public async Task OnAfterEntityRefresh()
    {
        if (IsInitialized)
        {
            await MaterialsOverviewControl.OnAfterEntityRefresh();
        }
    }

    /// <summary>
    /// async void because it is an event handler; the overview, which raises the event, does not
    /// wait for the detail to finish reloading.
    /// </summary>
    private async void OnSelectedMaterialChanged(
        object? sender,
        SelectedMaterialChangedEventArgs e)
    {
        if (HasDetail)
        {
            await MaterialsDetailControl.SelectedMaterialChanged(e.MaterialTypedId);
        }
    }

    /// <summary>
    /// Not gated on IsInitialized. The flag is stored before the children are told, so a constraint
    /// change routed during the awaits already sees the new value.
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
    /// Routes a constraint edit by the name of the screen it came from. Before initialization every
    /// name is ignored, including unknown ones; after it, an unlisted name throws.
    /// </summary>
    public void OnGlobalMaterialMarketConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
    {
        if (IsInitialized)
        {
            switch (eventSourceName)
            {
                case "Overview":
                    // An edit from the overview itself only marks the overview for refresh on its
                    // next activation.
                    RefreshOnNextActivate();
                    break;

                case "MarketPerSite":
                    // An edit made on the per-site detail grid is pushed into the overview.
                    MaterialsOverviewControl.OnGlobalMaterialMarketConstraintValueChangedFromDetailScreen(eventSourceName, globalConstraintDomainKey);
                    break;

                case "MarketOverview":
                case "ConsumptionTransfer":
                    // Detail grids only exist with detail and only show values once a solution is
                    // available, so otherwise the change is dropped.
                    if (HasDetail && SolutionAvailable)
                    {
                        MaterialsDetailControl.OnGlobalMaterialMarketConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                    }
                    break;

                default:
                    throw new NotImplementedException("RecipeMultiblendGlobalMaterialConstraintChangedEventSource " + eventSourceName + " for Market");
            }
        }
    }

    /// <summary>
    /// A price edit reaches both children, the overview first.
    /// </summary>
    public void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs)
    {
        if (IsInitialized)
        {
            MaterialsOverviewControl.OnMaterialsMarketPriceValueChanged(eventArgs);
            if (HasDetail)
            {
                MaterialsDetailControl.OnMaterialsMarketPriceValueChanged(eventArgs);
            }
        }
    }

    /// <summary>
    /// Not gated on IsInitialized: the filter id is stored first, then the overview and, if
    /// present, the detail reload in that order.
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
    /// This and the next three notifications reach only the overview; the detail is not told about
    /// them.
    /// </summary>
    public async Task OnAfterDimensionChange()
    {
        if (IsInitialized)
        {
            await MaterialsOverviewControl.OnAfterDimensionChange();
        }
    }

    public void OnAfterBatchWeightChanged()
    {
        if (IsInitialized)
        {
            MaterialsOverviewControl.OnAfterBatchWeightChanged();
        }
    }

    public async Task OnAfterSolutionChanged()
    {
        if (IsInitialized)
        {
            await MaterialsOverviewControl.OnAfterSolutionChanged();
        }
    }

    public async Task OnAfterMaterialMarketPriceValueChanged(NorrorelTypedId materialTypedId, int siteId, int? mappedDimensionId)
    {
        if (IsInitialized)
        {
            await MaterialsOverviewControl.OnAfterMaterialMarketPriceValueChanged(materialTypedId, siteId, mappedDimensionId);
        }
    }

    /// <summary>
    /// Defers work instead of refreshing now; it is ignored before initialization.
    /// </summary>
    public void RefreshOnNextActivate()
    {
        if (IsInitialized)
        {
            MaterialsOverviewControl.RefreshOnNextActivate();
        }
    }

    public void ClearSensitivity()
    {
        if (IsInitialized)
        {
            MaterialsOverviewControl.ClearSensitivity();
            if (HasDetail)
            {
                // The detail exposes its own method name for clearing sensitivity values.
                MaterialsDetailControl.ClearAllSensitivity();
            }
        }
    }

    public void ClearPreviousSolution()
    {
        if (IsInitialized)
        {
            MaterialsOverviewControl.ClearPreviousSolution();
            if (HasDetail)
            {
                MaterialsDetailControl.ClearPreviousSolution();
            }
        }
    }

    /// <summary>
    /// Not gated on IsInitialized, so constraints can be loaded into the overview before this view
    /// model is initialized; the detail does not receive them.
    /// </summary>
    public void LoadConstraints(FormulaProjectMaterialMarketConstraintCollection formulaProjectMaterialConstraints)
    {
        MaterialsOverviewControl.LoadConstraints(formulaProjectMaterialConstraints);
    }
}
