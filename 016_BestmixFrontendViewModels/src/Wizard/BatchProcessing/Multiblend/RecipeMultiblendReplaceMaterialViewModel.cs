/*
 * A wizard processing page that replaces materials in the recipes of a multiblend batch, reusing
 * the view of its base change-composition page. ExecuteCalculateBatchProcessingRows turns the
 * shared composition rows into pairs of original and replacement material ids. A shared function
 * then computes the processing rows, and the pairs are kept for later. The material grid filters
 * rows by the selected replacement, and grid edits copy constraint values onto the matching recipe
 * rows. Save asks about existing snapshots before handing rows and pairs to the processing helper,
 * so it depends on rows being calculated first.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AutoMapper;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Multiblend;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Microsoft.ApplicationInsights;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.Multiblend
{
    [UseViewFrom(typeof(MultiblendChangeCompositionProcessingViewModel))]
    public class RecipeMultiblendReplaceMaterialViewModel : MultiblendChangeCompositionProcessingViewModel
    {
        private readonly MultiblendBatchProcessingChangeCompositionHelper _processingHelper;
        private readonly RecipeMultiblendEditViewModel _multiblendViewModel;
        /// <summary>
        /// Holds original-to-replacement id pairs from the last row calculation. Save passes them
        /// to the helper together with BaseProcessingRows, so both come from the same calculation.
        /// </summary>
        private List<(NorrorelTypedId materialTypedId, NorrorelTypedId replacementMaterialTypedId)> _materialsTypedIds =
            new List<(NorrorelTypedId materialTypedId, NorrorelTypedId replacementMaterialTypedId)>();

        public RecipeMultiblendReplaceMaterialViewModel(RecipeMultiblendEditViewModel multiblendViewModel,
            MultiblendBatchProcessingChangeCompositionHelper processingHelper,
            RecipeChangeCompositionSharedState replaceMaterialSharedState, RecipeMultiblendSharedState multiblendSharedState,
            NorrorelUserSettingKey processingUserSettingKey,
            bool showEditMaterialConstrainsColumns, bool showTakeOverAmountColumn = true) : base(
            replaceMaterialSharedState, multiblendSharedState, processingUserSettingKey,
            showEditMaterialConstrainsColumns, showTakeOverAmountColumn)
        {
            _processingHelper = processingHelper;
            _multiblendViewModel = multiblendViewModel;
        }

        public override async Task ExecuteCalculateBatchProcessingRows()
        {
            // The recipe-version list exists only when recipe versions are enabled; otherwise null
            // is passed to the argument.
            var replacementRecipeTypedIdsWithFormulaMasterGuid = _applicationSettings.UseRecipeVersions ?
                new List<(NorrorelTypedId materialTypedId, Guid formulaMasterGuid)>() : null;
            // Cleared so that repeated calculations do not accumulate pairs from earlier runs.
            _materialsTypedIds.Clear();
            _sharedState.CompositionRows.ForEach(x =>
            {
                // A product-master replacement is stored as a Product typed id built from
                // ReplaceWithProductId. Other replacements use their own typed id unchanged.
                var materialTypedId =
                    x.ReplaceByMaterialTypeName == BestmixDomainType.ProductMaster.Name
                        ? NorrorelTypedId.Create(BestmixDomainType.Product, x.ReplaceWithProductId)
                        : x.ReplaceWithMaterialTypedId;
                _materialsTypedIds.Add((x.MaterialTypedId, materialTypedId));
                // Recipe replacements also record their formula master guid, paired with the same
                // replacement id.
                if (_applicationSettings.UseRecipeVersions && x.ReplaceByMaterialTypeName == BestmixDomainType.Recipe.Name)
                {
                    replacementRecipeTypedIdsWithFormulaMasterGuid.Add((materialTypedId, x.ReplaceWithFormulaMasterGuid.Value));
                }
            });

            FunctionArgument takeOverAmountArg =
                new CalculateBatchProcessingReplaceMaterialsRowArg(_materialsTypedIds,
                        _sharedState.TakeOverAmountGeneral, replacementRecipeTypedIdsWithFormulaMasterGuid);
            // The multiblend shared state rides along as the argument's pass-through object.
            takeOverAmountArg.PassThroughObject = _multiblendSharedState;

            // The shared function's JSON result is deserialized into the new processing rows,
            // replacing the previous ones.
            BaseProcessingRows =
            (await
                ExecuteSharedFunction(SharedFunction.RecipeMultiblendCalculateReplaceCompositionRows,
                    _sharedState.Configuration, takeOverAmountArg)).Result.Json
            .FromJson<List<BatchProcessingChangeCompositionPerRecipeRow>>();

            // Each freshly calculated row has its snapshot state set to false.
            BaseProcessingRows.ForEach(x =>
            {
                x.SetSnapshot(false);
            });
        }

        public override INorrorelGridContext CreateMaterialNavigationGridContext()
        {
            // The navigation list falls back to the shared composition rows only when no list was
            // set before.
            Materials ??= _sharedState.CompositionRows;

            // Built only on the first call; later calls return the same context.
            if (MaterialNavigationContext == null)
            {
                MaterialNavigationContext = new NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>();
                MaterialNavigationContext.AddFieldLabel(BestmixToken.UiLabel_ReplaceWithMaterials,
                        x => x.ReplaceWithMaterial.DisplayValue)
                    .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionCodeDecorator)
                    .WithWidthInStars();

                MaterialNavigationContext.ShowGridLines = false;
                MaterialNavigationContext.ShowIndicator = false;
                MaterialNavigationContext.ShowAutoFilterRow = false;
                MaterialNavigationContext.AlternateRowColor = NorrorelColor.None;
                MaterialNavigationContext.IsMultiSelect = false;
                MaterialNavigationContext.ShowFooter = false;
                MaterialNavigationContext.ShowTotalOnFooter = false;
                // Items are read through a delegate, so the grid sees whatever Materials holds
                // when it refreshes.
                MaterialNavigationContext.DynamicItems = () => Materials;
                MaterialNavigationContext.SelectedItemChanged = async (material) =>
                {
                    // Clearing the selection removes the material filter.
                    if (material == null)
                    {
                        MaterialFilter = null;
                        return;
                    }

                    // Mirrors the mapping in ExecuteCalculateBatchProcessingRows: a product-master
                    // replacement filters by its product id and the Product type name.
                    var materialId = material.ReplaceByMaterialTypeName == BestmixDomainType.ProductMaster.Name
                        ? material.ReplaceWithProductId
                        : material.ReplaceWithMaterialId;
                    var materialType = material.ReplaceByMaterialTypeName == BestmixDomainType.ProductMaster.Name
                        ? BestmixDomainType.Product.Name
                        : material.ReplaceByMaterialTypeName;

                    var filterCompositionMaterial =
                        new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(x => x.MaterialId, materialId);
                    var filterMaterialTypeName =
                        new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(x => x.MaterialTypeName,
                            materialType);
                    // Both conditions are combined with And, so a row must match both the id and
                    // the type name.
                    MaterialFilter = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(
                        NorrorelBooleanOperator.And, filterCompositionMaterial, filterMaterialTypeName);
                    await Task.CompletedTask;
                };
            }
            return MaterialNavigationContext;
        }

        /// <summary>
        /// Adds an icon to the replacement cell only when the row has a replacement image;
        /// otherwise the decoration stays empty.
        /// </summary>
        public NorrorelGridCellDecoration CompositionCodeDecorator(
            RowCellValue<BatchProcessingChangeCompositionMaterialRow> compositionRow)
        {
            var decoration = new NorrorelGridCellDecoration();
            var replaceWithMaterial = compositionRow.CurrentRow;            
            if (replaceWithMaterial.ReplaceWithImage != null)
            {
                decoration.Icons.Add(new NorrorelGridIcon(replaceWithMaterial.ReplaceWithImage));
            }
            return decoration;
        }

        /// <summary>
        /// Copies the selected cell's value in its column to every visible material row, then
        /// applies the change to the matching recipe rows. For example, with the Max column
        /// selected and 12.5 in the selected row, every visible row's VisualMaximum becomes 12.5.
        /// SetFormulaMaterialConstraint then receives the VisualMaximum field name.
        /// </summary>
        public override async Task SetAllFormulaMaterialValues(bool recipeProcessingContext)
        {
            var material = (BatchProcessingChangeCompositionMaterialRow)ProcessingGridContext.SelectedItem;
            var fieldKey = ProcessingGridContext.SelectedColumn.Key;
            var materialRows = ProcessingGridContext.VisibleItems().OfType<BatchProcessingChangeCompositionMaterialRow>().ToList();

            // Nothing happens when no material rows are visible or the selected column is not
            // editable.
            if (materialRows.IsNullOrEmpty())
                return;

            if (!EditableGridColumnKeys.Contains(fieldKey)) return;
            string fieldName = null;
            // The value is boxed once from the selected row and cast back per field: double? for
            // the numeric limits and bool for Use.
            object fieldValue = null;
            switch (fieldKey.Name)
            {
                case nameof(FormulaCompositionGridFieldKey.Max):
                    fieldName = nameof(BatchProcessingChangeCompositionPerRecipeRow
                        .ChangeCompositionMaterialConstraint.VisualMaximum);
                    fieldValue = material.MaterialConstraint.VisualMaximum;
                    materialRows.ForEach(row => row.MaterialConstraint.VisualMaximum = (double?)fieldValue);
                    break;
                case nameof(FormulaCompositionGridFieldKey.Min):
                    fieldName = nameof(BatchProcessingChangeCompositionPerRecipeRow
                        .ChangeCompositionMaterialConstraint.VisualMinimum);
                    fieldValue = material.MaterialConstraint.VisualMinimum;
                    materialRows.ForEach(row => row.MaterialConstraint.VisualMinimum = (double?)fieldValue);
                    break;
                case nameof(FormulaCompositionGridFieldKey.UpperLimit):
                    fieldName = nameof(BatchProcessingChangeCompositionPerRecipeRow
                        .ChangeCompositionMaterialConstraint.VisualUpperLimit);
                    fieldValue = material.MaterialConstraint.VisualUpperLimit;
                    materialRows.ForEach(row => row.MaterialConstraint.VisualUpperLimit = (double?)fieldValue);
                    break;
                case nameof(FormulaCompositionGridFieldKey.LowerLimit):
                    fieldName = nameof(BatchProcessingChangeCompositionPerRecipeRow
                        .ChangeCompositionMaterialConstraint.VisualLowerLimit);
                    fieldValue = material.MaterialConstraint.VisualLowerLimit;
                    materialRows.ForEach(row => row.MaterialConstraint.VisualLowerLimit = (double?)fieldValue);
                    break;
                case nameof(FormulaCompositionGridFieldKey.Use):
                    fieldName = nameof(BatchProcessingChangeCompositionPerRecipeRow
                        .ChangeCompositionMaterialConstraint.Use);
                    fieldValue = material.MaterialConstraint.Use;
                    materialRows.ForEach(row => row.MaterialConstraint.Use = (bool)fieldValue);
                    break;
                // Editable columns outside these five keys throw.
                default:
                    throw new Exception("Unsupported fieldName");
            }

            var recipeRows = new List<BatchProcessingChangeCompositionPerRecipeRow>();
            foreach (var row in materialRows)
            {
                // Each material row is mapped to its base row by recipe id and material typed id.
                // First throws if no base row matches.
                var recipeRow = BaseProcessingRows.Where(x =>
                    x.RecipeId == row.RecipeId && x.MaterialTypedId == row.MaterialTypedId).First();
                recipeRows.Add(recipeRow);
            }

            await SetFormulaMaterialConstraint(fieldName, recipeRows);
        }

        /// <summary>
        /// Uses the same mapping as above for individually edited cells. Cells whose row is not a
        /// material row are skipped.
        /// </summary>
        public override async Task SetFormulaMaterialValueTask(string fieldName, List<RowCellValue> listRowCellArg)
        {
            var recipeRows = new List<BatchProcessingChangeCompositionPerRecipeRow>();
            foreach (var x in listRowCellArg)
            {
                var obj = x.CurrentRow as BatchProcessingChangeCompositionMaterialRow;
                if (obj != null)
                {
                    var recipeRow = BaseProcessingRows.Where(x =>
                        x.RecipeId == obj.RecipeId && x.MaterialTypedId == obj.MaterialTypedId).First();
                    recipeRows.Add(recipeRow);
                }
            }

            await SetFormulaMaterialConstraint(fieldName, recipeRows);
        }

        public override async Task<bool> Save()
        {                                   
            // The wait cursor and busy indicator stay active for the whole save, including the
            // dialog and the backend call.
            using (WaitCursor.CreateWaitCursor())
            {          
                using (new BusyIndicator(this))
                {
                    bool userWantsToDeleteSnapshots = false;
                    // Existing snapshots must be confirmed for deletion first. Answering No, or
                    // closing the box (which GetValueOrDefault reads as false), returns false
                    // without replacing anything.
                    bool hasSnapshots = _multiblendSharedState.Snapshots.SnapshotContexts.Any();
                    if (hasSnapshots)
                    {
                        userWantsToDeleteSnapshots = DialogProvider.ShowMessageBox(this,
                            BestmixToken.MsgBox_AllPreviousSnapshotsWillBeDeleted, BestmixToken.MsgBox_DeleteSnapshotsTitle,
                            MsgBoxButton.YesNo, MsgBoxImage.Question).GetValueOrDefault();

                        if (userWantsToDeleteSnapshots)
                        {
                            // Snapshots are removed through the multiblend edit view model before
                            // replacement starts.
                            await _multiblendViewModel.RemoveSnapshots();
                        }
                    }

                    if (!hasSnapshots || (hasSnapshots && userWantsToDeleteSnapshots != false))
                    {
                        // Replaces materials using the rows and pairs from the last
                        // ExecuteCalculateBatchProcessingRows call.
                        await _processingHelper.ExecuteReplaceMaterials(BaseProcessingRows, _materialsTypedIds);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            // Success is reported once the replacement call has finished.
            return await Task.FromResult(true);
        }
    }
}
