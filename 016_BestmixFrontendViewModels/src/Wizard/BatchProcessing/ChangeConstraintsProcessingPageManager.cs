/*
 * Chooses which of two constraint-editing wizard pages acts as the finisher, keyed by the
 * change-constraints-for option name, and removes the old page when the finisher changes.
 * DetermineActiveFinisher maps the Composition and ConsolidatedComposition option names to fixed
 * dictionary keys. UnregisterOldFinisher maps the outgoing finisher's runtime type to the page
 * type to unregister. Any other option or type throws ArgumentOutOfRangeException.
 */
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

public class ChangeConstraintsProcessingPageManager : WizardDynamicFinisherManager
{
    public ChangeConstraintsProcessingPageManager(
        Dictionary<string, IWizardDynamicFinisher> dynamicFinishersByName,
        string changeConstraintsFor) : base(
        dynamicFinishersByName,
        changeConstraintsFor)
    {
    }

    protected override async Task UnregisterOldFinisher(IWizardDynamicFinisher oldFinisher, IWizardPageContext wizard)
    {
        // Type patterns also match subclasses, so a
        // ChangeConsolidatedMaterialConstraintsProcessingViewModel instance falls into the
        // consolidated-composition case and unregisters that page type.
        switch (oldFinisher)
        {
            case ChangeMaterialConstraintsProcessingViewModel:
                await wizard.UnregisterPage<ChangeMaterialConstraintsProcessingViewModel>();
                break;
            case ChangeConsolidatedCompositionProcessingViewModel:
                await wizard.UnregisterPage<ChangeConsolidatedCompositionProcessingViewModel>();
                break;
            default:
                throw new ArgumentOutOfRangeException("Unsupported viewmodel type for oldFinisher");
        }
    }

    protected override IWizardDynamicFinisher DetermineActiveFinisher(string changeConstraintsFor)
    {
        IWizardDynamicFinisher dynamicFinisher;
        if (changeConstraintsFor == BestmixChangeConstraintsForOption.Composition.Name)
        {
            // GetValueOrDefault yields null when the dictionary lacks the key, so a missing
            // registration returns null rather than throwing.
            dynamicFinisher = DynamicFinishersByName.GetValueOrDefault("ChangeMaterialConstraintsProcessingViewModel");
        }
        else if (changeConstraintsFor ==
                 BestmixChangeConstraintsForOption.ConsolidatedComposition.Name)
        {
            dynamicFinisher = DynamicFinishersByName.GetValueOrDefault(
                "ChangeConsolidatedCompositionProcessingViewModel");
        }
        else
        {
            throw new ArgumentOutOfRangeException("Unsupported changeConstraintsFor option " + changeConstraintsFor);
        }

        return dynamicFinisher;
    }
}
