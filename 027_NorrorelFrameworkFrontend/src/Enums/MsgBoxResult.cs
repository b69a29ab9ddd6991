namespace Norrorel.Framework.Frontend.Enums
{
	/// <summary>
	/// Represents the MsgBoxResult
	/// </summary>
	public enum MsgBoxResult
	{
		/// <summary>
		/// None
		/// </summary>
		None = 0,
		/// <summary>
		/// OK
		/// </summary>
		OK = 1,
		/// <summary>
		/// Cancel
		/// </summary>
		Cancel = 2,
		/// <summary>
		/// Yes
		/// </summary>
		Yes = 6,
		/// <summary>
		/// No
		/// </summary>
		No = 7,
		/// <summary>
		/// No explicit default button: the dialog picks OK or Yes from its buttons
		/// </summary>
		Default = None,
		// Other names the callers use for the members above.
		Ok = OK, RESULT_OK = OK,
		NotSet = Default
	}
}
