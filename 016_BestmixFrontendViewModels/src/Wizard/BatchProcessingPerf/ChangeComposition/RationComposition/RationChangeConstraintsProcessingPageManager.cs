/*
 * Chooses which of two constraint-editing finisher pages the ration constraints wizard uses, based
 * on the option name for what the constraints apply to, and removes the previously active page
 * from the wizard by its concrete type. Finishers are looked up by fixed view model names in the
 * dictionary given to the base class.
 */
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Domain.NorrorelEnums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RationComposition;
public class RationChangeConstraintsProcessingPageManager : WizardDynamicFinisherManager
{
	public RationChangeConstraintsProcessingPageManager(Dictionary<string, IWizardDynamicFinisher> dynamicFinishersByName, string defaultPageEnumValue)
        : base(dynamicFinishersByName, defaultPageEnumValue) { }

    protected override IWizardDynamicFinisher? DetermineActiveFinisher(string changeConstraintsFor)
    {
		IWizardDynamicFinisher? finisher;

		// Only the Composition and ConsolidatedComposition option names are accepted, compared as
		// exact strings; any other value, including null, throws.
		if (changeConstraintsFor == BestmixChangeConstraintsForOption.Composition.Name)
		{
			// GetValueOrDefault yields null when no finisher was registered under this name, so
			// the caller can get null instead of an exception.
			finisher = DynamicFinishersByName.GetValueOrDefault<string, IWizardDynamicFinisher>("RationProcessingChangeMaterialConstraintsViewModel");
		}
		else if (changeConstraintsFor == BestmixChangeConstraintsForOption.ConsolidatedComposition.Name)
		{
			finisher = DynamicFinishersByName.GetValueOrDefault<string, IWizardDynamicFinisher>("RationProcessingChangeConsolidatedMaterialConstraintsViewModel");
		}
		else
		{
			throw new ArgumentOutOfRangeException("Unsupported changeConstraintsFor option " + changeConstraintsFor);
		}

		return finisher;
	}

	/// <summary>
	/// Unregisters by type because UnregisterPage is generic; a finisher of any type other than the
	/// two constraint view models throws.
	/// </summary>
	protected override async Task UnregisterOldFinisher(IWizardDynamicFinisher oldFinisher, IWizardPageContext wizard)
    {
		if (oldFinisher is RationProcessingChangeMaterialConstraintsViewModel)
		{
			await wizard.UnregisterPage<RationProcessingChangeMaterialConstraintsViewModel>();
		}
		else if (oldFinisher is RationProcessingChangeConsolidatedMaterialConstraintsViewModel)
		{
			await wizard.UnregisterPage<RationProcessingChangeConsolidatedMaterialConstraintsViewModel>();
		}
		else
		{
			throw new ArgumentOutOfRangeException("Unsupported viewmodel type for oldFinisher");
		}
	}
}
