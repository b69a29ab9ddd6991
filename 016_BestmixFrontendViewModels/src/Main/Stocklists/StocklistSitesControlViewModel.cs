/*
 * Provides a stocklist editor's sites tab, listing the allowed sites for the user to pick from. On
 * initialization it builds a selection list over the allowed sites and activates it as a child of
 * this conductor. On the first activation it pushes the site ids held by the helper's change
 * management into that list as checked items. Each later selection edit rewrites those ids and
 * saves them to user settings, so OnInitialized must run before OnActivated.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Stocklists;

public class StocklistSitesControlViewModel : EditViewModelPartBase<Stocklist>, IStocklistSitesControlViewModel
{
    private readonly List<ListSite> _allowedSites;
    private readonly StocklistViewModelHelper _viewModelHelper;
    private readonly string _siteSelectionUserSettingsKeyName;
    /// <summary>
    /// Limits the push of stored ids into the list to the first activation, so later activations
    /// leave the list's check state as it is.
    /// </summary>
    private bool _initialCheckStateApplied;

    public StocklistSitesControlViewModel(List<ListSite> allowedSites, bool isSitesTabVisible, StocklistViewModelHelper viewModelHelper, NorrorelUserSettingKey siteSelectionUserSettingsKey)
    {
        _allowedSites = allowedSites;
        _viewModelHelper = viewModelHelper;
        _siteSelectionUserSettingsKeyName = siteSelectionUserSettingsKey.Name;
        IsVisible = isSitesTabVisible;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Sites;

    public ISelectEntityViewModel<ListSite>? SiteSelectionViewModel
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(SiteSelectionViewModel));
        }
    }
    /// <summary>
    /// Read through the helper's change management on each access, so the ids are shared with
    /// whatever else uses that helper.
    /// </summary>
    public HashSet<int> SelectedSiteIds => _viewModelHelper.ChangeManagement.SelectedSiteIds;

    public bool IsVisible
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        await InitializeSites();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        if (!_initialCheckStateApplied)
        {
            // SiteSelectionViewModel is null until InitializeSites has run, so this relies on
            // OnInitialized having completed first.
            await SiteSelectionViewModel!.ApplyCheckedStateForSelection(SelectedSiteIds.ToList());
            _initialCheckStateApplied = true;
        }
    }

    private async Task InitializeSites()
    {
        SiteSelectionViewModel = CreateEntitySelectionViewModel(_allowedSites, OnSiteIsSelectedEdited);
        await ActivateItemAsync(SiteSelectionViewModel);
    }

    private ISelectEntityViewModel<ListSite> CreateEntitySelectionViewModel(List<ListSite> allowedSites, Func<Task> onEntityIsSelectedEdited)
    {
        var selectFromListContext = new SelectFromListContext<ListSite>()
        {
            CustomItems = allowedSites,
            HideSelectedItemsPane = true,
            GridOptions = new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()
        };
        // Single-select, so the list passes its one chosen site through SelectedItems.
        var viewModel = SelectEntityViewModelFactory.CreateInstance<ListSite>(isMultiSelect: false, selectContext: selectFromListContext);
        viewModel.EntitySelectionUpdated = onEntityIsSelectedEdited;
        viewModel.SetParentConductor(this);
        return viewModel;
    }

    private Task OnSiteIsSelectedEdited()
    {
        // Clearing before adding keeps the set equal to the list's current selection: with {5}
        // stored, choosing site 3 leaves {3}, not {5, 3}.
        SelectedSiteIds.Clear();
        SelectedSiteIds.AddRange(SiteSelectionViewModel!.SelectedItems.Select(site => site.Id));
        // Saved on every edit as a JSON list of ids under the key name captured in the
        // constructor.
        UserSettingsService.Data.SetValueForKey(_siteSelectionUserSettingsKeyName, SelectedSiteIds.ToList().ToJson());
        return Task.CompletedTask;
    }
}
