/*
 * Holds the display values of one user row: code, name, folder, organisation, an active flag,
 * audit data and a debug string. Each is a property that notifies through the inherited
 * OnPropertyChanged. Every setter runs the same guard, store, notify sequence, comparing with its
 * backing field and doing nothing when the value is equal. The properties share no state and
 * trigger no side effects beyond their own notification, so a caller may fill them in any order.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewUser : OverviewObject
    {
        #region Properties

        /// <summary>
        /// Strings start as null, _active as false and the timestamps as DateTime.MinValue, so
        /// assigning those defaults to a new row notifies nothing.
        /// </summary>
        private string _code;
        private string _name;
        private string _folderDisplayValue;
        private string _organisation;
        private bool _active;
        private string _modifiedByUserName;
        private DateTime _modifiedOnLocalTime;
        private string _createdByUserName;
        private DateTime _createdOnLocalTime;
        private string _debugValue;


        public string Code
        {
            get => _code;
            set
            {
                // The comparison is ordinal, so for example "Admin" replacing "admin" is a change,
                // while an identical string from a reload is not.
                if (string.Equals(_code, value, StringComparison.Ordinal)) return;
                _code = value;
                OnPropertyChanged(nameof(Code));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                // Name is kept apart from Code, and changing one never alters or notifies for the
                // other.
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string FolderDisplayValue
        {
            get => _folderDisplayValue;
            set
            {
                if (string.Equals(_folderDisplayValue, value, StringComparison.Ordinal)) return;
                _folderDisplayValue = value;
                OnPropertyChanged(nameof(FolderDisplayValue));
            }
        }

        public string Organisation
        {
            get => _organisation;
            set
            {
                if (string.Equals(_organisation, value, StringComparison.Ordinal)) return;
                _organisation = value;
                OnPropertyChanged(nameof(Organisation));
            }
        }

        public bool Active
        {
            get => _active;
            set
            {
                // A plain bool comparison: only a flip between true and false reaches
                // OnPropertyChanged.
                if (_active == value) return;
                _active = value;
                OnPropertyChanged(nameof(Active));
            }
        }

        public string ModifiedByUserName
        {
            get => _modifiedByUserName;
            set
            {
                if (string.Equals(_modifiedByUserName, value, StringComparison.Ordinal)) return;
                _modifiedByUserName = value;
                OnPropertyChanged(nameof(ModifiedByUserName));
            }
        }

        public DateTime ModifiedOnLocalTime
        {
            get => _modifiedOnLocalTime;
            set
            {
                // Ticks alone decide equality here, so an equal-tick value with another Kind
                // leaves the stored value and its Kind unchanged.
                if (DateTime.Equals(_modifiedOnLocalTime, value)) return;
                _modifiedOnLocalTime = value;
                OnPropertyChanged(nameof(ModifiedOnLocalTime));
            }
        }

        public string CreatedByUserName
        {
            get => _createdByUserName;
            set
            {
                if (string.Equals(_createdByUserName, value, StringComparison.Ordinal)) return;
                _createdByUserName = value;
                OnPropertyChanged(nameof(CreatedByUserName));
            }
        }

        public DateTime CreatedOnLocalTime
        {
            get => _createdOnLocalTime;
            set
            {
                if (DateTime.Equals(_createdOnLocalTime, value)) return;
                _createdOnLocalTime = value;
                OnPropertyChanged(nameof(CreatedOnLocalTime));
            }
        }

        public string DebugValue
        {
            get => _debugValue;
            set
            {
                // The value is stored before notifying, so handlers read the new DebugValue.
                if (string.Equals(_debugValue, value, StringComparison.Ordinal)) return;
                _debugValue = value;
                OnPropertyChanged(nameof(DebugValue));
            }
        }

        #endregion
    }
}
