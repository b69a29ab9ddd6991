/*
 * Builds and shows the material evaluation wizard for the ration being edited. Each call creates
 * new shared state that all pages read and write, and it loads the default and available
 * configurations for ration material evaluation. It then assembles the pages in order and adds a
 * plugin that saves configurations. The wizard is shown through the edit view model's dialog
 * provider.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.MaterialEvaluation;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class RationMaterialEvaluationWizardHelper
{
    private readonly RationEditViewModel _rationEditViewModel;

    /// <summary>
    /// Null until ShowRationMaterialEvaluationWizard runs and replaced on every call, so the pages
    /// of one wizard run share one instance.
    /// </summary>
    private SharedMaterialEvaluation? _sharedState;

    public RationMaterialEvaluationWizardHelper(RationEditViewModel rationEditViewModel)
    {
        this._rationEditViewModel = rationEditViewModel;
    }

    public async Task<bool> ShowRationMaterialEvaluationWizard()
    {
        // Both pending-change flags start as true, and the ration being edited is the main formula
        // that every page works on.
        this._sharedState = new SharedMaterialEvaluation
        {
            MainFormula = this._rationEditViewModel.Entity,
            HasIngredientsStepPendingChanges = true,
            HasMaterialEvaluationPendingChanges = true
        };

        // No entities are preselected, so the default configuration is looked up without entity
        // context.
        SelectedEntitiesForConfiguration selectedEntities = new SelectedEntitiesForConfiguration(null, null, false);
        Domain.DomainObjects.Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.MaterialEvaluationRations, selectedEntities);

        List<Domain.ListObjects.ListConfiguration> configurations =
            await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.MaterialEvaluationRations);

        // select configuration
        ISelectConfigurationUserSettingKeys selectConfigurationUserSettingKeys = UserSettingKey.CreateSelectConfigurationUserSettingKeysForMaterialEvaluation(nameof(BestmixDomainType.Ration));

        List<Norrorel.Framework.Frontend.Classes.Wizard.IWizardPageViewModel> pages =
        [
            new SelectConfigurationViewModel(this._sharedState, defaultConfiguration, configurations, selectedEntities, selectConfigurationUserSettingKeys, this._rationEditViewModel.TabManager,
                this.SetPendingChangesForMaterialEvaluationOptimization),
            new SettingsViewModel(this._sharedState, BestmixToken.UiLabel_Settings),
            new RationWizardIngredientEvaluationViewModel(this._rationEditViewModel.Entity, this._sharedState),
            new RationWizardIngredientEvaluationViewModel(this._rationEditViewModel.Entity, this._sharedState, true),
            new MaterialEvaluationReportPreviewViewModel<Domain.DomainObjects.Formulas.Ration>(this._sharedState, this._rationEditViewModel.Entity)
        ];

        // The cast depends on the configuration page staying first in the list above; reordering
        // the pages would make it throw.
        SelectConfigurationViewModel selectConfiguration = (SelectConfigurationViewModel)pages.First();

        // Only the first page that implements IHasSelection is passed to the save plugin, and
        // First throws if no page implements it.
        Interfaces.IHasSelection hasSelection = pages.OfType<Interfaces.IHasSelection>().First<Interfaces.IHasSelection>();

        List<Interfaces.IHasSelection> hasSelectionItems =
            new List<Interfaces.IHasSelection> { hasSelection };

        SaveConfigurationPlugin plugin = new SaveConfigurationPlugin(selectConfiguration, hasSelectionItems, 1);

        // The window size is remembered per user for the ration wizard key, with 1400 by 800 used
        // when no saved size exists.
        Norrorel.Framework.Frontend.Classes.Wizard.WizardSettings wizardSettings =
            new Norrorel.Framework.Frontend.Classes.Wizard.WizardSettings(BestmixToken.UILabel_MaterialEvaluation, BestmixImage.MaterialEvaluation, this._rationEditViewModel.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.GetOrCreateKeyForMaterialEvaluationWizard(nameof(BestmixDomainType.Ration)), 1400, 800), UserSettingKey.WizardProgressBarIsCollapsed);

        Norrorel.Framework.Frontend.Classes.Wizard.WizardContext wizardContext =
            new Norrorel.Framework.Frontend.Classes.Wizard.WizardContext(pages, [plugin], wizardSettings);

        // The dialog's result is passed straight back to the caller.
        bool result = await this._rationEditViewModel.DialogProvider.ShowWizard(wizardContext, this._rationEditViewModel);
        return result;
    }

    /// <summary>
    /// If this is called before the wizard has been shown, _sharedState is null and the assignment
    /// throws NullReferenceException.
    /// </summary>
    public void SetPendingChangesForMaterialEvaluationOptimization()
    {
        this._sharedState!.HasMaterialEvaluationPendingChanges = true;
    }
}
