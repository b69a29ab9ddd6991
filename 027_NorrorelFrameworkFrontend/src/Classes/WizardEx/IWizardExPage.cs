/*
 * Pairs an extended-wizard page view model with its progress step, validity flag and index.
 */
namespace Norrorel.Framework.Frontend.Classes.WizardEx
{

	public interface IWizardExPage
	{
		IWizardExPageViewModel ViewModel { get; }
		IWizardExProgressStep ProgressStep { get; }
		bool IsValid { get; set; }
		int PageIndex { get; }
	}
}
