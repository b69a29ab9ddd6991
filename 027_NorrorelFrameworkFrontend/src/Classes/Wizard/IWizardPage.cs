/*
 * Pairs a wizard page view model with its progress step, validity flag and index.
 */
namespace Norrorel.Framework.Frontend.Classes.Wizard
{

	public interface IWizardPage
	{
		IWizardPageViewModel ViewModel { get; }
		IWizardProgressStep ProgressStep { get; }
		bool IsValid { get; set; }
		int PageIndex { get; }
	}
}
