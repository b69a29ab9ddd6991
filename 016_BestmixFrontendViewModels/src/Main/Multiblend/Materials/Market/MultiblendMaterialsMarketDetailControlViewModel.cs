/*
 * Coordinates the market detail panel for one material and owns up to two child panels. A per-site
 * grid exists for multi-site or multi-dimension setups, and a transfer grid exists when transfer
 * is calculated. Selection, solution, filter and reset events arrive here and are forwarded to
 * whichever children exist, with HasPerSite and HasTransfer guarding the matching nullable child.
 * Rows come from the materials controller, are stored on this class, then handed to the child's
 * InitializeDetail. SelectedMaterialChanged builds the current tab at once, while
 * SelectedTabChanged loads a child lazily on a tab switch.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market
{
    public class MultiblendMaterialsMarketDetailControlViewModel : ViewModelBase, IMultiblendMaterialsMarketDetailControlViewModel, ICanHaveMultipleViews
    {
        /// <summary>
        /// These indices are positional in Items, and the per-site child is added first, so they
        /// match only when both children exist. With only the transfer child, it sits at index 0,
        /// and the switches below map any index other than -1 to TabTransfer.
        /// </summary>
        private const int TabPerSite = 0;
        private const int TabTransfer = 1;

        private readonly IMultiblendMaterialsController _controller;

        public MultiblendMaterialsMarketDetailControlViewModel(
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

            // Either flag is enough to create the per-site grid, which is also told whether
            // dimensions apply.
            HasPerSite = isMultiSite || isMultiDimension;
            HasTransfer = calculateWithTransfer;

            CurrentView = MultiblendMaterialsMarketDetailView.TabControl.Name;

            // Nothing in this class reassigns either filter afterwards. DimensionIdForFilter is
            // read only when building the material header.
            FormulaSiteIdForFilter = -1;
            DimensionIdForFilter = -1;

            // The per-site child becomes ActiveItem, so the transfer child is active only when it
            // is the sole child. If neither flag is set, Items stays empty and both child
            // properties stay null.
            if (HasPerSite)
            {
                var detailPerSiteControl = new MultiblendMaterialsMarketDetailPerSiteControlViewModel(
                    materialsController,
                    materialsDetailPerSiteGridSettingKey,
                    isMultiDimension,
                    showCompareWithProductionColumns,
                    showCompareWithPreviousSolutionColumns);

                Items.Add(detailPerSiteControl);
                MaterialsDetailPerSiteControl = detailPerSiteControl;
                ActiveItem = detailPerSiteControl;
            }

            if (HasTransfer)
            {
                var detailTransferControl = new MultiblendMaterialsMarketDetailTransferControlViewModel(
                    materialsController,
                    materialsDetailTransferGridSettingKey,
                    materialsDetailTransferViewFilterSettingKey);

                Items.Add(detailTransferControl);
                MaterialsDetailTransferControl = detailTransferControl;

                if (ActiveItem is null)
                {
                    ActiveItem = detailTransferControl;
                }
            }
        }

        private bool _solutionAvailable;
        /// <summary>
        /// Set only through SolutionAvailabilityChanged; while false, tab switches and material
        /// selection load no rows. Like the other setters here, it raises PropertyChanged only when
        /// the value actually differs.
        /// </summary>
        public bool SolutionAvailable
        {
            get => _solutionAvailable;
            private set
            {
                if (_solutionAvailable == value) return;
                _solutionAvailable = value;
                OnPropertyChanged();
            }
        }

        public bool HasPerSite { get; }
        public bool HasTransfer { get; }

        private NorrorelTypedId? _selectedMaterialTypedId;
        public NorrorelTypedId? SelectedMaterialTypedId
        {
            get => _selectedMaterialTypedId;
            private set
            {
                if (_selectedMaterialTypedId == value) return;
                _selectedMaterialTypedId = value;
                OnPropertyChanged();
            }
        }

        private NorrorelTranslateToken _materialDetailHeader;
        public NorrorelTranslateToken MaterialDetailHeader
        {
            get => _materialDetailHeader;
            private set
            {
                if (Equals(_materialDetailHeader, value)) return;
                _materialDetailHeader = value;
                OnPropertyChanged();
            }
        }

        private int _formulaSiteIdForFilter;
        public int FormulaSiteIdForFilter
        {
            get => _formulaSiteIdForFilter;
            set
            {
                if (_formulaSiteIdForFilter == value) return;
                _formulaSiteIdForFilter = value;
                OnPropertyChanged();
            }
        }

        private int _dimensionIdForFilter;
        public int DimensionIdForFilter
        {
            get => _dimensionIdForFilter;
            set
            {
                if (_dimensionIdForFilter == value) return;
                _dimensionIdForFilter = value;
                OnPropertyChanged();
            }
        }

        public IMultiblendMaterialsMarketDetailPerSiteControlViewModel? MaterialsDetailPerSiteControl { get; }

        private RecipeMultiblendMaterialMarketDetailPerSiteRowCollection? _formulaMultiblendMaterialsDetailPerSiteRowCollection;
        public RecipeMultiblendMaterialMarketDetailPerSiteRowCollection? FormulaMultiblendMaterialsDetailPerSiteRowCollection
        {
            get => _formulaMultiblendMaterialsDetailPerSiteRowCollection;
            private set
            {
                if (Equals(_formulaMultiblendMaterialsDetailPerSiteRowCollection, value)) return;
                _formulaMultiblendMaterialsDetailPerSiteRowCollection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// SolutionAvailabilityChanged resets this to TabPerSite, and UpdateTabVisibility may then
        /// move it to another tab whose child is visible.
        /// </summary>
        private int _selectedDetailTab;
        public int SelectedDetailTab
        {
            get => _selectedDetailTab;
            set
            {
                if (_selectedDetailTab == value) return;
                _selectedDetailTab = value;
                OnPropertyChanged();
            }
        }

        private int _lastSelectedDetailTab;
        public int LastSelectedDetailTab
        {
            get => _lastSelectedDetailTab;
            set
            {
                if (_lastSelectedDetailTab == value) return;
                _lastSelectedDetailTab = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Without a solution this does nothing. Rows are built and handed over only while the
        /// child reports Initialized as false and a material is selected, so returning to an
        /// already loaded tab skips the controller call.
        /// </summary>
        public async Task SelectedTabChanged()
        {
            if (SolutionAvailable is false) return;

            // Without a per-site child, any index other than -1 means the transfer tab: HasPerSite
            // false with SelectedDetailTab 0 selects TabTransfer. With a per-site child, an index
            // other than -1, 0 or 1 reaches default and throws.
            switch (HasPerSite || SelectedDetailTab == -1 ? SelectedDetailTab : TabTransfer)
            {
                case -1:
                    break;

                case TabPerSite:
                    // Index 0 reaches this case only while the per-site child exists; without it,
                    // index 0 is the transfer tab.
                    if (MaterialsDetailPerSiteControl!.Initialized is false && SelectedMaterialTypedId is not null)
                    {
                        FormulaMultiblendMaterialsDetailPerSiteRowCollection = await _controller.BuildMaterialMarketDetailPerSiteRows(SelectedMaterialTypedId);
                        await MaterialsDetailPerSiteControl.InitializeDetail(FormulaMultiblendMaterialsDetailPerSiteRowCollection);
                    }
                    break;

                case TabTransfer:
                    // The null-forgiving access relies on the mapping above: this case is reached
                    // with the raw index 1 only when both children exist, or by mapping when the
                    // transfer child is the sole one.
                    if (MaterialsDetailTransferControl!.Initialized is false && SelectedMaterialTypedId is not null)
                    {
                        FormulaMultiblendMaterialsDetailTransferRowCollection = await _controller.BuildMaterialMarketDetailTransferRows(SelectedMaterialTypedId);
                        await MaterialsDetailTransferControl.InitializeDetail(FormulaMultiblendMaterialsDetailTransferRowCollection);
                    }
                    break;

                default:
                    throw new NotImplementedException(nameof(SelectedDetailTab));
            }
        }

        public IMultiblendMaterialsMarketDetailTransferControlViewModel? MaterialsDetailTransferControl { get; }

        private RecipeMultiblendMaterialMarketDetailTransferRowCollection? _formulaMultiblendMaterialsDetailTransferRowCollection;
        public RecipeMultiblendMaterialMarketDetailTransferRowCollection? FormulaMultiblendMaterialsDetailTransferRowCollection
        {
            get => _formulaMultiblendMaterialsDetailTransferRowCollection;
            private set
            {
                if (Equals(_formulaMultiblendMaterialsDetailTransferRowCollection, value)) return;
                _formulaMultiblendMaterialsDetailTransferRowCollection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike SelectedTabChanged, this rebuilds the current tab's rows without checking the
        /// child's Initialized flag. Only the current tab is built; the other one loads later
        /// through SelectedTabChanged.
        /// </summary>
        public async Task SelectedMaterialChanged(NorrorelTypedId? materialTypedId)
        {
            // The using block keeps the BusyIndicator alive across every await below and disposes
            // it when the method finishes or throws. A missing child passes null for its context.
            using (new BusyIndicator(this, MaterialsDetailPerSiteControl?.MaterialsDetailContext, MaterialsDetailTransferControl?.MaterialsDetailContext))
            {
                Clear();

                // The header is reset before the material and solution are checked, so it stays
                // empty when the material is null or no solution exists.
                MaterialDetailHeader = NorrorelTranslateToken.NullToken;

                // A null argument clears SelectedMaterialTypedId, so later tab switches load nothing.
                SelectedMaterialTypedId = materialTypedId;

                if (SelectedMaterialTypedId is not null)
                {
                    if (SolutionAvailable)
                    {
                        MaterialDetailHeader = _controller.GetProjectMaterialHeader(SelectedMaterialTypedId, false, DimensionIdForFilter);

                        // Uses the same index mapping and the same throw for unknown indices as
                        // SelectedTabChanged.
                        switch (HasPerSite || SelectedDetailTab == -1 ? SelectedDetailTab : TabTransfer)
                        {
                            case -1:
                                break;

                            case TabPerSite:
                                FormulaMultiblendMaterialsDetailPerSiteRowCollection = await _controller.BuildMaterialMarketDetailPerSiteRows(SelectedMaterialTypedId);
                                await MaterialsDetailPerSiteControl!.InitializeDetail(FormulaMultiblendMaterialsDetailPerSiteRowCollection);
                                break;

                            case TabTransfer:
                                FormulaMultiblendMaterialsDetailTransferRowCollection = await _controller.BuildMaterialMarketDetailTransferRows(SelectedMaterialTypedId);
                                await MaterialsDetailTransferControl!.InitializeDetail(FormulaMultiblendMaterialsDetailTransferRowCollection);
                                break;

                            default:
                                throw new NotImplementedException(nameof(SelectedDetailTab));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The children are told first. The tab is then reset to TabPerSite, and
        /// UpdateTabVisibility records 0 as the last tab and moves the selection to a visible
        /// child. No rows are loaded here.
        /// </summary>
        public async Task SolutionAvailabilityChanged(bool available)
        {
            SolutionAvailable = available;

            if (HasPerSite)
            {
                await MaterialsDetailPerSiteControl!.SolutionAvailabilityChanged(available);
            }

            if (HasTransfer)
            {
                await MaterialsDetailTransferControl!.SolutionAvailabilityChanged(available);
            }

            SelectedDetailTab = TabPerSite;

            UpdateTabVisibility();
        }

        /// <summary>
        /// The site id is forwarded to the children only, and FormulaSiteIdForFilter is left
        /// unchanged. UpdateTabVisibility runs last, so the selected tab is rechecked after both
        /// children have handled the filter.
        /// </summary>
        public async Task OnAfterSiteFilterSelected(int selectedSiteId)
        {
            if (HasPerSite)
            {
                await MaterialsDetailPerSiteControl!.OnAfterSiteFilterSelected(selectedSiteId);
            }

            if (HasTransfer)
            {
                await MaterialsDetailTransferControl!.OnAfterSiteFilterSelected(selectedSiteId);
            }

            UpdateTabVisibility();
        }

        /// <summary>
        /// Same order as the site filter: forward to each existing child, then recheck which tab
        /// should be selected.
        /// </summary>
        public async Task OnAfterDimensionFilterSelected(int selectedDimensionId)
        {
            if (HasPerSite)
            {
                await MaterialsDetailPerSiteControl!.OnAfterDimensionFilterSelected(selectedDimensionId);
            }

            if (HasTransfer)
            {
                await MaterialsDetailTransferControl!.OnAfterDimensionFilterSelected(selectedDimensionId);
            }

            UpdateTabVisibility();
        }

        /// <summary>
        /// Picks a tab whose child is visible, preferring the last tab shown. Example with both
        /// children: SelectedDetailTab 1, transfer hidden and per-site visible gives last 1, then
        /// SelectedDetailTab 0. With only a transfer child, the visible transfer tab is written as
        /// index 0. If no child is visible, the last index is kept; a last value other than 0 or 1
        /// leaves the selection untouched.
        /// </summary>
        public void UpdateTabVisibility()
        {
            // A -1 selection is not recorded, so after the view clears its selection the previous
            // tab is restored below.
            if (SelectedDetailTab != -1)
            {
                LastSelectedDetailTab = SelectedDetailTab;
            }

            var last = LastSelectedDetailTab;

            // Each child's SetTabVisibility is called before its IsVisible is read in the switch.
            if (HasPerSite)
            {
                MaterialsDetailPerSiteControl!.SetTabVisibility();
            }

            if (HasTransfer)
            {
                MaterialsDetailTransferControl!.SetTabVisibility();
            }

            switch (last)
            {
                case TabPerSite:
                    if (HasPerSite && MaterialsDetailPerSiteControl!.IsVisible)
                    {
                        SelectedDetailTab = TabPerSite;
                    }
                    else if (HasTransfer && MaterialsDetailTransferControl!.IsVisible)
                    {
                        SelectedDetailTab = HasPerSite ? TabTransfer : 0;
                    }
                    else
                    {
                        SelectedDetailTab = last;
                    }
                    break;

                case TabTransfer:
                    if (HasTransfer && MaterialsDetailTransferControl!.IsVisible)
                    {
                        SelectedDetailTab = HasPerSite ? TabTransfer : 0;
                    }
                    else if (HasPerSite && MaterialsDetailPerSiteControl!.IsVisible)
                    {
                        SelectedDetailTab = TabPerSite;
                    }
                    else
                    {
                        SelectedDetailTab = last;
                    }
                    break;
            }
        }

        public void OnGlobalMaterialMarketConstraintValueChanged(
            string eventSourceName,
            string globalConstraintDomainKey)
        {
            // Runs only once this view model is initialized and has a per-site child. Edits from
            // Overview or MarketPerSite are ignored here. MarketOverview edits go to the per-site
            // child, ConsumptionTransfer edits go to the transfer child, and any other source name
            // throws.
            if (IsInitialized && HasPerSite)
            {
                switch (eventSourceName)
                {
                    case nameof(RecipeMultiblendGlobalMaterialConstraintChangedEventSource.Overview):
                    case nameof(RecipeMultiblendGlobalMaterialConstraintChangedEventSource.MarketPerSite):
                        break;

                    case nameof(RecipeMultiblendGlobalMaterialConstraintChangedEventSource.MarketOverview):
                        MaterialsDetailPerSiteControl!.OnGlobalMaterialConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                        break;

                    case nameof(RecipeMultiblendGlobalMaterialConstraintChangedEventSource.ConsumptionTransfer):
                        MaterialsDetailTransferControl!.OnGlobalMaterialConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                        break;

                    default:
                        throw new NotImplementedException($"RecipeMultiblendGlobalMaterialConstraintChangedEventSource {eventSourceName}");
                }
            }
        }

        /// <summary>
        /// Price edits reach the per-site child only; the transfer child receives none.
        /// </summary>
        public void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs)
        {
            if (HasPerSite)
            {
                MaterialsDetailPerSiteControl!.OnMaterialsMarketPriceValueChanged(eventArgs);
            }
        }

        /// <summary>
        /// Before initialization this is a no-op; afterwards each existing child is cleared.
        /// SelectedMaterialChanged calls it before storing the new material.
        /// </summary>
        public void Clear()
        {
            if (IsInitialized)
            {
                if (HasPerSite)
                {
                    MaterialsDetailPerSiteControl!.Clear();
                }

                if (HasTransfer)
                {
                    MaterialsDetailTransferControl!.Clear();
                }
            }
        }

        /// <summary>
        /// Uses the same initialization and child guards as Clear, forwarding the sensitivity reset
        /// to each existing child.
        /// </summary>
        public void ClearAllSensitivity()
        {
            if (IsInitialized)
            {
                if (HasPerSite)
                {
                    MaterialsDetailPerSiteControl!.ClearAllSensitivity();
                }

                if (HasTransfer)
                {
                    MaterialsDetailTransferControl!.ClearAllSensitivity();
                }
            }
        }

        /// <summary>
        /// Only the per-site child is cleared, matching the showCompareWithPreviousSolutionColumns
        /// flag that only it receives in the constructor.
        /// </summary>
        public void ClearPreviousSolution()
        {
            if (IsInitialized && HasPerSite)
            {
                MaterialsDetailPerSiteControl!.ClearPreviousSolution();
            }
        }

        private string _currentView;

        /// <summary>
        /// Holds the name of the view to show; the constructor starts it on the tab control view.
        /// The ordinal comparison raises PropertyChanged only when the name differs exactly, case
        /// included.
        /// </summary>
        public string CurrentView
        {
            get => _currentView;
            set
            {
                if (string.Equals(_currentView, value, StringComparison.Ordinal)) return;

                _currentView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Explicit implementation that exposes the base class Views dictionary through
        /// ICanHaveMultipleViews.
        /// </summary>
        IDictionary<object, object> ICanHaveMultipleViews.Views => Views;
    }
}
