namespace Norrorel.Framework.Frontend.Classes.Wizard
{
	/// <summary>
	/// Passed to OnLeave so a page can validate differently going back than going forward.
	/// </summary>
	public enum WizardPageDirection
	{
		Backward = 0,
		Forward = 1,
	}
}
