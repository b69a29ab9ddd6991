namespace Norrorel.Framework.Frontend.Enums
{
	/// <summary>
	/// Represents the MsgBoxButton
	/// </summary>
	public enum MsgBoxButton
	{
		/// <summary>
		/// Ok
		/// </summary>
		Ok = 0,
		/// <summary>
		/// OkCancel
		/// </summary>
		OkCancel = 1,
		/// <summary>
		/// YesNo
		/// </summary>
		YesNo = 2,
		/// <summary>
		/// YesNoCancel
		/// </summary>
		YesNoCancel = 3,
		// Other names the callers use for the members above.
		OK = Ok, OKOnly = Ok, Button_OK = Ok, MsgButtonOk = Ok, None = Ok,
		OKCancel = OkCancel, OKorCancel = OkCancel,
		None_Yes_No = YesNo
	}
}
