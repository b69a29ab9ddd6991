/*
 * Dialog that maintains an editable list of users shown in a one-column grid. OnInitialized builds
 * the add button and then the grid. Users picked in the searchable flyout arrive through
 * OnAddEntity and are appended unless already present. The grid's context menu or the Delete key
 * removes the selected rows.
 */
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Management;

[UseViewFrom(typeof(SelectEntitiesDialogViewModel<,>))]
public class SelectUsersDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    public NorrorelObservableCollection<ListUser> Users { get; }

    private NorrorelGridContext<ListUser> _entitiesCtx;
    public NorrorelGridContext<ListUser> EntitiesCtx
    {
        get => _entitiesCtx;
        protected set
        {
            // Raises the change notification only when a different grid context is assigned.
            if (object.Equals(_entitiesCtx, value))
                return;
            _entitiesCtx = value;
            OnPropertyChanged(nameof(EntitiesCtx));
        }
    }

    private NorrorelMenuItemCollection _buttons;
    public NorrorelMenuItemCollection Buttons
    {
        get => _buttons;
        private set
        {
            if (Equals(_buttons, value))
                return;
            _buttons = value;
            OnPropertyChanged(nameof(Buttons));
        }
    }

    public override NorrorelImage Image { get; }

    public override NorrorelTranslateToken DisplayToken { get; }

    public NorrorelUserSettingKey GridUserSettingKey { get; }

    public NorrorelTranslateToken RemoveEntitiesToken { get; }

    public SelectUsersDialogViewModel(NorrorelImage image, NorrorelTranslateToken displayToken, NorrorelUserSettingKey gridUserSettingKey, NorrorelTranslateToken removeEntitiesToken, IEnumerable<ListUser> users)
    {
        UseModernStyle = false;
        Image = image;
        DisplayToken = displayToken;
        GridUserSettingKey = gridUserSettingKey;
        RemoveEntitiesToken = removeEntitiesToken;
        Users = new NorrorelObservableCollection<ListUser>(users);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        CreateButtons();
        // CreateGridCtx is virtual so subclasses can supply another grid; it stores the result in
        // EntitiesCtx, which RemoveEntities depends on.
        CreateGridCtx();
    }

    private void CreateButtons()
    {
        var menu = new NorrorelMenuItemCollection();

        var selectUsersViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListUser>();
        selectUsersViewModel.Filter = UserHelper.GetDefaultUserFilter();
        // The flyout reports its picks through this event, and OnAddEntity merges them into Users.
        selectUsersViewModel.EntitiesSelected += OnAddEntity;

        NorrorelMenuFlyoutButton addButton = NorrorelPlusButtonBuilder.Create(NorrorelDomainType.GetByType(typeof(ListUser)).TranslateToken, selectUsersViewModel);

        menu.Add(addButton);

        Buttons = menu;
    }

    protected virtual void CreateGridCtx()
    {
        var gridContext = new NorrorelGridContext<ListUser>();

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Name, x => x.Name).WithWidthInPixels(100);
        
        // Grid settings are fetched, or created, under the key given by the caller.
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(GridUserSettingKey);
        // The grid shows Users itself, so additions to and removals from that collection are what
        // the grid displays.
        gridContext.Items = Users;

        // Removal is always enabled and is also bound to the Delete key; it acts on whatever rows
        // are selected.
        gridContext.ContextMenuItems = new NorrorelMenuItemCollection {
            new NorrorelMenuButton(RemoveEntitiesToken, NorrorelImage.Delete,
                                CommandBuilder.Create(RemoveEntities, null, Key.Delete),
                                () => true)
        };

        EntitiesCtx = gridContext;
    }

    private void OnAddEntity(object sender, EntitiesSelectedEventArgs e)
    {
        foreach (ListUser user in e.Entities.Cast<ListUser>())
            if (user != null && Users.All(x => x.Id != user.Id))
                Users.Add(user);
    }

    private void RemoveEntities()
    {
        Users.RemoveRange(EntitiesCtx.SelectedItems);
        // Clears the grid selection, which still refers to the rows just removed.
        EntitiesCtx.ResetSelectedItem();
    }
}
