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
		Warning = 8,
		// Images the callers use that no member above means; the dialog shows them as Warning.
		Success = 9, Edit = 10, DeleteDatabase = 11,
		// Other names the callers use for the members above.
		Info = Information, INFO = Information, Info_BlueBalloonI = Information, Hint = Information,
		Definition = Information, InfoGreen = Information,
		QuestionMark = Question, QuestionBlue = Question, Quest = Question, FloppyDiskQuestion = Question,
		WarningRed = Warning, Attention = Warning, Triangle = Warning, WarningCircle = Warning, Warning_A = Warning,
		MsgImageWarning = Warning,
		Asterix = Asterisk,
		Ban = Stop
	}
}
