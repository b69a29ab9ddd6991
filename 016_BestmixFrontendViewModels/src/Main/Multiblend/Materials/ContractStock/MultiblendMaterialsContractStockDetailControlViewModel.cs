/*
 * Hosts the contract-stock detail area for a material as a container of up to two child screens: a
 * per-site grid and a transfer grid. It passes material selection, solution availability, filters,
 * constraint changes, price changes and clear requests down to the children that were created. The
 * constructor decides once which children exist, from the multi-site, multi-dimension and transfer
 * flags. A child that is not created leaves its property null, so most forwarding calls check
 * HasPerSite or HasTransfer first. Rows for the selected material are built through the shared
 * controller and handed to the child whose tab is selected. UpdateTabVisibility keeps the selected
 * tab index in step with which children are visible.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.ContractStock
{
    public class MultiblendMaterialsContractStockDetailControlViewModel : ViewModelBase, IMultiblendMaterialsContractStockDetailControlViewModel, ICanHaveMultipleViews
    {
        /// <summary>
        /// Tab indexes as numbered when both tabs exist. When only the transfer tab exists its
        /// index is 0, and it is mapped to TabTransfer before it is used.
        /// </summary>
        private const int TabPerSite = 0;
        private const int TabTransfer = 1;

        private readonly IMultiblendMaterialsController _controller;
        private bool _solutionAvailable;
        /// <summary>
        /// Material whose detail is shown, or null when none is selected. Loading in
        /// SelectedTabChanged requires it to be non-null.
        /// </summary>
        private NorrorelTypedId _selectedMaterialTypedId;
        private NorrorelTranslateToken _materialDetailHeader;
        private int _formulaSiteIdforFilter;
        private int _dimensionIdforFilter;
        private RecipeMultiblendMaterialStockDetailPerSiteRowCollection _formulaMultiblendMaterialsDetailPerSiteRowCollection;
        private int _selectedDetailTab;
        /// <summary>
        /// Last tab index other than -1. UpdateTabVisibility uses it to restore the chosen tab
        /// after child visibility changes.
        /// </summary>
        private int _lastSelectedDetailTab;
        private RecipeMultiblendMaterialStockDetailTransferRowCollection _formulaMultiblendMaterialsDetailTransferRowCollection;
        private string _currentView;

        public MultiblendMaterialsContractStockDetailControlViewModel(
            IMultiblendMaterialsController materialsController,
            NorrorelUserSettingKey materialsDetailPerSiteGridSettingKey,
            NorrorelUserSettingKey materialsDetailTransferGridSettingKey,
            NorrorelUserSettingKey materialsDetailTransferViewFilterSettingKey,
            bool showCompareWithProductionColumns,
            bool showCompareWithPreviousSolutionColumns,
            bool isMultiSite,
            bool isMultiDimension,
            bool calculateWithTransfer)
        {
            _controller = materialsController;
            // The per-site tab is needed for several sites or several dimensions. For example, one
            // site with two dimensions still gets it, and the child is then told to show dimension
            // columns.
            HasPerSite = isMultiSite || isMultiDimension;
            HasTransfer = calculateWithTransfer;
            CurrentView = MultiblendMaterialsContractStockDetailView.TabControl.Name; // Start of with the children and check if the tab must be visible

            // Both filter ids start at -1 until a caller sets them. DimensionIdForFilter is passed
            // to the header lookup in SelectedMaterialChanged.
            FormulaSiteIdForFilter = -1;
            DimensionIdForFilter = -1;

            if (HasPerSite)
            {
                MultiblendMaterialsContractStockDetailPerSiteControlViewModel materialsDetailPerSiteControlViewModel = 
                    new MultiblendMaterialsContractStockDetailPerSiteControlViewModel(
                        _controller,
                        materialsDetailPerSiteGridSettingKey,
                        isMultiDimension,
                        showCompareWithProductionColumns,
                        showCompareWithPreviousSolutionColumns
                   );
                Items.Add(materialsDetailPerSiteControlViewModel);
                MaterialsDetailPerSiteControl = materialsDetailPerSiteControlViewModel;
                // The per-site child is created first, so it becomes the active screen whenever it
                // exists.
                ActiveItem = materialsDetailPerSiteControlViewModel;
            }

            if (HasTransfer)
            {
                MultiblendMaterialsContractStockDetailTransferControlViewModel materialsDetailTransferControlViewModel = new MultiblendMaterialsContractStockDetailTransferControlViewModel(
                    _controller,
                    materialsDetailTransferGridSettingKey,
                    materialsDetailTransferViewFilterSettingKey);
                Items.Add(materialsDetailTransferControlViewModel);
                MaterialsDetailTransferControl = materialsDetailTransferControlViewModel;

                // The transfer child becomes active only when no per-site child was created.
                if (ActiveItem == null)
                {
                    var screen = materialsDetailTransferControlViewModel;
                    ActiveItem = screen;
                }
            }
        }

        public bool SolutionAvailable
        {
            get { return _solutionAvailable; }
            private set
            {
                if (_solutionAvailable == value)
                    return;

                _solutionAvailable = value;
                OnPropertyChanged(nameof(SolutionAvailable));
            }
        }
        public bool HasPerSite { get; }
        public bool HasTransfer { get; }
        public NorrorelTypedId SelectedMaterialTypedId
        {
            get { return _selectedMaterialTypedId; }
            private set
            {
                if (_selectedMaterialTypedId == value)
                    return;

                _selectedMaterialTypedId = value;
                OnPropertyChanged(nameof(SelectedMaterialTypedId));
            }
        }
        public NorrorelTranslateToken MaterialDetailHeader
        {
            get { return _materialDetailHeader; }
            private set
            {
                if (Equals(_materialDetailHeader, value))
                    return;

                _materialDetailHeader = value;
                OnPropertyChanged(nameof(MaterialDetailHeader));
            }
        }
        public int FormulaSiteIdForFilter
        {
            get { return _formulaSiteIdforFilter; }
            set
            {
                if (_formulaSiteIdforFilter == value)
                    return;

                _formulaSiteIdforFilter = value;
                OnPropertyChanged(nameof(FormulaSiteIdForFilter));
            }
        }
        public int DimensionIdForFilter
        {
            get { return _dimensionIdforFilter; }
            set
            {
                if (_dimensionIdforFilter == value)
                    return;

                _dimensionIdforFilter = value;
                OnPropertyChanged(nameof(DimensionIdForFilter));
            }
        }
        public IMultiblendMaterialsContractStockDetailPerSiteControlViewModel MaterialsDetailPerSiteControl { get; }
        public RecipeMultiblendMaterialStockDetailPerSiteRowCollection FormulaMultiblendMaterialsDetailPerSiteRowCollection
        {
            get { return _formulaMultiblendMaterialsDetailPerSiteRowCollection; }
            private set
            {
                if (Equals(_formulaMultiblendMaterialsDetailPerSiteRowCollection, value))
                    return;

                _formulaMultiblendMaterialsDetailPerSiteRowCollection = value;
                OnPropertyChanged(nameof(FormulaMultiblendMaterialsDetailPerSiteRowCollection));
            }
        }
        public int SelectedDetailTab
        {
            get { return _selectedDetailTab; }
            set
            {
                if (_selectedDetailTab == value)
                    return;

                _selectedDetailTab = value;
                OnPropertyChanged(nameof(SelectedDetailTab));
            }
        }
        public int LastSelectedDetailTab
        {
            get { return _lastSelectedDetailTab; }
            set
            {
                if (_lastSelectedDetailTab == value)
                    return;

                _lastSelectedDetailTab = value;
                OnPropertyChanged(nameof(LastSelectedDetailTab));
            }
        }
        /// <summary>
        /// Lazily fills the tab that has just been selected. Rows are built and the child
        /// initialized only when a solution exists, a material is selected and that child is not
        /// yet Initialized, so returning to a loaded tab does no work.
        /// </summary>
        public async Task SelectedTabChanged()
        {
            if (!SolutionAvailable)
                return;

            // With no per-site tab, the single tab has index 0 but is the transfer tab, so any
            // index other than -1 maps to TabTransfer. For example, HasPerSite false with
            // SelectedDetailTab 0 takes the TabTransfer case. An index of -1 passes through
            // unchanged and means no tab is selected.
            switch (HasPerSite || SelectedDetailTab == -1 ? SelectedDetailTab : TabTransfer)
            {
                case TabPerSite:
                    if (!MaterialsDetailPerSiteControl.Initialized && SelectedMaterialTypedId != null)
                    {
                        FormulaMultiblendMaterialsDetailPerSiteRowCollection =
                            await _controller.BuildMaterialContractStockDetailPerSiteRows(SelectedMaterialTypedId);
                        await MaterialsDetailPerSiteControl.InitializeDetail(FormulaMultiblendMaterialsDetailPerSiteRowCollection);
                    }
                    break;
                case TabTransfer:
                    if (!MaterialsDetailTransferControl.Initialized && SelectedMaterialTypedId != null)
                    {
                        FormulaMultiblendMaterialsDetailTransferRowCollection =
                            await _controller.BuildMaterialContractStockDetailTransferRows(SelectedMaterialTypedId);
                        await MaterialsDetailTransferControl.InitializeDetail(FormulaMultiblendMaterialsDetailTransferRowCollection);
                    }
                    break;
                case -1:
                    break;
                // Any other index has no matching tab and throws.
                default:
                    throw new NotImplementedException("SelectedDetailTab");
            }
        }
        public IMultiblendMaterialsContractStockDetailTransferControlViewModel MaterialsDetailTransferControl { get; }

        public RecipeMultiblendMaterialStockDetailTransferRowCollection FormulaMultiblendMaterialsDetailTransferRowCollection
        {
            get { return _formulaMultiblendMaterialsDetailTransferRowCollection; }
            private set
            {
                if (Equals(_formulaMultiblendMaterialsDetailTransferRowCollection, value))
                    return;

                _formulaMultiblendMaterialsDetailTransferRowCollection = value;
                OnPropertyChanged(nameof(FormulaMultiblendMaterialsDetailTransferRowCollection));
            }
        }
        /// <summary>
        /// Resets the children and the header, records the new material, and, when a solution is
        /// available, loads rows only for the tab now shown. It uses the same index mapping as
        /// SelectedTabChanged.
        /// </summary>
        public async Task SelectedMaterialChanged(NorrorelTypedId materialTypedId)
        {
            // The busy state covers this screen and the detail contexts of the children that
            // exist. The null-conditional access avoids dereferencing an absent child.
            using (new BusyIndicator(this, MaterialsDetailPerSiteControl?.MaterialsDetailContext, MaterialsDetailTransferControl?.MaterialsDetailContext))
            {
                Clear();
                // The header is reset first, so a null material or a missing solution leaves it
                // empty rather than showing the previous material.
                MaterialDetailHeader = NorrorelTranslateToken.NullToken;

                // On a null material, SelectedMaterialTypedId is cleared too, so a later tab
                // switch loads nothing.
                SelectedMaterialTypedId = materialTypedId;
                // Without a solution only the selection is stored, and SelectedTabChanged also
                // returns early in that state.
                if (materialTypedId != null)
                {
                    if (SolutionAvailable)
                    {
                        // The header is built for the current dimension filter, which stays -1
                        // unless a caller has set it.
                        MaterialDetailHeader = _controller.GetProjectMaterialHeader(SelectedMaterialTypedId, false, DimensionIdForFilter);

                        switch (HasPerSite || SelectedDetailTab == -1 ? SelectedDetailTab : TabTransfer)
                        {
                            case TabPerSite:
                                FormulaMultiblendMaterialsDetailPerSiteRowCollection =
                                    await _controller.BuildMaterialContractStockDetailPerSiteRows(SelectedMaterialTypedId);
                                await MaterialsDetailPerSiteControl.InitializeDetail(FormulaMultiblendMaterialsDetailPerSiteRowCollection);
                                break;
                            case TabTransfer:
                                FormulaMultiblendMaterialsDetailTransferRowCollection =
                                    await _controller.BuildMaterialContractStockDetailTransferRows(SelectedMaterialTypedId);
                                await MaterialsDetailTransferControl.InitializeDetail(FormulaMultiblendMaterialsDetailTransferRowCollection);
                                break;
                            case -1:
                                break;
                            default:
                                throw new NotImplementedException("SelectedDetailTab");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Passes availability to each existing child, then forces the first tab index and
        /// reapplies visibility. Because UpdateTabVisibility then sees index 0, it keeps the
        /// per-site tab if visible and otherwise falls back to the transfer tab.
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

            SelectedDetailTab = TabPerSite; // Just choose the first one

            UpdateTabVisibility();
        }
        /// <summary>
        /// The children apply the filter first, so UpdateTabVisibility reads their refreshed
        /// visibility.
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
        /// <summary>
        /// Same order as the site filter: children first, then tab selection.
        /// </summary>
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
        /// Recomputes child visibility, then picks a tab. It keeps the last chosen tab if that
        /// child is visible, falls back to the other visible child, and otherwise restores the last
        /// index. The transfer tab's index is 1 when a per-site tab exists and 0 otherwise.
        /// </summary>
        public void UpdateTabVisibility()
        {
            // -1 is not remembered, so a deselection does not overwrite the last real tab.
            if (SelectedDetailTab != -1)
                LastSelectedDetailTab = SelectedDetailTab;

            var previousLastIndex = LastSelectedDetailTab;

            if (HasPerSite)
            {
                MaterialsDetailPerSiteControl.SetTabVisibility();
            }

            if (HasTransfer)
            {
                MaterialsDetailTransferControl.SetTabVisibility();
            }

            // Example with both tabs: last index 1, transfer hidden and per-site visible gives
            // SelectedDetailTab 0. With only the transfer tab, index 0 enters case 0, finds no
            // per-site child, and selects 0 again if transfer is visible. Any index outside 0 and
            // 1 leaves the selection unchanged.
            switch (previousLastIndex)
            {
                case 0:
                    if (HasPerSite && MaterialsDetailPerSiteControl.IsVisible)
                        SelectedDetailTab = TabPerSite;

                    else if (HasTransfer && MaterialsDetailTransferControl.IsVisible)
                        SelectedDetailTab = HasPerSite ? TabTransfer : 0;

                    else
                        SelectedDetailTab = previousLastIndex; // Put it back again

                    break;

                case 1:
                    if (HasTransfer && MaterialsDetailTransferControl.IsVisible)
                        SelectedDetailTab = HasPerSite ? TabTransfer : 0;

                    else if (HasPerSite && MaterialsDetailPerSiteControl.IsVisible)
                        SelectedDetailTab = TabPerSite;
              
                    else
                        SelectedDetailTab = previousLastIndex; // Put it back again

                    break;
            }
        }

        /// <summary>
        /// Routes a constraint change by the name of the screen that raised it, and only when this
        /// screen is initialized and a per-site child exists. Overview events and events from the
        /// per-site grid itself are dropped. Overview-grid events go to the per-site child,
        /// consumption-transfer events go to the transfer child, and any other name throws.
        /// </summary>
        public void OnGlobalMaterialContractStockConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
        {
            if (IsInitialized)
            {
                if (HasPerSite)
                {
                    switch (eventSourceName)
                    {
                        case "Overview":
                            break;
                        case "ContractStockPerSite": // source is same as this ctrl, skip it
                            break;
                        case "ContractStockOverview": // source is from overview
                             MaterialsDetailPerSiteControl.OnGlobalMaterialConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                            break;
                        case "ConsumptionTransfer": // source is from other tabpage
                             MaterialsDetailTransferControl.OnGlobalMaterialConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                            break;
                        default:
                            throw new NotImplementedException($"RecipeMultiblendGlobalMaterialConstraintChangedEventSource {eventSourceName}");
                    }
                }
            }


        }
        /// <summary>
        /// Price edits reach only the per-site child, which looks up the row by material, site and
        /// dimension.
        /// </summary>
        public void OnMaterialsContractStockPriceValueChanged(GlobalMaterialContractStockPriceValueEditedEventArgs eventArgs)
        {
            if (HasPerSite)
            {
                MaterialsDetailPerSiteControl.OnMaterialsContractStockPriceValueChanged(eventArgs);
            }
        }

        /// <summary>
        /// Nothing is cleared until this screen is initialized. SelectedMaterialChanged calls this
        /// to empty the grids before loading a new material.
        /// </summary>
        public void Clear()
        {
            if (IsInitialized)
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
        /// <summary>
        /// Same guards as Clear: this screen must be initialized, and only existing children are
        /// called.
        /// </summary>
        public void ClearAllSensitivity()
        {
            if (IsInitialized)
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
        /// Only the per-site child is asked to clear previous-solution data; the transfer child is
        /// left as it is.
        /// </summary>
        public void ClearPreviousSolution()
        {
            if (IsInitialized)
            {
                if (HasPerSite)
                {
                    MaterialsDetailPerSiteControl.ClearPreviousSolution();
                }
            }
        }

        /// <summary>
        /// Name of the view to display. It starts as the tab control's name, and a change notifies
        /// only when the names differ ordinally.
        /// </summary>
        public string CurrentView
        {
            get => _currentView;
            set
            {
                if (String.Equals(_currentView, value, StringComparison.Ordinal))
                    return;

                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }
        /// <summary>
        /// Explicit implementation that exposes the base Views dictionary through the
        /// multiple-views interface.
        /// </summary>
        IDictionary<object, object> ICanHaveMultipleViews.Views => Views;
    }
}
