/*
 * Shows stock details for the material selected in the overview, in up to two tabs: per-site
 * (multi-site or multi-dimension projects) and transfer (when calculating with transfer). For each
 * tab, the controller builds rows for the selected material, the rows are stored in a property and
 * handed to that tab child's InitializeDetail. SelectedMaterialChanged clears the children and
 * loads only the currently selected tab. SelectedTabChanged loads another tab the first time it is
 * shown while its child is not initialized. Nothing loads until SolutionAvailable is true. Filter
 * and solution changes are forwarded to the existing children, and UpdateTabVisibility then
 * re-chooses the selected tab when the previous one became hidden.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock;

public class MultiblendMaterialsStockDetailControlViewModel : ViewModelBase,
    IMultiblendMaterialsStockDetailControlViewModel, ICanHaveMultipleViews
{
    /// <summary>
    /// These are logical tab ids, while SelectedDetailTab holds a position. When there is no
    /// per-site tab, the transfer tab sits at position 0, so the switches below map position 0 to
    /// TabTransfer in that case. The value -1 means no tab is selected.
    /// </summary>
    private const int TabPerSite = 0;
    private const int TabTransfer = 1;
    
    private readonly IMultiblendMaterialsController _controller;

    private bool _solutionAvailable;

    /// <summary>
    /// Set only by SelectedMaterialChanged. A null id means nothing is selected, and then no rows
    /// are built.
    /// </summary>
    private NorrorelTypedId _selectedMaterialTypedId;
    private NorrorelTranslateToken _materialDetailHeader;
    private int _formulaSiteIdForFilter;
    private int _dimensionIdForFilter;
    private RecipeMultiblendMaterialStockDetailPerSiteRowCollection _formulaMultiblendMaterialsDetailPerSiteRowCollection;
    /// <summary>
    /// Holds the selected tab position, with -1 for none.
    /// </summary>
    private int _selectedDetailTab;
    /// <summary>
    /// UpdateTabVisibility copies SelectedDetailTab here only when it is not -1, so this keeps the
    /// last real tab choice.
    /// </summary>
    private int _lastSelectedDetailTab;
    private RecipeMultiblendMaterialStockDetailTransferRowCollection _formulaMultiblendMaterialsDetailTransferRowCollection;

    public MultiblendMaterialsStockDetailControlViewModel(IMultiblendMaterialsController
            materialsController,
        RecipeMultiblendViewModelHelper viewModelHelper,
        NorrorelUserSettingKey materialsDetailPerSiteGridSettingKey,
        NorrorelUserSettingKey materialsDetailTransferGridSettingKey,
        NorrorelUserSettingKey materialsDetailTransferViewFilterSettingKey,
        bool showCompareWithProductionColumns,
        bool showCompareWithPreviousSolutionColumns, bool isMultiSite, bool isMultiDimension,
        bool calculateWithTransfer)
    {
        _controller = materialsController;
        // For example, a single-site project with several dimensions still gets the per-site tab.
        // A child that is not created here stays null.
        HasPerSite = isMultiSite || isMultiDimension;
        HasTransfer = calculateWithTransfer;

        // The tab-control view is fixed for this view model.
        CurrentView = MultiblendMaterialsStockDetailView.TabControl.Name;

        //Filters
        FormulaSiteIdForFilter = -1;
        // Both filter ids start at -1. DimensionIdForFilter is passed to GetProjectMaterialHeader
        // when the header is built.
        DimensionIdForFilter = -1;

        if (HasPerSite)
        {
            MultiblendMaterialsStockDetailPerSiteControlViewModel
                materialsDetailPerSiteControlViewModel =
                new(materialsController, viewModelHelper, materialsDetailPerSiteGridSettingKey,
                    isMultiDimension, showCompareWithProductionColumns,
                    showCompareWithPreviousSolutionColumns);

            Items.Add(materialsDetailPerSiteControlViewModel);
            MaterialsDetailPerSiteControl = materialsDetailPerSiteControlViewModel;

            // The per-site tab becomes active first whenever it exists.
            ActiveItem = materialsDetailPerSiteControlViewModel;
        }

        if (HasTransfer)
        {
            MultiblendMaterialsStockDetailTransferControlViewModel
                materialsDetailTransferControlViewModel =
                new(materialsController, viewModelHelper, materialsDetailTransferGridSettingKey,
                    materialsDetailTransferViewFilterSettingKey);
            Items.Add(materialsDetailTransferControlViewModel);
            MaterialsDetailTransferControl = materialsDetailTransferControlViewModel;

            // ??= makes the transfer tab active only when no per-site tab was added before it.
            ActiveItem ??= materialsDetailTransferControlViewModel;
        }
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

    public bool HasPerSite { get; }
    public bool HasTransfer { get; }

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

    public NorrorelTranslateToken MaterialDetailHeader
    {
        get => _materialDetailHeader;
        private set
        {
            if (Equals(_materialDetailHeader, value))
            {
                return;
            }

            _materialDetailHeader = value;
            OnPropertyChanged(nameof(MaterialDetailHeader));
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

    public IMultiblendMaterialsStockDetailPerSiteControlViewModel MaterialsDetailPerSiteControl { get; }

    public RecipeMultiblendMaterialStockDetailPerSiteRowCollection
        FormulaMultiblendMaterialsDetailPerSiteRowCollection
    {
        get => _formulaMultiblendMaterialsDetailPerSiteRowCollection;
        private set
        {
            if (Equals(_formulaMultiblendMaterialsDetailPerSiteRowCollection, value))
            {
                return;
            }

            _formulaMultiblendMaterialsDetailPerSiteRowCollection = value;
            OnPropertyChanged(nameof(FormulaMultiblendMaterialsDetailPerSiteRowCollection));
        }
    }

    public int SelectedDetailTab
    {
        get => _selectedDetailTab;
        set
        {
            if (_selectedDetailTab == value)
            {
                return;
            }

            _selectedDetailTab = value;
            OnPropertyChanged(nameof(SelectedDetailTab));
        }
    }

    public int LastSelectedDetailTab
    {
        get => _lastSelectedDetailTab;
        set
        {
            if (_lastSelectedDetailTab == value)
            {
                return;
            }

            _lastSelectedDetailTab = value;
            OnPropertyChanged(nameof(LastSelectedDetailTab));
        }
    }

    /// <summary>
    /// Loads a tab lazily when the user switches to it. Rows are built only if a solution exists, a
    /// material is selected and that tab's child is not initialized yet, so returning to a tab
    /// already loaded does not rebuild it.
    /// </summary>
    public async Task SelectedTabChanged()
    {
        if (!SolutionAvailable)
        {
            return;
        }

        // Maps position to tab id. With HasPerSite false, position 0 is the transfer tab and
        // becomes TabTransfer (1). With both tabs present, position 0 and 1 are used as they are.
        // -1 does nothing, and any other value throws.
        switch (!HasPerSite && SelectedDetailTab == TabPerSite ? TabTransfer : SelectedDetailTab)
        {
            case -1:
                break;
            case TabPerSite:
                if (!MaterialsDetailPerSiteControl.Initialized &&
                    SelectedMaterialTypedId != (NorrorelTypedId) null)
                {
                    // The rows are stored in the bound property before being handed to the child,
                    // so both see the same collection.
                    FormulaMultiblendMaterialsDetailPerSiteRowCollection =
                        await _controller.BuildMaterialStockDetailPerSiteRows(SelectedMaterialTypedId);
                    await MaterialsDetailPerSiteControl.InitializeDetail(
                        FormulaMultiblendMaterialsDetailPerSiteRowCollection);
                }

                break;
            case TabTransfer:
                if (!MaterialsDetailTransferControl.Initialized &&
                    SelectedMaterialTypedId != (NorrorelTypedId) null)
                {
                    FormulaMultiblendMaterialsDetailTransferRowCollection =
                        await _controller.BuildMaterialStockDetailTransferRows(SelectedMaterialTypedId);
                    await MaterialsDetailTransferControl.InitializeDetail(
                        FormulaMultiblendMaterialsDetailTransferRowCollection);
                }

                break;
            default:
                throw new NotImplementedException("SelectedDetailTab");
        }
    }

    public IMultiblendMaterialsStockDetailTransferControlViewModel MaterialsDetailTransferControl { get; }

    public RecipeMultiblendMaterialStockDetailTransferRowCollection
        FormulaMultiblendMaterialsDetailTransferRowCollection
    {
        get => _formulaMultiblendMaterialsDetailTransferRowCollection;
        private set
        {
            if (Equals(_formulaMultiblendMaterialsDetailTransferRowCollection, value))
            {
                return;
            }

            _formulaMultiblendMaterialsDetailTransferRowCollection = value;
            OnPropertyChanged(nameof(FormulaMultiblendMaterialsDetailTransferRowCollection));
        }
    }

    /// <summary>
    /// The busy indicator wraps the whole reload. The ?. is needed because either tab child may be
    /// null, depending on the flags.
    /// </summary>
    public async Task SelectedMaterialChanged(NorrorelTypedId materialTypedId)
    {
        using (new BusyIndicator(this, MaterialsDetailPerSiteControl?.MaterialsDetailContext,
                   MaterialsDetailTransferControl?.MaterialsDetailContext))
        {
            // Clears both children, the header and the selection before loading, so a null
            // material or a missing solution leaves an empty detail.
            Clear();

            MaterialDetailHeader = NorrorelTranslateToken.NullToken;
            SelectedMaterialTypedId = materialTypedId;

            if (materialTypedId != (NorrorelTypedId) null)
            {
                // Without a solution, only the id is stored. Rows then load later through
                // SelectedTabChanged once a solution exists.
                if (SolutionAvailable)
                {
                    MaterialDetailHeader =
                        _controller.GetProjectMaterialHeader(SelectedMaterialTypedId, false, DimensionIdForFilter);

                    // Only the tab currently shown is built. For example, with the per-site tab
                    // selected, the transfer rows stay unbuilt until that tab is opened and
                    // SelectedTabChanged finds its child uninitialized.
                    switch (!HasPerSite && SelectedDetailTab == TabPerSite ? TabTransfer : SelectedDetailTab)
                    {
                        case -1:
                            break;
                        case TabPerSite:
                            FormulaMultiblendMaterialsDetailPerSiteRowCollection =
                                await _controller.BuildMaterialStockDetailPerSiteRows(SelectedMaterialTypedId);
                            await MaterialsDetailPerSiteControl.InitializeDetail(
                                FormulaMultiblendMaterialsDetailPerSiteRowCollection);
                            break;
                        case TabTransfer:
                            FormulaMultiblendMaterialsDetailTransferRowCollection =
                                await _controller.BuildMaterialStockDetailTransferRows(SelectedMaterialTypedId);
                            await MaterialsDetailTransferControl.InitializeDetail(
                                FormulaMultiblendMaterialsDetailTransferRowCollection);
                            break;
                        default:
                            throw new NotImplementedException("SelectedDetailTab");
                    }
                }
            }
        }
    }

    /// <summary>
    /// The children are told first. Then the selection resets to position 0, which is the first tab
    /// whether or not per-site exists. UpdateTabVisibility then records 0 as LastSelectedDetailTab
    /// and moves away from it if that tab is now hidden.
    /// </summary>
    public async Task SolutionAvailabilityChanged(bool available)
    {
        SolutionAvailable = available;
        if (HasPerSite)
        {
            await MaterialsDetailPerSiteControl.SolutionAvailabilityChanged(available);
        }

        if (HasTransfer)
        {
            await MaterialsDetailTransferControl.SolutionAvailabilityChanged(available);
        }

        SelectedDetailTab = TabPerSite;
        UpdateTabVisibility();
    }

    /// <summary>
    /// A filter can hide a tab, so visibility is recomputed after both children have applied it.
    /// </summary>
    public async Task OnAfterSiteFilterSelected(int selectedSiteId)
    {
        if (HasPerSite)
        {
            await MaterialsDetailPerSiteControl.OnAfterSiteFilterSelected(selectedSiteId);
        }

        if (HasTransfer)
        {
            await MaterialsDetailTransferControl.OnAfterSiteFilterSelected(selectedSiteId);
        }

        UpdateTabVisibility();
    }

    public async Task OnAfterDimensionFilterSelected(int selectedDimensionId)
    {
        if (HasPerSite)
        {
            await MaterialsDetailPerSiteControl.OnAfterDimensionFilterSelected(selectedDimensionId);
        }

        if (HasTransfer)
        {
            await MaterialsDetailTransferControl.OnAfterDimensionFilterSelected(selectedDimensionId);
        }

        UpdateTabVisibility();
    }

    /// <summary>
    /// Re-chooses the selected tab after children update their IsVisible. For example, with both
    /// tabs and position 0 last selected, if the per-site tab becomes hidden and transfer is
    /// visible, the selection moves to 1. If neither is visible, the last choice is restored as it
    /// was. A last value other than 0 or 1 leaves the selection untouched.
    /// </summary>
    public void UpdateTabVisibility()
    {
        if (SelectedDetailTab != -1)
        {
            LastSelectedDetailTab = SelectedDetailTab;
        }

        // Taken after the copy above, so a -1 selection falls back to the last real tab instead of
        // reaching the switch.
        int selectedTab = LastSelectedDetailTab;

        if (HasPerSite)
        {
            // SetTabVisibility must run before the IsVisible checks below, or those checks would
            // use values from before the filter change.
            MaterialsDetailPerSiteControl.SetTabVisibility();
        }

        if (HasTransfer)
        {
            MaterialsDetailTransferControl.SetTabVisibility();
        }

        //Make a tab visible if last detail tab is not visible anymore
        switch (selectedTab)
        {
            case TabPerSite:
                if (HasPerSite && MaterialsDetailPerSiteControl.IsVisible)
                {
                    SelectedDetailTab = TabPerSite;
                }
                else if (HasTransfer && MaterialsDetailTransferControl.IsVisible)
                {
                    // Converts the transfer tab id into its position. It is 1 when a per-site tab
                    // precedes it, and 0 when transfer is the only tab.
                    SelectedDetailTab = HasPerSite ? TabTransfer : 0;
                }
                else
                {
                    SelectedDetailTab = selectedTab;
                }

                break;
            case TabTransfer:
                if (HasTransfer && MaterialsDetailTransferControl.IsVisible)
                {
                    SelectedDetailTab = HasPerSite ? TabTransfer : 0;
                }
                else if (HasPerSite && MaterialsDetailPerSiteControl.IsVisible)
                {
                    SelectedDetailTab = TabPerSite;
                }
                else
                {
                    SelectedDetailTab = selectedTab;
                }

                break;
        }
    }

    /// <summary>
    /// Ignored entirely unless initialized and HasPerSite. Edits from "Overview" and "StockPerSite"
    /// are not refreshed here. "StockOverview" updates the per-site child, "ConsumptionTransfer"
    /// updates the transfer child, and any other name throws.
    /// </summary>
    public void OnGlobalMaterialStockConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
    {
        if (IsInitialized && HasPerSite) //because this method can be called from another viewmodel
        {
            switch (eventSourceName)
            {
                case "Overview":
                    //Not refreshed
                    break;
                case "StockPerSite":
                    //Not refreshed
                    break;
                case "StockOverview":
                    MaterialsDetailPerSiteControl.OnGlobalMaterialConstraintValueChanged(eventSourceName,
                        globalConstraintDomainKey);
                    break;
                case "ConsumptionTransfer":
                    MaterialsDetailTransferControl.OnGlobalMaterialConstraintValueChanged(eventSourceName,
                        globalConstraintDomainKey);
                    break;
                default:
                    throw new NotImplementedException(
                        $"RecipeMultiblendGlobalMaterialConstraintChangedEventSource {eventSourceName}");
            }
        }
    }

    /// <summary>
    /// Only the per-site child receives price edits, and there is no IsInitialized guard.
    /// </summary>
    public void OnMaterialsStockPriceValueChanged(GlobalMaterialStockPriceValueEditedEventArgs eventArgs)
    {
        if (HasPerSite)
        {
            MaterialsDetailPerSiteControl.OnMaterialsStockPriceValueChanged(eventArgs);
        }
    }

    /// <summary>
    /// Resets every existing child. SelectedMaterialChanged calls this before each reload.
    /// </summary>
    public void Clear()
    {
        if (IsInitialized) //because this method can be called from another viewmodel
        {
            if (HasPerSite)
            {
                MaterialsDetailPerSiteControl.Clear();
            }

            if (HasTransfer)
            {
                MaterialsDetailTransferControl.Clear();
            }
        }
    }

    public void ClearAllSensitivity()
    {
        if (IsInitialized) //because this method can be called from another viewmodel
        {
            if (HasPerSite)
            {
                MaterialsDetailPerSiteControl.ClearAllSensitivity();
            }

            if (HasTransfer)
            {
                MaterialsDetailTransferControl.ClearAllSensitivity();
            }
        }
    }

    /// <summary>
    /// Only the per-site child holds previous-solution data to clear here. The transfer child is
    /// not called.
    /// </summary>
    public void ClearPreviousSolution()
    {
        if (IsInitialized) //because this method can be called from another viewmodel
        {
            if (HasPerSite)
            {
                MaterialsDetailPerSiteControl.ClearPreviousSolution();
            }
        }
    }

    private string _currentView;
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
