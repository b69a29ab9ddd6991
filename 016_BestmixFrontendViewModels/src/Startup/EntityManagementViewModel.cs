/*
 * Drives one navigation tab per domain category: it builds an accordion menu of the domain types
 * the user may navigate to and shows one entity overview at a time for the chosen type. Initialize
 * builds the menu and, on first activation, opens the type last stored in a user setting.
 * OpenEntityOverview is the path every menu command takes: it initialises lazily, asks the current
 * overview to resolve pending changes, swaps the overview into the screen's item list and
 * highlights the matching menu entry. The _initializing and _initialized flags keep OnInitialized
 * from running the build twice.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Accordion;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Data;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Helpers;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Startup;

public class EntityManagementViewModel : EntityManagementViewModelBase, IHasTabAutomationId
{
    /// <summary>
    /// Per-category user setting holding the name of the domain type opened most recently;
    /// OpenEntityOverview writes it and Initialize reads it when restoring.
    /// </summary>
    protected DataUserSetting MostRecentTypeUserSetting
    {
        get { return _mostRecentTypeUserSetting; }
        set
        {
            if (Equals(_mostRecentTypeUserSetting, value))
            {
                return;
            }

            _mostRecentTypeUserSetting = value;
            OnPropertyChanged(nameof(MostRecentTypeUserSetting));
        }
    }

    private readonly int _instanceId;

    private readonly NorrorelDomainCategory _category;

    private readonly object _lock = new object();

    private readonly Norrorel.Framework.Frontend.Interfaces.ViewModels.IViewModelFactory _viewModelFactory;

    private DataUserSetting _mostRecentTypeUserSetting;

    private NorrorelAccordionContext _navigationContext;

    /// <summary>
    /// The overview chosen for display; it can differ from ActiveItem until OpenEntityOverview
    /// activates it.
    /// </summary>
    private IScreen _currentOverview;

    private bool _initialized;

    private bool _initializing;

    public override NorrorelTranslateToken DisplayToken
    {
        get { return _category.TranslateToken; }
    }

    public override NorrorelImage Image
    {
        get { return _category.Image; }
    }

    public NorrorelAccordionContext NavigationContext
    {
        get { return _navigationContext; }
        set
        {
            if (Equals(_navigationContext, value))
            {
                return;
            }

            _navigationContext = value;
            OnPropertyChanged(nameof(NavigationContext));
        }
    }

    public IScreen CurrentOverview
    {
        get { return _currentOverview; }
        set
        {
            if (Equals(_currentOverview, value))
            {
                return;
            }

            _currentOverview = value;
            OnPropertyChanged(nameof(CurrentOverview));
        }
    }

    public EntityManagementViewModel(ApplicationViewModel parent, NorrorelDomainCategory category, Norrorel.Framework.Frontend.Interfaces.ViewModels.IViewModelFactory viewModelFactory = null)
    {
        // Each instance takes the next value of the shared static counter, which starts at 1.
        _instanceId = InstanceId++;
        _category = category;

        TabManager = new TabManager(this, WaitCursor);

        // Falls back to the application-wide factory when none is injected.
        _viewModelFactory = viewModelFactory ?? ApplicationServices.ViewModelFactory;
    }

    public override async Task OnInitialized()
    {
        // Guards against a second call while Initialize is still awaiting.
        if (_initializing)
        {
            return;
        }

        if (!_initialized)
        {
            await Initialize(true);
        }
    }

    public override void OnUiLanguageChanged()
    {
        base.OnUiLanguageChanged();

        if (_initialized)
        {
            // The same list is set back through null after a language change so the menu is
            // reassigned and its entries re-read; the guard skips this before the menu has been
            // built.
            var items = NavigationContext.Items;
            NavigationContext.Items = null;
            NavigationContext.Items = items;
        }
    }

    private async Task Initialize(bool activateLastOverview)
    {
        _initializing = true;

        ApplicationSettings appSettings = new ApplicationSettings(ClientContext);

        await base.OnInitialized();

        // A type is kept only if it is shown in navigation, the user has both its navigate feature
        // and its navigate permission, and the application settings allow it.
        var domainTypes = NorrorelDomainType
            .GetDomainTypesForDomainCategory(_category)
            .Where(x => x.ShowInNavigation && Permissions.HasNavigateFeature(x) && Permissions.HasFunctionPermission(NorrorelFunctionPermission.GetNavigatePermission(x)) && ApplicationSettingViewModelHelper.ShouldDomainTypeBeAvailable(appSettings, Permissions, x))
            .ToList();

        // A missing setting and any value other than true both remove compendium rules.
        if ((bool?)ClientContext.ApplicationSettings.GetValueForKey(BestmixApplicationSettingKey.UseCompendiumRules.Name)?.Value != true)
        {
            domainTypes.Remove(BestmixDomainType.CompendiumRule);
        }

        if (!domainTypes.IsNullOrEmpty())
        {
            var accordion = new NorrorelAccordionContext();
            var accordionMenuItems = new List<Tuple<NorrorelAccordionMenuItem, double>>();

            foreach (var grp in domainTypes.GroupBy(dt => dt.NavigationCategory))
            {
                var subTypes = grp.ToList();

                // Types without a navigation category become top-level entries, each positioned by
                // its own display sequence, with null counted as 0.
                if (grp.Key == NorrorelDomainNavigationCategory.NotSet)
                {
                    accordionMenuItems.AddRange(subTypes.Select(dt => new Tuple<NorrorelAccordionMenuItem, double>(
                        new NorrorelAccordionMenuItem(dt.TranslateTokenPlural, dt.Image, CommandBuilder.CreateAsync(() => OpenEntityOverview(dt))),
                        dt.DisplaySequence ?? 0
                    )));
                }
                else
                {
                    // Every other category becomes one submenu whose children are sorted by
                    // display sequence.
                    var submenuItem = new NorrorelAccordionMenuItem(grp.Key.TranslateToken, grp.Key.Image);
                    submenuItem.SubItems.AddRange(subTypes.OrderBy(dt => dt.DisplaySequence ?? 0).Select(i => new NorrorelAccordionMenuItem(i.TranslateTokenPlural, i.Image, CommandBuilder.CreateAsync(() => OpenEntityOverview(i)))));

                    accordionMenuItems.Add(new Tuple<NorrorelAccordionMenuItem, double>(
                        submenuItem,
                        subTypes.FirstOrDefault()?.DisplaySequence ?? 0
                    ));
                }
            }

            // OrderBy is stable, so entries with equal sequence keep their grouping order.
            var menuItems = accordionMenuItems.OrderBy(i => i.Item2).Select(i => i.Item1).ToList();

            // The accordion's own state is kept in a user setting keyed by category.
            accordion.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.GetEntityManagementNavigationSettingsForCategory(_category));
            accordion.AddItems(menuItems);
            NavigationContext = accordion;
        }

        MostRecentTypeUserSetting = UserSettingsService.Data.CreateDataUserSetting(UserSettingKey.GetUserSettingForCategory(_category), NorrorelDataType.Text);

        if (activateLastOverview)
        {
            MostRecentTypeUserSetting = UserSettingsService.Data.CreateDataUserSetting(UserSettingKey.GetUserSettingForCategory(_category), NorrorelDataType.Text);
            var domainType = NorrorelDomainType.GetByName(MostRecentTypeUserSetting.Data as string);

            // A stored type that is not in the permitted list is discarded, so the first permitted
            // type is used instead.
            if (!domainTypes.Contains(domainType))
            {
                domainType = null;
            }

            var defaultType = domainType ?? domainTypes.FirstOrDefault();

            if (defaultType == null)
            {
                // With no permitted types, no overview is opened.
                return;
            }

            await ActivateItemAsync(_viewModelFactory.CreateOverviewViewModel(defaultType.ListObjectType, TabManager));
            ApplyNavigationItemSelectedState(defaultType);
            // Recorded so that OpenEntityOverview compares later choices against the overview just
            // activated.
            CurrentOverview = ActiveItem;
        }

        _initialized = true;
        _initializing = false;
    }

    public async Task<IOverviewViewModel> OpenEntityOverview(NorrorelDomainType domainType)
    {
        if (!_initialized)
        {
            // Builds the menu without opening the remembered overview, since the caller already
            // names the type.
            await Initialize(false);
        }

        if (CurrentOverview is IHasPendingChanges overview)
        {
            if (!await overview.HandlePendingChanges())
            {
                // If the current overview does not resolve its pending changes, nothing is
                // switched and null is returned.
                return null;
            }
        }

        if (MostRecentTypeUserSetting != null)
        {
            // Stored before switching, so the next first activation restores this type.
            MostRecentTypeUserSetting.Data = domainType.Name;
        }

        using (WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(this))
        {
            // The overview occupies one slot in Items: index 0 when Items is empty or its first
            // item is an overview, otherwise the last index; e.g. Items [detail, overview] gives 1
            // and Items [overview, detail] gives 0.
            int entityOverviewInstanceIndex = Items.Any() && Items[0] is not IOverviewViewModel ? Items.Count - 1 : 0;

            // An overview of the same domain type is reused rather than rebuilt.
            if ((CurrentOverview as IOverviewViewModel)?.DomainType != domainType)
            {
                CurrentOverview = _viewModelFactory.CreateOverviewViewModel(domainType.ListObjectType, TabManager);
            }

            if (Items.Any())
            {
                // Replacing that slot keeps the other items in place.
                Items[entityOverviewInstanceIndex] = CurrentOverview;
            }
            else
            {
                Items.Add(CurrentOverview);
            }

            // Activation is skipped when the overview is already active.
            if (ActiveItem != CurrentOverview)
            {
                await ActivateItemAsync(CurrentOverview);
            }
        }

        ApplyNavigationItemSelectedState(domainType);

        return CurrentOverview as IOverviewViewModel;
    }

    private void ApplyNavigationItemSelectedState(NorrorelDomainType domainType)
    {
        // Menu items are matched by translate token name because Initialize built them from those
        // tokens.
        if (domainType.NavigationCategory == NorrorelDomainNavigationCategory.NotSet)
        {
            //  No sub navigation item group, so the domainType items are direct accordion items
            var menuItem = NavigationContext.Items.FirstOrDefault(i => i.Token.Name == domainType.TranslateTokenPlural.Name);

            if (menuItem != null)
            {
                NavigationContext.SetSelectedItem(menuItem);
            }
        }
        else
        {
            // For grouped types the category entry is found first, then the type among its sub
            // items.
            var categoryMenuItem = NavigationContext.Items.FirstOrDefault(i => i.Token.Name == domainType.NavigationCategory.TranslateToken.Name);

            var menuItem = categoryMenuItem?.SubItems.FirstOrDefault(i => i.Token.Name == domainType.TranslateTokenPlural.Name);

            if (menuItem != null)
            {
                NavigationContext.SetSelectedItem(menuItem);
            }
        }
    }

    protected static int InstanceId { get; set; } = 1;

    public string TabAutomationId
    {
        // The automation id is derived from the category token's default value.
        get { return AutomationIdHelper.GetAutomationIdForNavigationTab(DisplayToken?.TokenDefaultValue); }
    }
}
