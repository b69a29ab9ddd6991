/*
 * Holds the display values of one unit system row as change-notifying properties on top of
 * OverviewObject. These are a code, two descriptions, the folder, audit names and times, and a
 * debug string. Each setter compares against its backing field, returns early on equality, and
 * only then stores the value and calls OnPropertyChanged with the nameof the same property. Values
 * only flow in through these setters, so listeners see exactly one notification per real change.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewUnitSystem : OverviewObject
    {
        #region Properties

        /// <summary>
        /// All fields begin unset: the strings are null and the timestamps are DateTime.MinValue
        /// until the setters assign them.
        /// </summary>
        private string _code;
        private string _description;
        private string _extendedDescription;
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
                // Ordinal equality treats null and "" as different, so replacing a missing code
                // with an empty one counts as a change.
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
                // Assigning the same text again, for example on a refresh, hits this return and
                // leaves listeners undisturbed.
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
                // DateTime.Equals compares only ticks, so the Kind of the first stored value wins
                // when later values carry the same ticks.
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
                // The name reported is DebugValue itself. Passing another property's name here
                // would leave bindings on this property stale.
                if (string.Equals(_debugValue, value, StringComparison.Ordinal)) return;
                _debugValue = value;
                OnPropertyChanged(nameof(DebugValue));
            }
        }

        #endregion
    }
}
