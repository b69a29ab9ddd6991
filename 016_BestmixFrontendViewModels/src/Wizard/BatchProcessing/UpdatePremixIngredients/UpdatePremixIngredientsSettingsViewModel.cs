/*
 * Settings page of the update-premix-ingredients wizard, reusing the view of
 * ConfigurationSettingsPerfViewModel. When the shared state reports pending changes on activation,
 * the inner settings view model is pointed at the shared configuration and reinitialized. The flag
 * is then cleared, so later activations skip that work. EvaluatePage requires at least one action,
 * recalculating prices or recalculating analysis, and recalculating prices also requires an
 * ingredient price list.
 */
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.UpdatePremixIngredients;

[UseViewFrom(typeof(ConfigurationSettingsPerfViewModel))]
public sealed class UpdatePremixIngredientsSettingsViewModel : ConfigurationSettingsPerfViewModel
{
    public UpdatePremixIngredientsSettingsViewModel(ISharedConfiguration sharedState)
        : base(sharedState, BestmixToken.UILabel_SetTheActions)
    {
    }

    public override async Task OnActivated()
    {
        if (SharedState.HasPendingChanges)
        {
            ConfigurationSettingsViewModel.Entity = SharedState.Configuration;
            await ConfigurationSettingsViewModel.OnInitialized();

            SharedState.HasPendingChanges = false;
        }
    }

    public override async Task<bool> EvaluatePage()
    {
        await base.EvaluatePage();

        // The base evaluation runs first, but its errors are cleared and its result is not used;
        // only the checks below decide.
        Errors.Clear();

        var ok = true;
        // With prices on and no price list, this returns false with FillInRequiredFields. With
        // only analysis on, it returns true. With neither on, it returns false with the
        // select-an-action error.
        if (SharedState.Configuration.Settings.UpdateRecalculatePrices || SharedState.Configuration.Settings.UpdateRecalculateAnalysis)
        {
            if (SharedState.Configuration.Settings.UpdateRecalculatePrices)
            {
                if (!SharedState.Configuration.Settings.UpdateIngredientPricelistId.HasValue)
                {
                    ok = false;
                }
            }

            if (!ok)
            {
                Errors.Add(BestmixToken.UILabel_FillInRequiredFields);
            }
        }
        else
        {
            Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneAction);
            ok = false;
        }

        return ok;
    }
}
