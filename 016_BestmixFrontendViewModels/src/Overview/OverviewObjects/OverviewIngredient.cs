/*
 * Holds a row of text values, an optional validity window made of two nullable dates, and creation
 * and modification stamps, as properties of an OverviewObject subclass. Each setter compares the
 * incoming value with its backing field and exits early when they are equal. Otherwise it stores
 * the value and then calls the inherited OnPropertyChanged with the property's name, so repeated
 * assignments of the same value produce no notifications. Nothing is derived, converted or
 * validated here, and the properties can be filled in any order.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    /// <summary>
    /// There is no constructor, so a new instance has null strings, null ValidFromLocal and
    /// ValidTillLocal, and DateTime.MinValue in both timestamps.
    /// </summary>
    public class OverviewIngredient : OverviewObject
    {
        private string _Code;
        public string Code
        {
            get => _Code;
            set
            {
                // The static string.Equals is ordinal and null-safe. Null over null does nothing,
                // while null versus empty, or a change only in letter case, stores and notifies.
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

        /// <summary>
        /// This value is kept separately from CustomerDescriptionOrNoDescription. Each has its own
        /// field and notification, and setting one leaves the other unchanged.
        /// </summary>
        private string _ReportCustomerDescriptionOrNoDescription;
        public string ReportCustomerDescriptionOrNoDescription
        {
            get => _ReportCustomerDescriptionOrNoDescription;
            set
            {
                if (string.Equals(_ReportCustomerDescriptionOrNoDescription, value)) return;
                _ReportCustomerDescriptionOrNoDescription = value;
                OnPropertyChanged(nameof(ReportCustomerDescriptionOrNoDescription));
            }
        }

        private string _CoefficientSetDescriptionOrNoDescription;
        public string CoefficientSetDescriptionOrNoDescription
        {
            get => _CoefficientSetDescriptionOrNoDescription;
            set
            {
                if (string.Equals(_CoefficientSetDescriptionOrNoDescription, value)) return;
                _CoefficientSetDescriptionOrNoDescription = value;
                OnPropertyChanged(nameof(CoefficientSetDescriptionOrNoDescription));
            }
        }

        private string _IngredientTemplateDescriptionOrNoDescription;
        public string IngredientTemplateDescriptionOrNoDescription
        {
            get => _IngredientTemplateDescriptionOrNoDescription;
            set
            {
                if (string.Equals(_IngredientTemplateDescriptionOrNoDescription, value)) return;
                _IngredientTemplateDescriptionOrNoDescription = value;
                OnPropertyChanged(nameof(IngredientTemplateDescriptionOrNoDescription));
            }
        }

        private System.DateTime? _ValidFromLocal;
        public System.DateTime? ValidFromLocal
        {
            get => _ValidFromLocal;
            set
            {
                // With Nullable.Equals, clearing an already-null date is a no-op. Going from null
                // to any date, or from a date back to null, stores and notifies.
                if (System.Nullable.Equals(_ValidFromLocal, value)) return;
                _ValidFromLocal = value;
                OnPropertyChanged(nameof(ValidFromLocal));
            }
        }

        private System.DateTime? _ValidTillLocal;
        public System.DateTime? ValidTillLocal
        {
            get => _ValidTillLocal;
            set
            {
                // The two validity dates are stored independently. The setters neither compare
                // them with each other nor adjust their order, so a caller can set ValidTillLocal
                // before ValidFromLocal.
                if (System.Nullable.Equals(_ValidTillLocal, value)) return;
                _ValidTillLocal = value;
                OnPropertyChanged(nameof(ValidTillLocal));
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
                // DateTime equality ignores Kind and looks only at ticks. Reassigning the same
                // instant with another Kind leaves the stored value and its Kind as they were.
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
                // Because the field starts at DateTime.MinValue, assigning default(DateTime) to a
                // new instance raises no notification. Any other date stores and notifies.
                if (System.DateTime.Equals(_CreatedOnLocalTime, value)) return;
                _CreatedOnLocalTime = value;
                OnPropertyChanged(nameof(CreatedOnLocalTime));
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

        private string _DebugValue;
        public string DebugValue
        {
            get => _DebugValue;
            set
            {
                // The field is written before OnPropertyChanged runs, so code reacting to the
                // notification reads the new text. An identical value returns before either step.
                if (string.Equals(_DebugValue, value)) return;
                _DebugValue = value;
                OnPropertyChanged(nameof(DebugValue));
            }
        }
    }
}
