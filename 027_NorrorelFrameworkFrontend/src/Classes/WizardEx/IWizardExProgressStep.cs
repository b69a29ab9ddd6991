/*
 * Progress-bar step for the extended wizard, using WizardExStepState, whose fourth value is
 * NotAvailable rather than Current.
 */
namespace Norrorel.Framework.Frontend.Classes.WizardEx
{
	public interface IWizardExProgressStep
	{
		bool IsRequired { get; set; }
		WizardExStepState State { get; set; }
		bool IsPreviousStepAccessible { get; set; }
		bool IsNextStepAccessible { get; set; }
	}
}
