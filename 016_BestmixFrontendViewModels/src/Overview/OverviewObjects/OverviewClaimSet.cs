/*
 * Presents one claim set as a row of change-notifying properties derived from OverviewObject. Each
 * setter checks whether the new value equals the stored one and stops there if so; otherwise it
 * writes the field and then reports the property through the inherited NotifyOfPropertyChange
 * using a lambda rather than a string, so the named property is checked by the compiler. Default
 * values stay in place until a setter runs: null text and DateTime.MinValue timestamps.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewClaimSet : OverviewObject
    {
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
                // Strings equal under ordinal rules, including two nulls, end the setter with no
                // change and no notification.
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
                // A value that differs only in case or in trailing whitespace is not ordinally
                // equal, so it replaces the stored text and notifies.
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
                // DateTime equality ignores Kind: assigning 10:00 Utc over a stored 10:00 Local
                // with the same ticks returns here, and the field keeps Local.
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
                // The notification follows the assignment so the getter already returns the new
                // timestamp when it is raised.
                NotifyOfPropertyChange(() => CreatedOnLocalTime);
            }
        }

        public string DebugValue
        {
            get => debugValue;
            set
            {
                if (string.Equals(debugValue, value, System.StringComparison.Ordinal)) return;
                // Repeated assignments of the same debug text produce at most one notification, on
                // the first actual change.
                debugValue = value;
                NotifyOfPropertyChange(() => DebugValue);
            }
        }
    }
}
