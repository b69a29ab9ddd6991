/*
 * Describes a menu entry that shows a list of items with an optional filter and a command, and has
 * no translate token of its own. Setters return early on equal values and otherwise call
 * OnPropertyChanged; the filter setter also reports HasFilter, which is derived from the filter.
 * The list is fixed at construction, and disposal disposes the command if it is disposable.
 */
namespace Norrorel.Framework.Frontend.Classes.Menu
{
    using System;
    using System.Collections;
    using System.Linq.Expressions;
    using System.Windows.Input;
    using NorrorelEnums;
    using DynamicQueries;

    public class NorrorelMenuButtonList : NorrorelMenuItem
    {
        /// <summary>
        /// This path displays each list entry unless DisplayMemberPath is changed. It is compared
        /// ordinally, so a change in letter case alone counts as a new value.
        /// </summary>
        private string _displayMemberPath = "DisplayToken.TokenTranslatedValue";
        private NorrorelMenuItemButtonSize _buttonSize;
        private INorrorelFilter _filter;
        private ICommand _command;
        private object _commandParameter;

        /// <summary>
        /// Get-only: the list instance given to the constructor is kept, and no setter exists to
        /// swap it.
        /// </summary>
        public IList Itemlist { get; }
        
        public NorrorelMenuItemButtonSize ButtonSize
        {
            get => _buttonSize;
            set
            {
                if (_buttonSize == value)
                {
                    return;
                }

                _buttonSize = value;
                OnPropertyChanged(nameof(ButtonSize));
            }
        }

        public INorrorelFilter Filter
        {
            get => _filter;
            set
            {
                if (Equals(_filter, value))
                {
                    return;
                }

                _filter = value;
                // HasFilter depends on this field, so it is announced before Filter itself.
                OnPropertyChanged(nameof(HasFilter));
                OnPropertyChanged(nameof(Filter));
            }
        }

        public bool HasFilter
        {
            get { return Filter != null;}
        }

        public string DisplayMemberPath
        {
            get => _displayMemberPath;
            set
            {
                if (string.Equals(_displayMemberPath, value, StringComparison.Ordinal))
                {
                    return;
                }

                _displayMemberPath = value;
                OnPropertyChanged(nameof(DisplayMemberPath));
            }
        }

        public ICommand Command
        {
            get => _command;
            set
            {
                if (Equals(_command, value))
                {
                    return;
                }

                _command = value;
                OnPropertyChanged(nameof(Command));
            }
        }

        public object CommandParameter
        {
            get => _commandParameter;
            set
            {
                if (Equals(_commandParameter, value))
                {
                    return;
                }

                _commandParameter = value;
                OnPropertyChanged(nameof(CommandParameter));
            }
        }

        public NorrorelMenuButtonList(
            IList itemlist,
            INorrorelFilter filter,
            NorrorelImage image,
            ICommand command,
            Expression<Func<bool>> hasAccess)
            : base(NorrorelTranslateToken.Empty, image)
        {
            this.Itemlist = itemlist;
            this.Command = command;
            this.ButtonSize = NorrorelMenuItemButtonSize.All;
            this.Filter = filter;
            // A null access rule becomes one that always grants access.
            HasAccess = hasAccess ?? (() => true);
        }

        public override void Dispose()
        {
            base.Dispose();
            (Command as IDisposable)?.Dispose();
        }
    }
}
