/*
 * Dialog for pulling a chosen user's settings into a profile. The user is picked through a lookup
 * field or a list dialog, and setting categories are ticked in a grid. Confirm sends the profile
 * id, the user id and the ticked category names to the PullUserSettingsProfile API function.
 * OnInitialized builds the category rows first and then creates the form and grid contexts.
 * CanConfirm is false until a user is chosen and at least one category is ticked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Management;

public class UserSettingsProfilePullViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    private readonly ListUserSettingsProfile _userSettingsProfile;
    private INorrorelFormContext _userSelectionFormContext;
    private INorrorelGridContext _userSettingsGridContext;
    private ListUser _userSelection;

    /// <summary>
    /// The title is formatted with the profile's display value on each read.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken =>
        BestmixToken.UiLabel_UserSettingsProfile_PullTitle.WithParams(_userSettingsProfile.DisplayValue);

    public override NorrorelImage Image => BestmixImage.LoadUserSettings;
    public INorrorelFormContext UserSelectionFormContext
    {
        get => _userSelectionFormContext;
        private set
        {
            if (Equals(_userSelectionFormContext, value))
                return;

            _userSelectionFormContext = value;
            OnPropertyChanged(nameof(UserSelectionFormContext));
        }
    }

    public INorrorelGridContext UserSettingsGridContext
    {
        get => _userSettingsGridContext;
        private set
        {
            if (Equals(_userSettingsGridContext, value))
                return;

            _userSettingsGridContext = value;
            OnPropertyChanged(nameof(UserSettingsGridContext));
        }
    }

    public ListUser UserSelection
    {
        get => _userSelection;
        set
        {
            if (Equals(_userSelection, value))
                return;

            _userSelection = value;
            // CanConfirm depends on the selection, so its change notification is raised together
            // with that of UserSelection.
            OnPropertyChanged(nameof(CanConfirm));
            OnPropertyChanged(nameof(UserSelection));
        }
    }

    /// <summary>
    /// Filled once in OnInitialized. The grid is built over this same collection, so CanConfirm and
    /// Confirm read the IsSelected flags from it.
    /// </summary>
    public NorrorelObservableCollection<UserSettingCategoryRow> UserSettingCategories { get; } = new();



    public UserSettingsProfilePullViewModel(ListUserSettingsProfile userSettingsProfile)
    {
        UseModernStyle = false;
        _userSettingsProfile = userSettingsProfile;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        UserSettingCategories.AddRange(
            NorrorelUserSettingCategory.GetAll().Select(x => new UserSettingCategoryRow(x)));

        // The task-definition category is removed after all categories are added, so it cannot be
        // chosen.
        UserSettingCategories.RemoveAll(x =>
            x.Category == BestmixUserSettingCategory.TaskDefinition.Name);
        
        // The form context is created before the grid context, and both are created after the
        // category rows are filled.
        UserSelectionFormContext = await CreateUserSelectionFormContext();
        UserSettingsGridContext =
            CommonGridContexts.CreateGridContextForUserSettingCategorySelection(UserSettingCategories);
    }

    
    private async Task<INorrorelFormContext> CreateUserSelectionFormContext()
    {
        // The form edits this dialog itself, so the lookup field writes into UserSelection and
        // raises CanConfirm through its setter.
        var formContext = new NorrorelFormContext<UserSettingsProfilePullViewModel>(this);
        var lookupContext = await CommonGridContexts.CreateGridContextForLookupEdit<ListUser>();
        // The lookup and the list dialog use the same default user filter, so both offer the same
        // users.
        lookupContext.FixedFilter = UserHelper.GetDefaultUserFilter();
        lookupContext.SelectFromListCommand = CommandBuilder.CreateAsync(SelectUserFromList);

        formContext.AddFieldLookupedit(BestmixDomainType.User.DisplayToken, x => x.UserSelection, lookupContext,
            DisplayWidth.Width300, SelectUser);

        formContext.Entity = this;

        return formContext;
    }

    private async Task SelectUserFromList()
    {
        var user = await CommonDialogs.SelectFromListSingle<ListUser>(this, UserHelper.GetDefaultUserFilter());

        // A null result leaves the current selection unchanged.
        if (user is not null)
            await SelectUser(user);
    }

    /// <summary>
    /// Returns an already completed task so it fits the asynchronous callback that the lookup field
    /// takes.
    /// </summary>
    private Task SelectUser(ListUser user)
    {
        UserSelection = user;
        return Task.FromResult(true);
    }

    public override bool CanConfirm => UserSelection is not null && UserSettingCategories.Any(x => x.IsSelected);

    public override async Task<bool> Confirm()
    {
        // Argument order is the profile id, then a one-element list with the chosen user's id,
        // then the names of the ticked categories.
        var functionArgument = new FunctionArgument()
            .WithInt(_userSettingsProfile.Id)
            .WithIntList(new List<int?> { UserSelection.Id })
            .WithStringList(UserSettingCategories.Where(x => x.IsSelected)
                .Select(x => x.Category));

        // A new, empty UserSettingsProfile is passed as the entity argument. Confirm returns true
        // once the call has finished.
        await ExecuteFunction(ApiFunction.PullUserSettingsProfile, new UserSettingsProfile(), functionArgument);
        
        return true;
    }
}
