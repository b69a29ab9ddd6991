/*
 * Finisher for the extended wizard: OnFinish returns success, plus two button captions, and there
 * is no FinishFast flag.
 */
using Norrorel.Framework.NorrorelEnums;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Classes.WizardEx
{
	public interface IWizardExFinisher
	{
		Task<bool> OnFinish();

		NorrorelTranslateToken GoToFinishButtonText { get; }
		NorrorelTranslateToken FinishButtonText { get; }
	}
}
