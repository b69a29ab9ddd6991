/*
 * State of one wizard progress-bar step: whether it is required, its WizardStepState, and whether
 * the neighbouring steps can be reached.
 */
namespace Norrorel.Framework.Frontend.Classes.Wizard
{
	public interface IWizardProgressStep
	{
		bool IsRequired { get; set; }
		WizardStepState State { get; set; }
		bool IsPreviousStepAccessible { get; set; }
		bool IsNextStepAccessible { get; set; }
	}
}
