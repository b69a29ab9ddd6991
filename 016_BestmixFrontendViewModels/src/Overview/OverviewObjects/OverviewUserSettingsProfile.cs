/*
 * Holds the display values of one user settings profile row as properties that raise change
 * notifications via the inherited OnPropertyChanged. The values are a code, two descriptions, the
 * folder, a Public flag, audit names and times, and a debug string. Each setter first compares the
 * incoming value with its backing field and leaves at once when they match. Only on a difference
 * does it store the value and pass the nameof its own property, so one assignment raises at most
 * one notification.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewUserSettingsProfile : OverviewObject
    {
        #region Properties

        /// <summary>
        /// The backing fields are touched only by their own setters, so no assignment can skip the
        /// equality check.
        /// </summary>
        private string _code;
        private string _description;
        private string _extendedDescription;
        private string _folderDisplayValue;
        private bool _public;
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
                // The ordinal check counts null and "" as different, and letter case matters, so
                // "x" to "X" notifies.
                if (string.Equals(_code, value, StringComparison.Ordinal)) return;
                _code = value;
                OnPropertyChanged(nameof(Code));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public string ExtendedDescription
        {
            get => _extendedDescription;
            set
            {
                // Texts of any length are compared in full; a change in the last character still
                // counts as a change.
                if (string.Equals(_extendedDescription, value, StringComparison.Ordinal)) return;
                _extendedDescription = value;
                OnPropertyChanged(nameof(ExtendedDescription));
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

        public bool Public
        {
            get => _public;
            set
            {
                // The flag defaults to false, so setting Public to false on a new profile raises
                // nothing, while true does.
                if (_public == value) return;
                _public = value;
                OnPropertyChanged(nameof(Public));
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
                // The check compares ticks only: a Local value and a Utc value with equal ticks
                // match, and the second is ignored.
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
                // Re-assigning an identical debug string stops here, so repeated refreshes raise
                // no notifications.
                if (string.Equals(_debugValue, value, StringComparison.Ordinal)) return;
                _debugValue = value;
                OnPropertyChanged(nameof(DebugValue));
            }
        }

        #endregion
    }
}
