/*
 * Runs the edit screen for a user: it builds the header form, the security and approval role
 * grids, a permission overview and the subscription and supplier connector child view models, and
 * it coordinates saving with API functions. OnInitialized creates the child view models, plus
 * buttons and grid contexts. OnAfterEntityOpened then records the original login and active flag
 * and loads entitlements, which set IsSupportUser and IsSubscriptionAvailable and so gate CanSave;
 * after that it fills the children and role rows. OnBeforeEntitySave checks options and the
 * seven-day deactivation rule, and OnAfterEntitySaved pushes subscription changes and syncs roles.
 * Role adds and removes run their API functions as soon as the user acts, not at save.
 */
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.User.ASM;
using Bestmix.Domain.FunctionArguments.User;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Management.SecurityRoles;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Security;
using Norrorel.Framework.Validation;
using System.Globalization;
using ApiFunctions = Bestmix.Domain.ApiFunctions;
using DomainTypes = Bestmix.Domain.DomainTypes;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;
using PermissionSetViewModel = Bestmix.Frontend.ViewModels.Management.SecurityRoles.PermissionSetViewModel;

namespace Bestmix.Frontend.ViewModels.Management.Users;

/// <summary>
/// Implements IHasTabIndexValidation through TabErrors and GetFieldsOnTab, which maps tab indices
/// to the form fields they contain.
/// </summary>
public class UserEditViewModel : EditViewModelBase<User>, IHasTabIndexValidation
{
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// Login code as it was when the entity was opened. It is compared with Entity.Code after save
    /// to set UpdateUserNameOrSubscription, and SetEmail sends it as the second string.
    /// </summary>
    private string? _originalCode;
    /// <summary>
    /// Active flag as of the last open or save. Together with Entity.Active it decides
    /// IsReactivating and IsDeactivating, so it is refreshed at the end of OnAfterEntitySaved.
    /// </summary>
    private bool _originalActive;

    private NorrorelMenuItemCollection? _securityRoleButtons;
    private NorrorelMenuItemCollection? _approvalRoleButtons;
    private NorrorelGridContext<UserRoleRow>? _belongsToSecurityRolesContext;
    private NorrorelGridContext<UserRoleRow>? _belongsToApprovalRolesContext;
    private PermissionSetViewModel? _permissionSetOverview;
    private SupplierConnectorViewModel<User>? _supplierConnectorViewModel;
    private SubscriptionViewModel? _subscriptionViewModel;
    private NorrorelObservableCollection<UserRoleRow>? _securityRoleRows;
    private NorrorelObservableCollection<UserRoleRow>? _approvalRoleRows;
    private bool _isSupportUser;
    private bool _isSubscriptionAvailable;
    /// <summary>
    /// Copied from Entity.IsNew just before the base save runs, so that OnAfterEntitySaved still
    /// knows whether this save created the user.
    /// </summary>
    private bool _isCreateMode;
    /// <summary>
    /// Wraps the translated support-user label in bold, yellow rounded-background markup;
    /// DisplayTokenWithEntityState appends it to the title for support users.
    /// </summary>
    private readonly string _isSuportUserLabel = $"<b><bg name=\"Yellow\" rounded=\"true\">{NorrorelEnums.NorrorelTranslateToken.UILabel_SupportUser.WithParams(string.Empty).TokenTranslatedValue} </bg> </b>";
    /// <summary>
    /// Tab positions used for the initial SelectedTabIndex and by GetFieldsOnTab; the contact info
    /// tab (1) returns no field list there.
    /// </summary>
    private const int TabIndexGeneral = 0;
    private const int TabIndexContactInfo = 1;
    private const int TabIndexSubscription = 2;

    /// <summary>
    /// Stays false until OnAfterEntityOpened reaches its finally block, so CanClose refuses to
    /// close while opening is still in progress, even if opening throws.
    /// </summary>
    private bool _canClose;
    /// <summary>
    /// Example: a user opened inactive (_originalActive false) and then ticked active gives
    /// IsReactivating true, and IsDeactivating is true in the reverse case; both are false when the
    /// flag is unchanged.
    /// </summary>
    private bool IsReactivating => !_originalActive && Entity.Active;
    private bool IsDeactivating => _originalActive && !Entity.Active;

    public NorrorelMenuItemCollection? SecurityRoleButtons
    {
        get => _securityRoleButtons;
        set
        {
            if (Equals(_securityRoleButtons, value))
            {
                return;
            }

            _securityRoleButtons = value;
            OnPropertyChanged(nameof(SecurityRoleButtons));
        }
    }

    public NorrorelMenuItemCollection? ApprovalRoleButtons
    {
        get => _approvalRoleButtons;
        set
        {
            if (Equals(_approvalRoleButtons, value))
            {
                return;
            }

            _approvalRoleButtons = value;
            OnPropertyChanged(nameof(ApprovalRoleButtons));
        }
    }

    public NorrorelGridContext<UserRoleRow>? BelongsToSecurityRolesContext
    {
        get => _belongsToSecurityRolesContext;
        set
        {
            if (Equals(_belongsToSecurityRolesContext, value))
            {
                return;
            }

            _belongsToSecurityRolesContext = value;
            // CanRemoveSecurityRoles reads this context's SelectedItems, so it is raised as well
            // whenever the context is replaced.
            OnPropertyChanged(nameof(CanRemoveSecurityRoles));
            OnPropertyChanged(nameof(BelongsToSecurityRolesContext));
        }
    }

    public NorrorelGridContext<UserRoleRow>? BelongsToApprovalRolesContext
    {
        get => _belongsToApprovalRolesContext;
        set
        {
            if (Equals(_belongsToApprovalRolesContext, value))
            {
                return;
            }

            _belongsToApprovalRolesContext = value;
            OnPropertyChanged(nameof(BelongsToApprovalRolesContext));
        }
    }

    public PermissionSetViewModel? PermissionSetOverview
    {
        get => _permissionSetOverview;
        set
        {
            if (Equals(_permissionSetOverview, value))
            {
                return;
            }

            _permissionSetOverview = value;
            OnPropertyChanged(nameof(PermissionSetOverview));
        }
    }

    public SupplierConnectorViewModel<User>? SupplierConnectorViewModel
    {
        get => _supplierConnectorViewModel;
        set
        {
            if (Equals(_supplierConnectorViewModel, value))
            {
                return;
            }

            _supplierConnectorViewModel = value;
            OnPropertyChanged(nameof(SupplierConnectorViewModel));
        }
    }

    public SubscriptionViewModel? SubscriptionViewModel
    {
        get => _subscriptionViewModel;
        set
        {
            if (Equals(_subscriptionViewModel, value))
            {
                return;
            }

            _subscriptionViewModel = value;
            OnPropertyChanged(nameof(SubscriptionViewModel));
        }
    }

    public NorrorelObservableCollection<UserRoleRow>? SecurityRoleRows
    {
        get => _securityRoleRows;
        set
        {
            if (Equals(_securityRoleRows, value))
            {
                return;
            }

            _securityRoleRows = value;
            OnPropertyChanged(nameof(SecurityRoleRows));
        }
    }

    public NorrorelObservableCollection<UserRoleRow>? ApprovalRoleRows
    {
        get => _approvalRoleRows;
        set
        {
            if (Equals(_approvalRoleRows, value))
            {
                return;
            }

            _approvalRoleRows = value;
            OnPropertyChanged(nameof(ApprovalRoleRows));
        }
    }

    /// <summary>
    /// Saving needs edit mode and either an available subscription or a support user;
    /// RefreshUserEntitlements makes these two flags mutually exclusive for existing users.
    /// </summary>
    public override bool CanSave => !IsViewMode && (IsSubscriptionAvailable || IsSupportUser);

    public bool IsSupportUser
    {
        get => _isSupportUser;
        set
        {
            if (_isSupportUser == value)
            {
                return;
            }

            _isSupportUser = value;
            // CanSave and the window title both depend on this flag, so both are raised when it
            // changes.
            OnPropertyChanged(nameof(CanSave));
            OnPropertyChanged(nameof(DisplayTokenWithEntityState));
            OnPropertyChanged(nameof(IsSupportUser));
        }
    }

    /// <summary>
    /// For support users the base title is followed by DetailLine and the highlighted support
    /// label; otherwise the base title is used unchanged.
    /// </summary>
    public override NorrorelEnums.NorrorelTranslateToken DisplayTokenWithEntityState => IsSupportUser
        ? $"{base.DisplayTokenWithEntityState.TokenTranslatedValue} {DetailLine} {_isSuportUserLabel}".AsToken()
        : base.DisplayTokenWithEntityState;

    public bool IsSubscriptionAvailable
    {
        get => _isSubscriptionAvailable;
        set
        {
            if (_isSubscriptionAvailable == value)
            {
                return;
            }

            _isSubscriptionAvailable = value;
            OnPropertyChanged(nameof(CanSave));
            OnPropertyChanged(nameof(IsSubscriptionAvailable));
        }
    }

    /// <summary>
    /// Tab visibility comes from function permissions, except the approval role tab, which follows
    /// the UseApprovalRoles application setting.
    /// </summary>
    public bool IsContactInfoTabVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.User_TabContactInfo);

    public bool IsSecurityRoleTabVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.User_TabSecurityRole);

    public bool IsOverviewTabVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.User_TabOverview);

    public bool IsApprovalRoleTabVisible => _applicationSettings.UseApprovalRoles;

    private int _selectedTabIndex;
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value)
            {
                return;
            }

            _selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    /// <summary>
    /// Ten error flags indexed by tab position; this class names only indices 0 to 2.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    public UserEditViewModel()
    {
        // Built once from ClientContext; IsApprovalRoleTabVisible reads its UseApprovalRoles
        // value.
        _applicationSettings = new ApplicationSettings(ClientContext);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The supplier connector exists only when the contact info tab is visible, which is why
        // later calls reach it with the null-conditional operator.
        if (IsContactInfoTabVisible)
        {
            SupplierConnectorViewModel = new SupplierConnectorViewModel<User>();
        }
            
        // Always created here. Several later methods dereference it with the null-forgiving
        // operator, so they depend on OnInitialized having run first.
        SubscriptionViewModel = new SubscriptionViewModel();

        SecurityRoleButtons = new NorrorelMenuItemCollection
        {
            CreatePlusButtonForSecRole()
        };
        ApprovalRoleButtons = new NorrorelMenuItemCollection
        {
            CreatePlusButtonForAppRole()
        };

        BelongsToSecurityRolesContext = CreateBelongsToSecurityRolesContext();
        BelongsToApprovalRolesContext = CreateBelongsToApprovalRolesContext();

        PermissionSetOverview = new PermissionSetViewModel();
        // An existing user opens on the contact info tab when that tab is visible; a new user, or
        // one without that permission, opens on the general tab (0).
        SelectedTabIndex =
            !IsNewlyCreatedEntity && IsContactInfoTabVisible
                ? TabIndexContactInfo
                : TabIndexGeneral;

        SubscriptionViewModel.IsNewlyCreatedEntity = IsNewlyCreatedEntity;
    }

    private NorrorelMenuFlyoutButton CreatePlusButtonForSecRole()
    {
        // Picker for security roles; the filter below keeps any role with Id -1 out of the list.
        var secRoleSelectFromSearchable = SelectModelsFromSearchableFlyoutViewModelBuilder
            .Create<ListSecurityRole>();

        secRoleSelectFromSearchable.EntitiesSelected += async (_, args) =>
        {
            // After the add function runs, the grid rows are rebuilt only if their ids no longer
            // match Entity.BelongsToSecurityRoleIds. The permission overview is refreshed in every
            // case, because the roles just added change the permissions.
            var ids = args.Entities.Select(x => x.Id);
            await ExecuteFunction(NorrorelEnums.NorrorelApiFunction.AddSecurityRolesToUser, Entity, new FunctionArgument().WithIntList(ids));
            if (!SecurityRoleRows.Select(x => x.Id).IsEqualTo(Entity.BelongsToSecurityRoleIds))
            {
                SecurityRoleRows = CreateSecurityRoleRows();
            }
           
            await RefreshPermissionSet();
        };
        secRoleSelectFromSearchable.Filter = new NorrorelFilter<ListSecurityRole>(x => x.Id, NorrorelFilterOperator.NotEquals, -1);

        return NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddSecurityRole, secRoleSelectFromSearchable);
    }

    private NorrorelMenuFlyoutButton CreatePlusButtonForAppRole()
    {
        // Approval roles are loaded through GetApprovalRoles, so only product-type roles are
        // offered, sorted by code.
        var appRoleSelectView = SelectModelsFromSearchableFlyoutViewModelBuilder
            .Create<ListApprovalRole>(async () => await GetApprovalRoles());

        appRoleSelectView.EntitiesSelected += async (_, args) =>
        {
            var ids = args.Entities.Select(x => x.Id);
            await ExecuteFunction(ApiFunctions.ApiFunction.AddApprovalRolesToUser, Entity, new FunctionArgument().WithIntList(ids));
            // The same row-rebuild check as for security roles, but approval roles do not affect
            // the permission overview, so it is not refreshed.
            if (!ApprovalRoleRows.Select(x => x.Id).IsEqualTo(Entity.BelongsToApprovalRoleIds))
            {
                ApprovalRoleRows = CreateApprovalRoleRows();
            }
        };

        return NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddProductApprovalRole, appRoleSelectView);
    }

    private async Task<List<ListApprovalRole>> GetApprovalRoles()
    {
        // Fetches every ListApprovalRole, keeps those whose sub-type name equals the product
        // approval role type, and orders them by Code.
        return (await ApiClient.GetListObjects<ListApprovalRole>())
            .Where(x => x.DomainSubTypeName == BestmixApprovalRoleType.ProductType.Name)
            .OrderBy(x => x.Code)
            .ToList();
    }

    public override async Task OnAfterEntityOpened()
    {
        try
        {
            _originalCode = Entity.Code;
            _originalActive = Entity.Active;
            if (!IsNewlyCreatedEntity)
            {
                HeaderFormContext.SetFocus(x => x.Name);
            }

            // Entitlements are loaded first because they set IsSupportUser, which the next step
            // and the Active field's read-only state depend on.
            await RefreshUserEntitlements();
            if (IsSupportUser)
            {
                Entity.Active = true;
            }

            // The permission overview, the child view models and the role rows are all filled
            // after the base open has finished.
            await base.OnAfterEntityOpened();
            await RefreshPermissionSet();
            SupplierConnectorViewModel?.UpdateEntity(Entity);
            if (SubscriptionViewModel != null)
            {
                SubscriptionViewModel.UpdateEntity(Entity);
                await SubscriptionViewModel.AfterEntityOpen();
                // Called after AfterEntityOpen so the subscription view reflects the final Active
                // value, including the value forced for support users.
                SubscriptionViewModel.SetInactive(!Entity.Active);
            }
            // The validator is attached only once the entity is open.
            Validator = new UserValidator(this);
            SecurityRoleRows = CreateSecurityRoleRows();
            ApprovalRoleRows = CreateApprovalRoleRows();
        }
        finally
        {
            // Runs in finally so closing becomes possible even when an earlier step throws.
            _canClose = true;
        }
    }

    public override async Task OnAfterEntitySaved()
    {
        HeaderFormContext.SetFocus(x => x.Name);
        await base.OnAfterEntitySaved();
        SupplierConnectorViewModel?.UpdateEntity(Entity);
        if (SubscriptionViewModel != null)
        {
            SubscriptionViewModel.UpdateEntity(Entity);
            // User data is sent only when the active state changed or the subscription has pending
            // changes; otherwise only the role sync below runs.
            if (IsReactivating || IsDeactivating || await SubscriptionViewModel.HasPendingChanges())
            {
                // UpdateUserNameOrSubscription is set for a new user, a changed login or a changed
                // plan. Options are a set difference on Code: with UserOptions {A,B} and
                // UserBaseOptions {B,C}, AddedOptions is [A] and RemovedOptions is [C].
                var function = new UpdateUserDataArg
                {
                    UpdateUserNameOrSubscription = _isCreateMode
                        || _originalCode != Entity.Code
                        || SubscriptionViewModel.SubscriptionPlanChanged(),
                    IsReactivating = IsReactivating,
                    AddedOptions = SubscriptionViewModel.UserOptions.Select(x => x.Code)
                        .Where(x => !SubscriptionViewModel.UserBaseOptions.Select(y => y.Code)
                            .Contains(x)).ToList(),
                    RemovedOptions = SubscriptionViewModel.UserBaseOptions.Select(x => x.Code)
                        .Where(x => !SubscriptionViewModel.UserOptions.Select(y => y.Code)
                            .Contains(x)).ToList()
                };
                await ExecuteFunction(
                    ApiFunctions.ApiFunction.UpdateUserData,
                    Entity,
                    function);
                // The same argument is handed to the subscription view model so its base
                // entitlements match what was just sent.
                SubscriptionViewModel.RefreshUserEntitlements(function);

                // Only edits of existing users show the notice that subscription changes apply
                // after a refresh; a create skips it.
                if (!_isCreateMode)
                {
                    DialogProvider.ShowHideableDialog(
                        this,
                        DomainTypes.BestmixDomainType.User.TranslateToken,
                        BestmixToken.MsgBox_SubscriptionChangesAppliedAfterRefresh,
                        NorrorelEnums.NorrorelTranslateToken.NullToken);
                }
            }
        }
        // Runs after every save. A successful result carrying a string is read as a translate
        // token name, gets the user type's translated name as a parameter, and is shown; the
        // pending-changes checkpoint is then reset.
        var syncResult = await ExecuteFunction(ApiFunctions.ApiFunction.SyncCalveTixRoles, Entity);
        if (syncResult.Success)
        {
            var message = syncResult.Result.String;
            if (message != null)
            {
                var token = NorrorelEnums.NorrorelTranslateToken.GetByName(message);
                token = (NorrorelEnums.NorrorelTranslateToken) new TokenWithParameters(token).WithParameter(DomainTypes.BestmixDomainType.User.TranslateToken.TokenTranslatedValue);

                DialogProvider.ShowHideableDialog(
                    this,
                    DomainTypes.BestmixDomainType.User.TranslateToken,
                    token);
                ApiClient.ResetPendingChangesCheckpoint(Entity);
            }
        }

        // Moves the baseline so the next save compares against the state just saved, not the state
        // at open.
        _originalActive = Entity.Active;
    }

    public override async Task<bool> HasPendingChanges()
    {
        // Unsaved subscription edits count as pending changes even when the entity itself is
        // unchanged.
        if (SubscriptionViewModel != null && await SubscriptionViewModel.HasPendingChanges())
        {
            return true;
        }
        return await base.HasPendingChanges();
    }

    /// <summary>
    /// Collects the ids of the user's security roles and loads the full SecurityRole objects in one
    /// BatchGetByIds call, passing a new SecurityRole as the target. It then rebuilds the overview
    /// from those roles with an empty feature list.
    /// </summary>
    public async Task RefreshPermissionSet()
    {
        var ids = Entity.BelongsToSecurityRoles.Select(x => x.SecurityRoleId).ToList();
        var json = (await ExecuteFunction(NorrorelEnums.NorrorelApiFunction.BatchGetByIds, new SecurityRole(), new FunctionArgument().WithIntList(ids)));
        var roles = json.Result.Json.FromJson<List<SecurityRole>>();

        PermissionSetOverview.Initialize(PermissionSet.CreateWithoutSharedEntitiesAndSubscriptionInfo(
            NorrorelEnums.NorrorelDomain.Bestmix,
            Entity.Id,
            new List<NorrorelEnums.NorrorelFeature>(),
            roles));
    }

    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<User> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);
        // The Code field is relabelled as the login and widened. Each user edit of it runs
        // SetEmail.
        var loginField = formContext.GetField(x => x.Code) as NorrorelFormField<string>;
        loginField!.TranslateToken = BestmixToken.Field_Login;
        loginField.OnFieldUserEditing = SetEmail;
        loginField.DisplayWidth = DisplayWidth.Width600;
        formContext.AddFieldText(NorrorelEnums.NorrorelTranslateToken.Field_Organization, x => x.Organisation);
        var active = formContext.GetField(x => x.Active) as NorrorelFormField<bool>;
        // Support users cannot toggle Active, which matches OnAfterEntityOpened forcing them
        // active; edits by other users run OnActiveChanged.
        active!.WithDynamicIsReadOnly(() => IsSupportUser);
        active.OnFieldUserEditing = OnActiveChanged;

        formContext.SetDefaultFocus(x => x.Code);
    }

    /// <summary>
    /// On activation, entitlements are reloaded and the profile's subscription is applied before
    /// the inactive flag is cleared; on deactivation, only the subscription view is marked
    /// inactive.
    /// </summary>
    private async Task OnActiveChanged(bool isActive)
    {
        if (isActive)
        {
            await RefreshUserEntitlements();
            SubscriptionViewModel!.ApplySubscriptionFromProfile();
        }
        SubscriptionViewModel!.SetInactive(!isActive);
    }

    private async Task SetEmail(string arg)
    {
        // Sends the edited value and the login at open time as a two-item string list, then
        // reloads entitlements, which are looked up by Entity.Code.
        await ExecuteFunction(ApiFunctions.ApiFunction.SetEmail, Entity, new FunctionArgument().WithStringList(new[] { arg, _originalCode! }));
        await RefreshUserEntitlements();
    }

    private async Task<UserEntitlements?> GetUserEntitlements()
    {
        // A new user with no login yet cannot be looked up, so a subscription is assumed available
        // and null is returned; RefreshUserEntitlements then leaves all other state untouched.
        if (IsNewlyCreatedEntity && Entity.Code == null)
        {
            IsSubscriptionAvailable = true;
            return null;
        }
        var json = (await ExecuteFunction(ApiFunctions.ApiFunction.GetUserEntitlements, Entity, new FunctionArgument().WithString(Entity.Code)));
        return json.Result.Json.FromJson<UserEntitlements>();
    }

    private async Task RefreshUserEntitlements()
    {
        UserEntitlements? entitlements = await GetUserEntitlements();
        if (entitlements != null)
        {
            SubscriptionViewModel!.SetUserEntitlements(entitlements);
            // Support users get no subscription requirement. CanSave still allows them through
            // IsSupportUser.
            IsSupportUser = entitlements.SupportUser;
            IsSubscriptionAvailable = !IsSupportUser;
        }
    }

    private NorrorelGridContext<UserRoleRow> CreateBelongsToSecurityRolesContext()
    {
        var context = new NorrorelGridContext<UserRoleRow>();
        context.AddFieldLabel(NorrorelEnums.NorrorelTranslateToken.Field_Code, x => x.Code);
        context.AddFieldLabel(NorrorelEnums.NorrorelTranslateToken.Field_Description, x => x.Description);
        // The extended description column is added but hidden by default; the saved grid settings
        // are applied afterwards.
        context.AddFieldLabel(NorrorelEnums.NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        context.AddFieldLabel(NorrorelEnums.NorrorelTranslateToken.Field_Folder, x => x.FolderDisplayValue);
        context.ShowIndicator = false;
        // The lambda reads the property when it runs, so a reassigned SecurityRoleRows collection
        // is the one the grid gets.
        context.DynamicItems = () => SecurityRoleRows;
        context.RowDoubleClicked = async role =>
        {
            // Only roles the current user may read open on double-click; they are fetched from
            // ListObjectCache by row Id.
            if (role.HasReadPermission)
            {
                var securityRole =
                    SharedBusinessServices.ListObjectCache.Get<ListSecurityRole>(role.Id);
                await EditEntity(securityRole);
            }
        };
        context.SelectedItemsChanged = _ =>
        {
            // Selection changes re-raise CanRemoveSecurityRoles so the context menu's remove
            // button is enabled or disabled to match.
            NotifyOfPropertyChange(nameof(CanRemoveSecurityRoles));
            return Task.CompletedTask;
        };
        context.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(
                BestmixToken.Button_RemoveSecurityRole,
                NorrorelImage.Delete,
                CommandBuilder.CreateAsync(async _ => await RemoveSecurityRoles(BelongsToSecurityRolesContext.SelectedItems)),
                () => CanRemoveSecurityRoles)
        };
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.User_SecurityRoleGrid);

        return context;
    }

    private NorrorelObservableCollection<UserRoleRow> CreateSecurityRoleRows()
    {
        var rows = new NorrorelObservableCollection<UserRoleRow>();

        // Builds one row per linked role, copying id, code, descriptions, folder display value
        // (null when there is no folder) and read permission.
        foreach (var blob in Entity.BelongsToSecurityRoles.Select(x => x.SecurityRole))
        {
            rows.Add(new UserRoleRow(blob.Id, blob.Code, blob.DescriptionOrNoDescription, blob.ExtendedDescriptionText, blob.Folder?.DisplayValue, blob.HasReadPermission));
        }

        return rows;
    }

    /// <summary>
    /// True when the user has read access and every selected row has an Id above -1. With nothing
    /// selected, All returns true, and RemoveSecurityRoles then returns early on the empty input.
    /// </summary>
    public bool CanRemoveSecurityRoles => HasAccessRead && BelongsToSecurityRolesContext.SelectedItems.All(r => r.Id > -1);

    private async Task RemoveSecurityRoles(IEnumerable<UserRoleRow> roles)
    {
        if (roles.IsNullOrEmpty())
        {
            return;
        }

        // Nothing is removed unless the message box returns true; a null or false result ends the
        // method.
        if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedSecurityRoles,
                BestmixToken.MsgBox_RemoveSelectedSecurityRolesTitle) == true)
        {
            var idsToRemove = roles.Select(x => x.Id);

            var arg = new FunctionArgument().WithIntList(idsToRemove);

            bool result;
            // The busy indicator covers only the API call, and its result is cast to bool.
            using (new BusyIndicator(this, BelongsToSecurityRolesContext))
            {
                result = (bool) await ExecuteFunction(NorrorelEnums.NorrorelApiFunction.RemoveSecurityRolesFromUser, Entity, arg);
            }

            if (result)
            {
                // Local rows are removed only after a successful call. The permission overview and
                // the selection are refreshed either way once the user has confirmed.
                SecurityRoleRows.RemoveAll(x => idsToRemove.Contains(x.Id));
            }

            await RefreshPermissionSet();
            BelongsToSecurityRolesContext.ResetSelectedItem();
        }
    }

    private NorrorelGridContext<UserRoleRow> CreateBelongsToApprovalRolesContext()
    {
        var context = new NorrorelGridContext<UserRoleRow>();
        context.AddFieldLabel(NorrorelEnums.NorrorelTranslateToken.Field_Code, x => x.Code);
        context.AddFieldLabel(NorrorelEnums.NorrorelTranslateToken.Field_Description, x => x.Description);
        context.AddFieldLabel(NorrorelEnums.NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        context.AddFieldLabel(NorrorelEnums.NorrorelTranslateToken.Field_Folder, x => x.FolderDisplayValue);
        context.ShowIndicator = false;
        // Set up like the security role grid, but the remove button depends only on HasAccessRead
        // and no selection-change handler is attached.
        context.DynamicItems = () => ApprovalRoleRows;
        context.RowDoubleClicked = async role =>
        {
            if (role.HasReadPermission)
            {
                var securityRole =
                    SharedBusinessServices.ListObjectCache.Get<ListApprovalRole>(role.Id);
                await EditEntity(securityRole);
            }
        };
        context.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(
                BestmixToken.Button_RemoveApprovalRole,
                NorrorelImage.Delete,
                CommandBuilder.CreateAsync(async _ => await RemoveApprovalRoles(BelongsToApprovalRolesContext.SelectedItems)),
                () => HasAccessRead)
        };
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.User_ApprovalRoleGrid);

        return context;
    }

    private NorrorelObservableCollection<UserRoleRow> CreateApprovalRoleRows()
    {
        var rows = new NorrorelObservableCollection<UserRoleRow>();

        // Same row shape as for security roles, taken from the approval role blobs.
        foreach (var blob in Entity.BelongsToApprovalRoles.Select(x => x.ApprovalRole))
        {
            rows.Add(new UserRoleRow(blob.Id, blob.Code, blob.DescriptionOrNoDescription, blob.ExtendedDescriptionText, blob.Folder?.DisplayValue, blob.HasReadPermission));
        }

        return rows;
    }

    private async Task RemoveApprovalRoles(IEnumerable<UserRoleRow> roles)
    {
        if (roles.IsNullOrEmpty())
        {
            return;
        }

        if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedApprovalRoles,
                BestmixToken.MsgBox_RemoveSelectedApprovalRolesTitle) == true)
        {
            var idsToRemove = roles.Select(x => x.Id);

            var arg = new FunctionArgument().WithIntList(idsToRemove);

            bool result;
            using (new BusyIndicator(this, BelongsToApprovalRolesContext))
            {
                // Same confirm, busy and remove flow as for security roles, but no permission
                // refresh follows.
                result = (bool)await ExecuteFunction(ApiFunctions.ApiFunction.RemoveApprovalRolesFromUser, Entity, arg);
            }

            if (result)
            {
                ApprovalRoleRows.RemoveAll(x => idsToRemove.Contains(x.Id));
            }
            BelongsToApprovalRolesContext.ResetSelectedItem();
        }
    }

    private async Task UpdateWorkingCopy(string email)
    {
        await ExecuteFunction(NorrorelEnums.NorrorelApiFunction.UpdateWorkingCopy, Entity);
    }

    public List<string> GetFieldsOnTab(int tabIndex)
    {
        // The general and subscription tabs report the fields bound to their forms; any other
        // index, including contact info, gets an empty list.
        switch (tabIndex)
        {
            case TabIndexGeneral:
                return TabValidator.GetBoundFields(HeaderFormContext);
            case TabIndexSubscription:
                return TabValidator.GetBoundFields(SubscriptionViewModel!.SubscriptionFormContext);
            default:
                return new List<string>();
        }
    }

    public override async Task<bool> OnBeforeEntitySave()
    {
        #region Validation
            
        // Save is refused with an error box while the subscription has any options that are
        // incompatible with each other.
        if (SubscriptionViewModel!.GetInvalidOptions().Count != 0)
        {
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_OptionsNotCompatible,
                NorrorelEnums.NorrorelTranslateToken.MsgBox_SaveFailedTitle,
                MsgBoxButton.OK,
                MsgBoxImage.Error
            );
            return false;
        }
        // Reactivation is blocked until seven days after InactiveSince. For example, a user
        // deactivated three days ago gets a date four days ahead shown in local time, and the save
        // is refused.
        if (IsReactivating && Entity.InactiveSince != null
                           && ((DateTime)Entity.InactiveSince).AddDays(7) > DateTime.UtcNow)
        {
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_CannotReactivateUntil.WithParams(
                    ((DateTime)Entity.InactiveSince).ToLocalTime().AddDays(7).ToString(CultureInfo.CurrentCulture)),
                BestmixToken.MsgBox_ReactivateUserTitle,
                MsgBoxButton.OK,
                MsgBoxImage.Error
            );
            return false;
        }
        if (IsReactivating)
        {
            // An allowed reactivation clears the inactive timestamp before saving.
            Entity.InactiveSince = null;
        }
        if (IsDeactivating)
        {
            // Deactivation needs the confirmation window and then a yes/no box. The box defaults
            // to Cancel, and only an explicit true continues.
            var deactiviateWindowModel = new UserActiveConfirmationViewModel(TabManager, [Entity.ConvertToListObject()]);
            if (await DialogProvider.ShowWindow(deactiviateWindowModel, owner: this) == false)
            {
                return false;
            }
            var now = DateTime.UtcNow;
            if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_UserWillNotBeReactivatableUntil.WithParams(now.ToLocalTime().AddDays(7).ToString(CultureInfo.CurrentCulture)), BestmixToken.UiLabel_Active, MsgBoxButton.YesNo, MsgBoxImage.Question, false, false, MsgBoxResult.Cancel) != true)
            {
                return false;
            }
            // The same UTC instant shown in the message is stored, so the later reactivation check
            // uses exactly the date the user was told.
            Entity.InactiveSince = now;
        }

        #endregion
        // Taken before the base save, whose outcome decides whether saving goes ahead.
        _isCreateMode = Entity.IsNew;
        return await base.OnBeforeEntitySave();
    }

    public override Task<bool> CanClose()
    {
        // Until OnAfterEntityOpened has finished, the close request is answered false without
        // asking the base class.
        if (_canClose)
        {
            return base.CanClose();
        }
        return Task.FromResult(false);
    }
}
