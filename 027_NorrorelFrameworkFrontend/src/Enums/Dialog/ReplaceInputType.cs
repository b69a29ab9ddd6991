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
		Multilanguage = 9
	}
}
