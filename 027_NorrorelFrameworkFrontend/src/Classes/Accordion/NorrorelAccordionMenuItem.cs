/*
 * Holds one entry of the accordion navigation menu: a required translate token, a display name
 * derived from it, an image, an optional command and a nested collection of child items. Each
 * settable property raises a change notification only when its value actually changes, so bound
 * views refresh without redundant events. The accordion context runs an item's Command when that
 * item becomes selected.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.Classes.Accordion
{
    public class NorrorelAccordionMenuItem : PropertyChangedBase, IDisposable
    {
        private string _name;
        private NorrorelImage _image;
        /// <summary>
        /// Starts as an empty collection, so SubItems is non-null unless a caller assigns null.
        /// </summary>
        private NorrorelAccordionMenuItemCollection _subItems = new();
        private ICommand _command;

        public string Name
        {
            get => _name;
            set
            {
                // Ordinal, case-sensitive comparison: "Home" and "home" count as different and
                // both notify.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;

                _name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        public NorrorelTranslateToken Token { get; }

        public NorrorelImage Image
        {
            get => _image;
            set
            {
                if (Equals(_image, value))
                    return;

                _image = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Image)));
            }
        }

        //
        // =================================================
        public ICommand Command
        {
            get => _command;
            // Private, so only the constructor and Dispose can change the command after
            // construction.
            private set
            {
                if (Equals(_command, value))
                    return;

                _command = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Command)));
            }
        }

        //
        // =================================================
        public NorrorelAccordionMenuItemCollection SubItems
        {
            get => _subItems;
            set
            {
                if (Equals(_subItems, value))
                    return;

                _subItems = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubItems)));
            }
        }

        public NorrorelAccordionMenuItem(NorrorelTranslateToken token,
                                      NorrorelImage image,
                                      ICommand command = null)
        {
            // A null token throws before Name, Image or Command are assigned.
            Token = token ?? throw new NorrorelException(NorrorelExceptionCode.WpfFramework,
                "Token cannot be null when trying to instanciate NorrorelAccordionNavigationItem");
            // Name is derived once here; later Name changes leave Token and AutomationId
            // untouched.
            Name = token.TokenName.ConvertToSafeName();
            Image = image;
            Command = command;
        }


        public void Dispose()
        {
            // Going through the setter raises a Command change notification when a command was
            // set.
            Command = null;
        }

        #region AutomationId

        public string AutomationId => AutomationIdHelper.GetAutomationIdForNavigationItem(Token);
        #endregion


    }

    public class NorrorelAccordionMenuItemCollection : NorrorelDisposableList<NorrorelAccordionMenuItem>
    {
    }
}
