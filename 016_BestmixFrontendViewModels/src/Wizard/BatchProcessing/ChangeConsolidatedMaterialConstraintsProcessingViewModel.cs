/*
 * Drives a batch-processing wizard page for changing consolidated material constraints, reusing
 * its base view model's flow but pointing it at constraint-specific API functions. Rows are loaded
 * by sending the shared state's material ids, ingredient choice and enum token to the calculate
 * function and deserializing the JSON reply. Finishing is skipped when no constraint changed, and
 * closing is refused while IsSwitchingFinisher is set.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

[UseViewFrom(typeof(BatchProcessingBaseViewModel<>))]
public class ChangeConsolidatedMaterialConstraintsProcessingViewModel : ChangeConsolidatedCompositionProcessingViewModel, IWizardDynamicFinisher
{
    private bool _isSwitchingFinisher;

    public ChangeConsolidatedMaterialConstraintsProcessingViewModel(
        IFormulaChangeCompositionSharedState sharedState,
        NorrorelUserSettingKey processingUserSettingKey)
        : base(sharedState, processingUserSettingKey, true)
    {
    }

    /// <summary>
    /// Read by CanClose: while this is true, the page reports that it cannot close.
    /// </summary>
    public bool IsSwitchingFinisher
    {
        get => _isSwitchingFinisher;
        set
        {
            // Returning early on an unchanged value keeps PropertyChanged from firing for
            // assignments that change nothing.
            if (_isSwitchingFinisher == value)
            {
                return;
            }


            _isSwitchingFinisher = value;

            OnPropertyChanged(nameof(IsSwitchingFinisher));
        }
    }

    /// <summary>
    /// These three overrides choose which API functions the base class calls for row calculation,
    /// execution and value setting.
    /// </summary>
    protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingChangeConsolidatedMaterialConstraintsPerRecipeRows;

    protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingChangeConsolidatedMaterialConstraints;

    protected override NorrorelApiFunction SetBatchProcessingValue => ApiFunction.SetConsolidatedCompositionValueChangeCompositionBatchProcessing;

    public override async Task ExecuteCalculateBatchProcessingRows()
    {
        var functionArgs = new CalculateBatchProcessingChangeConsolidatedCompositionPerRecipeRowArg(
            ChangeCompositionSharedState.MaterialTypedIds.ToList(),
            ChangeCompositionSharedState.UseConstraintsOfIngredientId,
            ChangeCompositionSharedState.FormulaTranslatedEnumHelper?.Token);
        var result = await ExecuteFunction(CalculateBatchProcessingRows, _sharedState.Configuration, functionArgs);

        // Replaces the whole row list with the deserialized reply rather than merging it into
        // earlier rows.
        BaseProcessingRows = result.Result.Json
            .FromJson<List<BatchProcessingChangeConsolidatedCompositionPerRecipeRow>>();
        BaseProcessingRows.ForEach(x => x.SetSnapshot(false));
    }

    public override async Task<bool> OnFinish()
    {
        // With no constraint change there is nothing to submit, so finishing succeeds at once
        // without running the base finish.
        if (!ConstraintChanged)
        {
            return true;
        }

        return await base.OnFinish();
    }

    public override Task<bool> CanClose()
    {
        // While a finisher switch is flagged, the close request is answered with false at once,
        // without consulting the base check.
        if (IsSwitchingFinisher)
        {
            return Task.FromResult(false);
        }

        return base.CanClose();
    }
}
