/*
 * Final page of the update-premix-ingredients wizard, showing a processing header and an
 * explanatory text, with nothing to do on initialization or activation. Finishing sets
 * CanStartUpdatePremixIngredients on the shared state to true and reports success; this page
 * starts no work itself. FinishFast is false, and the button texts are fixed tokens.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.UpdatePremixIngredients;

public class UpdatePremixIngredientsProcessingViewModel : WizardPageViewModelBase, IWizardFinisher
{
    private readonly SharedUpdatePremixIngredientsInfo _sharedState;

    public NorrorelTranslateToken InnerText { get; }

    public UpdatePremixIngredientsProcessingViewModel(SharedUpdatePremixIngredientsInfo sharedState)
    {
        // OnFinish writes to the shared state, so a missing one is rejected here rather than at
        // finish time.
        _sharedState = sharedState ?? throw new ArgumentNullException(nameof(sharedState));

        Header = HeaderToken;

        InnerText = BestmixToken.UiLabel_ThisIsAllInformationToExecuteUpdatePremixIngredients;
    }

    public NorrorelTranslateToken HeaderToken => BestmixToken.UILabel_Processing;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_Processing;
    public override Task OnInitialized()
    {
        return Task.CompletedTask;
    }

    public override async Task OnActivated()
    {
        await Task.CompletedTask;
    }

    public virtual Task<bool> OnFinish()
    {
        _sharedState.CanStartUpdatePremixIngredients = true;
        return Task.FromResult(true);
    }

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
    public NorrorelTranslateToken FinishButtonText => BestmixToken.UiLabel_Finish;
    public bool FinishFast => false;
}
