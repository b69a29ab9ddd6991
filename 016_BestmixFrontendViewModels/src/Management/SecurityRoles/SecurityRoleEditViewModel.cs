/*
 * Drives the edit screen for a security role. It loads the role into tabbed grids for users,
 * administrative function permissions, functional permissions, per-domain-type data permissions
 * and a permission overview, and keeps dependent checkboxes and navigation icons consistent as the
 * user edits. OnAfterEntityOpened builds the grid contexts, the data navigation items and one
 * DomainTypePermissionsViewModel per navigable domain type, then fetches the permission lists,
 * picks a starting tab and computes each domain type's icon. Administrative edits can disable the
 * functional or data tab and lock dependent functional rows, while functional edits spread to
 * child, parent and dependent rows. Button-bar commands act on whichever tab SelectedTabIndex
 * names, and a bulk data-permission change runs a server function and then reopens the role.
 */
using System.Collections;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Management.SecurityRoles;

/// <summary>
/// Besides the edit base, it implements IHasTabIndexValidation; GetFieldsOnTab at the end is the
/// tab-to-fields lookup, and TabErrors holds one flag per tab slot.
/// </summary>
public class SecurityRoleEditViewModel : EditViewModelBase<SecurityRole>, IHasTabIndexValidation
{
    /// <summary>
    /// Built once in the constructor from ClientContext. It is read when filtering functional
    /// permissions (approval roles, packaging) and when deciding whether a domain type is available
    /// at all.
    /// </summary>
    private readonly ApplicationSettings _appSettings;
    /// <summary>
    /// Null-forgiven until OnAfterEntityOpened assigns it. It must exist before
    /// CreateDomainTypeViewModelsByType runs, because every DomainTypePermissionsViewModel is given
    /// this same facade.
    /// </summary>
    private SecurityRoleFacade _entityFacade = null!;
    /// <summary>
    /// True only while SaveAndClose or TryCloseAsync is awaiting its base call. If
    /// OnAfterEntitySaved is raised during that window, it reads this flag and skips RefreshData.
    /// </summary>
    private bool _isClosing;

    /// <summary>
    /// The tab constants are the values that SelectRows, SelectColumns, CanSelectRows and the
    /// related members switch on; any other index makes those commands do nothing and report false.
    /// </summary>
    private const int TabIndexGeneral = 0;
    private const int TabIndexAdmin = 1;
    private const int TabIndexFunctional = 2;
    private const int TabIndexData = 3;
    private const int TabIndexOverview = 4;
    /// <summary>
    /// Sentinel for "no tab chosen yet". OnInitialized sets it, and OnAfterEntityOpened only picks
    /// a starting tab while the index still equals this value, so later reopens keep the tab the
    /// user is on.
    /// </summary>
    private const int NoTab = 10;
    /// <summary>
    /// Ten slots, indexes 0 to 9, which is enough for every tab constant from TabIndexGeneral (0)
    /// to TabIndexOverview (4).
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    private int _selectedTabIndex;

    /// <summary>
    /// Setting the index re-raises the four Can* notifications because each of them switches on the
    /// current tab. Entering the overview tab also rebuilds the overview.
    /// </summary>
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value) return;
            _selectedTabIndex = value;
            OnPropertyChanged(nameof(CanSelectRows));
            OnPropertyChanged(nameof(CanDeselectRows));
            OnPropertyChanged(nameof(CanSelectColumn));
            OnPropertyChanged(nameof(CanDeselectColumn));
            OnPropertyChanged(nameof(SelectedTabIndex));
            // The overview is rebuilt every time the tab is entered, so it is computed from
            // whatever state Entity has at that moment, not from a cached copy.
            if (_selectedTabIndex == TabIndexOverview)
            {
                RefreshPermissionOverview();
            }
        }
    }

    /// <summary>
    /// Builds a PermissionSet for the logged-in user from this role alone (an empty first list, and
    /// [Entity] as the only role) and passes it to PermissionSetViewModel. That view model is
    /// created in OnAfterEntityOpened, so this only has an effect after a role has been opened.
    /// </summary>
    private void RefreshPermissionOverview()
    {
        var permissionSet =
            PermissionSet.CreateWithoutSharedEntitiesAndSubscriptionInfo(NorrorelDomain.Bestmix,
                ClientContext.Session.LoggedInUserId, [], [Entity]);
        PermissionSetViewModel.Initialize(permissionSet);
    }

    private bool _tabFunctionalEnabled = true;

    /// <summary>
    /// False while the administrative FullFunctionPermission row is allowed. It is set by
    /// OnAfterEntityOpened, IsSelectChanged and AdministrativePermissionsCheckedChanged.
    /// </summary>
    public bool TabFunctionalEnabled
    {
        get => _tabFunctionalEnabled;
        private set
        {
            if (_tabFunctionalEnabled == value) return;
            _tabFunctionalEnabled = value;
            OnPropertyChanged(nameof(TabFunctionalEnabled));
        }
    }

    private bool _tabDataEnabled = true;

    /// <summary>
    /// False while the administrative FullDataPermission row is allowed. It also raises
    /// CanSetPermissionLevel, because the bulk data-permission dropdown depends on this tab being
    /// enabled.
    /// </summary>
    public bool TabDataEnabled
    {
        get => _tabDataEnabled;
        private set
        {
            if (_tabDataEnabled == value) return;
            _tabDataEnabled = value;
            OnPropertyChanged(nameof(CanSetPermissionLevel));
            OnPropertyChanged(nameof(TabDataEnabled));
        }
    }

    private IControlUserSetting? _generalDockUserSettings;

    /// <summary>
    /// The getter null-forgives the field; OnInitialized assigns it before any view binding reads
    /// it.
    /// </summary>
    public IControlUserSetting GeneralDockUserSettings
    {
        get => _generalDockUserSettings!;
        private set
        {
            if (Equals(_generalDockUserSettings, value)) return;
            _generalDockUserSettings = value;
            OnPropertyChanged(nameof(GeneralDockUserSettings));
        }
    }

    private NorrorelGridContext<ListUser>? _usersContext;

    /// <summary>
    /// Created in OnAfterEntityOpened. Its rows come from the Users property through a DynamicItems
    /// lambda, so replacing Users later still feeds this grid.
    /// </summary>
    public NorrorelGridContext<ListUser>? UsersContext
    {
        get => _usersContext;
        private set
        {
            if (Equals(_usersContext, value)) return;
            _usersContext = value;
            OnPropertyChanged(nameof(UsersContext));
        }
    }

    public NorrorelTranslateToken UsersToken => BestmixDomainType.User.TranslateTokenPlural;

    private IList<ListUser> _users = null!;

    /// <summary>
    /// Filled asynchronously after the grid contexts exist, through
    /// UserHelper.FetchReferencedUsers.
    /// </summary>
    public IList<ListUser> Users
    {
        get => _users;
        private set
        {
            if (Equals(_users, value)) return;
            _users = value;
            OnPropertyChanged(nameof(Users));
        }
    }

    private NorrorelGridContext<FunctionPermission>? _administrativeContext;

    /// <summary>
    /// Administrative grid. Its rows come from AdministrativePermissions, and checkbox edits go
    /// through IsSelectChanged.
    /// </summary>
    public NorrorelGridContext<FunctionPermission>? AdministrativeContext
    {
        get => _administrativeContext;
        private set
        {
            if (Equals(_administrativeContext, value)) return;
            _administrativeContext = value;
            OnPropertyChanged(nameof(AdministrativeContext));
        }
    }

    private IList<FunctionPermission>? _administrativePermissions;

    /// <summary>
    /// Holds the administrative-category, generic-mode entries taken from
    /// Entity.FunctionalPermissions. Many functional-grid checks also look here for a row's
    /// required permission.
    /// </summary>
    public IList<FunctionPermission>? AdministrativePermissions
    {
        get => _administrativePermissions;
        private set
        {
            if (Equals(_administrativePermissions, value)) return;
            _administrativePermissions = value;
            OnPropertyChanged(nameof(AdministrativePermissions));
        }
    }

    private NorrorelGridContext<FunctionPermission>? _functionalContext;

    /// <summary>
    /// Replacing the context changes which rows count as selected. That is why
    /// FunctionalRowsSelected and both row Can* properties are re-raised here.
    /// </summary>
    public NorrorelGridContext<FunctionPermission>? FunctionalContext
    {
        get => _functionalContext;
        private set
        {
            if (Equals(_functionalContext, value)) return;
            _functionalContext = value;
            OnPropertyChanged(nameof(FunctionalRowsSelected));
            OnPropertyChanged(nameof(CanSelectRows));
            OnPropertyChanged(nameof(CanDeselectRows));
            OnPropertyChanged(nameof(FunctionalContext));
        }
    }

    private IList<FunctionPermission>? _functionalPermissions;

    /// <summary>
    /// The filtered, non-administrative permission rows shown in the functional grid. All child,
    /// parent and dependent propagation searches only this list for target rows.
    /// </summary>
    public IList<FunctionPermission>? FunctionalPermissions
    {
        get => _functionalPermissions;
        private set
        {
            if (Equals(_functionalPermissions, value)) return;
            _functionalPermissions = value;
            OnPropertyChanged(nameof(FunctionalPermissions));
        }
    }

    private IControlUserSetting? _dataGridUserSettings;

    public IControlUserSetting? DataGridUserSettings
    {
        get => _dataGridUserSettings;
        private set
        {
            if (Equals(_dataGridUserSettings, value)) return;
            _dataGridUserSettings = value;
            OnPropertyChanged(nameof(DataGridUserSettings));
        }
    }

    private NorrorelNavigationItemCollection? _dataNavigationItems;

    /// <summary>
    /// The data-tab navigation tree. It is assigned after DataViewModelsByDomainType, so that a
    /// click on an item always finds its view model.
    /// </summary>
    public NorrorelNavigationItemCollection? DataNavigationItems
    {
        get => _dataNavigationItems;
        private set
        {
            if (Equals(_dataNavigationItems, value)) return;
            _dataNavigationItems = value;
            OnPropertyChanged(nameof(DataNavigationItems));
        }
    }

    private Dictionary<NorrorelDomainType, NorrorelNavigationItem>? _dataNavigationItemsByDomainType;

    /// <summary>
    /// Domain type to navigation item lookup. Its key set decides which
    /// DomainTypePermissionsViewModels get created and which icons UpdatePermissionImages refreshes
    /// when the role opens.
    /// </summary>
    public Dictionary<NorrorelDomainType, NorrorelNavigationItem>? DataNavigationItemsByDomainType
    {
        get => _dataNavigationItemsByDomainType;
        private set
        {
            if (Equals(_dataNavigationItemsByDomainType, value)) return;
            _dataNavigationItemsByDomainType = value;
            OnPropertyChanged(nameof(DataNavigationItemsByDomainType));
        }
    }

    private Dictionary<NorrorelDomainType, DomainTypePermissionsViewModel>? _dataViewModelsByDomainType;

    /// <summary>
    /// Rebuilt on every open, so the instances change. Code that keeps the current selection must
    /// look it up again by domain type, as OnAfterEntityRefreshed and
    /// SetPermissionLevelForAllDomainTypes do.
    /// </summary>
    public Dictionary<NorrorelDomainType, DomainTypePermissionsViewModel>? DataViewModelsByDomainType
    {
        get => _dataViewModelsByDomainType;
        private set
        {
            if (Equals(_dataViewModelsByDomainType, value)) return;
            _dataViewModelsByDomainType = value;
            OnPropertyChanged(nameof(DataViewModelsByDomainType));
        }
    }

    private DomainTypePermissionsViewModel? _selectedDataViewModel;

    /// <summary>
    /// The data-tab row and column commands delegate to this view model. Changing it re-raises
    /// every data-related Can* and selection flag so the buttons update.
    /// </summary>
    public DomainTypePermissionsViewModel? SelectedDataViewModel
    {
        get => _selectedDataViewModel;
        set
        {
            if (Equals(_selectedDataViewModel, value)) return;
            _selectedDataViewModel = value;
            OnPropertyChanged(nameof(DataPermissionRowsSelected));
            OnPropertyChanged(nameof(CanSelectRows));
            OnPropertyChanged(nameof(CanDeselectRows));
            OnPropertyChanged(nameof(DataPermissionColumnSelected));
            OnPropertyChanged(nameof(CanSelectColumn));
            OnPropertyChanged(nameof(CanDeselectColumn));
            OnPropertyChanged(nameof(SelectedDataViewModel));
        }
    }

    private PermissionSetViewModel? _permissionSetViewModel;

    public PermissionSetViewModel? PermissionSetViewModel
    {
        get => _permissionSetViewModel;
        set
        {
            if (Equals(_permissionSetViewModel, value)) return;
            _permissionSetViewModel = value;
            OnPropertyChanged(nameof(PermissionSetViewModel));
        }
    }

    #region Access

    /// <summary>
    /// The checks run in a fixed order. A null Entity shows the loading token, a new entity shows
    /// the create token, base update access shows the update token, read access shows the read
    /// token, and otherwise the token is empty. The update check uses base.HasAccessUpdate and not
    /// the override below, so a role with Id -1 can still show the update title.
    /// </summary>
    public override NorrorelTranslateToken DisplayTokenWithEntityState
    {
        get
        {
            if (Entity == null)
                return NorrorelTranslateToken.BusyLoading;
            if (IsNewlyCreatedEntity)
                return DisplayTokenWithEntityStateForCreate;
            if (base.HasAccessUpdate)
                return DisplayTokenWithEntityStateForUpdate;
            return HasAccessRead ? DisplayTokenWithEntityStateForRead : NorrorelTranslateToken.Empty;
        }
    }

    /// <summary>
    /// The ?? operator binds before ?:, so a null Entity counts as not new. New roles need create
    /// access; all others use base.HasAccessUpdate, which ignores the Id check in the override
    /// below.
    /// </summary>
    public override bool HasAccessSave => Entity?.IsNew ?? false ? HasAccessCreate : base.HasAccessUpdate;

    /// <summary>
    /// Entity?.Id &gt; -1 is a lifted comparison, so a null Entity gives false. Code changes,
    /// updates and deletes are therefore refused for roles whose Id is -1 or lower, and while no
    /// entity is loaded.
    /// </summary>
    public override bool AllowChangeCode => base.AllowChangeCode && Entity?.Id > -1;

    public override bool HasAccessUpdate => base.HasAccessUpdate && Entity?.Id > -1;

    public override bool HasAccessDelete => base.HasAccessDelete && Entity?.Id > -1;

    #endregion Access

    #region Functions

    /// <summary>
    /// ApplicationSettings is created from ClientContext at construction, before any entity is
    /// opened.
    /// </summary>
    public SecurityRoleEditViewModel()
    {
        _appSettings = new ApplicationSettings(ClientContext);
    }

    /// <summary>
    /// After the base initialization it loads the general dock and data grid user settings. It then
    /// sets SelectedTabIndex to NoTab, so the first OnAfterEntityOpened picks a starting tab.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        GeneralDockUserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.SecurityRole_Edit_GeneralDock);
        DataGridUserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.SecurityRole_Edit_DataGrid);

        SelectedTabIndex = NoTab;
    }

    /// <summary>
    /// Runs on every open and is also called again by SetPermissionLevelForAllDomainTypes. It
    /// rebuilds the facade, every grid context, the navigation items, the data view models and the
    /// overview view model from the current Entity.
    /// </summary>
    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();

        #region SetupHeaderForm readonly state

        // HasAccessUpdate here is the override, which also requires Id > -1. Without it, every
        // header field becomes read-only except Description and ExtendedDescription.
        if (!HasAccessUpdate)
            HeaderFormContext.FormFields.ForEach(x =>
            {
                if (x.TranslateToken.Name != NorrorelTranslateToken.Field_Description.Name &&
                    x.TranslateToken.Name != NorrorelTranslateToken.Field_ExtendedDescription.Name)
                    x.IsReadOnly = true;
            });

        #endregion

        // create new facade
        _entityFacade = new SecurityRoleFacade(Entity!);

        // Only the synchronous construction of contexts and view models runs under the busy
        // indicator. The user fetch after it runs outside.
        using (new BusyIndicator(this))
        {
            UsersContext = CreateUsersContext();

            AdministrativeContext = CreateAdministrativeContext();
            FunctionalContext = CreateFunctionalContext();

            // The navigation tuple is unpacked in a set order. The dictionary is assigned first
            // because CreateDomainTypeViewModelsByType reads its keys, and the collection is
            // assigned last so the view sees items only once their view models exist.
            var navigationItems = CreateDataNavigationItems();
            DataNavigationItemsByDomainType = navigationItems.Item2;
            DataViewModelsByDomainType = CreateDomainTypeViewModelsByType();
            DataNavigationItems = navigationItems.Item1;
            PermissionSetViewModel = new PermissionSetViewModel();
        }

        // Users are fetched after the users grid exists; the grid picks them up through its
        // DynamicItems lambda.
        Users = await UserHelper.FetchReferencedUsers(this, Entity, IsNewlyCreatedEntity);

        // Both permission lists must be filled before SelectTabIndex and
        // UpdateAllRequiredPermissions, because both read them.
        AdministrativePermissions = FetchAdministrativePermissions();
        FunctionalPermissions = FetchFunctionalPermissions();

        // A tab is chosen only on the first open; later opens keep SelectedTabIndex as it is.
        if (SelectedTabIndex == NoTab)
            await SelectTabIndex();

        // Computes the postfix icon and overlay for every domain type that has a navigation item.
        foreach (var domainType in DataNavigationItemsByDomainType.Keys)
        {
            // Update navigation item images for all domain types
            UpdatePermissionImages(domainType);
        }

        // Locks or unlocks the dependents of every loaded permission, so read-only states match
        // the stored Allowed values before the user edits anything.
        UpdateAllRequiredPermissions();

        // Each full-permission administrative row disables the tab it covers.
        TabFunctionalEnabled = !AdministrativePermissions.Any(x =>
            x.PermissionName == NorrorelFunctionPermission.FullFunctionPermission.Name && x.Allowed);
        TabDataEnabled = !AdministrativePermissions.Any(x =>
            x.PermissionName == NorrorelFunctionPermission.FullDataPermission.Name && x.Allowed);

        // The validator is created last, after all state it might read is in place.
        Validator = new SecurityRoleValidator(this);
    }

    /// <summary>
    /// New roles open on the general tab. Otherwise, if both full permissions are allowed, it opens
    /// the admin tab. With only full data it opens the functional tab, and with only full function
    /// it opens the data tab. With neither it opens the data tab, so the start tab is never the one
    /// disabled by the flags in OnAfterEntityOpened.
    /// </summary>
    private Task SelectTabIndex()
    {
        if (IsNewlyCreatedEntity)
            // First tab
            SelectedTabIndex = TabIndexGeneral;
        else
        {
            if (AdministrativePermissions.Any(x =>
                    x.PermissionName == NorrorelFunctionPermission.FullFunctionPermission.Name && x.Allowed) &&
                AdministrativePermissions.Any(x =>
                    x.PermissionName == NorrorelFunctionPermission.FullDataPermission.Name && x.Allowed))
            {
                SelectedTabIndex = TabIndexAdmin;
            }
            else if (AdministrativePermissions.Any(x =>
                         x.PermissionName == NorrorelFunctionPermission.FullDataPermission.Name && x.Allowed))
            {
                SelectedTabIndex = TabIndexFunctional;
            }
            else if (AdministrativePermissions.Any(x =>
                         x.PermissionName == NorrorelFunctionPermission.FullFunctionPermission.Name && x.Allowed))
            {
                SelectedTabIndex = TabIndexData;
            }
            else
            {
                SelectedTabIndex = TabIndexData;
            }
        }

        // All the work is synchronous; the Task return only fits the awaiting caller.
        return Task.CompletedTask;
    }

    /// <summary>
    /// The refresh rebuilds DataViewModelsByDomainType, so the selection is looked up again by
    /// domain type. This relies on the new dictionary still containing that type.
    /// </summary>
    public override async Task OnAfterEntityRefreshed()
    {
        await base.OnAfterEntityRefreshed();

        if (SelectedDataViewModel != null)
        {
            SelectedDataViewModel = DataViewModelsByDomainType![SelectedDataViewModel.DomainType];
        }
    }

    /// <summary>
    /// The flag is raised around the base call so that an OnAfterEntitySaved raised during it skips
    /// the data refresh. It is reset afterwards.
    /// </summary>
    public override async Task SaveAndClose()
    {
        _isClosing = true;
        await base.SaveAndClose();
        _isClosing = false;
    }

    public override async Task TryCloseAsync(bool? dialogResult = null)
    {
        // Same flag handling as SaveAndClose.
        _isClosing = true;
        await base.TryCloseAsync(dialogResult, false);
        _isClosing = false;
    }

    /// <summary>
    /// Shows a hideable notice naming the role's display value before the base save handling.
    /// Unless the screen is closing, it then reloads through RefreshData(false).
    /// </summary>
    public override async Task OnAfterEntitySaved()
    {
        DialogProvider.ShowHideableDialog(this, BestmixDomainType.SecurityRole.TranslateToken,
            BestmixToken.MsgBox_SecurityRoleChangesAppliedAfterRefresh.WithParams(Entity!.DisplayValue),
            BestmixToken.UiLabel_Security_SecurityRole);
        await base.OnAfterEntitySaved();

        if (!_isClosing)
        {
            await RefreshData(false);
        }
    }

    #endregion functions

    #region CustomMenus

    /// <summary>
    /// Adds four row and column buttons to the group with priority 50. Each is enabled by its Can*
    /// property and shown only with update access. It then adds a dropdown to group 100 with one
    /// entry per NorrorelSecurityRolePermissionOption.
    /// </summary>
    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

        var selectAllDeselectAllGroup = buttonGroupsCollection.GetOrCreateGroupWithPriority(50);
        selectAllDeselectAllGroup.Add(
            new NorrorelMenuButton(BestmixToken.Button_SelectRow,
                BestmixImage.SelectRow, CommandBuilder.Create(SelectRows,
                    () => CanSelectRows), hasAccess: () => HasAccessUpdate, priority: 240));
        selectAllDeselectAllGroup.Add(
            new NorrorelMenuButton(BestmixToken.Button_DeselectRow,
                BestmixImage.DeselectRow, CommandBuilder.Create(DeSelectRows,
                    () => CanDeselectRows), hasAccess: () => HasAccessUpdate, priority: 250));
        selectAllDeselectAllGroup.Add(
            new NorrorelMenuButton(BestmixToken.Button_SelectColumn,
                BestmixImage.SelectColumn, CommandBuilder.Create(SelectColumns,
                    () => CanSelectColumn), hasAccess: () => HasAccessUpdate, priority: 260));
        selectAllDeselectAllGroup.Add(
            new NorrorelMenuButton(BestmixToken.Button_DeselectColumn,
                BestmixImage.DeselectColumn, CommandBuilder.Create(DeselectColumns,
                    () => CanDeselectColumn), hasAccess: () => HasAccessUpdate, priority: 270));

        // The dropdown parent has no action of its own; its command only carries
        // CanSetPermissionLevel, so the whole dropdown turns on and off with it.
        var buttonSelectDeselectForAll = CommandBuilder.Create(null, _ => CanSetPermissionLevel);
        var selectDeselectForAllButton = new NorrorelMenuButton(
            BestmixToken.Button_SecurityRoleSetPermissionsForAll,
            BestmixImage.DataAuthorization, buttonSelectDeselectForAll, hasAccess: () => HasAccessUpdate, priority: 275)
        {
            Type = NorrorelMenuButton.ButtonType.Dropdown
        };
        // Each option is mapped to its confirmation message. The switch throws
        // ArgumentOutOfRangeException for any option besides the four named, so a new option must
        // also be added here or building the button bar fails.
        foreach (var option in NorrorelSecurityRolePermissionOption.GetAll())
        {
            NorrorelTranslateToken messageToken = option.Name switch
            {
                nameof(NorrorelSecurityRolePermissionOption.NoRights) => BestmixToken.MsgBox_SecurityRoleSetNoRights,
                nameof(NorrorelSecurityRolePermissionOption.MinimalRights) => BestmixToken
                    .MsgBox_SecurityRoleSetMinimalRights,
                nameof(NorrorelSecurityRolePermissionOption.ReadRights) => BestmixToken.MsgBox_SecurityRoleSetReadRights,
                nameof(NorrorelSecurityRolePermissionOption.FullRights) => BestmixToken.MsgBox_SecurityRoleSetFullRights,
                _ => throw new ArgumentOutOfRangeException()
            };

            // The lambda captures option and messageToken. Both are declared inside the loop body,
            // so each menu entry keeps its own pair.
            var buttonMenu =
                CommandBuilder.CreateAsync(async _ => await SetPermissionLevelForAllDomainTypes(option, messageToken),
                    _ => CanSetPermissionLevel);
            selectDeselectForAllButton.Add(new NorrorelMenuButton(option.TranslateToken, option.Image, buttonMenu,
                hasAccess: () => HasAccessUpdate));
        }

        buttonGroupsCollection.AddToSpecificGroup(100, selectDeselectForAllButton);
    }

    /// <summary>
    /// Adds a Memo text field, 600 wide and 300 pixels high, to the header form.
    /// </summary>
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<SecurityRole> formContext)
    {
        formContext.AddFieldText(BestmixToken.Field_Memo, x => x.Memo, displayWidth: DisplayWidth._600X)
            .WithDisplayHeightInPixels(300);
    }

    #endregion Customs Menus

    #region Set data permissions for all domain types

    /// <summary>
    /// The bulk data-permission action needs update access and an enabled data tab, so it is off
    /// while the full data permission is allowed.
    /// </summary>
    public bool CanSetPermissionLevel => HasAccessUpdate && TabDataEnabled;

    /// <summary>
    /// Asks for confirmation first, then runs the server function with the option as an enum
    /// argument. It then reopens the role to reload every grid, restores the data-tab selection by
    /// domain type and rebuilds the overview.
    /// </summary>
    private async Task SetPermissionLevelForAllDomainTypes(NorrorelSecurityRolePermissionOption option,
        NorrorelTranslateToken messageToken)
    {
        var result = DialogProvider.ShowMessageBox(this, messageToken, BestmixDomainType.SecurityRole.TranslateToken,
            image: MsgBoxImage.Warning);
        // The dialog returns a nullable bool, so only an explicit true continues; false or null
        // cancels.
        if (result == true)
        {
            var setPermissionArgs = new FunctionArgument().WithEnum(option);
            await ExecuteFunction(ApiFunction.SetPermissionLevelForAllDomainTypes, Entity!, setPermissionArgs);

            // The selected domain type is reset by opening a the security role, store it
            var selectedDomainType = SelectedDataViewModel?.DomainType;

            // OnAfterEntityOpened rebuilds DataViewModelsByDomainType, which is why the domain
            // type was saved just before.
            await OnAfterEntityOpened();

            // Restore the selected domain type, after is has been reset by opening a the security role
            if (selectedDomainType != null)
            {
                SelectedDataViewModel = DataViewModelsByDomainType![selectedDomainType];
            }
            RefreshPermissionOverview();
        }
    }

    #endregion functions

    #region Select, deselect rows, deselect columns

    /// <summary>
    /// On the functional tab it allows the selected functional rows. On the data tab it delegates
    /// to the selected domain type's view model and then refreshes that type's icon. Any other tab
    /// does nothing.
    /// </summary>
    public void SelectRows()
    {
        switch (SelectedTabIndex)
        {
            case TabIndexFunctional:
                SetSelectFunctionalRows(true);
                break;
            case TabIndexData:
                SelectDataPermissionRows();
                if (SelectedDataViewModel != null)
                {
                    UpdatePermissionImages(SelectedDataViewModel.DomainType);
                }

                break;
        }
    }

    /// <summary>
    /// Mirror of SelectRows that clears the selected rows instead.
    /// </summary>
    public void DeSelectRows()
    {
        switch (SelectedTabIndex)
        {
            case TabIndexFunctional:
                SetSelectFunctionalRows(false);
                break;
            case TabIndexData:
                DeselectDataPermissionRows();
                if (SelectedDataViewModel != null)
                {
                    UpdatePermissionImages(SelectedDataViewModel.DomainType);
                }

                break;
        }
    }

    /// <summary>
    /// CanSelectRows and CanDeselectRows give the same result: both only need at least one selected
    /// row in the grid of the active tab.
    /// </summary>
    public bool CanSelectRows => SelectedTabIndex switch
    {
        TabIndexFunctional => FunctionalRowsSelected,
        TabIndexData => DataPermissionRowsSelected,
        _ => false
    };

    public bool CanDeselectRows => SelectedTabIndex switch
    {
        TabIndexFunctional => FunctionalRowsSelected,
        TabIndexData => DataPermissionRowsSelected,
        _ => false
    };

    /// <summary>
    /// Column selection exists only on the data tab; on every other tab the call does nothing.
    /// </summary>
    public void SelectColumns()
    {
        switch (SelectedTabIndex)
        {
            case TabIndexData:
                SelectDataPermissionColumn();
                if (SelectedDataViewModel != null)
                {
                    UpdatePermissionImages(SelectedDataViewModel.DomainType);
                }

                break;
        }
    }

    public void DeselectColumns()
    {
        switch (SelectedTabIndex)
        {
            case TabIndexData:
                DeselectDataPermissionColumn();
                if (SelectedDataViewModel != null)
                {
                    UpdatePermissionImages(SelectedDataViewModel.DomainType);
                }

                break;
        }
    }

    /// <summary>
    /// Column commands are enabled only on the data tab, and only while the selected domain type
    /// view model reports a selected column.
    /// </summary>
    public bool CanSelectColumn => SelectedTabIndex switch
    {
        TabIndexData => DataPermissionColumnSelected,
        _ => false
    };

    public bool CanDeselectColumn => SelectedTabIndex switch
    {
        TabIndexData => DataPermissionColumnSelected,
        _ => false
    };

    #endregion Select, deselect rows, deselect columns

    #region Users tab

    /// <summary>
    /// A single Name column. A double-click opens that user through EditEntity, and rows are read
    /// from Users each time the grid asks, not captured once.
    /// </summary>
    private NorrorelGridContext<ListUser> CreateUsersContext()
    {
        var usersContext = new NorrorelGridContext<ListUser>();

        usersContext.AddFieldLabel(NorrorelTranslateToken.Field_Name, x => x.Name)
            .WithWidthInPixels(250);
        usersContext.RowDoubleClicked = async entity => await EditEntity(entity);

        usersContext.DynamicItems = () => Users;
        usersContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
            UserSettingKey.SecurityRole_Edit_UsersGrid);

        return usersContext;
    }

    #endregion Users tab

    #region Administrative tab

    /// <summary>
    /// Keeps only generic-mode entries in the administrative category. FetchFunctionalPermissions
    /// takes the non-administrative ones, so between them each generic entry goes to at most one
    /// list.
    /// </summary>
    private List<FunctionPermission> FetchAdministrativePermissions()
    {
        return Entity!.FunctionalPermissions
            .Where(x => x.Enum.PermissionCategory == FunctionPermissionCategory.Administrative &&
                        x.Enum.Mode == ApiFunctionPermissionMode.Generic).ToList();
    }

    /// <summary>
    /// The Allowed checkbox and its header checkbox are editable only with update access. A cell
    /// edit runs IsSelectChanged, and the header checkbox runs
    /// AdministrativePermissionsCheckedChanged.
    /// </summary>
    private NorrorelGridContext<FunctionPermission> CreateAdministrativeContext()
    {
        var administrativeContext = new NorrorelGridContext<FunctionPermission>();

        administrativeContext
            .AddFieldCheckBox(NorrorelTranslateToken.Select, x => x.Allowed, HasAccessUpdate, IsSelectChanged)
            .WithWidthInPixels(100)
            .WithShowHeaderCheckBox(HasAccessUpdate)
            .WithHeaderCheckboxChanged(AdministrativePermissionsCheckedChanged);

        administrativeContext.AddFieldLabel(NorrorelTranslateToken.General, x => x.FunctionOnly)
            .WithWidthInStars();

        administrativeContext.DynamicItems = () => AdministrativePermissions;
        administrativeContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
            UserSettingKey.SecurityRole_Edit_AdministrativeGrid);

        return administrativeContext;
    }

    private IList? _visibleAdministrativePermissions;

    /// <summary>
    /// Set from outside through the public setter. The header checkbox handler acts only on the
    /// rows in this list, not on all of AdministrativePermissions.
    /// </summary>
    public IList? VisibleAdministrativePermissions
    {
        get => _visibleAdministrativePermissions;
        set
        {
            if (Equals(_visibleAdministrativePermissions, value)) return;
            _visibleAdministrativePermissions = value;
            OnPropertyChanged(nameof(VisibleAdministrativePermissions));
        }
    }

    /// <summary>
    /// Applies the header checkbox to each visible row and repeats the side effects of
    /// IsSelectChanged per row: the two full permissions toggle their tabs, and ShowPrices locks or
    /// unlocks its functional dependents. A null list does nothing.
    /// </summary>
    private void AdministrativePermissionsCheckedChanged(bool selected)
    {
        VisibleAdministrativePermissions
            ?.ConvertTo<IList<FunctionPermission>, List<FunctionPermission>, FunctionPermission>()
            ?.ForEach(r =>
            {
                r.Allowed = selected;
                if (r.PermissionName == NorrorelFunctionPermission.FullFunctionPermission.Name)
                    TabFunctionalEnabled = !selected;
                if (r.PermissionName == NorrorelFunctionPermission.FullDataPermission.Name)
                    TabDataEnabled = !selected;
                if (r.PermissionName == NorrorelFunctionPermission.ShowPrices.Name)
                    SetFunctionalPermissionForShowPrices(selected);
            });
    }

    /// <summary>
    /// Reads the new value from the cell, not from the row. Allowing FullFunctionPermission or
    /// FullDataPermission disables the matching tab, and clearing it enables the tab again. A
    /// ShowPrices change is passed on to its functional dependents.
    /// </summary>
    private async Task IsSelectChanged(RowCellValue arg)
    {
        var currentRow = (FunctionPermission)arg.CurrentRow!;
        var allowed = (bool)arg.CellValue!;

        if (currentRow.PermissionName == NorrorelFunctionPermission.FullFunctionPermission.Name)
        {
            TabFunctionalEnabled = !allowed;
        }

        if (currentRow.PermissionName == NorrorelFunctionPermission.FullDataPermission.Name)
        {
            TabDataEnabled = !allowed;
        }

        if (currentRow.PermissionName == NorrorelFunctionPermission.ShowPrices.Name)
        {
            SetFunctionalPermissionForShowPrices(allowed);
        }

        await Task.FromResult(true);
    }

    #endregion Administrative tab

    #region Functional tab

    /// <summary>
    /// False when there is no functional context or nothing is selected in it.
    /// </summary>
    public bool FunctionalRowsSelected => FunctionalContext?.SelectedItems.Any() ?? false;

    /// <summary>
    /// For each selected row it first finds the row's required permission, searching the functional
    /// list and then the administrative one. If that permission is found and not allowed, the row
    /// is left unchanged. Otherwise it sets Allowed and spreads the change to children, parents and
    /// dependents. A required permission found in neither list does not block the row.
    /// </summary>
    public void SetSelectFunctionalRows(bool select)
    {
        if (!FunctionalContext.SelectedItems.IsNullOrEmpty())
        {
            FunctionalContext.SelectedItems.ForEach(p =>
            {
                var requiredPermissionEnum = NorrorelFunctionPermission.GetRequiredFunctionPermission(p.Enum);
                if (requiredPermissionEnum != null)
                {
                    var requiredPermission =
                        FunctionalPermissions.FirstOrDefault(a =>
                            requiredPermissionEnum.Name == a.Enum.Name) ??
                        AdministrativePermissions!.FirstOrDefault(c =>
                            requiredPermissionEnum.Name == c.Enum.Name);
                    if (requiredPermission != null && requiredPermission.Allowed == false)
                        return;
                }

                p.Allowed = select;
                UpdateChildAndParentPermissions(p);
                UpdateRequiredPermissions(p);
            });
        }
    }

    /// <summary>
    /// Targets the functional rows that depend on ShowPrices plus every ProjectOptimize row.
    /// Clearing ShowPrices unchecks and locks them; setting it only unlocks them and keeps their
    /// Allowed value. Each target then passes the change on to its own dependents.
    /// </summary>
    private void SetFunctionalPermissionForShowPrices(bool select)
    {
        var dependentPermissions = NorrorelFunctionPermission.GetDependentPermissions(NorrorelFunctionPermission.ShowPrices);
        FunctionalPermissions.Where(p =>
                dependentPermissions.Contains(p.Enum) ||
                p.Enum.ApiFunction == ApiFunction.ProjectOptimize)
            .ForEach(x =>
            {
                if (!select)
                    x.Allowed = false;
                x.ReadOnly = !select;
                UpdateRequiredPermissions(x);
            });
    }

    /// <summary>
    /// A row is kept when it is non-administrative and generic, its domain type is absent or
    /// navigable, and the application settings allow it. The two hidden tab permissions are shown
    /// only with the ShowHidden feature. Rows whose names are collected below are then removed.
    /// </summary>
    private List<FunctionPermission> FetchFunctionalPermissions()
    {
        var functionalPermissions = Entity!.FunctionalPermissions.Where(x =>
            x.Enum.PermissionCategory != FunctionPermissionCategory.Administrative &&
            x.Enum.Mode == ApiFunctionPermissionMode.Generic
            && (x.Enum.DomainType is null || Permissions.HasNavigateFeature(x.Enum.DomainType))
            && ApplicationSettingViewModelHelper.ShouldDomainTypeBeAvailable(_appSettings, Permissions,
                x.Enum.DomainType!)
            && (Permissions.HasFeature(BestmixFeature.ShowHidden)
                || (x.Enum.Name != BestmixFunctionPermission.AllergenSelectionTableEdit_Tab_Hierarchy.Name
                    && x.Enum.Name != BestmixFunctionPermission.ForecastListEdit_Tab_RationForecast.Name)));

        // Names are matched against x.Enum.Name in the final filter; a name added by two
        // conditions is stored once.
        var permissionsToRemove = new HashSet<string>();
        // Approval-role permissions are hidden unless approval roles are enabled in the settings.
        if (!_appSettings.UseApprovalRoles)
        {
            permissionsToRemove.AddRange([
                BestmixFunctionPermission.ProductFunction_Reject.Name,
                BestmixFunctionPermission.ProductFunction_RejectOverview.Name,
                BestmixFunctionPermission.ProductFunction_Approve.Name,
                BestmixFunctionPermission.ProductFunction_ApproveOverview.Name,
                BestmixFunctionPermission.ProductEdit_Tab_ApprovalStatus.Name
            ]);
        }

        // Ration-related settings and functions are hidden without the Feed feature.
        if (!Permissions.HasFeature(BestmixFeature.Feed))
        {
            permissionsToRemove.AddRange([
                BestmixFunctionPermission.UserSetting_Ration_ViewParametersCompositionAnalysis.Name,
                BestmixFunctionPermission.UserSetting_Ration_DefaultConstraintTypeWhenAddingMaterialsInTheComposition
                    .Name,
                BestmixFunctionPermission.UserSetting_Ration_Equations.Name,
                BestmixFunctionPermission.UserSetting_RationProject_Equations.Name,
                BestmixFunctionPermission.ForecastListEdit_Tab_RationForecast.Name,
                BestmixFunctionPermission.RecipeFunction_CopyToRation.Name
            ]);
        }

        // Cost-constraint tabs and optimize functions are hidden without the
        // CostConstraintOptimization feature.
        if (!Permissions.HasFeature(BestmixFeature.CostConstraintOptimization))
        {
            permissionsToRemove.AddRange([
                BestmixFunctionPermission.RecipeEdit_Tab_CostConstraints.Name,
                BestmixFunctionPermission.RecipeFunction_BpCostConstraints.Name,
                BestmixFunctionPermission.RecipeFunction_BpMaterialCostConstraints.Name,
                BestmixFunctionPermission.RecipeFunction_BpNutrientCostConstraints.Name,
                BestmixFunctionPermission.RecipeFunction_OptimizeWithCostConstraint.Name,
                BestmixFunctionPermission.RecipeMultiblendFunction_OptimizeWithCostConstraints.Name
            ]);
        }

        // Packaging tabs are hidden unless packaging is enabled in the settings.
        if (!_appSettings.EnablePackaging)
        {
            permissionsToRemove.AddRange([
                BestmixFunctionPermission.RecipeEdit_Tab_PackagingSets.Name,
                BestmixFunctionPermission.ProductEdit_Tab_Packaging.Name
            ]);
        }

        return functionalPermissions
            .Where(x => !permissionsToRemove.Contains(x.Enum.Name))
            .ToList();
    }

    /// <summary>
    /// The Allowed checkbox needs update access and is also read-only per row whenever that row's
    /// ReadOnly is set, which the dependency updates control. Edits run FunctionalPermissionEdited,
    /// and the header checkbox runs FunctionalPermissionColumnSelect.
    /// </summary>
    private NorrorelGridContext<FunctionPermission> CreateFunctionalContext()
    {
        var functionalContext = new NorrorelGridContext<FunctionPermission>();

        functionalContext
            .AddFieldCheckBox(NorrorelTranslateToken.Select, x => x.Allowed, HasAccessUpdate, FunctionalPermissionEdited)
            .WithWidthInPixels(100)
            .WithShowHeaderCheckBox(HasAccessUpdate)
            .WithHeaderCheckboxChanged(FunctionalPermissionColumnSelect)
            .WithDynamicIsReadonly<FunctionPermission>(x => x.ReadOnly);

        functionalContext.AddFieldLabel(BestmixToken.Field_Item, x => x.Enum.DomainType.TranslateToken.TokenTranslatedValue)
            .WithWidthInPixels(250);
        functionalContext.AddFieldLabel(BestmixToken.UiLabel_Security_Type, x => x.Type);
        functionalContext.AddFieldLabel(BestmixToken.UiLabel_Security_Function, x => x.Function)
            .WithWidthInStars();

        functionalContext.DynamicItems = () => FunctionalPermissions;
        functionalContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
            UserSettingKey.SecurityRole_Edit_FunctionalGrid);

        // The auto-filter row lets the user narrow the grid; the header checkbox handler works on
        // VisibleFunctionPermissions.
        functionalContext.ShowAutoFilterRow = true;

        // The context menu repeats the row select and deselect buttons. Its enablement checks only
        // the functional selection, not SelectedTabIndex.
        var customMenu = new NorrorelMenuItemCollection();
        customMenu.Add(new NorrorelMenuButton(BestmixToken.Button_SelectRow,
            BestmixImage.SelectRow, CommandBuilder.Create(() =>
            {
                SetSelectFunctionalRows(true);
            }, () => FunctionalRowsSelected), hasAccess: () => HasAccessUpdate));
        customMenu.Add(new NorrorelMenuButton(BestmixToken.Button_DeselectRow,
            BestmixImage.DeselectRow, CommandBuilder.Create(() =>
            {
                SetSelectFunctionalRows(false);
            }, () => FunctionalRowsSelected), hasAccess: () => HasAccessUpdate));
        functionalContext.ContextMenuItems = customMenu;

        return functionalContext;
    }

    private IList? _visibleFunctionPermissions;

    /// <summary>
    /// Set from outside; FunctionalPermissionColumnSelect changes only the rows held here.
    /// </summary>
    public IList? VisibleFunctionPermissions
    {
        get => _visibleFunctionPermissions;
        set
        {
            if (Equals(_visibleFunctionPermissions, value)) return;
            _visibleFunctionPermissions = value;
            OnPropertyChanged(nameof(VisibleFunctionPermissions));
        }
    }

    /// <summary>
    /// ProjectOptimize rows are skipped while ShowPrices is present and not allowed. Other rows are
    /// skipped while their required permission is found and not allowed. Rows are ordered so those
    /// with dependents come first: if a row's required permission is such a row, it has already
    /// been set when the row is checked, and a header "select" does not wrongly skip it.
    /// </summary>
    private void FunctionalPermissionColumnSelect(bool selected)
    {
        VisibleFunctionPermissions
            ?.ConvertTo<IList<FunctionPermission>, List<FunctionPermission>, FunctionPermission>()
            ?.OrderByDescending(x =>
                NorrorelFunctionPermission.GetDependentPermissions(x.Enum).Any()) // sort the list so parents are updated first
            .ForEach(row =>
            {
                if (row.Enum.ApiFunction == ApiFunction.ProjectOptimize)
                {
                    var showPricesPermission =
                        AdministrativePermissions!.FirstOrDefault(
                            f => f.Enum == NorrorelFunctionPermission.ShowPrices);
                    // The property pattern fails for a null result, so ProjectOptimize rows are
                    // still updated when ShowPrices is not in the administrative list.
                    if (showPricesPermission is { Allowed: false })
                        return; // only update the checkbox if ShowPrices is allowed, otherwise keep it unchecked
                }
                else
                {
                    var requiredPermissionEnum = NorrorelFunctionPermission.GetRequiredFunctionPermission(row.Enum);
                    if (requiredPermissionEnum != null)
                    {
                        var requiredPermission =
                            FunctionalPermissions!.FirstOrDefault(f =>
                                f.Enum.Name == requiredPermissionEnum.Name) ??
                            AdministrativePermissions!.FirstOrDefault(f =>
                                f.Enum.Name == requiredPermissionEnum.Name);
                        if (requiredPermission != null && requiredPermission.Allowed == false)
                            return; // only update the checkbox if the required permission is allowed, otherwise keep it unchecked
                    }
                }

                row.Allowed = selected;
                UpdateChildAndParentPermissions(row);
                UpdateRequiredPermissions(row);
            });
    }

    /// <summary>
    /// It does not set Allowed itself; the propagation uses whatever Allowed the row holds when the
    /// callback runs.
    /// </summary>
    private async Task FunctionalPermissionEdited(RowCellValue arg)
    {
        await Task.CompletedTask;

        var permissionRow = (FunctionPermission)arg.CurrentRow!;
        UpdateChildAndParentPermissions(permissionRow);
        UpdateRequiredPermissions(permissionRow);
    }

    /// <summary>
    /// Children are updated first. The parent chain is walked only when the row names a parent.
    /// </summary>
    private void UpdateChildAndParentPermissions(FunctionPermission permissionRow)
    {
        UpdateChildPermissions(permissionRow);

        if (permissionRow.Enum.ParentFunctionPermissionName != null)
        {
            UpdateParentPermission(permissionRow);
        }
    }

    /// <summary>
    /// Functional rows are processed first and administrative rows second. A dependent of a
    /// disallowed administrative permission therefore ends up unchecked and read-only, even if the
    /// functional pass had unlocked it.
    /// </summary>
    private void UpdateAllRequiredPermissions()
    {
        foreach (var functionalPermission in FunctionalPermissions!)
        {
            UpdateRequiredPermissions(functionalPermission);
        }

        foreach (var administrativePermission in AdministrativePermissions!)
        {
            UpdateRequiredPermissions(administrativePermission);
        }
    }

    /// <summary>
    /// Covers only one level. Dependents of the row, searched in the functional list, are unchecked
    /// and locked when the row is not allowed, and only unlocked when it is. ShowPrices
    /// additionally governs every ProjectOptimize row. For example, clearing a row with dependents
    /// D1 and D2 sets both to Allowed false and ReadOnly true, but leaves D1's own dependents
    /// untouched.
    /// </summary>
    private void UpdateRequiredPermissions(FunctionPermission permissionRow)
    {
        var dependentPermissions = NorrorelFunctionPermission.GetDependentPermissions(permissionRow.Enum);
        FunctionalPermissions.Where(p =>
                dependentPermissions.Contains(p.Enum) ||
                (permissionRow.Enum == NorrorelFunctionPermission.ShowPrices && p.Enum.ApiFunction == ApiFunction.ProjectOptimize))
            .ForEach(x =>
            {
                if (!permissionRow.Allowed)
                {
                    x.Allowed = false;
                    x.ReadOnly = true;
                }
                else
                {
                    x.ReadOnly = false;
                }
            });
    }

    // Propagate the permission change to the children and grandchildren in the tree
    private void UpdateChildPermissions(FunctionPermission permissionRow)
    {
        // Collects exactly two levels: the direct children and, for each child, its own children
        // list, which may be empty.
        List<List<NorrorelFunctionPermission>> allChildPermissionLists = new List<List<NorrorelFunctionPermission>>();

        // update the directly linked child permissions
        var childPermissions = NorrorelFunctionPermission.GetChildPermissions(permissionRow.Enum);
        if (childPermissions.Any())
        {
            allChildPermissionLists.Add(childPermissions);
            allChildPermissionLists.AddRange(childPermissions.Select(childPermission =>
                NorrorelFunctionPermission.GetChildPermissions(childPermission)));
        }

        // Grandchildren copy the changed row's value directly, not their child's value. Entries
        // that exist only in the administrative list are never changed here.
        allChildPermissionLists.ForEach(listOfChildFunctionPermission =>
            FunctionalPermissions.Where(p => listOfChildFunctionPermission.Contains(p.Enum))
                .ForEach(x =>
                {
                    var requiredPermissionEnum = NorrorelFunctionPermission.GetRequiredFunctionPermission(x.Enum);
                    if (requiredPermissionEnum != null)
                    {
                        var requiredPermission =
                            FunctionalPermissions.FirstOrDefault(p =>
                                requiredPermissionEnum.Name == p.Enum.Name) ??
                            AdministrativePermissions!.FirstOrDefault(p =>
                                requiredPermissionEnum.Name == p.Enum.Name);
                        if (requiredPermission != null && requiredPermission.Allowed == false)
                            return; // only update the checkbox if the required permission is allowed, otherwise keep it unchecked
                    }

                    x.Allowed = permissionRow.Allowed;
                })
        );
    }

    // Recursive function to propagate the permission change to the parent in the tree
    private void UpdateParentPermission(FunctionPermission permissionRow)
    {
        // Looks up the parent by name and sets its row to allowed when any sibling present in the
        // functional list is allowed. For example, siblings A allowed and B not make the parent
        // allowed, and both cleared make it not allowed. The walk stops when the parent has no row
        // in FunctionalPermissions or has no parent of its own.
        var parentPermission = NorrorelFunctionPermission.GetByName(permissionRow.Enum.ParentFunctionPermissionName);
        var linkedPermissions = NorrorelFunctionPermission.GetChildPermissions(parentPermission);

        var parentFunctionalPermission = FunctionalPermissions.FirstOrDefault(p =>
            p.PermissionName == parentPermission.Name);
        if (parentFunctionalPermission != null)
        {
            parentFunctionalPermission.Allowed = (FunctionalPermissions.Where(p => linkedPermissions
                    .Contains(p.Enum))
                .Any(p => p.Allowed)); // if any of the linked permissions are allowed, the parent permission should also be allowed
        }

        if (parentFunctionalPermission?.Enum.ParentFunctionPermissionName != null)
        {
            // update the parent of the parent permission recursively
            UpdateParentPermission(parentFunctionalPermission);
        }
    }

    #endregion Functional tab

    #region Data tab

    /// <summary>
    /// Both flags are false while no domain type is selected on the data tab.
    /// </summary>
    public bool DataPermissionRowsSelected => SelectedDataViewModel?.DataPermissionRowsSelected ?? false;
    public bool DataPermissionColumnSelected => SelectedDataViewModel?.DataPermissionColumnSelected ?? false;

    /// <summary>
    /// The four data-tab actions delegate to the selected view model and do nothing when none is
    /// selected.
    /// </summary>
    public void SelectDataPermissionRows() => SelectedDataViewModel?.SelectDataPermissionRows();

    public void DeselectDataPermissionRows() => SelectedDataViewModel?.DeselectDataPermissionRows();

    public void SelectDataPermissionColumn() => SelectedDataViewModel?.SelectDataPermissionColumn();

    public void DeselectDataPermissionColumn() => SelectedDataViewModel?.DeselectDataPermissionColumn();

    /// <summary>
    /// One view model per navigation key. This must run after DataNavigationItemsByDomainType is
    /// assigned, because it reads that dictionary's keys.
    /// </summary>
    private Dictionary<NorrorelDomainType, DomainTypePermissionsViewModel> CreateDomainTypeViewModelsByType()
    {
        // Create view models for non-primary domain types
        return DataNavigationItemsByDomainType.Keys
            .Select(CreateDomainTypeAuthorizationViewModel)
            .ToDictionary(x => x.DomainType, x => x);
    }

    private DomainTypePermissionsViewModel CreateDomainTypeAuthorizationViewModel(NorrorelDomainType domainType)
    {
        // Each view model receives the shared facade and this screen.
        var dataPermissionVersionItemCollection = new DomainTypePermissionsViewModel(domainType, _entityFacade, this);

        return dataPermissionVersionItemCollection;
    }

    /// <summary>
    /// Builds a flat list with its header hidden, in category order, and skips the Procision
    /// category without that feature. A domain type is listed only when it is shown in security,
    /// navigable, not managed by a primary type and available under the settings. Supplier is
    /// hidden unless ShowHidden is on. Dictionary.Add throws if one domain type appears under two
    /// categories.
    /// </summary>
    private Tuple<NorrorelNavigationItemCollection, Dictionary<NorrorelDomainType, NorrorelNavigationItem>>
        CreateDataNavigationItems()
    {
        var itemsByType = new Dictionary<NorrorelDomainType, NorrorelNavigationItem>();
        var navCollection = new NorrorelNavigationItemList(BestmixDomainType.Folder.TranslateTokenPlural, BestmixDomainType.Folder.Image);
        navCollection.HeaderVisible = false;

        // Add navigation items for all domain categories
        foreach (var domainCategory in NorrorelDomainCategory.GetAllApplicationCategories())
        {
            // hide procision categroy when procision is not enabled
            if (domainCategory == BestmixDomainCategory.Procision &&
                !Permissions.HasFeature(BestmixFeature.Procision))
            {
                continue;
            }

            foreach (var domainType in NorrorelDomainType.GetDomainTypesForDomainCategory(domainCategory)
                         .Where(x => x.ShowInSecurity &&
                                     Permissions.HasNavigateFeature(x) &&
                                     !x.PermissionsManagedByPrimaryDomainType &&
                                     ApplicationSettingViewModelHelper.ShouldDomainTypeBeAvailable(_appSettings,
                                         Permissions, x) &&
                                     (Permissions.HasFeature(BestmixFeature.ShowHidden) ||
                                      x != BestmixDomainType.Supplier)))
            {
                // The click handler looks up DataViewModelsByDomainType when it runs, so after a
                // reopen it uses the rebuilt dictionary. It does nothing once Entity has been
                // cleared.
                var navigation = new NorrorelNavigationItem(domainType.TranslateTokenPlural, domainType.Image,
                    async navItem =>
                    {
                        await Task.FromResult(true);

                        // Entity has been closed
                        if (Entity == null) return;

                        SelectedDataViewModel = DataViewModelsByDomainType![domainType];
                    });
                navCollection.NavItems.Add(navigation);
                itemsByType.Add(domainType, navigation);
            }
        }

        // Every item gets the same overlay image; UpdatePermissionImages only decides, through
        // ShowImageOverlay, whether it is displayed.
        navCollection.NavItems.ForEach(n => n.OverlayImage = NorrorelImage.Circle_Red);

        return new Tuple<NorrorelNavigationItemCollection, Dictionary<NorrorelDomainType, NorrorelNavigationItem>>(
            new NorrorelNavigationItemCollection(navCollection), itemsByType);
    }

    /// <summary>
    /// Callers may pass a domain type that has no navigation item but is linked to a primary type.
    /// The icon of that primary type is updated instead, and the method returns if the primary type
    /// has no item either.
    /// </summary>
    public void UpdatePermissionImages(NorrorelDomainType domainType)
    {
        var norrorelDomainType = domainType;
        var navigationItem = DataNavigationItemsByDomainType!.GetValueForKey(norrorelDomainType);
        if (navigationItem is null && domainType.LinkedToPrimaryDomainTypeName is not null)
        {
            norrorelDomainType = NorrorelDomainType.GetByName(norrorelDomainType.LinkedToPrimaryDomainTypeName);
            navigationItem = DataNavigationItemsByDomainType!.GetValueForKey(norrorelDomainType);
            if (navigationItem is null) return;
        }

        // Names of the domain types whose permissions the resolved type manages. An empty list is
        // used when there are none.
        var linkedDomainTypes = norrorelDomainType.ManagesLinkedDomainTypePermissionsDict?.Keys.ToList() ?? new();
        var securityPropertyPermissionsWithValues =
            Entity!.SecurityPropertyPermissions.Where(x => x.DomainTypeName == norrorelDomainType.Name).ToList();

        // newly saved domain, disable postfix images
        if (Entity?.Id == -1 && norrorelDomainType == BestmixDomainType.Customer)
        {
            securityPropertyPermissionsWithValues = new List<SecurityPropertyPermission>();
        }

        // Both stay None when the role has no security property permissions for this type, which
        // gives the Unchecked icon.
        var currentEntityPermission = EntityPermission.None;
        var totalEntityPermission = EntityPermission.None;

        // Update current security domain type permission
        // Current entity permission - based on the first permission version - in most cases there is ony one permission
        // version. But in some cases there are more, then handle multiple permission versions by using the lowest
        // permission value
        foreach (var groupByVersion in securityPropertyPermissionsWithValues.GroupBy(x => x.PermissionVersionName))
        {
            // The start value ORs every EntityPermission value, so it has all flags set and the
            // first AND simply takes that field's value. Within a field the entries are ORed,
            // within a version the fields are ANDed, and the versions are ORed together. Example:
            // version V1 has field F1 with entries Read and Update and field F2 with Read, so V1 =
            // (Read|Update) & Read = Read; a second version V2 with one field of
            // Read|Update|Create gives a total of Read|Update|Create.
            var lowestPermission = Enum.GetValues(typeof(EntityPermission)).Cast<EntityPermission>().Aggregate(
                (allPermissions, x) => allPermissions | x);
            foreach (var groupByNormalizedPermissionValue in groupByVersion.GroupBy(x => x.SecurityPropertyFieldName))
            {
                var permissionValue = EntityPermission.None;
                foreach (var permission in groupByNormalizedPermissionValue)
                {
                    permissionValue |= permission.Permission;
                }

                lowestPermission &= permissionValue;
            }

            currentEntityPermission |= lowestPermission;
        }

        totalEntityPermission = currentEntityPermission;

        var linkedDomainTypeTotalPermission = new Dictionary<string, EntityPermission>();
        foreach (var linkedDomainType in linkedDomainTypes)
        {
            var linkedSecurityPropertyPermissionsWithValues =
                Entity!.SecurityPropertyPermissions.Where(x => x.DomainTypeName == linkedDomainType).ToList();

            var linkedCurrentEntityPermission = EntityPermission.None;

            // Linked entity permission - based on the first permission version - in most cases there is ony one permission
            // version. But in some cases there are more, then handle multiple permission versions by using the lowest
            // permission value
            foreach (var groupByVersion in linkedSecurityPropertyPermissionsWithValues.GroupBy(x =>
                         x.PermissionVersionName))
            {
                var lowestPermission = Enum.GetValues(typeof(EntityPermission)).Cast<EntityPermission>().Aggregate(
                    (allPermissions, x) => allPermissions | x);
                foreach (var groupByNormalizedPermissionValue in groupByVersion.GroupBy(x =>
                             x.SecurityPropertyFieldName))
                {
                    var permissionValue = EntityPermission.None;
                    foreach (var permission in groupByNormalizedPermissionValue)
                    {
                        permissionValue |= permission.Permission;
                    }

                    lowestPermission &= permissionValue;
                }

                linkedCurrentEntityPermission |= lowestPermission;
            }

            linkedDomainTypeTotalPermission[linkedDomainType] = linkedCurrentEntityPermission;
        }

        // Later checks override earlier ones, so the highest flag present decides, in the order
        // Read, Update, Create, Full. Read|Update gives Save, and no flag gives Unchecked.
        NorrorelImage image = NorrorelImage.Unchecked;
        if (totalEntityPermission.HasFlag(EntityPermission.Read))
            image = NorrorelImage.View;
        if (totalEntityPermission.HasFlag(EntityPermission.Update))
            image = NorrorelImage.Save;
        if (totalEntityPermission.HasFlag(EntityPermission.Create))
            image = NorrorelImage.PermissionCreate;
        if (totalEntityPermission.HasFlag(EntityPermission.Full))
            image = NorrorelImage.FullRights;
        navigationItem.PostfixImage = image;

        // When all normal SecurityPropertyPermissions have value 'View', then set the security icon to "Read only rights",
        // and when at least one of them has 'Full' then set the icon to "Read/write rights", while the linked linked might have other values
        navigationItem.ShowImageOverlay = false;

        // Only normal-mode entries take part in the overlay comparison.
        var normalSecurityPropertyPermissions =
            securityPropertyPermissionsWithValues.Where(p => p.Mode == SecurityPropertyMode.Normal).ToList();

        // In case there are protected fields, compare the permissions as well
        if (normalSecurityPropertyPermissions.Any())
        {
            // Reduces the combined permission to its single highest flag, using the same order as
            // the icon.
            var highestPermission = EntityPermission.None;
            if (currentEntityPermission.HasFlag(EntityPermission.Read))
                highestPermission = EntityPermission.Read;
            if (currentEntityPermission.HasFlag(EntityPermission.Update))
                highestPermission = EntityPermission.Update;
            if (currentEntityPermission.HasFlag(EntityPermission.Create))
                highestPermission = EntityPermission.Create;
            if (currentEntityPermission.HasFlag(EntityPermission.Full))
                highestPermission = EntityPermission.Full;

            // Some normal security field has less access than the entity ( e.g. Full )
            // Then show overlay
            foreach (var groupByVersion in normalSecurityPropertyPermissions.GroupBy(x => x.PermissionVersionName))
            {
                foreach (var groupByNormalizedPermissionValue in groupByVersion.GroupBy(x =>
                             x.SecurityPropertyFieldName))
                {
                    // Any normal entry lacking the highest flag turns the overlay on. For example,
                    // if the combined permission is Full and one field has only Read, the overlay
                    // is shown. The break leaves only the field loop, but the overlay stays on.
                    if (groupByNormalizedPermissionValue.ToList().Any(p => !p.Permission.HasFlag(highestPermission)))
                    {
                        // Show overlay
                        navigationItem.ShowImageOverlay = true;
                        break;
                    }
                }
            }
        }

        // Linked types are checked only when the overlay is still off and the role's own combined
        // permission lacks Update. With Read, a linked normal entry holding Update shows the
        // overlay. Without Read, a linked normal entry holding Read shows it. The first match ends
        // the search.
        if (!linkedDomainTypes.IsNullOrEmpty() &&
            !navigationItem.ShowImageOverlay &&
            !totalEntityPermission.HasFlag(EntityPermission.Update))
        {
            //update image overlay for linked domain types
            foreach (var linkedDomainType in linkedDomainTypes)
            {
                var linkedProtectedSecurityPropertyPermissionsWithValues
                    = Entity!.SecurityPropertyPermissions
                        .Where(x => x.DomainTypeName == linkedDomainType && x.Mode == SecurityPropertyMode.Normal)
                        .ToList();

                if (totalEntityPermission.HasFlag(EntityPermission.Read))
                {
                    // Show overlay if there is at least one 'Update'
                    if (linkedProtectedSecurityPropertyPermissionsWithValues.Any(p =>
                            p.Permission.HasFlag(EntityPermission.Update)))
                    {
                        navigationItem.ShowImageOverlay = true;
                        break;
                    }
                }

                if (!totalEntityPermission.HasFlag(EntityPermission.Read))
                {
                    // Show overlay if there is at least one 'View'
                    if (linkedProtectedSecurityPropertyPermissionsWithValues.Any(p =>
                            p.Permission.HasFlag(EntityPermission.Read)))
                    {
                        navigationItem.ShowImageOverlay = true;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the general tab reports fields: the bound fields of the header form. Every other index,
    /// including NoTab, gets an empty list.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        if(tabIndex == TabIndexGeneral)
        {
            return TabValidator.GetBoundFields(this.HeaderFormContext);
        }
        return new List<string>();
    }

    #endregion Data tab
}
