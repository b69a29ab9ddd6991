/*
 * Builds cell decorations for the change-composition grids and manages the change-composition
 * result shown on each processing row. The code-column decorators add a row image as an icon. The
 * restrictions decorator turns a material row's constraint values into a restrictions decoration,
 * then passes it to a helper that chains further decoration. ConstraintTypeReplace opens a replace
 * dialog limited to constraint types that fit the rows. RefreshResult swaps each row's result
 * between NoAction and a saved snapshot as the floater action is selected or cleared.
 */
using System.Collections;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Domain.Enums;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Caliburn.Micro;
using ListObject = Norrorel.Framework.ListObjects.ListObject;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    public partial class ChangeCompositionProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingChangeCompositionPerRecipeRow>
    {
        /// <summary>
        /// Returns an empty decoration when the row has no image, so the cell gets no icon rather
        /// than an empty one.
        /// </summary>
        public virtual NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<BatchProcessingChangeCompositionMaterialRow> compositionRow)
        {
            var result = new NorrorelGridCellDecoration();
            var row = compositionRow.CurrentRow;
            if (row.Image != null)
            {
                result.Icons.Add(new NorrorelGridIcon(row.Image));
            }
            return result;
        }
        
        /// <summary>
        /// Decorates the recipe code cell of a per-material row with at most one icon. The presence
        /// check is on the row's Image, but the icon is built from the row's Recipe image.
        /// </summary>
        private static NorrorelGridCellDecoration RecipeCodeDecorator(RowCellValue<BatchProcessingChangeCompositionPerMaterialRow> compositionRow)
        {
            var result = new NorrorelGridCellDecoration();
            var row = compositionRow.CurrentRow;
            if (row.Image != null)
            {
                result.Icons.Add(new NorrorelGridIcon(row.Recipe.Image));
            }
            return result;
        }
        
        /// <summary>
        /// The cell is cast to a material row, so it must only be wired to grids of that row type.
        /// Every constraint value is read through a null-conditional. A row without a
        /// MaterialConstraint therefore yields null bounds and false overwrite flags instead of
        /// throwing.
        /// </summary>
        private static NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName, Dictionary<int, bool> hasPushPullDataForRecipeDict)
        {
            var row = (BatchProcessingChangeCompositionMaterialRow)x.CurrentRow;
            
            var visualMinimum = row.MaterialConstraint?.VisualMinimum;
            var visualMaximum = row.MaterialConstraint?.VisualMaximum;

            var visualLowerLimit = row.MaterialConstraint?.VisualLowerLimit;
            var visualUpperLimit = row.MaterialConstraint?.VisualUpperLimit;

            var isLimitsFrameworkValueOverwritten = row.MaterialConstraint?.IsLimitsFrameworkValueOverwritten ?? false;
            var limitsCommandId = row.MaterialConstraint?.LimitsCommandId;
            var isMinMaxFrameworkValueOverwritten = row.MaterialConstraint?.IsMinMaxFrameworkValueOverwritten ?? false;
            var minMaxCommandId = row.MaterialConstraint?.MinMaxCommandId;

            // The dictionary indexer throws KeyNotFoundException when the row's RecipeId was not
            // added. The caller must fill the dictionary for every recipe shown in the grid.
            var hasPushPullDataForRecipe = hasPushPullDataForRecipeDict[row.RecipeId];

            // Only the visual bounds are passed, and value is null. The decoration therefore
            // reflects the constraint ranges and overwrite state, not the cell's current value.
            var dResult = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(
                fieldName: fieldName,
                minimum: visualMinimum,
                maximum: visualMaximum,
                lowerLimit: visualLowerLimit,
                upperLimit: visualUpperLimit,
                value: null,
                row: row,
                isLimitsFrameworkValueOverwritten: isLimitsFrameworkValueOverwritten,
                limitsCommandId: limitsCommandId,
                isMinMaxFrameworkValueOverwritten: isMinMaxFrameworkValueOverwritten,
                minMaxCommandId: minMaxCommandId,
                hasPushPullData: hasPushPullDataForRecipe));

            // The restrictions decoration is handed on so the helper can combine it with its own
            // decoration for this cell and field.
            return MaterialConstraintProductionParamsHelper.ChainDecorationForBatchProcessing(decoration: dResult, cell: x, fieldName: fieldName);
        }

        private async Task ConstraintTypeReplace(IList rows, NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> selectedRows, List<BestmixFormulaMaterialConstraintType> constraintTypes , Func<BatchProcessingChangeCompositionMaterialRow, BestmixFormulaMaterialConstraintType, Task> constraintTypeChanged)
        {
            // With null or no visible rows no dialog is shown and the call completes at once.
            if (rows != null && rows.Count > 0)
            {
                // Cast is deferred. A row of another type throws InvalidCastException only when
                // the filters below enumerate it.
                var visibleRows = rows.Cast<BatchProcessingChangeCompositionMaterialRow>();

                // A type is accepted only if its FilterCharacters contain the filter value of
                // every row. Example: selected rows with filter values A and B keep only types
                // containing both. An empty selection accepts every type, because All is true on
                // an empty sequence.
                var acceptedTypesForAll = constraintTypes.Where(constraintType => selectedRows.All(row => constraintType.FilterCharacters.Contains(row.PossibleConstraintTypesFilterValue))).ToList();
                var accepterTypesForVisible = constraintTypes.Where(constraintType => visibleRows.All(row => constraintType.FilterCharacters.Contains(row.PossibleConstraintTypesFilterValue))).ToList();

                // The dialog gets both lists, one for the visible rows and one for the selected
                // rows. null is not allowed as a choice. The chosen type is applied through
                // DoReplace, which calls constraintTypeChanged for the affected rows.
                var replaceDialog = new ReplaceCompositionTypeDialogViewModel<BestmixFormulaMaterialConstraintType>(GridFieldKeys.FormulaCompositionGridFieldKey.Type.TranslateToken, (x) => ReplaceCompositionTypeHelper.DoReplace<BatchProcessingChangeCompositionMaterialRow, BestmixFormulaMaterialConstraintType>(x, visibleRows, selectedRows, constraintTypeChanged), accepterTypesForVisible, acceptedTypesForAll, allowNull: false, selectedRows.Count, true);
                await ApplicationServices.DialogProvider.ShowDialog(replaceDialog);
            }
        }

        /// <summary>
        /// Only rows without a floater keep a snapshot. Rows with a floater are left untouched
        /// both here and in RefreshResult.
        /// </summary>
        protected void SetChangeCompositionResultNameBefore()
        {
            BaseProcessingRows
                ?.Where(x => !x.HasFloater)
                .ForEach(x => x.ChangeCompositionResultNameBefore = x.ChangeCompositionResultName);

            MaterialProcessingRows
                ?.Where(x => !x.HasFloater)
                .ForEach(x => x.ChangeCompositionResultNameBefore = x.ChangeCompositionResultName);

            RecipeAndMaterialProcessingRows
                ?.Where(x => !x.HasFloater)
                .ForEach(x => x.ChangeCompositionResultNameBefore = x.ChangeCompositionResultName);
        }
        
        /// <summary>
        /// Calls must alternate. A second true call in a row snapshots NoAction over the saved
        /// result, and a later false call then restores NoAction.
        /// </summary>
        protected void RefreshResult(bool floaterActionSelected)
        {
            if (floaterActionSelected)
            {
                // The snapshot must be taken before the overwrite below. Otherwise it would
                // capture NoAction and the original result could not be restored.
                SetChangeCompositionResultNameBefore();
                
                // Each of the three row collections may be null and is then skipped. Rows with a
                // floater keep their current result.
                BaseProcessingRows
                    ?.Where(x => !x.HasFloater)
                    .ForEach(x => x.ChangeCompositionResultName = BestmixChangeCompositionResult.NoAction.Name);

                MaterialProcessingRows
                    ?.Where(x => !x.HasFloater)
                    .ForEach(x => x.ChangeCompositionResultName = BestmixChangeCompositionResult.NoAction.Name);
                
                RecipeAndMaterialProcessingRows
                    ?.Where(x => !x.HasFloater)
                    .ForEach(x => x.ChangeCompositionResultName = BestmixChangeCompositionResult.NoAction.Name);
            }
            else
            {
                // Restores the result saved by the last snapshot, only for rows without a floater.
                BaseProcessingRows
                    ?.Where(x => !x.HasFloater)
                    .ForEach(x => x.ChangeCompositionResultName = x.ChangeCompositionResultNameBefore);
                
                MaterialProcessingRows
                    ?.Where(x => !x.HasFloater)
                    .ForEach(x => x.ChangeCompositionResultName = x.ChangeCompositionResultNameBefore);
                
                RecipeAndMaterialProcessingRows
                    ?.Where(x => !x.HasFloater)
                    .ForEach(x => x.ChangeCompositionResultName = x.ChangeCompositionResultNameBefore);
            }
        }
    }
}
