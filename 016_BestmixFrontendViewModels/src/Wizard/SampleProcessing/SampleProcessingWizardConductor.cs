/*
 * Builds and runs the modal sample processing wizard for an owner view model, then closes the
 * working copies the wizard left open. ShowSampleProcessingWizard loads the samples the user may
 * update and creates four pages that share one SharedProcessingContext. It shows them through the
 * owner's dialog provider. After the wizard returns, the context's keep flags decide which
 * ingredient working copies get closed. The owner reference is then cleared, so each conductor
 * instance serves a single run.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Wizard.SampleProcessing;

public class SampleProcessingWizardConductor<TViewModel>(
    TViewModel wizardOwner,
    AuditTrailReasonForChange? reasonForChange = null
) where TViewModel : ViewModelBase, ISupportSampleProcessing
{
    private TViewModel? _wizardOwner = wizardOwner;

    /// <summary>
    /// The same object is handed to the overview page, so whatever that page records in it is
    /// visible to the caller after the run.
    /// </summary>
    public AuditTrailReasonForChange ReasonForChange = reasonForChange ?? new AuditTrailReasonForChange();

    public async Task<bool> ShowSampleProcessingWizard(SharedProcessingContext sharedState)
    {
        var sampleProcessingSettingsKey =
            UserSettingKey.GetOrCreateKeyForSampleProcessingParametersConfiguration(BestmixDomainType
                .Sample.Name);

        // Asks only for samples the user has update permission on; true.ToString() gives the text
        // True for the filter value.
        var samples = (await _wizardOwner!.ApiClient.GetListObjects<ListSample>(new ApiFilter
                { { nameof(Norrorel.Framework.DomainObjectInterfaces.ISecurityItem.HasUpdatePermission), true.ToString() } }))
            .ToList();

        // List order is the wizard's page order: select samples, parameters, processing detail,
        // overview.
        List<IWizardPageViewModel> pages =
        [
            new SelectSamplesWithListControlViewModel(sharedState, samples),
            new ParametersViewModel(sharedState, sampleProcessingSettingsKey),
            new ProcessingDetailViewModel(sharedState),
            new ProcessingOverviewViewModel(sharedState, ReasonForChange),
        ];

        var wizardSettings = new WizardSettings(BestmixToken.UILabel_SampleProcessingIngredient,
            BestmixImage.Sample,
            _wizardOwner.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                UserSettingKey.Ingredient_SampleProcessing_WizardWindow,
                1400,
                800), UserSettingKey.WizardProgressBarIsCollapsed);

        var wizardContext = new
            WizardContext(pages,
                wizardSettings);

        // Shown modally, so the cleanup below runs only after the wizard has closed.
        var processed = await _wizardOwner.DialogProvider.ShowWizard(wizardContext,
            _wizardOwner,
            showModal: true);

        // Working copies are closed whether or not the wizard completed, unless a page set the
        // matching keep flag; a copy without a WorkingCopyId is skipped.
        if (sharedState.IngredientWorkingCopy?.WorkingCopyId is not null &&
            sharedState.KeepIngredientWorkingCopyOpen == false)
        {
            await _wizardOwner.ApiClient.Close(sharedState.IngredientWorkingCopy);
        }

        if (sharedState.IngredientOverlayWorkingCopy?.WorkingCopyId is not null &&
            sharedState.KeepIngredientOverlayWorkingCopyOpen == false)
        {
            await _wizardOwner.ApiClient.Close(sharedState.IngredientOverlayWorkingCopy);
        }

        // A new ingredient is closed whenever one is set, since no keep flag applies to it.
        if (sharedState.NewIngredient is not null)
        {
            await _wizardOwner.ApiClient.Close(sharedState.NewIngredient);
        }

        // After this, a second call on the same conductor would dereference a null owner.
        _wizardOwner = null;

        return processed;
    }
}
