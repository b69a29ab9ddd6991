/*
 * Holds one nutrient row for an overview grid as properties that notify on change. Setters compare
 * the new value with the backing field: ordinally for strings, with == for the flag, with
 * Nullable.Equals for the sequence and with DateTime.Equals for timestamps. They store the value
 * and call NotifyPropertyChanged from OverviewObject only when it differs. One getter reshapes its
 * stored text on every read, so what a binding displays is not always the raw value that was set.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using System;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
	public class OverviewNutrient : OverviewObject
	{
		private string _code;
		private string _description;
		/// <summary>
		/// The raw text as assigned. Only the AnalysisMethodDescription getter transforms it; the
		/// setter and its equality check work on this untransformed value.
		/// </summary>
		private string _analysisMethodDescription;
		private string _extendedDescription;
		private string _folderDisplayValue;
		private string _unitType;
		private string _domainSubType;
		private bool _userExpressionStoredHasExpression;
		private string _unitDescriptionOrNoDescription;
		/// <summary>
		/// Nullable, so an unset sequence is kept distinct from 0 rather than being folded into it.
		/// </summary>
		private int? _sequence;
		private string _modifiedByUserName;
		private DateTime _modifiedOnLocalTime;
		private string _createdByUserName;
		private DateTime _createdOnLocalTime;
		private string _debugValue;

		public string Code { get => _code; set { if (string.Equals(_code, value, StringComparison.Ordinal)) return; _code = value; NotifyPropertyChanged(nameof(Code)); } }
		public string Description { get => _description; set { if (string.Equals(_description, value, StringComparison.Ordinal)) return; _description = value; NotifyPropertyChanged(nameof(Description)); } }
		/// <summary>
		/// The getter passes the stored text through the
		/// DescriptionOrNoDescriptionWithoutWhiteSpaces extension on every read, so the value read
		/// back can differ from the value written. The setter compares raw stored text. Two raw
		/// inputs can therefore count as a change and notify even when the reshaped results a view
		/// shows would be the same.
		/// </summary>
		public string AnalysisMethodDescription
		{ get => _analysisMethodDescription.DescriptionOrNoDescriptionWithoutWhiteSpaces(); set { if (string.Equals(_analysisMethodDescription, value, StringComparison.Ordinal)) return; _analysisMethodDescription = value; NotifyPropertyChanged(nameof(AnalysisMethodDescription)); } }
			public string ExtendedDescription { get => _extendedDescription; set { if (string.Equals(_extendedDescription, value, StringComparison.Ordinal)) return; _extendedDescription = value; NotifyPropertyChanged(nameof(ExtendedDescription)); } }
			public string FolderDisplayValue  { get => _folderDisplayValue; set { if (string.Equals(_folderDisplayValue, value, StringComparison.Ordinal)) return; _folderDisplayValue = value; NotifyPropertyChanged(nameof(FolderDisplayValue)); } }
			public string UnitType { get => _unitType; set { if (string.Equals(_unitType, value, StringComparison.Ordinal)) return; _unitType = value; NotifyPropertyChanged(nameof(UnitType)); } }
			public string DomainSubType { get => _domainSubType; set { if (string.Equals(_domainSubType, value, StringComparison.Ordinal)) return; _domainSubType = value; NotifyPropertyChanged(nameof(DomainSubType)); } }
			/// <summary>
			/// A plain == check on the bool: setting true twice raises one notification, not two.
			/// </summary>
			public bool UserExpressionStoredHasExpression { get => _userExpressionStoredHasExpression; set { if (_userExpressionStoredHasExpression == value) return; _userExpressionStoredHasExpression = value; NotifyPropertyChanged(nameof(UserExpressionStoredHasExpression)); } }
			public string UnitDescriptionOrNoDescription { get => _unitDescriptionOrNoDescription; set { if (string.Equals(_unitDescriptionOrNoDescription, value, StringComparison.Ordinal)) return; _unitDescriptionOrNoDescription = value; NotifyPropertyChanged(nameof(UnitDescriptionOrNoDescription)); } }
			/// <summary>
			/// Nullable.Equals treats two nulls as equal and null against a number as unequal.
			/// Going from null to 0 notifies, going from 3 to 3 does not, and going from 3 back to
			/// null notifies.
			/// </summary>
			public int? Sequence { get => _sequence; set { if (Nullable.Equals(_sequence, value)) return; _sequence = value; NotifyPropertyChanged(nameof(Sequence)); } }
			public string ModifiedByUserName { get => _modifiedByUserName; set { if (string.Equals(_modifiedByUserName, value, StringComparison.Ordinal)) return; _modifiedByUserName = value; NotifyPropertyChanged(nameof(ModifiedByUserName)); } }
			/// <summary>
			/// Only ticks are compared. A value that differs from the stored one only in
			/// DateTimeKind is ignored and leaves the stored Kind as it was.
			/// </summary>
			public DateTime ModifiedOnLocalTime { get => _modifiedOnLocalTime; set { if (DateTime.Equals(_modifiedOnLocalTime, value)) return; _modifiedOnLocalTime = value; NotifyPropertyChanged(nameof(ModifiedOnLocalTime)); } }
			public string CreatedByUserName { get => _createdByUserName; set { if (string.Equals(_createdByUserName, value, StringComparison.Ordinal)) return; _createdByUserName = value; NotifyPropertyChanged(nameof(CreatedByUserName)); } }
			public DateTime CreatedOnLocalTime { get => _createdOnLocalTime; set { if (DateTime.Equals(_createdOnLocalTime, value)) return; _createdOnLocalTime = value; NotifyPropertyChanged(nameof(CreatedOnLocalTime)); } }
			/// <summary>
			/// DebugValue follows the same ordinal compare, store and notify pattern as the other
			/// strings and has no extra logic.
			/// </summary>
			public string DebugValue { get => _debugValue; set { if (string.Equals(_debugValue, value, StringComparison.Ordinal)) return; _debugValue = value; NotifyPropertyChanged(nameof(DebugValue)); } }
	}
}
