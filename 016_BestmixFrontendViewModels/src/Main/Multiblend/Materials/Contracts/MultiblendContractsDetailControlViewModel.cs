/*
 * Shows the detail for one selected contract, and when the program is multi-site it also owns a
 * single per-site child control, which the constructor creates and makes the active item. A
 * contract selection, a tab change or a change in solution availability asks the controller to
 * build per-site rows for the selected contract and passes them to the child's InitializeDetail.
 * Clear-style calls reach the child only after this view model is initialized. When the program is
 * not multi-site the child is never created, so every call to it is guarded by HasPerSite.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Contracts;
public class MultiblendContractsDetailControlViewModel : ViewModelBase, IMultiblendContractsDetailControlViewModel,
        ICanHaveMultipleViews
{
    public MultiblendContractsDetailControlViewModel(IMultiblendMaterialsController controller,
        NorrorelUserSettingKey contractsDetailPerSiteGridSettingKey, bool showCompareWithPreviousSolutionColumns, bool isMultiSite)
    {
        _controller = controller;
        HasPerSite = isMultiSite;
        // The view starts in the tab-control layout, stored as the enum value's Name string.
        CurrentView = ((NorrorelEnum)MultiblendContractsDetailViewType.TabControl).Name;

        // Without multi-site, ContractsDetailPerSiteControl stays null and Items gets no child.
        if (HasPerSite)
        {
            var contractPerSiteControl = new MultiblendContractsDetailPerSiteControlViewModel(controller,
                contractsDetailPerSiteGridSettingKey, showCompareWithPreviousSolutionColumns);
            Items.Add(contractPerSiteControl);
            ContractsDetailPerSiteControl = contractPerSiteControl;
            ActiveItem = contractPerSiteControl;
        }
    }

    /// <summary>
    /// Index 0 is the only tab handled; -1 means no tab is selected and is ignored, and any other
    /// index throws NotImplementedException.
    /// </summary>
    private const int TabPerSite = 0;

    private readonly IMultiblendMaterialsController _controller;

    /// <summary>
    /// Kept so SolutionAvailabilityChanged can replay the last selection with its header.
    /// </summary>
    private string _selectedHeaderText;

    public bool SolutionAvailable
    {
        get => _solutionAvailable;
        private set
        {
            if (_solutionAvailable == value) return;

            _solutionAvailable = value;
            OnPropertyChanged(nameof(SolutionAvailable));
        }
    }

    public bool HasPerSite { get; }

    public NorrorelTypedId SelectedContractTypedId
    {
        get => _selectedContractTypedId;
        private set
        {
            if (_selectedContractTypedId == value) return;

            _selectedContractTypedId = value;
            OnPropertyChanged(nameof(SelectedContractTypedId));
        }
    }

    public NorrorelTranslateToken ContractDetailHeader
    {
        get => _contractDetailHeader;
        private set
        {
            if (Equals(_contractDetailHeader, value)) return;

            _contractDetailHeader = value;
            OnPropertyChanged(nameof(ContractDetailHeader));
        }
    }

    public IMultiblendContractsDetailPerSiteControlViewModel ContractsDetailPerSiteControl { get; }

    public RecipeMultiblendContractDetailPerSiteRowCollection ContractsDetailPerSiteRowCollection
    {
        get => _contractsDetailPerSiteRowCollection;
        private set
        {
            if (Equals(_contractsDetailPerSiteRowCollection, value)) return;

            _contractsDetailPerSiteRowCollection = value;
            OnPropertyChanged(nameof(ContractsDetailPerSiteRowCollection));
        }
    }

    public int SelectedDetailTab
    {
        get => _selectedDetailTab;
        set
        {
            if (_selectedDetailTab == value) return;

            _selectedDetailTab = value;
            OnPropertyChanged(nameof(SelectedDetailTab));
        }
    }

    /// <summary>
    /// Loads rows lazily: only when the child is not yet Initialized and a contract has been
    /// selected. Going back to an already loaded tab therefore does not rebuild it.
    /// </summary>
    public async Task SelectedTabChanged()
    {
        switch (SelectedDetailTab)
        {
            case -1:
                break;
            case TabPerSite:
                if (HasPerSite && !ContractsDetailPerSiteControl.Initialized &&
                    SelectedContractTypedId != null)
                {
                    // The rows are stored on the bound property, which raises change notification,
                    // before the same collection is handed to the child.
                    ContractsDetailPerSiteRowCollection =
                        await _controller.BuildContractDetailPerSiteRows(SelectedContractTypedId);
                    await ContractsDetailPerSiteControl.InitializeDetail(ContractsDetailPerSiteRowCollection);
                }

                break;
            default:
                throw new NotImplementedException(nameof(SelectedDetailTab));
        }
    }

    public async Task SelectedContractChanged(NorrorelTypedId contractTypedId, string headerText)
    {
        // The busy indicator covers this view model and, when present, the child's
        // MaterialsDetailContext. The ?. operator handles the single-site case where there is no
        // child.
        using (new BusyIndicator(this, ContractsDetailPerSiteControl?.MaterialsDetailContext))
        {
            // Clearing first and resetting the header means a null contractTypedId leaves an empty
            // detail, while the previously selected id is kept.
            Clear();
            ContractDetailHeader = NorrorelTranslateToken.NullToken;

            if (contractTypedId != null)
            {
                SelectedContractTypedId = contractTypedId;
                _selectedHeaderText = headerText;
                if (HasPerSite)
                {
                    // A null headerText falls back to NullToken rather than a token built from
                    // null.
                    ContractDetailHeader = headerText?.AsToken() ?? NorrorelTranslateToken.NullToken;

                    // Unlike SelectedTabChanged, this rebuilds the rows whether or not the child
                    // is already initialized, so a new contract always replaces the old rows.
                    switch (SelectedDetailTab)
                    {
                        case -1:
                            break;
                        case TabPerSite:
                            ContractsDetailPerSiteRowCollection =
                                await _controller.BuildContractDetailPerSiteRows(SelectedContractTypedId);
                            await ContractsDetailPerSiteControl.InitializeDetail(
                                ContractsDetailPerSiteRowCollection);

                            break;
                        default:
                            throw new NotImplementedException(nameof(SelectedDetailTab));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Forwards availability to the child, forces tab 0 and then replays the stored contract and
    /// header, so the detail reloads for the new solution state. Tab 0 is set even when there is no
    /// per-site child.
    /// </summary>
    public async Task SolutionAvailabilityChanged(bool available)
    {
        SolutionAvailable = available;
        if (HasPerSite)
            await ContractsDetailPerSiteControl.SolutionAvailabilityChanged(available);

        SelectedDetailTab = TabPerSite;
        UpdateTabVisibility();
        if (HasPerSite && SelectedContractTypedId != null)
        {
            await SelectedContractChanged(SelectedContractTypedId, _selectedHeaderText);
        }
    }

    public async Task OnAfterSiteFilterSelected(int selectedSiteId)
    {
        if (HasPerSite)
            await ContractsDetailPerSiteControl.OnAfterSiteFilterSelected(selectedSiteId);
        UpdateTabVisibility();
    }

    /// <summary>
    /// Lets the child recompute its own tab visibility, then selects tab 0. Only the per-site tab
    /// exists here.
    /// </summary>
    public void UpdateTabVisibility()
    {
        if (HasPerSite)
        {
            ContractsDetailPerSiteControl.SetTabVisibility();
            SelectedDetailTab = TabPerSite;
        }
    }

    public void OnGlobalContractConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
    {
        // Events whose source is "ContractPerSite" are not sent back to the per-site control, so
        // it does not refresh from its own edit.
        if (!IsInitialized) return;

        //Refresh PerSite
        if (HasPerSite && eventSourceName != "ContractPerSite")
            ContractsDetailPerSiteControl.OnGlobalMaterialConstraintValueChanged(eventSourceName,
                globalConstraintDomainKey);
    }

    /// <summary>
    /// Does nothing before initialization. Clearing before the first load would reach a child that
    /// holds no data yet.
    /// </summary>
    public void Clear()
    {
        if (!IsInitialized) return;
        if (HasPerSite)
            ContractsDetailPerSiteControl.Clear();
    }

    public void ClearAllSensitivity()
    {
        if (!IsInitialized) return;
        if (HasPerSite)
            ContractsDetailPerSiteControl.ClearAllSensitivity();
    }

    public void ClearPreviousSolution()
    {
        if (!IsInitialized) return;
        if (HasPerSite)
            ContractsDetailPerSiteControl.ClearPreviousSolution();
    }

    private bool _solutionAvailable;

    private NorrorelTypedId _selectedContractTypedId;

    private NorrorelTranslateToken _contractDetailHeader;

    private RecipeMultiblendContractDetailPerSiteRowCollection _contractsDetailPerSiteRowCollection;

    private int _selectedDetailTab;

    private string _currentView;

    public string CurrentView
    {
        get => _currentView;
        set
        {
            // Uses an ordinal comparison, so a view name that differs only in case counts as a
            // change.
            if (string.Equals(_currentView, value, StringComparison.Ordinal)) return;

            _currentView = value;
            OnPropertyChanged(nameof(CurrentView));
        }
    }

    /// <summary>
    /// Exposes the base class's Views through the interface's untyped dictionary.
    /// </summary>
    IDictionary<object, object> ICanHaveMultipleViews.Views => Views;
}
