/*
 * Holds the shared state of view models shown inside a dialog wrapper: title, footer, button
 * overrides, size, resizability and a close callback. Every property raises a change notification
 * when set. The constructor loads a window setting keyed by the dialog's runtime type. Cleanup
 * runs once. The sealed OnCleanup first calls the overridable Cleanup hook, then clears the
 * wrapper, buttons, footer text, override tokens and close callback, then runs the base cleanup.
 * Derived classes adjust behavior through CanCancel, Cancel, CanConfirm and Confirm. By default
 * these allow both actions and confirm with true.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.UserSettings.Controls;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.ViewModels.Base;

public abstract class DialogViewModelBase : ViewModelBase, IDialogWrappable, INorrorelViewModel
{
    /// <summary>
    /// Set once by OnCleanup so that later calls to it do nothing.
    /// </summary>
    private bool _isCleanedUp;

    private NorrorelTranslateToken? _dialogTitle;
    private IList<DialogButton> _customButtons = new List<DialogButton>();
    private string? _footerText;
    private bool? _useModernStyle;
    private NorrorelColor _footerColor = NorrorelColor.NormalText;
    private NorrorelImage _footerImage = NorrorelImage.None;
    private bool _hideFooterBusySpinner;
    private WindowUserSetting _windowUserSetting;
    private IDialog? _wrapperParent;
    private NorrorelTranslateToken? _confirmOverrideToken;
    private NorrorelImage? _confirmOverrideImage;
    private NorrorelTranslateToken? _cancelOverrideToken;
    private NorrorelImage? _cancelOverrideImage;
    private double _height = 600;
    private double _width = 800;
    private bool _isResizable = true;
    private Func<bool, Task>? _closeDialog;
    private bool _reserveSpaceForBottomButtons = true;

    protected DialogViewModelBase()
    {
        // The key comes from GetType(), so each concrete dialog subclass gets its own stored
        // window setting. The 800 and 600 arguments are the same numbers as the default width and
        // height fields.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.GetOrCreateKeyForDialog(GetType()), 800, 600);
    }

    protected sealed override async Task OnCleanup()
    {
        if (!_isCleanedUp)
        {
            // The flag is set before awaiting Cleanup. A second OnCleanup call that arrives while
            // Cleanup is still running therefore returns at once instead of running it twice.
            _isCleanedUp = true;
            await Cleanup();

            // These references are cleared only after the derived Cleanup has finished, so that
            // hook can still use them. Clearing them through the properties also raises change
            // notifications.
            WrapperParent = null;
            // After cleanup CustomButtons is null even though its type is non-nullable, so
            // anything reading it late must handle null.
            CustomButtons = null;
            FooterText = null;
            ConfirmOverrideToken = null;
            CancelOverrideToken = null;
            CloseDialog = null;
            await base.OnCleanup();
        }
    }

    /// <summary>
    /// Hook for cleanup in derived classes. It is called at most once, from OnCleanup, before the
    /// shared references are cleared.
    /// </summary>
    public virtual Task Cleanup()
    {
        return Task.CompletedTask;
    }

    #region Properties

    public NorrorelTranslateToken? DialogTitle
    {
        get => _dialogTitle;
        set
        {
            _dialogTitle = value;
            // DisplayToken is computed from DialogTitle, so both notifications are needed for
            // bindings on either one to refresh.
            OnPropertyChanged(nameof(DisplayToken));
            OnPropertyChanged(nameof(DialogTitle));
        }
    }

    /// <summary>
    /// Falls back to the base display token while no title is set. For example, a null DialogTitle
    /// yields base.DisplayToken.
    /// </summary>
    public override NorrorelTranslateToken? DisplayToken => DialogTitle ?? base.DisplayToken;

    public IList<DialogButton> CustomButtons
    {
        get => _customButtons;
        // Outside code can only add to or remove from the list; the list itself is replaced only
        // during cleanup.
        private set
        {
            _customButtons = value;
            OnPropertyChanged(nameof(CustomButtons));
        }
    }

    public string? FooterText
    {
        get => _footerText;
        protected set
        {
            _footerText = value;
            OnPropertyChanged(nameof(FooterText));
        }
    }

    public bool? UseModernStyle
    {
        get => _useModernStyle;
        set
        {
            _useModernStyle = value;
            OnPropertyChanged(nameof(UseModernStyle));
        }
    }

    public NorrorelColor FooterColor
    {
        get => _footerColor;
        protected set
        {
            _footerColor = value;
            OnPropertyChanged(nameof(FooterColor));
        }
    }

    public NorrorelImage FooterImage
    {
        get => _footerImage;
        protected set
        {
            _footerImage = value;
            OnPropertyChanged(nameof(FooterImage));
        }
    }

    public bool HideFooterBusySpinner
    {
        get => _hideFooterBusySpinner;
        protected set
        {
            _hideFooterBusySpinner = value;
            OnPropertyChanged(nameof(HideFooterBusySpinner));
        }
    }

    public WindowUserSetting WindowUserSetting
    {
        get => _windowUserSetting;
        protected set
        {
            _windowUserSetting = value;
            OnPropertyChanged(nameof(WindowUserSetting));
        }
    }

    public IDialog? WrapperParent
    {
        get => _wrapperParent;
        set
        {
            _wrapperParent = value;
            OnPropertyChanged(nameof(WrapperParent));
        }
    }

    public NorrorelTranslateToken? ConfirmOverrideToken
    {
        get => _confirmOverrideToken;
        set
        {
            _confirmOverrideToken = value;
            OnPropertyChanged(nameof(ConfirmOverrideToken));
        }
    }

    public NorrorelImage? ConfirmOverrideImage
    {
        get => _confirmOverrideImage;
        set
        {
            _confirmOverrideImage = value;
            OnPropertyChanged(nameof(ConfirmOverrideImage));
        }
    }

    public NorrorelTranslateToken? CancelOverrideToken
    {
        get => _cancelOverrideToken;
        set
        {
            _cancelOverrideToken = value;
            OnPropertyChanged(nameof(CancelOverrideToken));
        }
    }

    public NorrorelImage? CancelOverrideImage
    {
        get => _cancelOverrideImage;
        set
        {
            _cancelOverrideImage = value;
            OnPropertyChanged(nameof(CancelOverrideImage));
        }
    }

    public double Height
    {
        get => _height;
        set
        {
            _height = value;
            OnPropertyChanged(nameof(Height));
        }
    }

    public double Width
    {
        get => _width;
        set
        {
            _width = value;
            OnPropertyChanged(nameof(Width));
        }
    }

    public bool IsResizable
    {
        get => _isResizable;
        set
        {
            _isResizable = value;
            OnPropertyChanged(nameof(IsResizable));
        }
    }

    /// <summary>
    /// Cleared during cleanup, so callers must check it for null before invoking it.
    /// </summary>
    public Func<bool, Task>? CloseDialog
    {
        get => _closeDialog;
        set
        {
            _closeDialog = value;
            OnPropertyChanged(nameof(CloseDialog));
        }
    }

    public bool ReserveSpaceForBottomButtons
    {
        get => _reserveSpaceForBottomButtons;
        set
        {
            _reserveSpaceForBottomButtons = value;
            OnPropertyChanged(nameof(ReserveSpaceForBottomButtons));
        }
    }

    #endregion Properties

    #region Dialog functions

    public virtual bool CanCancel => true;
    /// <summary>
    /// The default cancel does nothing, and CanCancel allows it.
    /// </summary>
    public virtual void Cancel()
    {
    }

    public virtual bool CanConfirm => true;
    /// <summary>
    /// The default confirm does no work and completes at once with true.
    /// </summary>
    public virtual Task<bool> Confirm()
    {
        return Task.FromResult(true);
    }

    #endregion Dialog functions

    /// <summary>
    /// Explicit implementation exposes the conductor's screens through INorrorelViewModel without
    /// adding a public member.
    /// </summary>
    IObservableCollection<IScreen> INorrorelViewModel.Items => Items;
}
