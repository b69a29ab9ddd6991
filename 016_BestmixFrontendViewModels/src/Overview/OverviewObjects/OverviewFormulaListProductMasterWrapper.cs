/*
 * Keeps a flat set of text and timestamp values as properties of an OverviewObject subclass. Code
 * that binds to them can be told when one of them changes. Every setter follows one pattern: it
 * compares the incoming value with the backing field and returns with no side effects when they
 * match. Otherwise it stores the value and then calls the inherited OnPropertyChanged with the
 * property's own name. Nothing is computed or validated here, and no property depends on another,
 * so callers may assign them in any order.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    /// <summary>
    /// There is no constructor and no logic beyond the setters. A fresh instance holds null for all
    /// strings and DateTime.MinValue for both timestamps until a caller assigns them.
    /// </summary>
    public class OverviewFormulaListProductMasterWrapper : OverviewObject
    {
        private string _Code;
        public string Code
        {
            get => _Code;
            set
            {
                // The static string.Equals is ordinal, case-sensitive and null-safe. Assigning
                // null over null is a no-op, while null to empty, or "abc" to "ABC", stores the
                // value and raises a notification.
                if (string.Equals(_Code, value)) return;
                _Code = value;
                // The field is written before notifying, so any code run by OnPropertyChanged that
                // reads Code sees the new value. Using nameof keeps the reported name in step if
                // the property is renamed.
                OnPropertyChanged(nameof(Code));
            }
        }

        private string _Description;
        public string Description
        {
            get => _Description;
            set
            {
                if (string.Equals(_Description, value)) return;
                _Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        private string _ExtendedDescription;
        public string ExtendedDescription
        {
            get => _ExtendedDescription;
            set
            {
                if (string.Equals(_ExtendedDescription, value)) return;
                _ExtendedDescription = value;
                OnPropertyChanged(nameof(ExtendedDescription));
            }
        }

        private string _FolderDisplayValue;
        public string FolderDisplayValue
        {
            get => _FolderDisplayValue;
            set
            {
                if (string.Equals(_FolderDisplayValue, value)) return;
                _FolderDisplayValue = value;
                OnPropertyChanged(nameof(FolderDisplayValue));
            }
        }

        private string _SiteDescriptionOrNoDescription;
        public string SiteDescriptionOrNoDescription
        {
            get => _SiteDescriptionOrNoDescription;
            set
            {
                if (string.Equals(_SiteDescriptionOrNoDescription, value)) return;
                _SiteDescriptionOrNoDescription = value;
                OnPropertyChanged(nameof(SiteDescriptionOrNoDescription));
            }
        }

        private string _CustomerDescriptionOrNoDescription;
        public string CustomerDescriptionOrNoDescription
        {
            get => _CustomerDescriptionOrNoDescription;
            set
            {
                if (string.Equals(_CustomerDescriptionOrNoDescription, value)) return;
                _CustomerDescriptionOrNoDescription = value;
                OnPropertyChanged(nameof(CustomerDescriptionOrNoDescription));
            }
        }

        private string _StatusDescriptionOrNoDescription;
        public string StatusDescriptionOrNoDescription
        {
            get => _StatusDescriptionOrNoDescription;
            set
            {
                if (string.Equals(_StatusDescriptionOrNoDescription, value)) return;
                _StatusDescriptionOrNoDescription = value;
                OnPropertyChanged(nameof(StatusDescriptionOrNoDescription));
            }
        }

        private string _AnimalTypeDescriptionOrNoDescription;
        public string AnimalTypeDescriptionOrNoDescription
        {
            get => _AnimalTypeDescriptionOrNoDescription;
            set
            {
                if (string.Equals(_AnimalTypeDescriptionOrNoDescription, value)) return;
                _AnimalTypeDescriptionOrNoDescription = value;
                OnPropertyChanged(nameof(AnimalTypeDescriptionOrNoDescription));
            }
        }

        private string _ArticleCode;
        public string ArticleCode
        {
            get => _ArticleCode;
            set
            {
                if (string.Equals(_ArticleCode, value)) return;
                _ArticleCode = value;
                OnPropertyChanged(nameof(ArticleCode));
            }
        }

        private string _ArticleDescription;
        public string ArticleDescription
        {
            get => _ArticleDescription;
            set
            {
                if (string.Equals(_ArticleDescription, value)) return;
                _ArticleDescription = value;
                OnPropertyChanged(nameof(ArticleDescription));
            }
        }

        private string _ModifiedByUserName;
        public string ModifiedByUserName
        {
            get => _ModifiedByUserName;
            set
            {
                if (string.Equals(_ModifiedByUserName, value)) return;
                _ModifiedByUserName = value;
                OnPropertyChanged(nameof(ModifiedByUserName));
            }
        }

        private System.DateTime _ModifiedOnLocalTime;
        public System.DateTime ModifiedOnLocalTime
        {
            get => _ModifiedOnLocalTime;
            set
            {
                // DateTime equality compares ticks only and ignores Kind. The same instant tagged
                // with a different Kind therefore counts as unchanged: the field keeps its old
                // Kind and no notification is raised.
                if (System.DateTime.Equals(_ModifiedOnLocalTime, value)) return;
                _ModifiedOnLocalTime = value;
                OnPropertyChanged(nameof(ModifiedOnLocalTime));
            }
        }

        private string _CreatedByUserName;
        public string CreatedByUserName
        {
            get => _CreatedByUserName;
            set
            {
                if (string.Equals(_CreatedByUserName, value)) return;
                _CreatedByUserName = value;
                OnPropertyChanged(nameof(CreatedByUserName));
            }
        }

        private System.DateTime _CreatedOnLocalTime;
        public System.DateTime CreatedOnLocalTime
        {
            get => _CreatedOnLocalTime;
            set
            {
                // The field starts at DateTime.MinValue, so assigning default(DateTime) to a new
                // instance is a no-op and raises nothing. Any other date stores and notifies.
                if (System.DateTime.Equals(_CreatedOnLocalTime, value)) return;
                _CreatedOnLocalTime = value;
                OnPropertyChanged(nameof(CreatedOnLocalTime));
            }
        }

        private string _DebugValue;
        public string DebugValue
        {
            get => _DebugValue;
            set
            {
                // This follows the same compare, store, notify steps as the other strings. A
                // caller that reassigns the same text on every refresh raises a notification only
                // when the text actually differs.
                if (string.Equals(_DebugValue, value)) return;
                _DebugValue = value;
                OnPropertyChanged(nameof(DebugValue));
            }
        }
    }
}
