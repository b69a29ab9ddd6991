/*
 * Contract for the object that completes a wizard: OnFinish returns success as a bool, alongside
 * its own button captions and a FinishFast flag.
 */
using Norrorel.Framework.NorrorelEnums;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Classes.Wizard
{
	public interface IWizardFinisher
	{
		Task<bool> OnFinish();

		NorrorelTranslateToken GoToFinishButtonText { get; }
		NorrorelTranslateToken FinishButtonText { get; }
		bool FinishFast { get; }
	}
}
