/*
 * Presents a configuration as an overview row whose properties notify bound views on change.
 * Besides the common text and audit values, it holds a composed type string and a public flag.
 * Every setter returns early on input equal to its backing field. Otherwise it writes the field
 * and then calls NotifyOfPropertyChange with the key from OverviewPropertyNames.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
	public class OverviewConfiguration : OverviewObject
    {
		#region Private Fields

		string code;
		string description;
		string extendedDescription;
		string folderDisplayValue;

		string configurationComposedType;
		/// <summary>
		/// isPublic starts false, so a row reads as not public until it is set to true. Setting
		/// false on a new object raises no notification.
		/// </summary>
		bool isPublic;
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
				// The comparison is ordinal: case-only changes count as changes, two nulls count
				// as equal, and null versus an empty string notifies.
				if (string.Equals(code, value, System.StringComparison.Ordinal)) { return; }
				// Writing the field before notifying lets handlers read the updated Code.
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
		public string ConfigurationComposedType { get => configurationComposedType; set { 
				if(string.Equals(configurationComposedType, value, System.StringComparison.Ordinal)) { return; }
				configurationComposedType = value; this.NotifyOfPropertyChange(OverviewPropertyNames.ConfigurationComposedType); 
			} }
		public bool IsPublic { get => isPublic; set { 
				// A plain bool comparison: only a switch between true and false stores the value
				// and notifies.
				if(isPublic == value) { return; }
				isPublic = value; this.NotifyOfPropertyChange(OverviewPropertyNames.IsPublic); 
			} }
		public string ModifiedByUserName { get => modifiedByUserName; set { 
				if(string.Equals(modifiedByUserName, value, System.StringComparison.Ordinal)) { return; }
				modifiedByUserName = value; this.NotifyOfPropertyChange(OverviewPropertyNames.ModifiedByUserName); 
			} }
		public System.DateTime ModifiedOnLocalTime { get => modifiedOnLocalTime; set { 
				// DateTime.Equals checks ticks alone, so the same instant with a different Kind
				// returns early and keeps the old value.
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
