/*
 * Hosts any ICanSave view model in a dialog that adds a button bar and a stored window setting,
 * under a title token and settings key from the caller. Saving and CanSave are forwarded to the
 * wrapped view model, and SaveAndClose chains Save with the inherited TryCloseAsync. The buttons
 * and window setting are assigned in OnInitialized, not the constructor, so they stay null until
 * initialization runs.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.EntityProcessing;

public class ProcessingWrapperDialogViewModel : ViewModelBase, ICanSaveAndClose, ICanSave, ICanClose, IHasWindowUserSetting, IHasButtonBar, IHasButtonBarAutomationID
{
    private readonly NorrorelTranslateToken _displayToken;
    private readonly NorrorelUserSettingKey _userSettingKey;

    private ICanSave _wrappedViewModel;

    public ICanSave WrappedViewModel
    {
        get => _wrappedViewModel;
        protected set
        {
            if (Equals(_wrappedViewModel, value))
            {
                return;
            }

            _wrappedViewModel = value;
            // CanSave reads through the wrapped model, so replacing that model announces CanSave
            // too; a change of CanSave inside the wrapped model raises nothing here.
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanSave)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(WrappedViewModel)));
        }
    }

    private WindowUserSetting _windowUserSetting;

    public WindowUserSetting WindowUserSetting
    {
        get => _windowUserSetting;
        protected set
        {
            if (Equals(_windowUserSetting, value))
            {
                return;
            }

            _windowUserSetting = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(WindowUserSetting)));
        }
    }

    private NorrorelMenuItemCollection _buttons;

    public NorrorelMenuItemCollection Buttons
    {
        get => _buttons;

        set
        {
            if (Equals(_buttons, value))
            {
                return;
            }

            _buttons = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Buttons)));
        }
    }

    public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);
    public override NorrorelTranslateToken DisplayToken => _displayToken;
    public override NorrorelImage Image => BestmixImage.BatchProcessing;

    public ProcessingWrapperDialogViewModel(
        ICanSave wrappedViewModel,
        NorrorelTranslateToken displayToken,
        NorrorelUserSettingKey userSettingKey)
    {
        WrappedViewModel = wrappedViewModel;
        _displayToken = displayToken;
        _userSettingKey = userSettingKey;
    }

    public override Task OnInitialized()
    {
        Buttons = CreateButtons();
        // The constructor's key identifies the stored window setting, and 800 and 600 are handed
        // to the settings service together with it.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(_userSettingKey, 800, 600);
        // Base initialization runs only after the buttons and window setting are assigned.
        return base.OnInitialized();
    }

    private NorrorelMenuItemCollection CreateButtons()
    {
        var result = new NorrorelMenuItemCollection();
        // Each button gets an always-true condition, so this check never disables it; 10, 20 and
        // 50 go to the builders as given, and the collection holds save-and-close, save, close in
        // that order.
        var createSaveClose = ButtonBuilder.CreateSaveCloseButton(this, () => true, 10);
        var createSave = ButtonBuilder.CreateSaveButton(this, () => true, 20);
        var createClose = ButtonBuilder.CreateCloseButton(this, () => true, 50);

        result.Add(createSaveClose);
        result.Add(createSave);
        result.Add(createClose);

        return result;
    }

    public bool CanSave => WrappedViewModel.CanSave;

    public Task<bool> Save()
    {
        // Returns the wrapped model's task directly, so its result and any exception reach the
        // caller unchanged.
        return WrappedViewModel.Save();
    }

    /// <summary>
    /// Closes after the save task finishes, only when Save returns true.
    /// </summary>
    public async Task SaveAndClose()
    {
        if (!await Save())
        {
            return;
        }

        await TryCloseAsync();
    }
}
