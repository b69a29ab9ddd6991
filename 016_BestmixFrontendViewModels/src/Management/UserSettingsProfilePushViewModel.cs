/*
 * Dialog view model that pushes one user settings profile to a chosen set of users for chosen
 * setting categories. On initialization it lists every setting category except task definitions,
 * adds a plus button whose searchable flyout adds users, and builds grid contexts over both
 * collections. The user grid reads UserSelection live, so adding and removing users only edits
 * that collection. Confirming becomes possible once at least one user and one category are
 * selected, and Confirm sends the profile id, the user ids and the selected category names to the
 * push function.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Management
{
    public class UserSettingsProfilePushViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_UserSettingsProfile_PushTitle.WithParams(_userSettingsProfile.DisplayValue);
        public override NorrorelImage Image => BestmixImage.SaveUserSettings;

        private readonly ListUserSettingsProfile _userSettingsProfile;
        /// <summary>
        /// Shared by the user grid, CanConfirm and Confirm; it only changes through AddUsers and
        /// RemoveUsers.
        /// </summary>
        public NorrorelObservableCollection<ListUser> UserSelection { get; } = new();
        public NorrorelObservableCollection<UserSettingCategoryRow> UserSettingCategories { get; } = new();
        /// <summary>
        /// Fetched or created once in the constructor under the push dialog's general grid key.
        /// </summary>
        public IControlUserSetting GeneralGridLayoutUserSetting { get; }

        //Menu
        private NorrorelMenuItemCollection _buttons;
        public NorrorelMenuItemCollection Buttons
        {
            get => _buttons;
            set
            {
                // Assigning the same collection again raises no change notification, so bound
                // views are not refreshed for nothing.
                if (Equals(_buttons, value)) return;
                _buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }

        //Grids
        private INorrorelGridContext _userSelectionGridContext;
        public INorrorelGridContext UserSelectionGridContext
        {
            get => _userSelectionGridContext;
            private set
            {
                if (Equals(_userSelectionGridContext, value)) return;
                _userSelectionGridContext = value;
                OnPropertyChanged(nameof(UserSelectionGridContext));
            }
        }

        private INorrorelGridContext _userSettingsGridContext;
        public INorrorelGridContext UserSettingsGridContext
        {
            get => _userSettingsGridContext;
            private set
            {
                if (Equals(_userSettingsGridContext, value)) return;
                _userSettingsGridContext = value;
                OnPropertyChanged(nameof(UserSettingsGridContext));
            }
        }


        public UserSettingsProfilePushViewModel(ListUserSettingsProfile userSettingsProfile)
        {
            UseModernStyle = false;
            _userSettingsProfile = userSettingsProfile;
            GeneralGridLayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.UserSettingsProfile_Push_GeneralGrid);
        }

        public override async Task OnInitialized()
        {
            // The base initialization finishes before any collections or grids are built here.
            await base.OnInitialized();

            UserSettingCategories.AddRange(NorrorelUserSettingCategory.GetAll().Select(x => new UserSettingCategoryRow(x)));
            // Removed right after filling, so the task definition category can never be selected
            // or reach Confirm.
            UserSettingCategories.RemoveAll(x => x.Category == BestmixUserSettingCategory.TaskDefinition.Name);

            Buttons = new NorrorelMenuItemCollection { CreatePlusButton() };
            UserSelectionGridContext = CreateUserSelectionGridContext();
            // Built after the categories are filled, because the grid context is created over that
            // collection.
            UserSettingsGridContext = CommonGridContexts.CreateGridContextForUserSettingCategorySelection(UserSettingCategories);
        }

        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            var token = BestmixToken.UiLabel_AddUser;
            // The user list is fetched only when the flyout asks for it.
            var userModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListUser>(async () => await GetUsers());
            userModel.Filter = UserHelper.GetDefaultUserFilter();
            // Every pick from the flyout goes through AddUsers, which filters out users already
            // listed.
            userModel.EntitiesSelected += (_, args) => AddUsers(args.Entities);

            var plusButton = NorrorelPlusButtonBuilder.Create(token, userModel);
            return plusButton;
        }

        /// <summary>
        /// Users are loaded only when the flyout asks for them and are sorted by Code for display.
        /// </summary>
        private async Task<List<ListUser>> GetUsers() => (await ApiClient.GetListObjects<ListUser>()).OrderBy(x => x.Code).ToList();

        private void AddUsers(IEnumerable<Norrorel.Framework.ListObjects.IListObject> users)
        {
            // Except yields each distinct user not already in UserSelection, using ListUser's
            // equality, so picking a listed user again adds no second row.
            var usersToAdd = users.Cast<ListUser>().Except(UserSelection);
            UserSelection.AddRange(usersToAdd);
        }

        private INorrorelGridContext CreateUserSelectionGridContext()
        {
            var gridContext = CommonGridContexts.CreateGridContextForEntityIdBlobCollection<ListUser>();
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.UserSettingsProfile_Push_UserSelectionGrid);
            gridContext.ContextMenuItems = new NorrorelMenuItemCollection(
            [
                new NorrorelMenuButton(BestmixToken.UiLabel_RemoveUsers, NorrorelImage.Delete, CommandBuilder.Create(RemoveUsers, key: Key.Delete)),
            ]);
            // The grid reads UserSelection each time it asks for items, rather than a copy taken
            // now.
            gridContext.DynamicItems = () => UserSelection;
            gridContext.ShowAutoFilterRow = false;

            return gridContext;
        }

        private void RemoveUsers(object obj)
        {
            const MsgBoxResult validResult = MsgBoxResult.Yes;
            // The dialog asks a yes/no question with Yes as the valid answer.
            var confirmation = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedUsers, BestmixToken.MsgBox_RemoveSelectedUsersTitle, MsgBoxButton.YesNo, MsgBoxImage.Question, false, false, validResult);

            // Only a true result removes anything; any other answer leaves the selection
            // unchanged.
            if (confirmation == true)
            {
                // Removes the rows selected in the grid, then clears the grid's selected item so
                // it does not point at a removed user.
                UserSelection.RemoveRange(UserSelectionGridContext.SelectedItems.Cast<ListUser>());
                UserSelectionGridContext.ResetSelectedItem();
            }
        }

        /// <summary>
        /// For example, two users with no category ticked keep Confirm disabled until one category
        /// is selected.
        /// </summary>
        public override bool CanConfirm => UserSelection.Any() && UserSettingCategories.Any(x => x.IsSelected);

        public override async Task<bool> Confirm()
        {
            // The arguments go in a fixed order: profile id, user ids, then selected category
            // names; for profile 7, users 3 and 9 and one category "A", that is (7, [3, 9],
            // ["A"]).
            var functionArguments = new FunctionArgument()
                                     .WithInt(_userSettingsProfile.Id)
                                     .WithIntList(UserSelection.Select(x => x.Id))
                                     .WithStringList(UserSettingCategories.Where(x => x.IsSelected).Select(x => x.Category));

            // The call gets a new, empty UserSettingsProfile domain object, and the method returns
            // true once it completes; an exception thrown by the call propagates instead.
            await ExecuteFunction(Domain.ApiFunctions.ApiFunction.PushUserSettingsProfile, new Domain.DomainObjects.UserSettingsProfile(), functionArguments);
            return true;
        }
    }
}
