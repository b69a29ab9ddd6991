/*
 * Holds the overview values of one coefficient set in properties that raise change notifications,
 * derived from OverviewObject. A setter does nothing when the incoming value equals the stored
 * one; otherwise it replaces the field and calls the inherited NotifyOfPropertyChange for that
 * property only. Strings use ordinal equality, where two nulls match but null and an empty string
 * do not, and the two timestamps use DateTime equality. No input is validated, so null text is
 * stored as given.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewCoefficientSet : OverviewObject
    {
        /// <summary>
        /// Each backing field belongs to exactly one property; setting it directly bypasses the
        /// equality check and the notification.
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
                // Case-sensitive, culture-free comparison: "CS1" over "cs1" is a change and
                // notifies.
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
                // Only ticks are compared, so a new value equal in ticks but different in Kind
                // leaves the old value and its Kind in place.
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
                // Before the first assignment this is DateTime.MinValue; setting MinValue then
                // returns here silently.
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
                // Writing the field before notifying keeps the getter consistent with the
                // notification a listener receives.
                if (string.Equals(debugValue, value, System.StringComparison.Ordinal)) return;
                debugValue = value;
                NotifyOfPropertyChange(() => DebugValue);
            }
        }
    }
}
