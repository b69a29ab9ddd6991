using Norrorel.Framework.Frontend.ViewModels.Base;
using System;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
	/// <summary>
	/// Row for the nutrient reference table overview list. Each setter raises its event only when
	/// the value really changes.
	/// </summary>
	public class OverviewNutrientReferenceTable : OverviewObject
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
			/// Code and Description report under NamesSystemComplete names, shared with the other
			/// overview rows, so all these lists use the same keys for these columns.
			/// </summary>
			public string Code { get => _code; set { if (string.Equals(_code, value, StringComparison.Ordinal)) return; _code = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.NamesSystemComplete.Code).ToString()); } }
			public string Description { get => _description; set { if (string.Equals(_description, value, StringComparison.Ordinal)) return; _description = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.NamesSystemComplete.Description).ToString()); } }
			public string ExtendedDescription { get => _extendedDescription; set { if (string.Equals(_extendedDescription, value, StringComparison.Ordinal)) return; _extendedDescription = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.NutrientReferenceTableComplete.ExtendedDescription).ToString()); } }
			/// <summary>
			/// Folder changes are reported under the NutrientReferenceTableComplete member name,
			/// which the bound column must use as its key.
			/// </summary>
			public string FolderDisplayValue  { get => _folderDisplayValue; set { if (string.Equals(_folderDisplayValue, value, StringComparison.Ordinal)) return; _folderDisplayValue = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.NutrientReferenceTableComplete.Folder__DisplayValue).ToString()); } }
			public string ModifiedByUserName { get => _modifiedByUserName; set { if (string.Equals(_modifiedByUserName, value, StringComparison.Ordinal)) return; _modifiedByUserName = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.EntityComplete.ModifiedBy__Expandable__UserName).ToString()); } }
			/// <summary>
			/// Equality ignores DateTime.Kind, so only a difference in ticks raises a notification.
			/// </summary>
			public DateTime ModifiedOnLocalTime { get => _modifiedOnLocalTime; set { if (DateTime.Equals(_modifiedOnLocalTime, value)) return; _modifiedOnLocalTime = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.EntityComplete.ModifiedOn_LocalTime).ToString()); } }
			public string CreatedByUserName { get => _createdByUserName; set { if (string.Equals(_createdByUserName, value, StringComparison.Ordinal)) return; _createdByUserName = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.EntityComplete.CreatedBy__Expandable__UserName).ToString()); } }
			public DateTime CreatedOnLocalTime { get => _createdOnLocalTime; set { if (DateTime.Equals(_createdOnLocalTime, value)) return; _createdOnLocalTime = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.EntityComplete.CreatedOn_LocalTime).ToString()); } }
			public string DebugValue { get => _debugValue; set { if (string.Equals(_debugValue, value, StringComparison.Ordinal)) return; _debugValue = value; NotifyPropertyChanged((Norrorel.Framework.Entity.Enums.EntityComplete.DEBUG).ToString()); } }
	}
}
