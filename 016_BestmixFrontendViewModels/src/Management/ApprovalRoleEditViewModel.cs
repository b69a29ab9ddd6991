/*
 * Edit screen for an approval role. When an entity opens, it builds the users and used-entities
 * grids and attaches a validator that first writes the conditions query into the entity. It then
 * checks the user's rights on the items selected in the filter and closes the screen if they are
 * lacking; otherwise it loads the conditions query editor and the referenced users. Saving runs
 * the validator and turns specific field errors into dedicated messages. The used-entities grid is
 * recomputed only while its tab is selected, and pending changes combine query edits with the base
 * check.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Management;

public class ApprovalRoleEditViewModel : EditViewModelBase<ApprovalRole>, IHasTabIndexValidation
{
    /// <summary>
    /// Tab positions compared against SelectedTabIndex and against the tabIndex passed to
    /// GetFieldsOnTab.
    /// </summary>
    private const int _tabIndexGeneral = 0;
    private const int _tabIndexConditions = 1;
    private const int _tabIndexUsers = 2;
    private const int _tabIndexApprovalRoleUsers = 3;
    private const int _tabIndexUsedEntities = 4;

    private int _selectedTabIndex;
    private IList<ListUser> _users;
    private ApprovalRoleUsersViewModel _approvalRoleUsersViewModel;
    private INorrorelGridContext _usedEntitiesGridContext;
    private QueryDefinitionControlViewModel _conditionsQueryDefinitionControlViewModel;
    private NorrorelGridContext<ListUser> _usersGridContext;

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;

        set
        {
            // The equality guard keeps a repeated assignment from raising a change notification.
            if (_selectedTabIndex == value) { return; }

            _selectedTabIndex = value;
            NotifyOfPropertyChange(() => SelectedTabIndex);
        }
    }

    public IList<ListUser> Users
    {
        get => _users;

        private set
        {
            if (Equals(_users, value)) { return; }

            _users = value;
            NotifyOfPropertyChange(() => Users);
        }
    }

    public ApprovalRoleUsersViewModel ApprovalRoleUsersViewModel
    {
        get => _approvalRoleUsersViewModel;

        set
        {
            if (Equals(_approvalRoleUsersViewModel, value)) { return; }

            _approvalRoleUsersViewModel = value;
            NotifyOfPropertyChange(() => ApprovalRoleUsersViewModel);
        }
    }

    public INorrorelGridContext UsedEntitiesGridContext
    {
        get => _usedEntitiesGridContext;

        set
        {
            if (Equals(_usedEntitiesGridContext, value)) { return; }

            _usedEntitiesGridContext = value;
            NotifyOfPropertyChange(() => UsedEntitiesGridContext);
        }
    }

    /// <summary>
    /// Both conditions must hold, so recipe-workflow roles never show the used-entities tab,
    /// whatever the permissions.
    /// </summary>
    public bool UsedEntitiesVisible => IsProductType && Permissions.HasFunctionPermission(BestmixFunctionPermission.ApprovalRole_TabUsedItems);

    public QueryDefinitionControlViewModel ConditionsQueryDefinitionControlViewModel
    {
        get => _conditionsQueryDefinitionControlViewModel;

        set
        {
            if (Equals(_conditionsQueryDefinitionControlViewModel, value)) { return; }

            _conditionsQueryDefinitionControlViewModel = value;
            NotifyOfPropertyChange(() => ConditionsQueryDefinitionControlViewModel);
        }
    }

    public NorrorelGridContext<ListUser> UsersGridContext
    {
        get => _usersGridContext;

        private set
        {
            if (Equals(_usersGridContext, value)) { return; }

            _usersGridContext = value;
            NotifyOfPropertyChange(() => UsersGridContext);
        }
    }

    /// <summary>
    /// Compares subtype names; while no entity is loaded, the null-conditional chain yields null
    /// and the result is false.
    /// </summary>
    public bool IsProductType => Entity?.DomainSubType.Name == BestmixApprovalRoleType.ProductType.Name;

    public bool IsRecipeWorkflowType => Entity?.DomainSubType.Name == BestmixApprovalRoleType.RecipeWorkflowType.Name;

    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<ApprovalRole> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);

        // The type is always displayed read-only with one-way binding, for new and existing roles
        // alike.
        formContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.DisplayValue, DisplayWidth.W300)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true);

        // The subtype is only shown for recipe-workflow roles; it can only be chosen while the role is newly created.
        if (IsNewlyCreatedEntity)
        {
            // The lookup lists every approval role subtype; a choice goes through
            // ApprovalRoleSetSubType and then OnSubTypeChanged.
            formContext.AddFieldEnumLookup(this, BestmixToken.Field_SubType, x => x.SubTypeName, NorrorelEnum.GetAll<BestmixApprovalRoleSubType>(), ApiFunction.ApprovalRoleSetSubType, OnSubTypeChanged)
                .WithDynamicIsVisible(() => IsRecipeWorkflowType)
                .WithIndentation(25);
        }
        else
        {
            formContext.AddFieldText(BestmixToken.Field_SubType, x => x.SubType.DisplayToken.TokenTranslatedValue, DisplayWidth.W300)
                .WithDynamicIsVisible(() => IsRecipeWorkflowType)
                .WithIndentation(25)
                .WithIsReadOnly(true);
        }
    }

    private async Task OnSubTypeChanged(BestmixApprovalRoleSubType arg)
    {
        // A subtype change clears the approval-role users and re-initializes that view model, so
        // it starts over for the new subtype.
        await ApprovalRoleUsersViewModel.CleanAll();
        ApprovalRoleUsersViewModel.Initialize();
    }

    public override Task OnInitialized()
    {
        // Created before the base initialization runs and with the new-entity flag copied at this
        // moment; OnAfterEntityOpened and OnAfterEntitySaved work on it later.
        ApprovalRoleUsersViewModel = new()
        {
            IsNewlyCreatedEntity = IsNewlyCreatedEntity
        };

        return base.OnInitialized();
    }

    /// <summary>
    /// Handler for the validator's BeforeValidate event: the query editor's current filter is
    /// written into the entity first, so validation checks the edited conditions. The filter DTO
    /// must be a ProductFilterGroup for the cast to succeed.
    /// </summary>
    private void OnBeforeValidate(object sender, ApprovalRole entity)
    {
        ProductFilter filter = new((ProductFilterGroup)ConditionsQueryDefinitionControlViewModel.GetFilterDto());
        Entity.SetConditionsFilterJson(filter);

        ConditionsQueryDefinitionControlViewModel.ShowValidationErrors();
    }

    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();

        // The users grid is created before Users is fetched; this works because the grid reads
        // Users lazily through DynamicItems.
        UsersGridContext = CreateUsersGridContext();
        // The initial grid uses the entity's stored used entities; it is recomputed from the
        // filter only when its tab is selected or refreshed.
        UsedEntitiesGridContext = (Entity?.UsedEntities).CreateUsedEntitiesGridContext(false);

        ApprovalRoleValidator approvalRoleValidator = new(this, ApiClient.ListObjectCache, Permissions);
        // Subscribing here means every Validate call, including the one in OnBeforeEntitySave,
        // first syncs the filter from the query editor.
        approvalRoleValidator.BeforeValidate += OnBeforeValidate;
        Validator = approvalRoleValidator;

        // When rights on items selected in the filter are insufficient, a message is shown and the
        // screen closes; the return skips loading the conditions and users.
        if (!await approvalRoleValidator.ValidateSelectedItemsRights(Entity.Filter.FilterGroup))
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.UiLabel_OpenApprovalRoleFilterEntitiesInsufficientRights, BestmixDomainType.QueryDefinition.TranslateToken);
            await TryCloseAsync(null, true);

            return;
        }

        await LoadConditionsQueryDefinitionControl();

        // From here on, the users grid created above shows these users.
        Users = await UserHelper.FetchReferencedUsers(this, Entity, IsNewlyCreatedEntity);

        if (ApprovalRoleUsersViewModel != null)
        {
            ApprovalRoleUsersViewModel.UpdateEntity(Entity);
            await ApprovalRoleUsersViewModel.AfterEntityOpen();
        }
    }

    public override async Task<bool> OnBeforeEntitySave()
    {
        await Validator.Validate(Entity);

        if (HasValidationErrors)
        {
            // Checks run in order: an incomplete query takes precedence over a missing user, and
            // any other error gets the generic save-failed message.
            if (Entity.FieldErrors.Any(x => x.ErrorTokenName == BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete.Name))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete, NorrorelTranslateToken.MsgBox_SaveFailedTitle);
            }
            else if (Entity.FieldErrors.Any(x => x.ErrorTokenName == BestmixToken.UILabel_CannotSaveApprovalRoleNoUserSelected.Name))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.UILabel_CannotSaveApprovalRoleNoUserSelected, NorrorelTranslateToken.MsgBox_SaveFailedTitle);
            }
            else
            {
                ShowSaveFailedMessage(Entity);
            }

            // False reports the save as blocked after the message has been shown.
            return false;
        }

        return true;
    }

    public override async Task OnAfterEntitySaved()
    {
        await base.OnAfterEntitySaved();

        // Resets the query editor's change state, so HasPendingChanges stops reporting the query
        // edits that were just saved.
        ConditionsQueryDefinitionControlViewModel.SetStateToNoChanges();
        ApprovalRoleUsersViewModel?.UpdateEntity(Entity);
    }

    public override async Task OnAfterEntityRefreshed()
    {
        await base.OnAfterEntityRefreshed();
        // After a refresh, the used entities are recomputed only if their tab is currently
        // selected, matching TabChanged.
        if (SelectedTabIndex == _tabIndexUsedEntities)
        {
            SetUsedEntitiesAndCreateGridContext();
        }
    }

    /// <summary>
    /// A view model does not know if its view is active. Therefore detect is done in code-behind and signalled to the view model. When changing tabs it is necessary to recalculate Grid to collect insights. If we try to do this when the tab is not visible, the calculations will fail.
    /// </summary>
    public void TabChanged()
    {
        if (SelectedTabIndex == _tabIndexUsedEntities)
        {
            SetUsedEntitiesAndCreateGridContext();
        }
    }

    private void SetUsedEntitiesAndCreateGridContext()
    {
        // Recomputes the used entities from the entity's conditions filter JSON as a product
        // query, then replaces both the entity's list and the grid.
        Entity.UsedEntities = FilterReferenceHelper.GetUsedEntities(Entity.ConditionsFilterJson, BestmixQueryDefinitionType.ProductQueryDefinition.Name);
        UsedEntitiesGridContext = Entity.UsedEntities.CreateUsedEntitiesGridContext(false);
    }

    private bool HasChangesInQuery()
    {
        // Without update access, or in view mode, query edits never count as pending changes.
        if (!HasAccessUpdate || IsViewMode) { return false; }

        return ConditionsQueryDefinitionControlViewModel?.HasChanges == true;
    }

    public override async Task<bool> HasPendingChanges()
    {
        // The query check runs first, and the base check is awaited only when the query reports no
        // changes; for example, an edited query returns true without calling the base.
        bool hasPendingChanges = HasChangesInQuery();

        if (!hasPendingChanges)
        {
            hasPendingChanges = await base.HasPendingChanges();
        }

        return hasPendingChanges;
    }

    public List<string> GetFieldsOnTab(int tabIndex)
    {
        if (tabIndex == _tabIndexGeneral)
        {
            // The General tab owns every field bound in the header form.
            return TabValidator.GetBoundFields(HeaderFormContext);
        }

        if (tabIndex == _tabIndexConditions)
        {
            // Errors on the Filter property are attributed to the Conditions tab.
            return [nameof(ApprovalRole.Filter)];
        }

        // Users, approval-role users and used-entities tabs report no fields here.
        return [];
    }

    /// <summary>
    /// Sized for ten tabs, above the five indices defined in this class.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    private async Task LoadConditionsQueryDefinitionControl()
    {
        Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories.IViewModelFactory viewModelFactory = await QueryViewModelFactory.CreateInstance(this, () => false, BestmixQueryDefinitionType.ProductQueryDefinition, false, false);
        IViewModelToDtoMapper viewModelToDtoMapper = viewModelFactory.CreateViewModelToDtoMapper();

        // The JSON callback stores the generated filter on the entity and then reloads the editor
        // from Entity.Filter; it refers to this property, which is already assigned by the time
        // the callback runs.
        ConditionsQueryDefinitionControlViewModel = new(this, viewModelFactory, viewModelToDtoMapper, BestmixQueryDefinitionType.ProductQueryDefinition,
            processGeneratedJson: async json =>
            {
                Entity.SetConditionsFilterJson(json);
                await ConditionsQueryDefinitionControlViewModel.LoadFilter(Entity.Filter, false);
            });

        // The initial load is followed by a reset of the change state, so simply opening the role
        // does not count as a pending change.
        await ConditionsQueryDefinitionControlViewModel.LoadFilter(Entity.Filter, false);
        ConditionsQueryDefinitionControlViewModel.SetStateToNoChanges();
    }

    private NorrorelGridContext<ListUser> CreateUsersGridContext()
    {
        NorrorelGridContext<ListUser> gridContext = new();

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Name, x => x.Name).WithWidthInPixels(250);

        gridContext.RowDoubleClicked = async user =>
        {
            // Users without read permission are ignored on double-click rather than opened.
            if (user.HasReadPermission)
            {
                await EditEntity(user);
            }
        };

        // Evaluated whenever the grid asks for items, so later assignments to Users show up
        // without rebuilding the grid.
        gridContext.DynamicItems = () => Users;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ApprovalRole_Edit_UsersGrid);

        return gridContext;
    }
}
