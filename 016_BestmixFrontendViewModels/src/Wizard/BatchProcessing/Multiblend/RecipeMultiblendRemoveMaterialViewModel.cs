/*
 * Drives the step of a multiblend batch-processing wizard that removes composition materials from
 * recipes. It fetches per-recipe rows from a shared function, shows a single-select list of the
 * composition materials, and turns the selected material into a filter. On save it may delete
 * existing snapshots and then removes the materials. Save uses BaseProcessingRows, so
 * ExecuteCalculateBatchProcessingRows must already have filled it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Multiblend;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.Multiblend
{
    /// <summary>
    /// Shows this model with the base class's view, so this class changes behaviour but not layout.
    /// </summary>
    [UseViewFrom(typeof(MultiblendChangeCompositionProcessingViewModel))]
    public class RecipeMultiblendRemoveMaterialViewModel : MultiblendChangeCompositionProcessingViewModel
    {
        private readonly RecipeMultiblendEditViewModel _multiblendViewModel;
        private readonly MultiblendBatchProcessingChangeCompositionHelper _processingHelper;
        public RecipeMultiblendRemoveMaterialViewModel(RecipeMultiblendEditViewModel multiblendViewModel, MultiblendBatchProcessingChangeCompositionHelper processingHelper, RecipeChangeCompositionSharedState changeCompositionSharedState, RecipeMultiblendSharedState multiblendSharedState, NorrorelUserSettingKey processingUserSettingKey) 
            : base(changeCompositionSharedState, multiblendSharedState, processingUserSettingKey)
        {
            _processingHelper = processingHelper;
            _multiblendViewModel = multiblendViewModel;
        }
        public override async Task ExecuteCalculateBatchProcessingRows()
        {
            // Sends only the MaterialTypedId of each composition row; the shared function works
            // out the affected recipe rows from these ids.
            var functionArgument = new CalculateBatchProcessingCalculateRemoveCompositionRowsArg(_sharedState.CompositionRows.Select(x => x.MaterialTypedId).ToList());
            // Hands the multiblend shared state to the shared function through the argument's
            // pass-through object.
            functionArgument.PassThroughObject = _multiblendSharedState;
            // Replaces BaseProcessingRows with the rows deserialized from the function result's
            // JSON.
            BaseProcessingRows = (await ExecuteSharedFunction(SharedFunction.RecipeMultiblendBatchProcessingCalculateRemoveCompositionRows, _sharedState.Configuration, functionArgument)).Result.Json.FromJson<List<BatchProcessingChangeCompositionPerRecipeRow>>();
            // Calls SetSnapshot(false) on every freshly loaded row.
            BaseProcessingRows.ForEach(x => x.SetSnapshot(false));
        }
        public override INorrorelGridContext CreateMaterialNavigationGridContext()
        {
            // Materials is taken from the composition rows only on the first call; later calls
            // keep whatever list is already assigned.
            if (Materials == null)
                Materials = _sharedState.CompositionRows;
            // The grid context is built once and cached, so repeated calls return the same
            // instance with the same handler.
            if (MaterialNavigationContext == null)
            {

                MaterialNavigationContext = new NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>();
                MaterialNavigationContext.AddFieldLabel(BestmixToken.UiLabel_Materials, x => x.Material.DisplayValue).WithDecorator<BatchProcessingChangeCompositionMaterialRow>(ChangeCompositionBatchProcessingHelper.CompositionCodeDecorator).WithWidthInStars(1);
                MaterialNavigationContext.ShowGridLines = false;
                MaterialNavigationContext.ShowIndicator = false;
                MaterialNavigationContext.ShowAutoFilterRow = false;
                MaterialNavigationContext.AlternateRowColor = NorrorelColor.None;
                MaterialNavigationContext.IsMultiSelect = false;
                MaterialNavigationContext.ShowFooter = false;
                MaterialNavigationContext.ShowTotalOnFooter = false;
                // Reads Materials each time the grid asks for items, so a reassigned list is
                // picked up without rebuilding the context.
                MaterialNavigationContext.DynamicItems = () => Materials;
                MaterialNavigationContext.SelectedItemChanged = async material =>
                {
                    // Clearing the selection removes the material filter.
                    if (material == null)
                    {
                        MaterialFilter = null;
                        return;
                    }

                    var materialFilter = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(x => x.MaterialId, material.MaterialId);
                    var materialTypeFilter = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(x => x.MaterialTypeName, material.MaterialTypeName);
                    // Joins the two filters with And, so a per-material row must match both the
                    // selected MaterialId and its MaterialTypeName.
                    MaterialFilter = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(NorrorelBooleanOperator.And, materialFilter, materialTypeFilter);
                    // The handler is async but awaits nothing else; this completed task only lets
                    // it await something.
                    await Task.CompletedTask;
                };
            }

            return MaterialNavigationContext;
        }
        public override async Task<bool> Save()
        {
            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                bool snapshotsDeletedByUser = false;
                bool hasSnapshots = _multiblendSharedState.Snapshots.SnapshotContexts.Any();
                // The dialog defaults to Yes. GetValueOrDefault turns a null result into false,
                // which counts as No.
                if (hasSnapshots && DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_AllPreviousSnapshotsWillBeDeleted, BestmixToken.MsgBox_DeleteSnapshotsTitle, MsgBoxButton.YesNo, MsgBoxImage.Warning, false, false, MsgBoxResult.Yes).GetValueOrDefault())
                {
                    await _multiblendViewModel.RemoveSnapshots();
                    snapshotsDeletedByUser = true;
                }
                // This condition equals "no snapshots, or the user agreed to delete them". For
                // example, if snapshots exist and the user answers No, nothing is removed and Save
                // returns false.
                if (!hasSnapshots || (hasSnapshots && snapshotsDeletedByUser != false))
                {
                    // Expects BaseProcessingRows to be filled by the earlier row calculation.
                    await _processingHelper.ExecuteRemoveMaterials(BaseProcessingRows!);
                }
                else
                {
                    return false;
                }
            }
            // Reached only after the removal; the wait cursor and busy indicator are disposed
            // before this returns.
            return await Task.FromResult(true);
        }
    }
}
