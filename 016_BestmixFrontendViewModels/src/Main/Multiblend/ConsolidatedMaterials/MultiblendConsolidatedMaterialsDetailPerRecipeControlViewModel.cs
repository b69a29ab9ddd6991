/*
 * Backs the per-recipe detail grid for one consolidated material, built on the shared
 * materials-detail base class. Cell edits and constraint-type changes made in the grid are packed
 * into argument objects and sent to the controller. Follow-up updates then run and the row's
 * sensitivity is cleared. Constraint-type changes raised elsewhere come back through
 * OnMaterialConstraintTypeChanged and are applied to the matching row.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerRecipe;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials;

public class MultiblendConsolidatedMaterialsDetailPerRecipeControlViewModel : MultiblendMaterialsDetailPerRecipeViewModelBase<RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow, RecipeMultiblendConsolidatedMaterialDetailPerRecipeRowCollection, BestmixFormulaMaterialConstraintType>, IMultiblendConsolidatedMaterialsDetailPerRecipeControlViewModel
{
    private readonly IMultiblendConsolidatedMaterialsController _controller;
    private bool _isVisible;
    
    public MultiblendConsolidatedMaterialsDetailPerRecipeControlViewModel(IMultiblendConsolidatedMaterialsController materialsController, NorrorelUserSettingKey materialsDetailGridSettingKey
        , bool showCompareWithProductionColumns
        , bool showCompareWithPreviousSolutionColumns
        , bool showRootMinMaxColumns
        , bool rootMinMaxEditable) : base(materialsController, materialsDetailGridSettingKey, showCompareWithProductionColumns, showCompareWithPreviousSolutionColumns, showRootMinMaxColumns, rootMinMaxEditable)
    {
        _controller = materialsController;
    }

    public bool IsVisible
    {
        get => _isVisible;
        private set
        {
            if (_isVisible == value) return;
            _isVisible = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    /// <summary>
    /// Always makes the tab visible. The parent's UpdateTabVisibility checks IsVisible right after
    /// this call to keep the per-recipe tab selected.
    /// </summary>
    public void SetTabVisibility()
    {
        IsVisible = true;
    }

    public override void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs)
    {
        // A row matches on the parent formula's domain type name and id. The material id is
        // checked afterwards, so an event for another material of the same formula is ignored.
        var materialDetailPerRecipeRow = MaterialsDetailRows.FirstOrDefault(material => material.FormulaTypeName == eventArgs.ParentFormulaTypedId.DomainTypeName && material.FormulaTypedId.Id == eventArgs.ParentFormulaTypedId.Id);
        if (materialDetailPerRecipeRow != null && materialDetailPerRecipeRow.MaterialTypedId == eventArgs.MaterialTypedId)
        {
            // Only the first entry of NodeIdsWithVisualAmountsMain supplies the row's visual
            // amounts.
            var nodeIdWithLevelMapNodeData = eventArgs.SetMaterialConstraintTypeResult.NodeIdsWithVisualAmountsMain.FirstOrDefault();

            materialDetailPerRecipeRow.SetCompositionValueWithConstraint(
                eventArgs.SetMaterialConstraintTypeResult.CompositionValue, nodeIdWithLevelMapNodeData.VisualAmountsMainNodeData,
                eventArgs.SetMaterialConstraintTypeResult.MaterialConstraint, materialDetailPerRecipeRow.PossibleConstraintTypesFilterValue);
        }
    }
    
    /// <summary>
    /// Reports the per-recipe detail section as focused to the controller, passing this grid's
    /// context.
    /// </summary>
    public void OnGridControlGotFocus(INorrorelGridContext gridContext)
    {
        _controller.SetGridFocus(ConsolidatedMaterialsTabFocusedScreenSection.DetailPerRecipe, gridContext);
    }

    /// <summary>
    /// Handles an edited constraint cell. The controller applies the edit first, and its result
    /// decides which follow-up update runs. Conditional formatting on the detail grid stays off for
    /// the whole sequence and comes back when the block ends. Rows of any other type are ignored.
    /// </summary>
    protected override async Task SetFormulaMaterialConstraintValue(string fieldName, RowCellValue arg)
    {
        using (new ConditionalFormattingDisabler(MaterialsDetailContext))
        {
            if (arg.CurrentRow is RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow row)
            {
                // The new cell value is asserted non-null and sent with the row's current
                // constraint type name and main-level flag.
                var eventArgs = new FormulaDataSetMaterialConstraintValueFromConsolidatedDetailPerRecipeArg(new(row.FormulaTypedId, row.MaterialTypedId, false),
                    fieldName, arg.CellValue!, row.ConstraintTypeName, row.IsMainLevel);
                var setValueResult = await _controller.OnMaterialConstraintValueEdited(eventArgs);

                // Production minimum, capacity and step value edits update their source values.
                // This branch is checked first, so an enzyme material edited in one of these
                // fields gets no bounds update.
                if (fieldName == Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaCompositionGridFieldKey.FieldNames.VisualProductionMinimum ||
                    fieldName == Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaCompositionGridFieldKey.FieldNames.VisualCapacity ||
                    fieldName == Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaCompositionGridFieldKey.FieldNames.VisualStepValue)
                {
                    await _controller.UpdateSourceForProductionMinimumAndStepValue(row, fieldName);
                }
                else if (setValueResult.MaterialIsEnzyme)
                {
                    // For enzyme materials, only minimum and maximum edits recompute the bounds.
                    if (fieldName == Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaCompositionGridFieldKey.FieldNames.VisualMinimum || 
                        fieldName == Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaCompositionGridFieldKey.FieldNames.VisualMaximum)
                        await _controller.UpdateBoundsForEnzyme(row);
                }
                
                // Sensitivity is cleared for the row after every handled edit, also when no
                // follow-up update ran.
                ClearSensitivity(row);
            }
        }
    }

    protected override async Task MaterialConstraintTypeChanged(RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow row, BestmixFormulaMaterialConstraintType constraintType)
    {
        using (new ConditionalFormattingDisabler(MaterialsDetailContext))
        {
            // The row's previous constraint type name is sent with the new one. The row's
            // sensitivity is cleared only after the controller has finished.
            var eventArgs = new FormulaDataSetMaterialConstraintTypeFromConsolidatedDetailPerRecipeArg(
                new(row.FormulaTypedId, row.MaterialTypedId, false),
                row.PreviousConstraintTypeName, constraintType.Name, row.IsMainLevel);
            await _controller.OnMaterialConstraintTypeEdited(eventArgs);
            ClearSensitivity(row);
        }
    }
}
