/*
 * Shows the two-step choice of a batch processing for the formulas of one multiblend in a
 * button-bar dialog. The constructor passes the multiblend, its shared state, the formula ids and
 * the owning edit view model to one RecipeMultiblendBatchProcessingWizardHelper and takes its
 * first-step buttons. IsSecondPartOfWizard switches the question shown above the buttons, and the
 * back command restores the first step.
 */
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Main.Multiblend;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Multiblend;

/// <summary>
/// Dialog view model for the first step of the multiblend batch processing: the recipe sibling of
/// SelectBatchProcessingViewModel for the formulas of one multiblend. The second step's buttons are
/// set by RecipeMultiblendBatchProcessingWizardHelper.
/// </summary>
public class MultiblendSelectBatchProcessingViewModel : ButtonBarDialogViewModelBase
{
    /// <summary>
    /// Created once in the constructor and kept, so GoToPrevious asks the same helper, with the
    /// same multiblend and formula ids, for the first-step buttons again.
    /// </summary>
    private readonly RecipeMultiblendBatchProcessingWizardHelper _wizardHelper;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_BatchProcessingForEntity.WithParamsToLower(BestmixDomainType.Recipe.TranslateTokenPlural);

    private bool isSecondPartOfWizard;
    public bool IsSecondPartOfWizard
    {
        get => isSecondPartOfWizard;
        // Setting the same value returns early and raises no notification. A change also notifies
        // BatchProcessingWizardQuestion, because that question is computed from this flag.
        set
        {
            if (isSecondPartOfWizard == value)
            {
                return;
            }

            isSecondPartOfWizard = value;
            OnPropertyChanged(nameof(IsSecondPartOfWizard));
            OnPropertyChanged(nameof(BatchProcessingWizardQuestion));
        }
    }

    /// <summary>
    /// False shows the first-step question about the type of processing; true shows the second-step
    /// question about what to change in the composition.
    /// </summary>
    public NorrorelTranslateToken BatchProcessingWizardQuestion => IsSecondPartOfWizard
        ? BestmixToken.UILabel_WhatToChangeInComposition
        : BestmixToken.UILabel_WhatTypeBatchProcessingToPerform;

    public NorrorelImage ArrowBackButton => NorrorelImage.MoveLeft;

    /// <summary>
    /// The getter builds a new asynchronous command each time it is read.
    /// </summary>
    public ICommand GoToPreviousCommand => CommandBuilder.CreateAsync(GoToPrevious, null);

    public MultiblendSelectBatchProcessingViewModel(
        RecipeMultiblend multiblend,
        RecipeMultiblendSharedState multiblendSharedState,
        IEnumerable<int> allFormulaIds,
        IEnumerable<int> selectedFormulaIds,
        RecipeMultiblendEditViewModel wizardOwner)
    {
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.BatchProcessing, 400d, 200d);
        Icon = BestmixImage.BatchProcessing;

        _wizardHelper = new RecipeMultiblendBatchProcessingWizardHelper(multiblend, multiblendSharedState, this, allFormulaIds, selectedFormulaIds, wizardOwner);
        Buttons = _wizardHelper.GetRecipeBatchProcessingButtons();
    }

    private Task GoToPrevious()
    {
        // Going back shows the first-step buttons again, since the second step replaced them.
        IsSecondPartOfWizard = false;
        Buttons = _wizardHelper.GetRecipeBatchProcessingButtons();
        // Refresh runs only after both the flag and the buttons have been replaced, so the view
        // updates from the complete first-step state.
        Refresh();
        return Task.CompletedTask;
    }
}
