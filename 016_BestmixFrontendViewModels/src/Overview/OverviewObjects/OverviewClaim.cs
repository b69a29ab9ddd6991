/*
 * Exposes the display values of one claim as change-notifying properties of an OverviewObject,
 * with an extended description next to the short one. Each setter stores the value and calls the
 * inherited NotifyOfPropertyChange only when the value differs from the current one, so a
 * redundant assignment raises no notification. Fields keep their defaults until set: null for text
 * and DateTime.MinValue for the two timestamps. Properties are independent and may be assigned in
 * any order.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewClaim : OverviewObject
    {
        /// <summary>
        /// Text fields start null, so assigning null before any other value raises nothing, while
        /// assigning an empty string does.
        /// </summary>
        private string code;
        private string description;
        private string extendedDescription;
        private string folderDisplayValue;
        private string modifiedByUserName;
        private System.DateTime modifiedOnLocalTime;
        private string createdByUserName;
        private System.DateTime createdOnLocalTime;
        private string debugValue;

        public string Code
        {
            get => code;
            set
            {
                if (string.Equals(code, value, System.StringComparison.Ordinal)) return;
                code = value;
                NotifyOfPropertyChange(() => Code);
            }
        }

        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value, System.StringComparison.Ordinal)) return;
                description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public string ExtendedDescription
        {
            get => extendedDescription;
            set
            {
                // Ordinal equality is exact per character, so a change only in letter case, such
                // as "x" to "X", still counts as a change and notifies.
                if (string.Equals(extendedDescription, value, System.StringComparison.Ordinal)) return;
                extendedDescription = value;
                NotifyOfPropertyChange(() => ExtendedDescription);
            }
        }

        public string FolderDisplayValue
        {
            get => folderDisplayValue;
            set
            {
                if (string.Equals(folderDisplayValue, value, System.StringComparison.Ordinal)) return;
                folderDisplayValue = value;
                NotifyOfPropertyChange(() => FolderDisplayValue);
            }
        }

        public string ModifiedByUserName
        {
            get => modifiedByUserName;
            set
            {
                if (string.Equals(modifiedByUserName, value, System.StringComparison.Ordinal)) return;
                modifiedByUserName = value;
                NotifyOfPropertyChange(() => ModifiedByUserName);
            }
        }

        public System.DateTime ModifiedOnLocalTime
        {
            get => modifiedOnLocalTime;
            set
            {
                // DateTime.Equals looks only at ticks, so a value that differs from the stored one
                // only in Kind is treated as unchanged and the field keeps its old Kind.
                if (System.DateTime.Equals(modifiedOnLocalTime, value)) return;
                modifiedOnLocalTime = value;
                NotifyOfPropertyChange(() => ModifiedOnLocalTime);
            }
        }

        public string CreatedByUserName
        {
            get => createdByUserName;
            set
            {
                if (string.Equals(createdByUserName, value, System.StringComparison.Ordinal)) return;
                createdByUserName = value;
                NotifyOfPropertyChange(() => CreatedByUserName);
            }
        }

        public System.DateTime CreatedOnLocalTime
        {
            get => createdOnLocalTime;
            set
            {
                if (System.DateTime.Equals(createdOnLocalTime, value)) return;
                createdOnLocalTime = value;
                NotifyOfPropertyChange(() => CreatedOnLocalTime);
            }
        }

        public string DebugValue
        {
            get => debugValue;
            set
            {
                if (string.Equals(debugValue, value, System.StringComparison.Ordinal)) return;
                // The field is written before the notification so a handler that reads DebugValue
                // during the callback gets the new text, not the old.
                debugValue = value;
                NotifyOfPropertyChange(() => DebugValue);
            }
        }
    }
}
