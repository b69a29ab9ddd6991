namespace Norrorel.Framework.Frontend.Classes.WizardEx
{
	/// <summary>
	/// Passed to OnLeave to tell backward navigation from forward navigation.
	/// </summary>
	public enum WizardExPageDirection
	{
		Backward = 0,
		Forward = 1,
		// Other names the callers use for the members above.
		Next = Forward, Forwards = Forward,
		Prev = Backward
	}
}
