/*
 * Picks which finisher page ends the multiblend change-constraints wizard, based on the chosen
 * change-constraints-for option. The base manager holds the finishers by name. This subclass maps
 * the option's name to the composition finisher or the consolidated composition finisher. When an
 * old finisher is replaced, it unregisters the page type that matches it.
 */
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.Multiblend;

public class MultiblendChangeConstraintsProcessingPageManager : WizardDynamicFinisherManager
{
    public MultiblendChangeConstraintsProcessingPageManager(
        Dictionary<string, IWizardDynamicFinisher> dynamicFinishersByName,
        string changeConstraintsFor) : base(
        dynamicFinishersByName,
        changeConstraintsFor)
    {
    }

    /// <summary>
    /// Each finisher is unregistered through its own generic page type, so a new finisher view
    /// model needs a case here as well; any other type throws.
    /// </summary>
    protected override async Task UnregisterOldFinisher(IWizardDynamicFinisher oldFinisher, IWizardPageContext wizard)
    {
        switch (oldFinisher)
        {
            case RecipeMultiblendChangeMaterialConstraintsCompositionViewModel:
                await wizard.UnregisterPage<RecipeMultiblendChangeMaterialConstraintsCompositionViewModel>();
                break;
            case RecipeMultiblendChangeMaterialConstraintsConsolidatedCompositionViewModel:
                await wizard.UnregisterPage<RecipeMultiblendChangeMaterialConstraintsConsolidatedCompositionViewModel>();
                break;
            default:
                throw new ArgumentOutOfRangeException("Unsupported viewmodel type for oldFinisher");
        }
    }

    /// <summary>
    /// Only the Composition and ConsolidatedComposition option names are accepted. If a matching
    /// finisher is not in the dictionary, GetValueOrDefault returns null instead of throwing.
    /// </summary>
    protected override IWizardDynamicFinisher DetermineActiveFinisher(string changeConstraintsFor)
    {
        if (changeConstraintsFor == BestmixChangeConstraintsForOption.Composition.Name)
        {
            return DynamicFinishersByName.GetValueOrDefault(nameof(RecipeMultiblendChangeMaterialConstraintsCompositionViewModel));
        }

        if (changeConstraintsFor == BestmixChangeConstraintsForOption.ConsolidatedComposition.Name)
        {
            return DynamicFinishersByName.GetValueOrDefault(nameof(RecipeMultiblendChangeMaterialConstraintsConsolidatedCompositionViewModel));
        }

        throw new ArgumentOutOfRangeException("Unsupported changeConstraintsFor option " + changeConstraintsFor);
    }
}
