/*
 * Keeps a record's code, descriptions, folder display text, audit names and DateTime stamps, and a
 * debug string as OverviewObject properties that raise change notifications. Every setter checks
 * equality against its backing field and leaves both field and listeners alone when nothing
 * differs. Otherwise it stores the value and then raises the event with that property's key. The
 * properties share no state, so callers can fill them in any order.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using System;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    /// <summary>
    /// The implicit parameterless constructor leaves strings null and both DateTime fields at
    /// DateTime.MinValue.
    /// </summary>
    public class OverviewLabelDefinition : OverviewObject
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
                // Case-sensitive ordinal comparison, so "Lbl" to "LBL" notifies while assigning
                // null over null does not.
                if (string.Equals(_code, value)) { return; }
                _code = value;
                // Notifying after the assignment lets handlers read back the updated Code.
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
                // Ticks are the only thing compared; a value differing from the stored one only in
                // Kind is dropped without notification.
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
                // On a new instance, assigning DateTime.MinValue matches the default and stays
                // silent.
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
                // An unchanged debug string returns early, so no redundant notification is raised.
                if (string.Equals(_debugValue, value)) { return; }
                _debugValue = value;
                RaisePropertyChanged(PropertyKeyValue.DebugValue);
            }
        }

        #endregion Properties
    }
}
