/*
 * First page of the sample processing wizard, where the user checks samples in a list and the
 * checked ids are kept in the shared context. UpdateState writes the selection out once the page
 * is initialized, and OnViewLoaded pushes it back into the list control. Activation, view load and
 * each selection change refresh a warning for more than 50 samples. The import command runs the
 * import wizard, then reloads the samples, keeps the earlier selected ids and marks the shared
 * state as changed.
 */
using System.Windows.Input;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.SampleProcessing;

public class SelectSamplesWithListControlViewModel
    : SelectWithListControlViewModel<ListSample>
{
    /// <summary>
    /// Guards UpdateState so the selection is not read from the list control before OnInitialized
    /// has finished.
    /// </summary>
    private bool _isInitialized;

    public SelectSamplesWithListControlViewModel(
        SharedProcessingContext sharedState,
        List<ListSample> entities,
        List<NorrorelTranslateToken>? fieldTokensToRemove = null) : base(sharedState,
        entities,
        sharedState.SampleFilter,
        fieldTokensToRemove)
    {
        SingleSelectFolderNavigation = false;

        ImportSamplesCommand = CommandBuilder.CreateAsync(ImportSamples);
    }

    /// <summary>
    /// Both the import feature and the sample import function permission are needed.
    /// </summary>
    public bool CanImportSamples => Permissions.HasFeature(BestmixFeature.Import) &&
                             Permissions.HasFunctionPermission(BestmixFunctionPermission.Sample_ImportSamples);

    public ICommand ImportSamplesCommand { get; }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        _isInitialized = true;
    }

    public override async Task UpdateState()
    {
        if (_isInitialized)
        {
            // After the base update, only the ids of the checked items are copied into the shared
            // context, as a fresh list each time.
            await base.UpdateState();

            ((SharedProcessingContext)SharedState).SelectedSamples = ListControlViewModel!.SelectedItems
                .Select(s => s.Id)
                .ToList();
        }
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        await UpdateWarnings();
    }

    private async Task ImportSamples()
    {
        var importExportWizardHelper = new ImportExportWizardHelper(this,
            onAfterImportExportHandler: OnAfterImportSamples);

        await importExportWizardHelper.ShowImportSamplesWizard();
    }

    private async Task OnAfterImportSamples()
    {
        // Reloads the updatable samples after the import so newly imported ones are listed.
        var samples = (await ApiClient.GetListObjects<ListSample>(new ApiFilter
                { { nameof(Norrorel.Framework.DomainObjectInterfaces.ISecurityItem.HasUpdatePermission), true.ToString() } }, true))
            .ToList();

        // The previously selected ids are passed so the selection is carried over onto the
        // reloaded items.
        await ResetItemSelectionFromNewItems
            (samples, ((SharedProcessingContext)SharedState).SelectedSamples);
        // Marks the shared state as changed so other wizard code can react to the new sample list.
        SharedState.HasPendingChanges = true;
    }

    private async Task UpdateWarnings()
    {
        // Warnings are rebuilt from scratch on each call, so an earlier entry does not linger
        // after the selection shrinks.
        Warnings.Clear();

        await Wizard.HideWarnings();

        if (ListControlViewModel is not null &&
            ListControlViewModel.SelectedItems.Count > 50)
        {
            await Wizard.ShowWarnings();
            Warnings.Add(BestmixToken.UiLabel_SampleProcessing_50SamplesReached);
        }
    }

    protected override async Task EntitySelectionUpdated()
    {
        await base.EntitySelectionUpdated();
        await UpdateWarnings();
    }
    
    public override async Task OnViewLoaded()
    {
        await base.OnViewLoaded();
        
        // Restores the checks from the ids stored in shared state so the view matches the stored
        // selection.
        await ListControlViewModel!.ApplyCheckedStateForSelection(((SharedProcessingContext)SharedState).SelectedSamples);

        await UpdateWarnings();
    }
}
