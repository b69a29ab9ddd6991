/*
 * Shows the folders of one selected domain type as a tree in a grid, lets the user rearrange them
 * by drag and drop, and saves the new structure in one call. A navigation list of folder types,
 * built once at initialization, calls ChangeFolderType, which replaces the grid filter with one
 * for the chosen type. A drop only sets HasStructureChanged, which is the sole pending-change
 * state here. That flag enables saving, stops folder notifications from reloading the grid, and
 * makes type switches, creation and deletion go through HandlePendingChanges first. Save sends the
 * whole hierarchy as parent and sibling-position records and refetches; reverting just clears the
 * flag and refetches.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.UserSettings;
using System.Linq.Expressions;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Runtime.CompilerServices;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Dtos;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Management;

public class FolderOverviewViewModel : OverviewViewModel<ListFolder>, ICanSave
{
    private NorrorelNavigationItemCollection folderTypes;
    private NorrorelDomainType currentDomainType;
    /// <summary>
    /// Set true by ItemsDropped and reset to false by Save and RevertChanges.
    /// </summary>
    private bool hasStructureChanged;

    public NorrorelNavigationItemCollection FolderTypes
    {
        get => folderTypes;
        private set
        {
            if (Equals(folderTypes, value))
            {
                return;
            }

            folderTypes = value;
            OnPropertyChanged(nameof(FolderTypes));
        }
    }

    public NorrorelDomainType CurrentDomainType
    {
        get => currentDomainType;
        private set
        {
            if (Equals(currentDomainType, value))
            {
                return;
            }

            currentDomainType = value;
            OnPropertyChanged(nameof(CurrentDomainType));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixDomainType.Folder.TranslateTokenPlural;

    public bool HasStructureChanged
    {
        get => hasStructureChanged;
        set
        {
            if (hasStructureChanged == value)
            {
                return;
            }

            hasStructureChanged = value;
            // CanSave is derived from this flag, so its change is raised as well, letting bound
            // views re-read it.
            OnPropertyChanged(nameof(CanSave));
            OnPropertyChanged(nameof(HasStructureChanged));
        }
    }

    public bool CanSave => HasStructureChanged;

    /// <summary>
    /// Permission is checked against the first loaded entity; when Entities is null or empty, null
    /// is passed to the check.
    /// </summary>
    public bool HasAccessSave => Permissions.HasApiFunctionPermission(Entities?.FirstOrDefault(), NorrorelApiFunction.ChangeHierarchicalStructure, false);

    public override bool HasAccessCreate => Permissions.HasPermissionForGivenDomainType(DomainType, EntityPermission.Create, false);

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Each navigation item calls ChangeFolderType with the domain type it was built for.
        FolderTypes = CreateAllFoldersOverview(ChangeFolderType);

        GridLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.CommonOverview_GridLayout);
    }

    protected override void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        // A held state is left as it is; otherwise an empty grid shows NoResults when filters are
        // active and Empty when none are.
        if (ctx.EmptyStatesManager.HoldCurrentState)
            return;

        if (gridFiltersActive)
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            return;
        }

        ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        // Data is reloaded on every activation, not only on first load.
        await RefreshData();
    }

    public override Task OnViewLoaded()
    {
        // The tree is also collapsed after each type switch and refresh, so every reload starts
        // collapsed.
        CollapseAllNodes();
        return base.OnViewLoaded();
    }

    private async Task ChangeFolderType(NorrorelDomainType domaintype)
    {
        if (CurrentDomainType == domaintype)
        {
            return;
        }

        // Unsaved drag changes are settled first; when this returns false, the switch is
        // abandoned.
        if (await HandlePendingChanges())
        {
            CurrentDomainType = domaintype;

            UpdateFilter(CreateOverviewFilter());
        }
        else
        {
            // The collection holds the single list built by CreateAllFoldersOverview, so index 0
            // is that list. The navigation selection is moved back to the item tagged with the
            // unchanged type, so the list matches the grid again.
            var folderList = FolderTypes[0] as NorrorelNavigationItemList;
            foreach (var navitem in folderList!.NavItems)
            {
                if (navitem.Tag as NorrorelDomainType == CurrentDomainType)
                {
                    await folderList.Select(folderList.NavItems.IndexOf(navitem));
                }
            }
        }

        CollapseAllNodes();
    }

    protected override Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
    {
        // The New button offers only those subtypes for which all features are available.
        var enabledDomaintypes = DomainType.PossibleDomainSubTypes.Where(HasAllFeaturesForSubType).ToList();

        var buttons = new NorrorelMenuItemCollection(10)
            .Add(ButtonBuilder.CreateNewButton(this, enabledDomaintypes, () => HasAccessCreate, 10))
            .Add(ButtonBuilder.CreateDeleteButton(this, () => HasAccessDelete, 60))
            .Add(ButtonBuilder.CreateEditbutton(this, () => HasAccessRead, 40))
            .Add(ButtonBuilder.CreateRefreshButton(this, null, 70))
            .Add(ButtonBuilder.CreateSaveButton(this, () => HasAccessSave, 30));

        var groups = new NorrorelMenuItemGroupCollection()
            .Add(buttons);

        return Task.FromResult(groups);
    }

    public override async Task ConstructGridContext(IOverviewGridContextBuilder gridContextBuilder)
    {
        gridContextBuilder.BuildContext();
        gridContextBuilder.AddFields();
        // Double-clicking a row opens the selected folder through Edit.
        gridContextBuilder.SetRowDoubleClicked(async o => await Edit());
        gridContextBuilder.SetSelectedItemChanged(o => SelectedFolderChanged());
        gridContextBuilder.SetSelectedItemsChanged(x =>
        {
            // Multi-selection is read back from the grid on every change to keep SelectedItems in
            // step.
            SelectedItems = GetSelectedListObjects();
            return Task.CompletedTask;
        });
        // A drop only marks the structure as changed; nothing is sent until Save runs.
        gridContextBuilder.SetItemsDropped(ItemsDropped);

        gridContextBuilder.SetContextMenuItems(await CreateButtonCollection());
    }

    protected override INorrorelFilter CreateOverviewFilter()
    {
        // Only folders whose DomainTypeName equals the current type's name are shown; before any
        // type is chosen, the name passed is null.
        return new NorrorelFilter<ListFolder>(x => x.DomainTypeName, CurrentDomainType?.Name)
            .WithEntitiesBlockedBySecurityHidden();
    }

    private Task ItemsDropped()
    {
        HasStructureChanged = true;
        return Task.CompletedTask;
    }

    private Task SelectedFolderChanged()
    {
        var selectedFolder = GetSelectedListObject();
        // The single selection is stored both as SelectedItem and as CurrentFolder.
        SelectedItem = selectedFolder;
        CurrentFolder = selectedFolder;

        return Task.CompletedTask;
    }

    public override async Task<IDomainObject?> CreateNew(NorrorelDomainSubType? subtype)
    {
        if (await HandlePendingChanges())
        {
            var vm = ViewModelFactory.CreateEditViewModel(typeof(Folder), TabManager);
            vm.IsNewlyCreatedEntity = true;
            await TabManager.OpenTab(vm, vm.DomainType);
            // The new folder gets the current overview's domain type through the
            // SetDomainTypeOnFolder function argument.
            await vm.CreateNew([new ApiFunctionWithArgument(NorrorelApiFunction.SetDomainTypeOnFolder, new FunctionArgument().WithString(CurrentDomainType.Name))]);

            return vm.Entity;
        }

        return null;
    }

    public override async Task Delete()
    {
        if (await HandlePendingChanges())
        {
            await base.Delete();
        }
    }

    public override Task<bool> HasPendingChanges()
    {
        // Only drag-and-drop structure changes count as pending here.
        return Task.FromResult(HasStructureChanged);
    }

    public override async Task<bool> HandlePendingChanges(Func<Task>? confirmAction = null, Func<Task>? denyAction = null)
    {
        if (HasStructureChanged)
        {
            // With save rights, the base flow offers Save or RevertChanges as the two outcomes.
            if (HasAccessSave)
            {
                return await base.HandlePendingChanges(Save, RevertChanges);
            }

            // Without save rights, the changes are discarded without asking, and the caller may go
            // on.
            await RevertChanges();
        }

        return true;
    }

    protected override bool? ShowKeepPendingChangesMessage()
    {
        // The question names the current folder type, converted by
        // ToLowerWithUiLanguageCapitalization for the UI language.
        var message = NorrorelTranslateToken.MsgBox_SavePendingChanges_WithArgumentFolders.WithParams(CurrentDomainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
        var title = NorrorelTranslateToken.MsgBox_SavePendingChangesTitle;
        return DialogProvider.ShowMessageBox(this, message, title,MsgBoxButton.YesNoCancel, MsgBoxImage.Question, false, false, MsgBoxResult.Cancel);
    }

    protected override IReadOnlyCollection<ListFolder> ApplyFilterControlFilter(IReadOnlyCollection<ListFolder> listObjects)
    {
        // The filter control is not applied; the list is returned unchanged.
        return listObjects;
    }

    public override async Task RefreshData(bool forceRefetch = false, bool showPendingChangesMessage = true)
    {
        await base.RefreshData(forceRefetch, showPendingChangesMessage);

        CollapseAllNodes();
    }

    protected override async Task<IList<ListFolder>?> GetEntities(bool forceRefetch)
    {
        // All folders are fetched with no server filter; the type filter is applied through
        // CreateOverviewFilter. A Clone of the result is returned, and a null result stays null.
        var resultList = await ApiClient.GetListObjects<ListFolder>(null, forceRefetch);

        return resultList?.Clone();
    }

    public async Task<bool> Save()
    {
        var hierarchy = GetItemsHierarchy();
        // Each tree node becomes one record of its id, its parent id and its position among
        // siblings; for example, folder 12 dropped under folder 5 gives (12, 5, its sibling
        // position).
        var sendList = hierarchy.Select(x => new HierarchicalDto(x.HierarchicalId, x.ParentId, x.SiblingPosition)).ToList();

        // The first record's id serves as the target entity of the function call; the full list
        // and the current type travel in the argument.
        var folder = new Folder
        {
            Id = sendList.First().HierarchicalId
        };

        var functionArg = new FunctionArgument().WithJsonObject(sendList).WithEnum(CurrentDomainType);

        await ExecuteFunction(ApiFunction.SetHierarchicalStructureForFolder, folder, functionArg);

        // The flag is cleared before the forced refetch, so the reload starts with nothing
        // pending.
        HasStructureChanged = false;
        await RefreshData(true);

        return true;
    }

    private async Task RevertChanges()
    {
        HasStructureChanged = false;
        await RefreshData(true);
    }

    public override async Task HandleAsync(List<EntityNotification> notifications, CancellationToken cancellationToken)
    {
        // The check matches the notification's object type against Folder without regard to case;
        // null notifications and null types do not match.
        if (notifications.Any(notification => notification?.DomainObjectType?.ToUpperInvariant() == nameof(Folder).ToUpperInvariant()))
        {
            // While drag changes are unsaved, the reload is skipped so the local arrangement is
            // not overwritten.
            if (!await HasPendingChanges())
            {
                await RefreshData();
            }
        }
    }

    /// <summary>
    /// Creates the navigation items for the folder types.
    /// </summary>
    /// <returns>The navigation item collection with the folder types.</returns>
    private NorrorelNavigationItemCollection CreateAllFoldersOverview(Func<NorrorelDomainType, Task> folderTypeSelected)
    {
        var settings = new ApplicationSettings(ClientContext);
        var folderList = new NorrorelNavigationItemList(NorrorelTranslateToken.Navigation_FolderTypes, NorrorelImage.Folder);
        folderList.HeaderVisible = false;

        foreach (var category in NorrorelDomainCategory.GetAllApplicationCategories())
        {
            // Types are listed per category in DisplaySequence order.
            foreach (var domainType in NorrorelDomainType.GetDomainTypesForDomainCategory(category).OrderBy(x => x.DisplaySequence))
            {
                // Types hidden from navigation are skipped, except DeclarationCategory and
                // DeclarationIngredient, which are always considered.
                if (!domainType.ShowInNavigation && domainType.Name != BestmixDomainType.DeclarationCategory.Name && domainType.Name != BestmixDomainType.DeclarationIngredient.Name)
                {
                    continue;
                }

                if (Permissions.HasNavigateFeature(domainType, false))
                {
                    // A type is added only if the user may navigate to it and the application
                    // settings make its folders available.
                    if (ApplicationSettingViewModelHelper.ShouldFolderTypeBeAvailable(settings, Permissions, domainType))
                    {
                        var item = new NorrorelNavigationItem(domainType.TranslateTokenPlural, domainType.Image,
                            async _ => { await folderTypeSelected.Invoke(domainType); }) { Tag = domainType };
                        folderList.NavItems.Add(item);
                    }
                }
            }
        }

        // The first available folder type is selected by default.
        return new NorrorelNavigationItemCollection(folderList) { DefaultSelectedIndex = 0 };
    }

    /// <summary>
    /// Copying is not offered in this overview.
    /// </summary>
    public override bool CanCopy => false;
}
