/*
 * Dialog that restores the logged-in user's settings, either from the application's default
 * profile or from a chosen public profile. OnInitialized fills the DTO with default-profile
 * values. It then builds the form: a restore-from lookup, plus a profile lookup that is enabled
 * only for the custom choice. It also builds the category selection grid. Choosing a source type
 * toggles the profile lookup, and picking a profile sets ProfileId. The restore command pushes the
 * profile to the current user through an API function, reloads settings through
 * UserSettingsService and then runs the optional callback. Confirm persists the entity after the
 * base confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.Management;

public class UserSettingsProfileRestoreViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Optional callback run after each completed restore; it may be null, which
    /// RestoreSettingsFromProfile checks before invoking it.
    /// </summary>
    private readonly Func<Task> _afterRestoreCallBack;
    /// <summary>
    /// Kept so the restore can read the default profile id again when the command runs.
    /// </summary>
    private ApplicationSettings _applicationSettings;
    private UserSettingsProfileRestoreDto _entity;
    private INorrorelFormContext _actionFormContext;
    private INorrorelGridContext _userSettingsGridContext;
    private ICommand _restoreUserSettingsProfileCommand;
    private bool _isUserSettingsProfileListEnabled;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_UserSettingsProfile_RestoreTitle;

    public UserSettingsProfileRestoreDto Entity
    {
        get => _entity;
        set
        {
            if (Equals(_entity, value))
                return;
            _entity = value;
            OnPropertyChanged(nameof(Entity));
        }
    }

    public INorrorelFormContext ActionFormContext
    {
        get => _actionFormContext;
        private set
        {
            if (Equals(_actionFormContext, value))
                return;
            _actionFormContext = value;
            OnPropertyChanged(nameof(ActionFormContext));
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

    public ICommand RestoreUserSettingsProfileCommand
    {
        get => _restoreUserSettingsProfileCommand;
        set
        {
            if (Equals(_restoreUserSettingsProfileCommand, value))
                return;
            _restoreUserSettingsProfileCommand = value;
            OnPropertyChanged(nameof(RestoreUserSettingsProfileCommand));
        }
    }

    public bool IsUserSettingsProfileListEnabled
    {
        get => _isUserSettingsProfileListEnabled;
        set
        {
            if (_isUserSettingsProfileListEnabled == value)
                return;
            _isUserSettingsProfileListEnabled = value;
            OnPropertyChanged(nameof(IsUserSettingsProfileListEnabled));
        }
    }

    public UserSettingsProfileRestoreViewModel(Func<Task> afterRestoreCallBack)
    {
        _afterRestoreCallBack = afterRestoreCallBack;
        UseModernStyle = false;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        _applicationSettings = new ApplicationSettings(ClientContext);
        // The DTO receives its own ApplicationSettings instance, not the one stored in
        // _applicationSettings.
        Entity = new UserSettingsProfileRestoreDto(UserSettingsService, new ApplicationSettings(ClientContext));
        // The dialog starts on the default profile, with ProfileId preset to it. The profile
        // lookup starts disabled because IsUserSettingsProfileListEnabled is initially false.
        Entity.UserSettingsProfileName = UserSettingsProfileType.DefaultUserSettings.Name;
        Entity.ProfileId = _applicationSettings.DefaultUserSettingsProfileId;
        // This must follow the Entity assignment, because CreateActionFormContext binds the form
        // to Entity and the grid reads Entity.UserSettingCategories.
        ActionFormContext = await CreateActionFormContext();
        // Every category selection change raises CanRestoreFromProfile on the DTO again, so
        // bindings to it are refreshed.
        UserSettingsGridContext = CommonGridContexts.CreateGridContextForUserSettingCategorySelection(Entity.UserSettingCategories, SelectedCategoriesChanged);
    }

    private async Task<INorrorelFormContext> CreateActionFormContext()
    {
        var formContext = new NorrorelFormContext<UserSettingsProfileRestoreDto>(this);

        formContext.AddFieldEnumLookup(BestmixToken.Field_RestoreFrom, x => x.UserSettingsProfileName, NorrorelEnum.GetAll<UserSettingsProfileType>(), OnUserSettingsProfileTypeChanged, DisplayWidth.Width300);

        // The lookup lists only profiles whose Public flag is true; SelectProfileFromList uses the
        // same filter.
        var profileGrid = await CommonGridContexts.CreateGridContextForLookupEdit<ListUserSettingsProfile>(filter: new NorrorelFilter<ListUserSettingsProfile>(x => x.Public, true));
        profileGrid.SelectFromListCommand = CommandBuilder.CreateAsync(SelectProfileFromList);
        // The enabled state is re-evaluated through the delegate, so toggling
        // IsUserSettingsProfileListEnabled enables or disables this field.
        formContext.AddFieldLookupedit(BestmixToken.UiLabel_UserSettingsProfile_RestoreTitle, x => x.Profile, profileGrid, DisplayWidth.Width300, SelectProfile).WithDynamicIsEnabled(() => IsUserSettingsProfileListEnabled);

        // The command is created here, so it stays null until OnInitialized has built the form.
        RestoreUserSettingsProfileCommand = CommandBuilder.CreateAsync(RestoreToDefaultSettingsProfile);

        formContext.Entity = Entity;
        return formContext;
    }

    private Task OnUserSettingsProfileTypeChanged(string arg)
    {
        // Any value other than the two profile type names leaves both the entity and the enabled
        // flag unchanged.
        if (arg == UserSettingsProfileType.CustomUserSettings.Name)
        {
            Entity.UserSettingsProfileName = UserSettingsProfileType.CustomUserSettings.Name;
            IsUserSettingsProfileListEnabled = true;
        }
        else if (arg == UserSettingsProfileType.DefaultUserSettings.Name)
        {
            Entity.UserSettingsProfileName = UserSettingsProfileType.DefaultUserSettings.Name;
            IsUserSettingsProfileListEnabled = false;
        }

        return Task.CompletedTask;
    }
        
    private async Task SelectProfileFromList()
    {
        var userSettingsProfile = await CommonDialogs.SelectFromListSingle<ListUserSettingsProfile>(
            this,
            new NorrorelFilter<ListUserSettingsProfile>(x => x.Public, true));
        // A null result leaves ProfileId as it was.
        if (userSettingsProfile is not null)
        {
            await SelectProfile(userSettingsProfile);
        }
    }

    private Task SelectProfile(ListUserSettingsProfile profile)
    {
        // A null profile clears ProfileId.
        Entity.ProfileId = profile?.Id;
        return Task.FromResult(true);
    }

    private async Task RestoreSettingsFromProfile(int? userSettingProfile, IEnumerable<string> userSettingCategories)
    {
        // The wait cursor stays active through the API call, the settings reload and the callback.
        using(this.WaitCursor.CreateWaitCursor())
        {
            // Arguments in order: the profile id (possibly null), a list holding only the
            // logged-in user's id, the category names, and a true flag.
            var arg = new FunctionArgument()
                .WithInt(userSettingProfile)
                .WithIntList(new List<int>() { ClientContext.Session.LoggedInUserId })
                .WithStringList(userSettingCategories)
                .WithBool(true);

            await ExecuteFunction(ApiFunction.PushUserSettingsProfile, new UserSettingsProfile(), arg);
            // The reload runs after the push, so the client picks up the restored values before
            // the callback runs.
            await UserSettingsService.LoadUserSettings();
            if (_afterRestoreCallBack is not null)
            {
                await _afterRestoreCallBack.Invoke();
            }
        }   
    }

    private void SelectedCategoriesChanged(RowCellValue value)
    {
        Entity.NotifyOfPropertyChange(nameof(Entity.CanRestoreFromProfile));
    }
        
    public async Task RestoreToDefaultSettingsProfile()
    {
        // The default path ignores the grid selection. It deletes the user's current settings
        // first, then pushes the default profile with every category name from
        // NorrorelUserSettingCategory.
        if (Entity.UserSettingsProfileName == UserSettingsProfileType.DefaultUserSettings.Name)
        {
            await UserSettingsService.DeleteUserSettings();
            await RestoreSettingsFromProfile(_applicationSettings.DefaultUserSettingsProfileId, NorrorelUserSettingCategory.GetAll().Select(x=>x.Name));
            return;
        }

        // The custom path sends only the selected categories, so an empty selection sends an empty
        // list. ProfileId is still the default id unless a profile was picked, or null if the
        // lookup was cleared.
        await RestoreSettingsFromProfile(Entity.ProfileId, Entity.UserSettingCategories.Where(x=>x.IsSelected).Select(x=>x.Category));
    }
        
    public override async Task<bool> Confirm()
    {
        var result = await base.Confirm();
        // Persist runs whatever base.Confirm returned.
        Entity.Persist();
        return result;
    }
}
