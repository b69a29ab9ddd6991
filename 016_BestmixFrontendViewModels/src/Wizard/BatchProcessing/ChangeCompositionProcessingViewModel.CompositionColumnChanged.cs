/*
 * Keeps the three grid views of a change-composition batch edit in step. When composition cells
 * are edited, the affected recipe/material pairs and their new values go to the server in one
 * call, and the returned per-recipe rows are merged into the bound rows before the material and
 * recipe-and-material collections are updated. When a take-over amount is edited in any view, the
 * value is copied into the matching rows of the other two collections and all of them are flagged
 * as changed. Rows from the three views are matched only by the pair of RecipeId and
 * MaterialTypedId.
 */
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

public partial class ChangeCompositionProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingChangeCompositionPerRecipeRow>
{
    /// <summary>
    /// Handles an edit of fieldName across one or more cells. listRowCellArg needs at least one
    /// cell, because the server argument takes its TranslatedEnumKey from the row matched for the
    /// last cell.
    /// </summary>
    public async Task CompositionColumnChanged(string fieldName, List<RowCellValue> listRowCellArg)
    {
        CompositionChanged = true;
        BatchProcessingChangeCompositionPerRecipeRow batchProcessingTableRow = null;
        List<ChangeRecipeMaterialAmountDto>          selectedValues          = [];
        foreach (var rowCellValue in listRowCellArg)
        {
            // Whichever view the cell belongs to, the matching per-recipe row in
            // BaseProcessingRows is looked up by recipe id and material id, so every DTO refers to
            // the base rows.
            switch (rowCellValue.CurrentRow)
            {
                case BatchProcessingChangeCompositionPerRecipeRow recipeRow:
                    batchProcessingTableRow = BaseProcessingRows.FirstOrDefault(x => x.RecipeId == recipeRow.RecipeId && x.MaterialTypedId == recipeRow.MaterialTypedId);
                    break;
                case BatchProcessingChangeCompositionPerMaterialRow materialRow:
                    batchProcessingTableRow = BaseProcessingRows.FirstOrDefault(x => x.RecipeId == materialRow.RecipeId && x.MaterialTypedId == materialRow.MaterialTypedId);
                    break;
                case BatchProcessingChangeCompositionPerRecipeAndMaterialRow recipeAndMaterialRow:
                    batchProcessingTableRow = BaseProcessingRows.FirstOrDefault(x => x.RecipeId == recipeAndMaterialRow.RecipeId && x.MaterialTypedId == recipeAndMaterialRow.MaterialTypedId);
                    break;
            }

            // A ListUnit cell sends its Id as the value. Any other cell value is unboxed as
            // double?, so it must be a boxed double or null. For example, a cell of 12.5 for
            // recipe 3 gives (3, material id, 12.5).
            var selectedValue = new ChangeRecipeMaterialAmountDto(batchProcessingTableRow.RecipeId, batchProcessingTableRow.MaterialTypedId, rowCellValue.CellValue is ListUnit listUnit ? listUnit.Id : (double?)rowCellValue.CellValue);
            selectedValues.Add(selectedValue);
        }

        // All edited cells go in a single request. IsReplaceBatchProcessing lets a derived view
        // model mark it as a replace operation.
        var argument = new ChangeMaterialCompositionValueBatchProcessingArg(selectedValues, fieldName, batchProcessingTableRow.TranslatedEnumKey, IsReplaceBatchProcessing());
        var stringResult = await ExecuteFunction(ApiFunction.ChangeMaterialCompositionValueBatchProcessing, Configuration, argument);

        // The server answers with per-recipe rows as JSON. They are merged into the existing bound
        // rows by Id, so the collection is not replaced and its row instances are updated in
        // place.
        var result         = stringResult.Result.Json.FromJson<List<BatchProcessingChangeCompositionPerRecipeRow>>();
        var mapBindingRows = BaseProcessingRows.ToDictionary(x => x.Id);
        foreach (var row in result)
        {
            // A returned row with no bound row of the same Id is skipped.
            var bindingRow = mapBindingRows.GetValueForKey(row.Id);
            bindingRow?.OverwriteFrom(row, false);
        }

        // Each cell's row is cast to BatchProcessingChangeCompositionMaterialRow to collect
        // material ids and recipe ids in cell order. The two update methods receive these as
        // parallel lists together with the edited field name.
        UpdateMaterialProcessingRows(listRowCellArg.Select(x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).MaterialTypedId).ToList(), listRowCellArg.Select(x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).RecipeId).ToList(), fieldName);
        UpdateRecipeAndMaterialProcessingRows(listRowCellArg.Select(x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).MaterialTypedId).ToList(), listRowCellArg.Select(x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).RecipeId).ToList(), fieldName);

        // The result view is recomputed only when NeedRefreshResult is set.
        if (NeedRefreshResult)
        {
            RefreshResult(true);
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Defaults to false. The value goes into the argument built by CompositionColumnChanged, so an
    /// override changes the request for every composition edit.
    /// </summary>
    protected virtual bool IsReplaceBatchProcessing()
    {
        return false;
    }

    /// <summary>
    /// Copies an edited take-over amount from a row of any view to the rows with the same recipe id
    /// and material id in the other collections. A row of any other type is ignored.
    /// </summary>
    public async Task TakeOverAmountChanged(RowCellValue rowCellArg)
    {
        switch (rowCellArg.CurrentRow)
        {
            case BatchProcessingChangeCompositionPerRecipeRow recipeRow:
            {
                var materialRow = MaterialProcessingRows.FirstOrDefault(x => x.RecipeId == recipeRow.RecipeId && x.MaterialTypedId == recipeRow.MaterialTypedId);
                // The matching rows must exist in each collection, because they are dereferenced
                // without a null check.
                materialRow!.TakeOverAmount    = recipeRow.TakeOverAmount;
                // The chained assignment flags both the edited row and its counterpart as changed.
                // The recipe-and-material row then copies that true value.
                materialRow.IsRowChanged       = recipeRow.IsRowChanged = true;

                var recipeAndMaterialRow = RecipeAndMaterialProcessingRows.FirstOrDefault(x => x.RecipeId == recipeRow.RecipeId && x.MaterialTypedId == recipeRow.MaterialTypedId);
                recipeAndMaterialRow!.TakeOverAmount  = recipeRow.TakeOverAmount;
                recipeAndMaterialRow.IsRowChanged     = recipeRow.IsRowChanged;

                // ChangeResultName gets the rows in the order per-recipe, material,
                // recipe-and-material, each looked up from its own collection rather than taken
                // from the edited row.
                ChangeResultName(BaseProcessingRows.FirstOrDefault(x => x.RecipeId == recipeRow.RecipeId && x.MaterialTypedId == recipeRow.MaterialTypedId), materialRow, recipeAndMaterialRow);
                break;
            }
            case BatchProcessingChangeCompositionPerMaterialRow materialRow:
            {
                var recipeRow = BaseProcessingRows.FirstOrDefault(x => x.RecipeId == materialRow.RecipeId && x.MaterialTypedId == materialRow.MaterialTypedId);
                recipeRow!.TakeOverAmount = materialRow.TakeOverAmount;
                recipeRow.IsRowChanged    = materialRow.IsRowChanged = true;

                var recipeAndMaterialRow = RecipeAndMaterialProcessingRows.FirstOrDefault(x => x.RecipeId == materialRow.RecipeId && x.MaterialTypedId == materialRow.MaterialTypedId);
                recipeAndMaterialRow!.TakeOverAmount  = materialRow.TakeOverAmount;
                recipeAndMaterialRow.IsRowChanged     = materialRow.IsRowChanged;

                var materialOverviewRow = MaterialProcessingRows.FirstOrDefault(x => x.RecipeId == materialRow.RecipeId && x.MaterialTypedId == materialRow.MaterialTypedId);
                ChangeResultName(recipeRow, materialOverviewRow, recipeAndMaterialRow);
                break;
            }
            case BatchProcessingChangeCompositionPerRecipeAndMaterialRow recipeAndMaterialRow:
            {
                var materialOverviewRow = MaterialProcessingRows.FirstOrDefault(x => x.RecipeId == recipeAndMaterialRow.RecipeId && x.MaterialTypedId == recipeAndMaterialRow.MaterialTypedId);
                materialOverviewRow!.TakeOverAmount = recipeAndMaterialRow.TakeOverAmount;
                materialOverviewRow.IsRowChanged    = recipeAndMaterialRow.IsRowChanged = true;

                var recipeRow = BaseProcessingRows.FirstOrDefault(x => x.RecipeId == recipeAndMaterialRow.RecipeId && x.MaterialTypedId == recipeAndMaterialRow.MaterialTypedId);
                recipeRow!.TakeOverAmount  = recipeAndMaterialRow.TakeOverAmount;
                recipeRow.IsRowChanged     = recipeAndMaterialRow.IsRowChanged;

                var recipeAndMaterialOverviewRow = RecipeAndMaterialProcessingRows.FirstOrDefault(x => x.RecipeId == recipeAndMaterialRow.RecipeId && x.MaterialTypedId == recipeAndMaterialRow.MaterialTypedId);
                ChangeResultName(recipeRow, materialOverviewRow, recipeAndMaterialOverviewRow);
                break;
            }
            // No collection is touched and ChangeResultName is not called.
            default:
                return;
        }

        await Task.CompletedTask;
    }
}
