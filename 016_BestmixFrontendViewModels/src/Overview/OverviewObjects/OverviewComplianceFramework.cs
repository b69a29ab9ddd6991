/*
 * Exposes a compliance framework as an overview row made of properties that notify on change: its
 * code, descriptions and folder text, and who created or last changed it and when. Values arrive
 * only through the setters. Each setter skips input equal to its backing field and otherwise
 * stores the value before calling NotifyOfPropertyChange with a key from OverviewPropertyNames.
 * The class holds no logic beyond that shared pattern.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewComplianceFramework : OverviewObject
    {
        #region Private Fields

        /// <summary>
        /// Strings start null and the two times start at DateTime.MinValue, so an unfilled row
        /// shows those defaults without having notified.
        /// </summary>
        string code;
        string description;
        string extendedDescription;
        string folderDisplayValue;

        string modifiedByUserName;
        System.DateTime modifiedOnLocalTime;
        string createdByUserName;
        System.DateTime createdOnLocalTime;
        string debugValue;
        #endregion

        #region Properties
        public string Code
        {
            get { return code; }
            set
            {
                // Ordinal equality makes the check case-sensitive. Two nulls match and return
                // early, but null against an empty string is a change and notifies.
                if (string.Equals(code, value, System.StringComparison.Ordinal)) { return; }
                // Storing before notifying means a listener reading Code inside its handler sees
                // the new value.
                code = value; this.NotifyOfPropertyChange(OverviewPropertyNames.Code);
            }
        }
        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value, System.StringComparison.Ordinal)) { return; }
                description = value; this.NotifyOfPropertyChange(OverviewPropertyNames.Description);
            }
        }
        public string ExtendedDescription
        {
            get { return extendedDescription; }
            set
            {
                if (string.Equals(extendedDescription, value, System.StringComparison.Ordinal)) { return; }
                extendedDescription = value; this.NotifyOfPropertyChange(OverviewPropertyNames.ExtendedDescription);
            }
        }
        public string FolderDisplayValue
        {
            get { return folderDisplayValue; }
            set
            {
                if (string.Equals(folderDisplayValue, value, System.StringComparison.Ordinal)) { return; }
                // The key passed comes from OverviewPropertyNames, the same key every other
                // overview object uses for FolderDisplayValue.
                folderDisplayValue = value; this.NotifyOfPropertyChange(OverviewPropertyNames.FolderDisplayValue);
            }
        }
        public string ModifiedByUserName { get => modifiedByUserName; set { 
            if(string.Equals(modifiedByUserName, value, System.StringComparison.Ordinal)) { return; }
            modifiedByUserName = value; this.NotifyOfPropertyChange(OverviewPropertyNames.ModifiedByUserName); 
        } }
        public System.DateTime ModifiedOnLocalTime { get => modifiedOnLocalTime; set { 
            // Only ticks are compared, so a time with the same ticks and a different Kind is
            // ignored and the earlier value stays stored.
            if(System.DateTime.Equals(modifiedOnLocalTime, value)) { return; }
            modifiedOnLocalTime = value; this.NotifyOfPropertyChange(OverviewPropertyNames.ModifiedOnLocalTime); 
        } }
        public string CreatedByUserName { get => createdByUserName; set { 
            if(string.Equals(createdByUserName, value, System.StringComparison.Ordinal)) { return; }
            createdByUserName = value; this.NotifyOfPropertyChange(OverviewPropertyNames.CreatedByUserName); 
        } }
        public System.DateTime CreatedOnLocalTime { get => createdOnLocalTime; set { 
            if(System.DateTime.Equals(createdOnLocalTime, value)) { return; }
            createdOnLocalTime = value; this.NotifyOfPropertyChange(OverviewPropertyNames.CreatedOnLocalTime); 
        } }
        public string DebugValue { get => debugValue; set { 
            if(string.Equals(debugValue, value, System.StringComparison.Ordinal)) { return; }
            debugValue = value; this.NotifyOfPropertyChange(OverviewPropertyNames.DebugValue); 
        } }
        #endregion
    }
}
