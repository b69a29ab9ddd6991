/*
 * Wizard page for picking the recipes that take part in multiblend post-processing, built on the
 * generic select-with-list page for `ListRecipe`. When the view loads, it pushes the current
 * selection into the folder navigation's check states. On evaluation it first requires that every
 * configured main recipe with included recipes also has all of those included recipes checked. If
 * some are missing, it asks the user whether to add them or stay on the page. For a read-only
 * entity it then asks the API whether the chosen recipes have the linked product masters that
 * post-processing needs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.SendProducts;

namespace Bestmix.Frontend.ViewModels.Wizard.Multiblend;

[UseViewFrom(typeof(SelectWithListControlViewModel<>))]
public class MultiblendPostProcessingRecipesViewModel : SelectWithListControlViewModel<ListRecipe>
{
    /// <summary>
    /// Shared wizard state, also handed to the base class, supplying the configuration, the
    /// main-to-included recipe map and the set of all main recipe ids.
    /// </summary>
    private readonly ISharedPostProcessingInfo _sharedState;

    public MultiblendPostProcessingRecipesViewModel(ISharedPostProcessingInfo sharedState, ConfigurationObjectIndex index, EntityPermission configurationEntitiesDataPermission, bool isEntityReadonly, NorrorelFilter<ListRecipe> recipeFilter, SelectGridOptions options)
        : base(sharedState, index, configurationEntitiesDataPermission, true, null, recipeFilter, null, true, null, false, null, null, true, options, true, null, null)
    {
        _sharedState = sharedState;
        IsEntityReadonly = isEntityReadonly;
    }

    public bool IsEntityReadonly { get; }

    public override async Task OnViewLoaded()
    {
        await base.OnViewLoaded();
        // The folder tree only shows check marks for the ids passed here, so it mirrors whatever
        // the list control already holds as selected after the base load.
        var selectedIds = ListControlViewModel.SelectedItems.Select(x => x.Id).ToList();
        await ListControlViewModel.FolderNavigation.UpdateNavigationCheckStates(selectedIds, true);
    }

    public override async Task<bool> EvaluatePage()
    {
        var canContinue = await base.EvaluatePage();

        // Skipped until the page is initialized, so the included-recipe rule only runs once the
        // list control holds a real selection.
        if (canContinue && IsInitialized)
        {
            // Only configured ids that appear as keys in the map are treated as main recipes;
            // selected recipes without included recipes need no check.
            var mainRecipeIdsWithIncludedRecipes = _sharedState.Configuration.GetEntityIdCollection(ObjectIndex).EntityIds
                .Where(x => _sharedState.IncludedRecipesByMainRecipeId.ContainsKey(x))
                .ToList();

            var incompleteMainRecipeIds = new List<int>();
            foreach (var mainRecipeId in mainRecipeIdsWithIncludedRecipes)
            {
                var includedRecipeIds = _sharedState.IncludedRecipesByMainRecipeId[mainRecipeId];
                // A main recipe is incomplete when any of its included recipe ids is not checked;
                // e.g. main 10 with included [11, 12] where only 11 is checked adds 10.
                if (!ListControlViewModel.VerifyCheckedStateForSelection(includedRecipeIds))
                {
                    incompleteMainRecipeIds.Add(mainRecipeId);
                }
            }

            if (incompleteMainRecipeIds.Any())
            {
                // A Yes/No question defaulting to Yes; a null dialog result counts as No through
                // `GetValueOrDefault`.
                var addIncludedRecipes = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_PostProcessing_SubRecipesAlwaysSelected, NorrorelTranslateToken.NullToken, MsgBoxButton.YesNo, MsgBoxImage.Question, false, false, MsgBoxResult.Yes).GetValueOrDefault();
                if (addIncludedRecipes)
                {
                    var recipeIdsToCheck = incompleteMainRecipeIds
                        .SelectMany(mainRecipeId => _sharedState.IncludedRecipesByMainRecipeId[mainRecipeId])
                        .ToList();
                    // Checks the included recipes of every incomplete main recipe at once, then
                    // copies the new view selection back into the configuration so the later steps
                    // see it.
                    await ListControlViewModel.ApplyCheckedStateForSelection(recipeIdsToCheck);
                    SyncConfigurationWithView();
                }
                else
                {
                    // Declining keeps the user on the page without adding an error message.
                    canContinue = false;
                }
            }
        }

        if (canContinue && IsEntityReadonly)
        {
            // Splits the configured ids into those found in the set of all main recipe ids and the
            // rest, sent to the API as two separate lists.
            var (mainRecipeIds, otherRecipeIds) = _sharedState.Configuration.GetEntityIdCollection(ObjectIndex).EntityIds
                .Partition(_sharedState.AllMainRecipeIds.Contains);
            var argument = new RecipeVerifyRecipesHaveLinkedProductMasterArg(mainRecipeIds, otherRecipeIds);
            var response = await ApiClient.ExecuteFunction(ApiFunction.RecipeVerifyRecipesHaveLinkedProductMaster, argument, null);
            // A false JSON result blocks navigation with an error, even when the earlier checks
            // passed.
            if (!response.Result.Json.FromJson<bool>())
            {
                NorrorelTranslateToken error = BestmixToken.ErrMsg_PostProcessingOneOrMoreRecipesNotPossibleWithoutMultipleLinkedProductMasters;
                Errors.Add(error);
                return false;
            }
        }

        return canContinue;
    }
}
