namespace Norrorel.Framework.Frontend.Enums.Dialog
{
	/// <summary>
	/// Represents the ReplaceInputType
	/// </summary>
	public enum ReplaceInputType : byte
	{
		/// <summary>
		/// Int
		/// </summary>
		Int = 0,
		/// <summary>
		/// NullableInt
		/// </summary>
		NullableInt = 1,
		/// <summary>
		/// Double
		/// </summary>
		Double = 2,
		/// <summary>
		/// NullableDouble
		/// </summary>
		NullableDouble = 3,
		/// <summary>
		/// String
		/// </summary>
		String = 4,
		/// <summary>
		/// Enum
		/// </summary>
		Enum = 5,
		/// <summary>
		/// Bool
		/// </summary>
		Bool = 6,
		/// <summary>
		/// Date
		/// </summary>
		Date = 7,
		/// <summary>
		/// FieldList
		/// </summary>
		FieldList = 8,
		/// <summary>
		/// Multilanguage
		/// </summary>
		Multilanguage = 9,
		// Types the callers use that no member above means.
		Decimal = 10, Precision = 11,
		// Other names the callers use for the members above.
		Integer = Int, Percentage = Int,
		NumericDouble = Double, DecimalInput = Double, DecimalPoint = Double, Numeric = Double,
		NumericalDoubleInput = Double, NumericWithDouble = Double, Expression = Double,
		DoubleInitialNotEditable = Double, NumericalRounded = Double, WithNumericalValuesOnlyRoundableValue = Double,
		ReplaceOldValue = Double, AllOnly = Double, ReplaceOption = Double, TextBoxAndSlider = Double,
		CheckBoxAndTextBox = Double,
		Text = String,
		CheckBox = Bool,
		MultilanguageText = Multilanguage, MultiLanguageText = Multilanguage,
		Lookup = Enum, Composition = Enum, GridComboBoxField = Enum,
		KeyValue = FieldList
	}
}
