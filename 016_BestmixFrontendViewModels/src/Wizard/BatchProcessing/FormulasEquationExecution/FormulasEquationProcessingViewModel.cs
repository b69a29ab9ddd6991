/*
 * The last page of the formula equation execution wizard. Finishing calls Save, which does no
 * backend work. Save only sets the shared CanStartEquationExecution flag and reports success at
 * once.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.FormulasEquationExecution
{
    public class FormulasEquationProcessingViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
    {
        private readonly SharedFormulasEquationExecution SharedSate;
        public FormulasEquationProcessingViewModel(SharedFormulasEquationExecution sharedState)
        {
            SharedSate = sharedState;
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;
        public Task<bool> OnFinish()
        {
            return Save();
        }

        public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
        public bool FinishFast => false;

        public bool CanSave => true;
        public Task<bool> Save()
        {
            // The flag is set on the state instance given to the constructor, so every holder of
            // that instance sees the request. The returned task is already complete.
            SharedSate.CanStartEquationExecution = true;
            return Task.FromResult<bool>(true);
        }
    }
}
