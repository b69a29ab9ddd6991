/*
 * Reloads the multiblend editor's related data and handles switching dimension and cleaning up
 * after post-processing, as part of the edit view model. PopulateRelatedData runs shared functions
 * through the view model helper, resets the current and first dimension from the entity, rebuilds
 * lists and child view models, then replays adding the entity's formulas. Dimension switching
 * clears the formula list, runs the switch function and pushes its result to each child view model
 * that exists.
 */
using System.Linq.Dynamic.Core;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Newtonsoft.Json;


namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

/// <summary>
/// Represents the view model for editing a recipe multiblend.
/// </summary>
public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
{
    /// <inheritdoc />
    public async Task PopulateRelatedData(bool refresh)
    {
        // Runs before the dimension ids are reset below, so the unlock sees the state as it was.
        await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendUnlockRecipeDimensionsOnDimensionChanged);

        // A null entity dimension becomes 0 for both the current and first dimension id.
        _viewModelHelper.CurrentDimensionId = _viewModelHelper.FirstDimensionId = Entity.DimensionId ?? 0;

        await SolutionAvailabilityChanged(false);

        await _viewModelHelper.OnAfterDimensionChange();

        await InitializeLists();

        FormulaMultiblendExtraInformationViewModel.Initialize(Entity, _viewModelHelper.ProjectTemplate, true, false);
        // Cleared so the formula replay below does not add to stale entries.
        FormulaMultiblendFormulasViewModel?.Formulas?.Clear();
        OnAfterCompareWithProductionChanged(Entity.CompareWithProduction);

        // After formulas and multiblend are loaded again (after refresh), we need to recalculate/show the graph etc again. So we execute a function that acts as if we pressed AddFormula
        if (Entity.Formulas.Any())
        {
            // Passes every entity formula id to the add-recipes function, so a refreshed editor
            // rebuilds its calculated state as if they were newly added.
            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendAddRecipes,
                new FunctionArgument().WithIntList(Entity.Formulas.Select(x => x.Id)));

            _lockViewModelHelper.ShowMudcAndForceCloseOnConflictingLocks();
        }

        await RepopulateSitesForFilter(null);
        await DimensionIdSelected(_viewModelHelper.CurrentDimensionId);
        if (FormulaMultiblendFormulasViewModel != null)
        {
            await FormulaMultiblendFormulasViewModel.OnAfterDimensionChange();
        }
    }

    /// <summary>
    /// Each child view model is skipped when null; the extra information view model gets the
    /// deserialized dimension and ingredient pricelist last.
    /// </summary>
    private async Task SwitchDimensionIdImplementation(int dimensionId)
    {
        FormulaMultiblendFormulasViewModel?.Formulas?.Clear();

        var result = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSwitchDimension);
        var switchDimensionResult = result.Result.Json.FromJson<RecipeMultiblendSwitchDimensionResult>();

        if (FormulaMultiblendFormulasViewModel != null)
        {
            await FormulaMultiblendFormulasViewModel.OnAfterDimensionChange();
        }

        if (FormulaMultiblendMaterialsViewModel != null)
        {
            await FormulaMultiblendMaterialsViewModel.OnAfterDimensionChange();
        }

        if (FormulaMultiblendExternalConstraintsViewModel != null)
        {
            await FormulaMultiblendExternalConstraintsViewModel.OnAfterDimensionChange();
        }

        FormulaMultiblendExtraInformationViewModel?.OnAfterDimensionFilterSelected(switchDimensionResult.Dimension, switchDimensionResult.IngredientPricelist);
    }

    /// <summary>
    /// Fixed sub-recipe locks are removed only when the queued state lists some ids, while the
    /// post-processing state is reset in every case.
    /// </summary>
    private async Task ClearPostProcessingStateAndRemoveLocks()
    {
        if (PostProcessingQueuedState?.LockedFixedSubRecipeIds?.Any() == true)
        {
            await _lockViewModelHelper.RemoveFixedSubRecipeLocksAfterPostProcessing(PostProcessingQueuedState.LockedFixedSubRecipeIds);
        }

        ResetPostProcessingState();
    }
}
