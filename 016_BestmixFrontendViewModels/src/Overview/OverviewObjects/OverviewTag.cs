/*
 * Holds the display values of one tag row as bindable properties on top of OverviewObject. Every
 * setter follows the same path: it compares the incoming value with its backing field and returns
 * with no side effect when they are equal. Otherwise it stores the value and calls the inherited
 * OnPropertyChanged with the property's own name, taken from nameof. No property reads another, so
 * they can be set in any order.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewTag : OverviewObject
    {
        #region Properties

        /// <summary>
        /// Backing fields start at their type defaults: null for the strings and DateTime.MinValue
        /// for the two timestamps. Assigning those same values to a fresh instance therefore raises
        /// no notification.
        /// </summary>
        private string _code;
        private string _folderDisplayValue;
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
                // The ordinal comparison matches code unit by code unit, so changing "ab" to "AB"
                // counts as a change, and null and the empty string count as different values.
                if (string.Equals(_code, value, StringComparison.Ordinal)) return;
                _code = value;
                OnPropertyChanged(nameof(Code));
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
                // DateTime.Equals compares ticks only. A value with the same ticks but a different
                // Kind is treated as unchanged, and the stored Kind stays as it was.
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
                if (string.Equals(_debugValue, value, StringComparison.Ordinal)) return;
                _debugValue = value;
                OnPropertyChanged(nameof(DebugValue));
            }
        }

        #endregion
    }
}
