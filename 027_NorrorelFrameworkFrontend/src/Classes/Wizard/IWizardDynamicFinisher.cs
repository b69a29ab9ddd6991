/*
 * A wizard page view model that is also a finisher and can be saved, with IsSwitchingFinisher as a
 * settable flag.
 */
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

namespace Norrorel.Framework.Frontend.Classes.Wizard
{
	public interface IWizardDynamicFinisher : IWizardPageViewModel, IWizardFinisher, ICanSave
	{
		bool IsSwitchingFinisher { get; set; }
	}
}
