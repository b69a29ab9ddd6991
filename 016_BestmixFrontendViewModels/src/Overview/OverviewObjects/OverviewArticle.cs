/*
 * Holds the list-row values of one article as bindable properties on an OverviewObject subclass.
 * Every setter follows one pattern: compare the incoming value with the stored field, return with
 * no side effects when they match, otherwise store it and then raise a change notification through
 * the inherited NotifyOfPropertyChange, passing a lambda that names the property. Storing before
 * notifying means any listener that reads the property back sees the new value. No property
 * depends on another, so they can be set in any order.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewArticle : OverviewObject
    {
        private string code;
        private string description;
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
                // Ordinal comparison is case-sensitive and treats two nulls as equal, so "ab" to
                // "AB" notifies while null to null does not; null to an empty string also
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
                // DateTime equality compares ticks only and ignores Kind, so re-assigning the same
                // instant marked Utc instead of Local raises no notification. The field starts at
                // DateTime.MinValue, so a first assignment of that value is silent too.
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
                debugValue = value;
                NotifyOfPropertyChange(() => DebugValue);
            }
        }
    }
}
