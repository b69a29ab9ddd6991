/*
 * Holds one record's values as change-notifying properties on top of OverviewObject: text
 * properties plus two DateTime stamps for creation and modification. Every setter takes the same
 * path. It compares the incoming value with its backing field and returns at once when they are
 * equal. Otherwise it stores the value and then calls the inherited RaisePropertyChanged with that
 * property's key. No property reads or writes another's field, so callers may assign them in any
 * order, and only a real change produces a notification.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using System;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    /// <summary>
    /// No constructor is declared, so instances use the parameterless default one. Every string
    /// starts as null and both DateTime fields start as DateTime.MinValue until a caller assigns
    /// them.
    /// </summary>
    public class OverviewIngredientPricelist : OverviewObject
    {
        #region Constructor

        #endregion Constructor

        #region Properties

        private string _code;
        public string Code
        {
            get { return _code; }
            set
            {
                // The static string.Equals is ordinal and case-sensitive, and it treats two nulls
                // as equal. Assigning null to a fresh instance raises nothing, while changing
                // "abc" to "ABC", or null to "", does raise.
                if (string.Equals(_code, value)) { return; }
                _code = value;
                // The field is written before the notification so that a handler reading Code
                // during the event already sees the new value. Swapping the two lines would hand
                // listeners the old one.
                RaisePropertyChanged(PropertyKeyValue.Code);
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Equals(_description, value)) { return; }
                _description = value;
                RaisePropertyChanged(PropertyKeyValue.Description);
            }
        }

        private string _extendedDescription;
        public string ExtendedDescription
        {
            get { return _extendedDescription; }
            set
            {
                if (string.Equals(_extendedDescription, value)) { return; }
                _extendedDescription = value;
                RaisePropertyChanged(PropertyKeyValue.ExtendedDescription);
            }
        }

        private string _folderDisplayValue;
        public string FolderDisplayValue
        {
            get { return _folderDisplayValue; }
            set
            {
                if (string.Equals(_folderDisplayValue, value)) { return; }
                _folderDisplayValue = value;
                RaisePropertyChanged(PropertyKeyValue.FolderDisplayValue);
            }
        }

        private string _customerDescriptionOrNoDescription;
        public string CustomerDescriptionOrNoDescription
        {
            get { return _customerDescriptionOrNoDescription; }
            set
            {
                // The value is stored exactly as given; the setter substitutes no text of its own,
                // so listeners see whatever the caller supplied.
                if (string.Equals(_customerDescriptionOrNoDescription, value)) { return; }
                _customerDescriptionOrNoDescription = value;
                RaisePropertyChanged(PropertyKeyValue.CustomerDescriptionOrNoDescription);
            }
        }

        private string _statusDescriptionOrNoDescription;
        public string StatusDescriptionOrNoDescription
        {
            get { return _statusDescriptionOrNoDescription; }
            set
            {
                if (string.Equals(_statusDescriptionOrNoDescription, value)) { return; }
                _statusDescriptionOrNoDescription = value;
                RaisePropertyChanged(PropertyKeyValue.StatusDescriptionOrNoDescription);
            }
        }

        private string _unitDescriptionOrNoDescription;
        public string UnitDescriptionOrNoDescription
        {
            get { return _unitDescriptionOrNoDescription; }
            set
            {
                if (string.Equals(_unitDescriptionOrNoDescription, value)) { return; }
                _unitDescriptionOrNoDescription = value;
                RaisePropertyChanged(PropertyKeyValue.UnitDescriptionOrNoDescription);
            }
        }

        private string _modifiedByUserName;
        public string ModifiedByUserName
        {
            get { return _modifiedByUserName; }
            set
            {
                if (string.Equals(_modifiedByUserName, value)) { return; }
                _modifiedByUserName = value;
                RaisePropertyChanged(PropertyKeyValue.ModifiedByUserName);
            }
        }

        private DateTime _modifiedOnLocalTime;
        public DateTime ModifiedOnLocalTime
        {
            get { return _modifiedOnLocalTime; }
            set
            {
                // DateTime.Equals compares only ticks and ignores Kind. The same instant passed as
                // Local instead of Unspecified counts as no change, and the stored Kind stays as
                // it was.
                if (DateTime.Equals(_modifiedOnLocalTime, value)) { return; }
                _modifiedOnLocalTime = value;
                RaisePropertyChanged(PropertyKeyValue.ModifiedOnLocalTime);
            }
        }

        private string _createdByUserName;
        public string CreatedByUserName
        {
            get { return _createdByUserName; }
            set
            {
                if (string.Equals(_createdByUserName, value)) { return; }
                _createdByUserName = value;
                RaisePropertyChanged(PropertyKeyValue.CreatedByUserName);
            }
        }

        private DateTime _createdOnLocalTime;
        public DateTime CreatedOnLocalTime
        {
            get { return _createdOnLocalTime; }
            set
            {
                if (DateTime.Equals(_createdOnLocalTime, value)) { return; }
                _createdOnLocalTime = value;
                RaisePropertyChanged(PropertyKeyValue.CreatedOnLocalTime);
            }
        }

        private string _debugValue;
        public string DebugValue
        {
            get { return _debugValue; }
            set
            {
                // Assigning the same text several times in a row notifies only on the first
                // assignment that actually differs.
                if (string.Equals(_debugValue, value)) { return; }
                _debugValue = value;
                RaisePropertyChanged(PropertyKeyValue.DebugValue);
            }
        }

        #endregion Properties
    }
}
