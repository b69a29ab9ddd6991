/*
 * Holds the per-recipe rows for the selected material and turns grid edits into controller calls.
 * Each edit hands the row's formula and material ids to the controller, triggers follow-up updates
 * when the edit depends on another value, and then clears the row's sensitivity. Constraint type
 * results raised elsewhere are applied back onto the matching root row.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Dtos.Multiblend.PreviousSolution;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerRecipe;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Consumption;

public class MultiblendMaterialsConsumptionDetailPerRecipeControlViewModel 
	: MultiblendMaterialsDetailPerRecipeViewModelBase<
			RecipeMultiblendMaterialConsumptionDetailPerRecipeRow, 
			RecipeMultiblendMaterialConsumptionDetailPerRecipeRowCollection, 
			BestmixFormulaMaterialConstraintType>,
		IMultiblendMaterialsConsumptionDetailPerRecipeControlViewModel
{
	private readonly IMultiblendMaterialsController _controller;
	/// <summary>
	/// The swing minimum and maximum column flags come from the controller, not from the caller,
	/// and the standardized cost column is always switched on.
	/// </summary>
	public MultiblendMaterialsConsumptionDetailPerRecipeControlViewModel(IMultiblendMaterialsController materialsController,
		NorrorelUserSettingKey materialsDetailGridSettingKey,
		bool showCompareWithProductionColumns,
		bool showCompareWithPreviousSolutionColumns,
		bool calculateWithSwingConstraints,
		bool showSwingActiveColumn,
		bool showRootMinMaxColumns,
		bool rootMinMaxEditable) 
		: base(materialsController, 
			materialsDetailGridSettingKey,
			showCompareWithProductionColumns,
			showCompareWithPreviousSolutionColumns,
			calculateWithSwingConstraints,
			showSwingActiveColumn,
			materialsController.ShowCompositionSwingMinConstraintColumn,
			materialsController.ShowCompositionSwingMaxConstraintColumn,
			showStandardizedCostPerUnitColumn: true,
			showRootMinMaxColumns,
			rootMinMaxEditable)
	{
		_controller = materialsController;
	}

	private bool isVisible = true;
	/// <summary>
	/// It starts as true and SetTabVisibility only ever sets it to true, so this tab never reports
	/// itself hidden and is the first fallback in the parent's tab selection.
	/// </summary>
	public bool IsVisible
	{
		get => isVisible;
		private set
		{
			if (isVisible == value)
				return;
			isVisible = value;
			OnPropertyChanged(nameof(IsVisible));
		}
	}

	public void SetTabVisibility()
	{
		IsVisible = true;
	}
	#region Global Settings


	/// <summary>
	/// The root row is the first row whose formula type name and id match the event's parent
	/// formula. The update is applied only when that row also carries the event's material,
	/// otherwise the event is ignored.
	/// </summary>
	public override void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs)
	{
		RecipeMultiblendMaterialConsumptionDetailPerRecipeRow rootRow = 
			MaterialsDetailRows.FirstOrDefault(material =>
				material.FormulaTypeName == eventArgs.ParentFormulaTypedId.DomainTypeName
				&& material.FormulaTypedId.Id == eventArgs.ParentFormulaTypedId.Id);

		if (rootRow is not null && rootRow.MaterialTypedId == eventArgs.MaterialTypedId)
		{
			// Single throws when the result has no entry, or more than one entry, for the root
			// row's node.
			NodeIdWithVisualAmountsMainNodeData nodeData =
				eventArgs.SetMaterialConstraintTypeResult.NodeIdsWithVisualAmountsMain.Single(x =>
					x.NodeId == rootRow.NodeId);

			rootRow.SetCompositionValueWithConstraint(eventArgs.SetMaterialConstraintTypeResult.CompositionValue,
				nodeData.VisualAmountsMainNodeData,
				eventArgs.SetMaterialConstraintTypeResult.MaterialConstraint,
				rootRow.PossibleConstraintTypesFilterValue,
				default(PreviousSolutionFormulaComposition?));
		}
	}
	#endregion

	public void OnGridControlGotFocus(INorrorelGridContext gridContext)
	{
		_controller.SetConsumptionGridFocus(MaterialsConsumptionTabFocusedScreenSection.DetailPerRecipe, gridContext);
	}

	/// <summary>
	/// Conditional formatting stays disabled for the whole edit, including the awaited controller
	/// calls. Cells of rows of any other type are ignored.
	/// </summary>
	protected override async Task SetFormulaMaterialConstraintValue(string fieldName, RowCellValue arg)
	{
		using (new ConditionalFormattingDisabler(MaterialsDetailContext))
		{
			object o = arg.CurrentRow;

			if (o is RecipeMultiblendMaterialConsumptionDetailPerRecipeRow row)
			{
				// The row's formula id is used for both formula arguments.
				FormulaDataSetMaterialConstraintValueArg dataArg =
					new(
						new FormulaDataMaterialArg(
							row.FormulaTypedId,
							row.FormulaTypedId,
							row.MaterialTypedId,
							false),
						fieldName,
						arg.CellValue,
						row.ConstraintTypeName);
				var result = await _controller.OnMaterialConstraintValueEdited(dataArg);
				// Edits of production minimum, capacity or step value need the source updated
				// afterwards. Other fields reach the enzyme check only.
				if (fieldName == nameof(
					    RecipeMultiblendMaterialConsumptionDetailPerRecipeRow.VisualProductionMinimum)
				    || fieldName == nameof(RecipeMultiblendMaterialConsumptionDetailPerRecipeRow.VisualCapacity)
				    || fieldName == nameof(RecipeMultiblendMaterialConsumptionDetailPerRecipeRow.VisualStepValue))
				{
					await _controller.UpdateSourceForProductionMinimumAndStepValue(row,fieldName);
				}
				else
				{
					// For enzyme materials, bounds are recomputed only after a minimum, maximum,
					// root minimum or root maximum edit.
					if (result.MaterialIsEnzyme)
					{
						if (fieldName == nameof(
							    RecipeMultiblendMaterialConsumptionDetailPerRecipeRow.VisualMinimum)
						    || fieldName == nameof(RecipeMultiblendMaterialConsumptionDetailPerRecipeRow.VisualMaximum)
						    || fieldName == nameof(RecipeMultiblendMaterialConsumptionDetailPerRecipeRow.VisualRootMinimum)
						    ||fieldName == nameof(RecipeMultiblendMaterialConsumptionDetailPerRecipeRow.VisualRootMaximum))
						{
							await _controller.UpdateBoundsForEnzyme(row);
						}
					}
				}

				// The row's sensitivity is cleared after every edit of this row, whichever branch
				// ran.
				ClearSensitivity(row);
			}
		}
	}

	protected override async Task SetMaterialSwingActiveValue(RowCellValue arg)
	{
		using (new ConditionalFormattingDisabler(MaterialsDetailContext))
		{
			if (arg.CurrentRow is RecipeMultiblendMaterialConsumptionDetailPerRecipeRow row)
			{
				FormulaDataSetMaterialSwingActiveValueArg dataArg =
					new(
						row.FormulaTypedId,
						row.MaterialTypedId,
						arg.CellValue);
				
				await _controller.OnMaterialSwingActiveValueEdited(dataArg);
			}
		}
	}

	/// <summary>
	/// The controller receives both the row's previous constraint type name and the new one, and
	/// the row's sensitivity is then cleared as for a value edit.
	/// </summary>
	protected override async Task MaterialConstraintTypeChanged(RecipeMultiblendMaterialConsumptionDetailPerRecipeRow row,
		BestmixFormulaMaterialConstraintType constraintType)
	{
		using (new ConditionalFormattingDisabler(MaterialsDetailContext))
		{
			FormulaDataMaterialArg dataArg = new FormulaDataMaterialArg(
				row.FormulaTypedId,
				row.FormulaTypedId,
				row.MaterialTypedId,
				false);

			FormulaDataSetMaterialConstraintTypeArg fArg = new(
				row.NodeId,
				dataArg,
				row.PreviousConstraintTypeName,
				constraintType.Name);

			await _controller
				.OnMaterialConstraintTypeEdited(
					fArg);

			ClearSensitivity(row);
		}
	}
}
