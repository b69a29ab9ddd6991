using Norrorel.Framework.Frontend.ViewModels.Base;
using System;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
	/// <summary>
	/// Row for the measure overview list. Each setter returns early when the value is unchanged, so
	/// a reload with identical data raises no change events and the grid does not redraw that cell.
	/// </summary>
	public class OverviewMeasure : OverviewObject
	{
			private string _code;
			private string _description;
			private string _extendedDescription;
			private string _folderDisplayValue;
			private string _unitDescriptionOrNoDescription;
			private string _modifiedByUserName;
			private DateTime _modifiedOnLocalTime;
			private string _createdByUserName;
			private DateTime _createdOnLocalTime;
			private string _debugValue;

			/// <summary>
			/// The change is reported under the name taken from the NamesSystemComplete enum, not
			/// from this class, so a binding or column must use that enum member's text as its key.
			/// </summary>
			public string Code { get => _code; set { if (string.Equals(_code, value, StringComparison.Ordinal)) return; _code = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.NamesSystemComplete.Code).ToString()); } }
			public string Description { get => _description; set { if (string.Equals(_description, value, StringComparison.Ordinal)) return; _description = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.NamesSystemComplete.Description).ToString()); } }
			public string ExtendedDescription { get => _extendedDescription; set { if (string.Equals(_extendedDescription, value, StringComparison.Ordinal)) return; _extendedDescription = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.MeasureComplete.ExtendedDescription).ToString()); } }
			/// <summary>
			/// Reported under a literal name rather than an enum member, so renaming this property
			/// without updating the string would leave bound cells stale.
			/// </summary>
			public string FolderDisplayValue  { get => _folderDisplayValue; set { if (string.Equals(_folderDisplayValue, value, StringComparison.Ordinal)) return; _folderDisplayValue = value; NotifyPropertyChanged("FolderDisplayValue"); } }
			/// <summary>
			/// Ordinal comparison treats values that differ only in case or culture as different,
			/// so any such change still raises a notification.
			/// </summary>
			public string UnitDescriptionOrNoDescription { get => _unitDescriptionOrNoDescription; set { if (string.Equals(_unitDescriptionOrNoDescription, value, StringComparison.Ordinal)) return; _unitDescriptionOrNoDescription = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.MeasureComplete.Unit__Description_or_NoDescription).ToString()); } }
			public string ModifiedByUserName { get => _modifiedByUserName; set { if (string.Equals(_modifiedByUserName, value, StringComparison.Ordinal)) return; _modifiedByUserName = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.EntityComplete.ModifiedBy__Expandable__UserName).ToString()); } }
			/// <summary>
			/// DateTime.Equals compares ticks only and ignores Kind, so a value that differs only
			/// in Kind is treated as unchanged and raises no event.
			/// </summary>
			public DateTime ModifiedOnLocalTime { get => _modifiedOnLocalTime; set { if (DateTime.Equals(_modifiedOnLocalTime, value)) return; _modifiedOnLocalTime = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.EntityComplete.ModifiedOn_LocalTime).ToString()); } }
			public string CreatedByUserName { get => _createdByUserName; set { if (string.Equals(_createdByUserName, value, StringComparison.Ordinal)) return; _createdByUserName = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.EntityComplete.CreatedBy__Expandable__UserName).ToString()); } }
			public DateTime CreatedOnLocalTime { get => _createdOnLocalTime; set { if (DateTime.Equals(_createdOnLocalTime, value)) return; _createdOnLocalTime = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.EntityComplete.CreatedOn_LocalTime).ToString()); } }
			public string DebugValue { get => _debugValue; set { if (string.Equals(_debugValue, value, StringComparison.Ordinal)) return; _debugValue = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.EntityComplete.DEBUG).ToString()); } }
	}
}
