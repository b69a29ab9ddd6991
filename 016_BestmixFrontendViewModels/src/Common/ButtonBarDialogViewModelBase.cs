/*
 * Abstract base for dialog view models that show a button bar. It holds the bar's items and style,
 * window settings, dialog buttons, the result, resizability, icon and a close delegate. Each
 * settable property stores its value and raises PropertyChanged, so a bound view sees every real
 * change.
 */
namespace Bestmix.Frontend.ViewModels.Common;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
public abstract class ButtonBarDialogViewModelBase
    : ViewModelBase,
      IHasButtonBar,
      IHasButtonBarAutomationID,
      IDialog
{
    private NorrorelMenuItemCollection? buttons;
    public NorrorelMenuItemCollection? Buttons
    {
        get => buttons;
        set
        {
            // Static Equals also handles null on either side. The early return means that
            // assigning the same value raises no PropertyChanged.
            if (Equals(buttons, value)) return;
            buttons = value;
            OnPropertyChanged(nameof(Buttons));
        }
    }

    private NorrorelButtonBarStyle buttonBarStyle = NorrorelButtonBarStyle.Large;
    public NorrorelButtonBarStyle ButtonBarStyle
    {
        get => buttonBarStyle;
        set
        {
            if (Equals(buttonBarStyle, value)) return;
            buttonBarStyle = value;
            OnPropertyChanged(nameof(ButtonBarStyle));
        }
    }

    /// <summary>
    /// Worked out on each read from one fixed token, so every derived dialog reports the same
    /// toolbar automation ID.
    /// </summary>
    public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);
   
    private WindowUserSetting? windowUserSetting;
    public WindowUserSetting? WindowUserSetting
    {
        get => windowUserSetting;
        set
        {
            if (Equals(windowUserSetting, value)) return;
            windowUserSetting = value;
            OnPropertyChanged(nameof(WindowUserSetting));
        }
    }

    /// <summary>
    /// The list reference cannot be replaced, but its items can. Adding or removing items raises no
    /// change notification.
    /// </summary>
    public List<DialogButton> DialogButtons { get; } = new();

    private bool dialogResult;
    public bool DialogResult
    {
        get => dialogResult;
        set
        {
            if (dialogResult == value) return;
            dialogResult = value;
            OnPropertyChanged(nameof(DialogResult));
        }
    }

    private bool isResizable;
    public bool IsResizable
    {
        get => isResizable;
        set
        {
            if (isResizable == value) return;
            isResizable = value;
            OnPropertyChanged(nameof(IsResizable));
        }
    }

    /// <summary>
    /// The bool argument passes the close result. This class only stores the delegate and announces
    /// changes to it; it never calls it.
    /// </summary>
    private Func<bool, Task>? closeDialog;
    public Func<bool, Task>? CloseDialog
    {
        get => closeDialog;
        set
        {
            if (Equals(closeDialog, value)) return;
            closeDialog = value;
            OnPropertyChanged(nameof(CloseDialog));
        }
    }

    private NorrorelImage icon;
    public NorrorelImage Icon
    {
        get => icon;
        set
        {
            if (Equals(icon, value)) return;
            icon = value;
            OnPropertyChanged(nameof(Icon));
        }
    }


    /// <summary>
    /// Unlike the toolbar ID, this ID depends on each dialog's DisplayToken from the base class.
    /// </summary>
    public override string AutomationId => AutomationIdHelper.GetAutomationIdForDialog(DisplayToken);
}
