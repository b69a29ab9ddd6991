namespace Norrorel.Framework.Frontend.Classes.WizardEx
{
	/// <summary>
	/// Passed to OnLeave to tell backward navigation from forward navigation.
	/// </summary>
	public enum WizardExPageDirection
	{
		Backward = 0,
		Forward = 1,
	}
}
