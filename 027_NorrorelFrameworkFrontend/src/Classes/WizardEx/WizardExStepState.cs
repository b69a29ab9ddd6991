namespace Norrorel.Framework.Frontend.Classes.WizardEx
{
	/// <summary>
	/// Indicates the wizard step state.
	/// </summary>
	public enum WizardExStepState : byte
	{
		/// <summary>
		/// Indicates a step which is not accessible.
		/// </summary>
		Unaccessible = 0,
		/// <summary>
		/// Indicates a step which is not fulfilled due to errors.
		/// </summary>
		Accessible = 1,
		/// <summary>
		/// Indicates a step which is fulfilled and therefore the step can be finished.
		/// </summary>
		Fulfilled = 2,
		NotAvailable = 3
	}
}
