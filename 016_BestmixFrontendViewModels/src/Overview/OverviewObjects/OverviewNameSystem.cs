/*
 * Presents a name-system row in an overview as change-notifying properties over private fields.
 * Each setter returns early when the new value equals the old one; otherwise it writes the field
 * and raises NotifyPropertyChanged from the OverviewObject base under the property's name.
 * Bindings therefore see one notification per actual change and none for repeated assignments.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using System;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
	/// <summary>
	/// This class carries no unit description, unlike the measure row. Every field keeps its type
	/// default until it is assigned.
	/// </summary>
	public class OverviewNameSystem : OverviewObject
	{
			private string _code;
			private string _description;
			private string _extendedDescription;
			private string _folderDisplayValue;
			private string _modifiedByUserName;
			private DateTime _modifiedOnLocalTime;
			private string _createdByUserName;
			private DateTime _createdOnLocalTime;
			private string _debugValue;

			/// <summary>
			/// Ordinal equality treats null and "" as different, so switching between them raises a
			/// notification, while null to null does not.
			/// </summary>
			public string Code { get => _code; set { if (string.Equals(_code, value, StringComparison.Ordinal)) return; _code = value; NotifyPropertyChanged(nameof(Code)); } }
			public string Description { get => _description; set { if (string.Equals(_description, value, StringComparison.Ordinal)) return; _description = value; NotifyPropertyChanged(nameof(Description)); } }
			public string ExtendedDescription { get => _extendedDescription; set { if (string.Equals(_extendedDescription, value, StringComparison.Ordinal)) return; _extendedDescription = value; NotifyPropertyChanged(nameof(ExtendedDescription)); } }
			/// <summary>
			/// The literal "FolderDisplayValue" must stay identical to the property name. Unlike
			/// its siblings, which use nameof, it will not follow a rename automatically.
			/// </summary>
			public string FolderDisplayValue { get => _folderDisplayValue; set { if (string.Equals(_folderDisplayValue, value, StringComparison.Ordinal)) return; _folderDisplayValue = value; NotifyPropertyChanged("FolderDisplayValue"); } }
			public string ModifiedByUserName { get => _modifiedByUserName; set { if (string.Equals(_modifiedByUserName, value, StringComparison.Ordinal)) return; _modifiedByUserName = value; NotifyPropertyChanged(nameof(ModifiedByUserName)); } }
			/// <summary>
			/// DateTime values that differ only in Kind but share their ticks compare equal here,
			/// so no notification fires for such an assignment.
			/// </summary>
			public DateTime ModifiedOnLocalTime { get => _modifiedOnLocalTime; set { if (DateTime.Equals(_modifiedOnLocalTime, value)) return; _modifiedOnLocalTime = value; NotifyPropertyChanged(nameof(ModifiedOnLocalTime)); } }
			public string CreatedByUserName { get => _createdByUserName; set { if (string.Equals(_createdByUserName, value, StringComparison.Ordinal)) return; _createdByUserName = value; NotifyPropertyChanged(nameof(CreatedByUserName)); } }
			public DateTime CreatedOnLocalTime { get => _createdOnLocalTime; set { if (DateTime.Equals(_createdOnLocalTime, value)) return; _createdOnLocalTime = value; NotifyPropertyChanged(nameof(CreatedOnLocalTime)); } }
			public string DebugValue { get => _debugValue; set { if (string.Equals(_debugValue, value, StringComparison.Ordinal)) return; _debugValue = value; NotifyPropertyChanged(nameof(DebugValue)); } }
	}
}
