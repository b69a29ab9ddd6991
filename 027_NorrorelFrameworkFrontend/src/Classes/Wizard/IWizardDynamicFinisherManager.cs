/*
 * Holds the active dynamic finisher and switches it by an enum value string for a given wizard.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Classes.Wizard
{
	public interface IWizardDynamicFinisherManager
	{
		IWizardDynamicFinisher ActiveFinisher { get; }

		Task SwitchActiveFinisher(string enumValue, IWizardPageContext wizard);
	}
}
