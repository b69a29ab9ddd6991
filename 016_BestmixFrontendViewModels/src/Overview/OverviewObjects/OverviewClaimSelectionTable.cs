/*
 * Carries the overview-row values for a claim selection table as bindable properties on an
 * OverviewObject subclass. Each setter guards with an equality test, returns early when nothing
 * changed, and otherwise updates the backing field before raising a change notification for that
 * property through the inherited NotifyOfPropertyChange. Strings are compared ordinally and the
 * two timestamps with DateTime equality, so what counts as a change depends on the type. No setter
 * validates or trims its input; any value, including null, is stored as given.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewClaimSelectionTable : OverviewObject
    {
        /// <summary>
        /// Each backing field is touched only by its own property's getter and setter; writing a
        /// field directly would skip the notification.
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
                // Under ordinal comparison "A1" and "a1" are different codes, so switching case
                // stores the new value and notifies.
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
                // Only ticks are compared, so the same clock time with a different Kind is
                // ignored; a genuinely different instant is stored and notified.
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
                // Until set, this field is DateTime.MinValue, and assigning MinValue at that point
                // returns early without notifying.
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
                // Null to empty string notifies, because ordinal equality does not treat the two
                // as equal.
                if (string.Equals(debugValue, value, System.StringComparison.Ordinal)) return;
                debugValue = value;
                NotifyOfPropertyChange(() => DebugValue);
            }
        }
    }
}
