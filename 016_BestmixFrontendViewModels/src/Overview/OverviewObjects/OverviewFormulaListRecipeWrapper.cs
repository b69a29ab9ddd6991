/*
 * Uses the same compare, store, notify pattern as the product-master wrapper. This row adds an
 * optional Sequence, a Status text, an integer Version with an ActiveVersion flag and
 * VersionInformation text, and an optional ForecastValue. Each setter leaves the object untouched
 * when the new value equals the stored one. Otherwise it writes the field and then passes the
 * property name to the inherited OnPropertyChanged. No property reads or updates another, so
 * Version, ActiveVersion and VersionInformation are stored independently. Keeping them consistent
 * is up to whoever assigns them.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    /// <summary>
    /// There is no constructor, so a new instance starts with null strings, a null Sequence and
    /// ForecastValue, DateTime.MinValue timestamps, Version 0 and ActiveVersion false.
    /// </summary>
    public class OverviewFormulaListRecipeWrapper : OverviewObject
    {
        private string _Code;
        public string Code
        {
            get => _Code;
            set
            {
                // The comparison is ordinal and null-safe. Null and the empty string count as
                // different values, and so do codes that differ only in letter case.
                if (string.Equals(_Code, value)) return;
                _Code = value;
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

        private int? _Sequence;
        public int? Sequence
        {
            get => _Sequence;
            set
            {
                // Nullable.Equals treats two nulls as equal and null as different from any value.
                // Moving from null to 0 therefore stores and notifies, even though 0 is the int
                // default.
                if (System.Nullable.Equals(_Sequence, value)) return;
                _Sequence = value;
                OnPropertyChanged(nameof(Sequence));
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
                // Equality here compares ticks and ignores Kind. Reassigning the same instant with
                // another Kind keeps the old field unchanged and raises nothing.
                if (System.DateTime.Equals(_ModifiedOnLocalTime, value)) return;
                _ModifiedOnLocalTime = value;
                OnPropertyChanged(nameof(ModifiedOnLocalTime));
            }
        }

        private string _Status;
        public string Status
        {
            get => _Status;
            set
            {
                // Status is stored apart from StatusDescriptionOrNoDescription. Setting one never
                // changes or notifies for the other.
                if (string.Equals(_Status, value)) return;
                _Status = value;
                OnPropertyChanged(nameof(Status));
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
                if (string.Equals(_DebugValue, value)) return;
                _DebugValue = value;
                OnPropertyChanged(nameof(DebugValue));
            }
        }

        private int _version;
        public int Version
        {
            get => _version;
            set
            {
                // This is a plain integer comparison against a field that starts at 0. A first
                // assignment of 0 raises nothing, while assigning 1 and then 2 raises two
                // notifications.
                if (_version == value)
                {
                    return;
                }

                _version = value;
                OnPropertyChanged(nameof(Version));
            }
        }

        private bool _activeVersion;
        public bool ActiveVersion
        {
            get => _activeVersion;
            set
            {
                // A fresh instance holds false, so only assigning true produces the first
                // notification for this flag.
                if (_activeVersion == value)
                {
                    return;
                }

                _activeVersion = value;
                OnPropertyChanged(nameof(ActiveVersion));
            }
        }
        private string _VersionInformation;
        public string VersionInformation
        {
            get => _VersionInformation;
            set
            {
                if (string.Equals(_VersionInformation, value)) return;
                _VersionInformation = value;
                OnPropertyChanged(nameof(VersionInformation));
            }
        }

        private double? _ForecastValue;
        public double? ForecastValue
        {
            get => _ForecastValue;
            set
            {
                // Nullable.Equals compares present values with double.Equals, under which NaN
                // equals NaN and 0.0 equals -0.0. Repeating NaN raises nothing. Assigning -0.0
                // over 0.0 also raises nothing and keeps the stored sign, while null and NaN count
                // as different.
                if (System.Nullable.Equals(_ForecastValue, value)) return;
                _ForecastValue = value;
                OnPropertyChanged(nameof(ForecastValue));
            }
        }
    }
}
