namespace Norrorel.Framework.Frontend.Enums
{
	/// <summary>
	/// Represents the MsgBoxImage
	/// </summary>
	public enum MsgBoxImage
	{
		/// <summary>
		/// Asterisk
		/// </summary>
		Asterisk = 0,
		/// <summary>
		/// Error
		/// </summary>
		Error = 1,
		/// <summary>
		/// Exclamation
		/// </summary>
		Exclamation = 2,
		/// <summary>
		/// Hand
		/// </summary>
		Hand = 3,
		/// <summary>
		/// Information
		/// </summary>
		Information = 4,
		/// <summary>
		/// None
		/// </summary>
		None = 5,
		/// <summary>
		/// Question
		/// </summary>
		Question = 6,
		/// <summary>
		/// Stop
		/// </summary>
		Stop = 7,
		/// <summary>
		/// Warning
		/// </summary>
		Warning = 8
	}
}
