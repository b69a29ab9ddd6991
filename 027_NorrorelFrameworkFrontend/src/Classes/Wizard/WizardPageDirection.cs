namespace Norrorel.Framework.Frontend.Classes.Wizard
{
	/// <summary>
	/// Passed to OnLeave so a page can validate differently going back than going forward.
	/// </summary>
	public enum WizardPageDirection
	{
		Backward = 0,
		Forward = 1,
		// Other names the callers use for the members above.
		Next = Forward, Forwards = Forward, Down = Forward,
		BackWard = Backward, Previous = Backward
	}
}
