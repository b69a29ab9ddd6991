/*
 * Livestock-feeding settings step that is shown with the extended settings view and, once its
 * configuration settings are edited, marks the shared wizard state as changed and clears the
 * stored livestock animal parameter values.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.Blobs.Customer;

namespace Bestmix.Frontend.ViewModels.Wizard.LivestockFeeding;

[UseViewFromAttribute(typeof(Wizard.WizardExtended.SettingsExtViewModel))]
public class LivestockFeedingSettingsViewModel : Bestmix.Frontend.ViewModels.Wizard.WizardExtended.SettingsExtViewModel
{
    public LivestockFeedingSettingsViewModel(ISharedLivestockFeeding sharedState, NorrorelTranslateToken headerToken, NorrorelUserSettingKey? settingsKey = null)
                : base(sharedState, headerToken, settingsKey)
    {

    }

    public override Task UpdateState()
    {
        if (ConfigurationSettingsViewModel.IsDirty)
        {
            SharedState.HasPendingChanges = true;
            // Resetting the flag means later UpdateState calls clear the parameter values again
            // only after new edits.
            ConfigurationSettingsViewModel.IsDirty = false;
            ((ISharedLivestockFeeding)SharedState).LivestockAnimalParameterValues.Clear();
        }

        return Task.CompletedTask;
    }
}
