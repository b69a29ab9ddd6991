/*
 * Hosts a wrapped dialog view model as the active item of a conductor screen and exposes the
 * title, icon, window settings and buttons a classic dialog window binds to. The constructor links
 * the wrapped model to this wrapper, then fills the button list with the wrapped model's custom
 * buttons followed by OK and Cancel, each added only when the wrapped model implements ICanConfirm
 * or ICanCancel. Buttons close the window through CloseDialog, a callback the code showing the
 * window must assign; while it is null, confirm and cancel still run but nothing closes. OnCleanup
 * detaches the wrapped model and drops the callback.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.ViewModels.Wrappers
{
    public sealed class ClassicDialogWrapperViewModel : ViewModelBase, IDialog
    {
        private List<DialogButton> _dialogButtons;
        private bool _dialogResult;
        private Func<bool, Task> _closeDialog;
        private bool _isResizable = true;
        /// <summary>
        /// Default icon, replaced in the constructor when the wrapped model supplies an image.
        /// </summary>
        private NorrorelImage _icon = NorrorelImage.BestmixLogo;
        /// <summary>
        /// Public field returned by the Image override, independent of Icon; changing it raises no
        /// property notification.
        /// </summary>
        public NorrorelImage BackingImage = NorrorelImage.NotSet;
        private IDialogWrappable _wrappedViewModel;

        public List<DialogButton> DialogButtons
        {
            get => _dialogButtons;
            set
            {
                _dialogButtons = value;
                OnPropertyChanged(nameof(DialogButtons));
            }
        }

        public bool DialogResult
        {
            get => _dialogResult;
            set
            {
                _dialogResult = value;
                OnPropertyChanged(nameof(DialogResult));
            }
        }

        public bool IsResizable
        {
            get => _isResizable;
            set { _isResizable = value; OnPropertyChanged(nameof(IsResizable)); }
        }

        private bool _applyZoom = true;

        public bool ApplyZoom
        {
            get => _applyZoom;
            // Zoomer is also announced because its getter depends on ApplyZoom.
            set { _applyZoom = value; OnPropertyChanged(nameof(Zoomer));OnPropertyChanged(nameof(ApplyZoom)); }
        }

        public Func<bool, Task> CloseDialog
        {
            get => _closeDialog;
            set
            {
                _closeDialog = value;
                OnPropertyChanged(nameof(CloseDialog));
            }
        }

        public NorrorelImage Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public IDialogWrappable WrappedViewModel
        {
            get => _wrappedViewModel;
            set
            {
                _wrappedViewModel = value;
                // Properties derived from the wrapped model are announced too, since their getters
                // read it.
                OnPropertyChanged(nameof(WindowUserSetting));
                OnPropertyChanged(nameof(DisplayToken));
                OnPropertyChanged(nameof(AutomationId));
                OnPropertyChanged(nameof(WrappedViewModel));
            }
        }

        public WindowUserSetting WindowUserSetting => WrappedViewModel?.WindowUserSetting;
        /// <summary>
        /// Falls back to MissingToken when nothing is wrapped, for example after cleanup.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => WrappedViewModel?.DisplayToken ?? NorrorelTranslateToken.MissingToken;
        public override NorrorelImage Image => BackingImage;

        public override Zoomer Zoomer
        {
            get
            {
                // Returning null turns zooming off for this dialog.
                if (!ApplyZoom) return null;
                return base.Zoomer;
            }
        }

        public override string AutomationId
        {
            get
            {
                // Computed from DisplayToken, so it changes whenever the wrapped model changes.
                return AutomationIdHelper.GetAutomationIdForDialog(DisplayToken);
            }
        }

        public ClassicDialogWrapperViewModel(IDialogWrappable viewModel)
        {
            Ensure.NotNull(viewModel, "DialogWrapper cannot wrap null");

            // Caliburn.Micro's ConductWith ties the wrapped screen's activation and deactivation
            // to this wrapper.
            viewModel.ConductWith(this);
            WrappedViewModel = viewModel;

            viewModel.WrapperParent = this;

            // Must be set before CreateStandardButtons, which inspects ActiveItem to decide which
            // buttons to add.
            ActiveItem = viewModel;
            // A null or NotSet image keeps the default icon.
            if(viewModel.Image != null && viewModel.Image != NorrorelImage.NotSet) Icon = viewModel.Image;


            DialogButtons = new List<DialogButton>();

            // Custom buttons are added first, so they precede OK and Cancel in the list.
            if (viewModel.CustomButtons != null) DialogButtons.AddRange(viewModel.CustomButtons);
            DialogButtons.AddRange(CreateStandardButtons());
        }

        public override Task OnInitialized()
        {
            return Task.CompletedTask;
        }

        protected override Task OnCleanup()
        {
            if(WrappedViewModel != null)
            {
                // Clears the wrapped model's back reference so it no longer points at this
                // wrapper.
                WrappedViewModel.WrapperParent = null;
            }
            WrappedViewModel = null;
            CloseDialog = null;
            return base.OnCleanup();
        }

        private IList<DialogButton> CreateStandardButtons()
        {
            var buttons = new List<DialogButton>();

            if (ActiveItem is ICanConfirm confirm)
            {
                // Closes with true only when Confirm returns true; a false result keeps the dialog
                // open. The button's enabled state follows CanConfirm.
                var okcommand = CommandBuilder.CreateAsync(async o =>
                {
                    var isok = await confirm.Confirm();
                    if(isok && CloseDialog != null) await CloseDialog?.Invoke(true);
                }, o => confirm.CanConfirm);

                // The label uses the wrapped DialogViewModelBase's override token when present,
                // otherwise the standard Ok token.
                var okDialogButton = new DialogButton((WrappedViewModel as DialogViewModelBase)?.ConfirmOverrideToken ?? NorrorelTranslateToken.Ok, okcommand, ButtonColorStyle.Green, false, true);
                buttons.Add(okDialogButton);
            }

            if (ActiveItem is ICanCancel cancel)
            {
                // Cancel runs synchronously and the dialog then closes with false in every case;
                // enabled state follows CanCancel.
                var cancelCommand = CommandBuilder.Create(o =>
                {
                    cancel.Cancel();
                    CloseDialog?.Invoke(false);
                }, o => cancel.CanCancel);

                var cancelButton = new DialogButton((WrappedViewModel as DialogViewModelBase)?.CancelOverrideToken ?? NorrorelTranslateToken.Cancel, cancelCommand, ButtonColorStyle.Neutral, true);
                buttons.Add(cancelButton);
            }

            return buttons;
        }

        /// <summary>
        /// Explicit interface member exposing the conductor's item collection through
        /// INorrorelViewModel.
        /// </summary>
        IObservableCollection<IScreen> INorrorelViewModel.Items => base.Items;
    }
}
