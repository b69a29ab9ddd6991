/*
 * Describes one dialog button as a bindable object. Its text and tooltip come from a translate
 * token. Its command, enabled state and colour style can change at runtime and raise
 * PropertyChanged. Its cancel and default roles are fixed at construction.
 */
using System.ComponentModel;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;

namespace Norrorel.Framework.Frontend.Classes {
    public class DialogButton : INotifyPropertyChanged {
        public NorrorelTranslateToken Token { get; }

        /// <summary>
        /// Text and tooltip are read from the token on each access and are never raised through
        /// PropertyChanged, so a bound view only sees a new translation when it rereads them.
        /// </summary>
        public string ButtonText => Token.TokenTranslatedValue;

        public string Tooltip => Token.TokenTranslatedTooltip;

        private ICommand _command;

        public ICommand Command {
            get => _command;
            set {
                if (Equals(_command, value)) return;
                _command = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Command)));
                // Gives an unnamed INorrorelCommand the token's enum name; a command that already
                // has a name keeps it.
                if(value is INorrorelCommand cmd && cmd.Name == null) {
                    // The explicit cast to NorrorelEnum supplies the name, and the
                    // null-conditional leaves the name null when Token is null.
                    cmd.Name = ((NorrorelEnum)Token)?.Name;
                }
            }
        }

        public bool IsCancel { get; }

        public bool IsDefault { get; }

        private bool _isEnabled ;
        public bool IsEnabled {
            get => _isEnabled;
            set {
                if (_isEnabled == value) return;
                _isEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEnabled)));
            }
        }

        private ButtonColorStyle _colorStyle;

        public ButtonColorStyle ColorStyle {
            get => _colorStyle;
            set {
                if (_colorStyle == value) return;
                _colorStyle = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ColorStyle)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Token is assigned before Command because the Command setter reads Token to name an
        /// unnamed command. Events raised here have no subscribers yet.
        /// </summary>
        public DialogButton(NorrorelTranslateToken token, ICommand command, ButtonColorStyle colorStyle = ButtonColorStyle.Secondary, bool isCancel = false, bool isDefault = false, bool isEnabled = true) {
            Token = token;
            IsCancel = isCancel;
            IsDefault = isDefault;
            Command = command;
            IsEnabled = isEnabled;
            ColorStyle = colorStyle;
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
