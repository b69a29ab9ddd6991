/*
 * Presents one record as properties that notify on change, deriving from OverviewObject. Its
 * values are text fields, two integer counters, a ListProductMaster reference, a boolean flag, and
 * creation and modification stamps. All setters share one pattern: compare with the private field,
 * return early when equal, otherwise assign and then call RaisePropertyChanged with the matching
 * key. Strings use ordinal string.Equals, value types use == or DateTime.Equals, and the
 * ListProductMaster reference uses object.Equals. Properties hold separate state, so assignment
 * order does not matter.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ListObjects;
using System;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    /// <summary>
    /// No constructor is declared. Strings and ProductMaster start null, Version and ProductVersion
    /// start at 0, IsActiveProductLabel starts false, and both stamps start at DateTime.MinValue.
    /// </summary>
    public class OverviewLabel : OverviewObject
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
                // Ordinal and case-sensitive with null-safe matching, so "a" to "A" notifies while
                // null to null does not.
                if (string.Equals(_code, value)) { return; }
                _code = value;
                // The store precedes the event so that handlers reading Code get the new value.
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

        private string _siteDescriptionOrNoDescription;
        public string SiteDescriptionOrNoDescription
        {
            get { return _siteDescriptionOrNoDescription; }
            set
            {
                if (string.Equals(_siteDescriptionOrNoDescription, value)) { return; }
                _siteDescriptionOrNoDescription = value;
                RaisePropertyChanged(PropertyKeyValue.SiteDescriptionOrNoDescription);
            }
        }

        private string _customerDescriptionOrNoDescription;
        public string CustomerDescriptionOrNoDescription
        {
            get { return _customerDescriptionOrNoDescription; }
            set
            {
                if (string.Equals(_customerDescriptionOrNoDescription, value)) { return; }
                _customerDescriptionOrNoDescription = value;
                RaisePropertyChanged(PropertyKeyValue.CustomerDescriptionOrNoDescription);
            }
        }

        private int _version;
        public int Version
        {
            get { return _version; }
            set
            {
                // A plain integer comparison. Assigning 0 to a new instance raises nothing, while
                // 0 to 1 raises once.
                if (_version == value) { return; }
                _version = value;
                RaisePropertyChanged(PropertyKeyValue.Version);
            }
        }

        private string _languageDescriptionOrNoDescription;
        public string LanguageDescriptionOrNoDescription
        {
            get { return _languageDescriptionOrNoDescription; }
            set
            {
                if (string.Equals(_languageDescriptionOrNoDescription, value)) { return; }
                _languageDescriptionOrNoDescription = value;
                RaisePropertyChanged(PropertyKeyValue.LanguageDescriptionOrNoDescription);
            }
        }

        private string _labelDefinitionDescriptionOrNoDescription;
        public string LabelDefinitionDescriptionOrNoDescription
        {
            get { return _labelDefinitionDescriptionOrNoDescription; }
            set
            {
                if (string.Equals(_labelDefinitionDescriptionOrNoDescription, value)) { return; }
                _labelDefinitionDescriptionOrNoDescription = value;
                RaisePropertyChanged(PropertyKeyValue.LabelDefinitionDescriptionOrNoDescription);
            }
        }

        /// <summary>
        /// Holds whatever ListProductMaster instance the caller assigns; the class neither creates
        /// nor replaces it on its own.
        /// </summary>
        private ListProductMaster _productMaster;
        public ListProductMaster ProductMaster
        {
            get { return _productMaster; }
            set
            {
                // object.Equals returns true for the same reference or two nulls, and false when
                // only one side is null. Otherwise it defers to ListProductMaster's Equals, so if
                // that type overrides equality, a different instance comparing equal is neither
                // stored nor announced.
                if (Equals(_productMaster, value)) { return; }
                _productMaster = value;
                RaisePropertyChanged(PropertyKeyValue.ProductMaster);
            }
        }

        private int _productVersion;
        public int ProductVersion
        {
            get { return _productVersion; }
            set
            {
                // Compared independently of Version: changing one counter never notifies for the
                // other.
                if (_productVersion == value) { return; }
                _productVersion = value;
                RaisePropertyChanged(PropertyKeyValue.ProductVersion);
            }
        }

        private bool _isActiveProductLabel;
        public bool IsActiveProductLabel
        {
            get { return _isActiveProductLabel; }
            set
            {
                // Starts false, so only assigning true to a fresh instance produces the first
                // notification.
                if (_isActiveProductLabel == value) { return; }
                _isActiveProductLabel = value;
                RaisePropertyChanged(PropertyKeyValue.IsActiveProductLabel);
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
                // DateTime.Equals checks ticks only, so a Kind-only difference is treated as
                // unchanged and the stored Kind survives.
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
                // Repeated identical debug text causes no further events after the first differing
                // assignment.
                if (string.Equals(_debugValue, value)) { return; }
                _debugValue = value;
                RaisePropertyChanged(PropertyKeyValue.DebugValue);
            }
        }

        #endregion Properties
    }
}
