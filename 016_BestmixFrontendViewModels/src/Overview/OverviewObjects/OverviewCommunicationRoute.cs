/*
 * Holds one communication route's values for an overview row as properties that tell bound views
 * when they change, on top of OverviewObject. Every setter compares the incoming value with its
 * backing field and returns early when they match. Otherwise it stores the value and calls
 * NotifyOfPropertyChange with the matching key from OverviewPropertyNames, so a refresh that
 * repeats the same data raises no notifications.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewCommunicationRoute : OverviewObject
    {
        #region Private Fields

        /// <summary>
        /// Backing fields start as null for strings and DateTime.MinValue for dates until a setter
        /// writes them. Only the setters notify, so these defaults never produce a notification.
        /// </summary>
        string code;
        string description;
        string extendedDescription;
        string folderDisplayValue;

		string domainSubType;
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
				// Ordinal comparison is case-sensitive and ignores culture, so changing "ab" to
				// "AB" stores and notifies. Two nulls count as equal and return early, while
				// changing null to an empty string counts as a change.
				if (string.Equals(code, value, System.StringComparison.Ordinal)) { return; }
				// The field is written before the notification so a listener that reads Code in
				// its handler already gets the new text.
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
				folderDisplayValue = value; this.NotifyOfPropertyChange(OverviewPropertyNames.FolderDisplayValue);
			}
		}
		public string DomainSubType { get => domainSubType; set { 
				if(string.Equals(domainSubType, value, System.StringComparison.Ordinal)) { return; }
				domainSubType = value; this.NotifyOfPropertyChange(OverviewPropertyNames.DomainSubType); 
			} }
		public string ModifiedByUserName { get => modifiedByUserName; set { 
				if(string.Equals(modifiedByUserName, value, System.StringComparison.Ordinal)) { return; }
				modifiedByUserName = value; this.NotifyOfPropertyChange(OverviewPropertyNames.ModifiedByUserName); 
			} }
		public System.DateTime ModifiedOnLocalTime { get => modifiedOnLocalTime; set { 
				// DateTime.Equals compares ticks only. A value with the same ticks but a different
				// Kind is treated as unchanged and not stored, so the old Kind stays.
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
