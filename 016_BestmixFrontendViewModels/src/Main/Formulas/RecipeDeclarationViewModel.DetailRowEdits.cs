/*
 * Handles edits made in the recipe declaration's ingredient-list grid. Each edit is copied from
 * the displayed ListOfIngredientDetailRow onto the labeling detail row found by
 * GetLabelingListOfIngredientDetailRow, and the recipe declaration is then marked dirty through
 * the entity's change management. Column-header toggles apply one edit to a filtered set of rows
 * at once. Priority columns are added and removed at run time: PriorityAdd raises _maxPriorityId
 * and builds a grid field whose cells route to OnPriorityEdited, while PriorityRemove strips that
 * id from the grid rows, the labeling details and their extra constraints.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Enums;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeDeclarationViewModel : FormulaDeclarationViewModelBase<Recipe>
{
	/// <summary>
	/// The grid row takes the new target before the lookup, so it keeps the value even when no
	/// labeling row matches; only a matched labeling row receives the copy and marks the
	/// declaration dirty.
	/// </summary>
	protected override Task OnTargetValueEdited(RowCellValue arg)
	{
		var listOfIngredientsDetailRow = arg.CurrentRow as ListOfIngredientDetailRow;
		listOfIngredientsDetailRow.TargetValue = (double?)arg.CellValue;
		var labelingListOfIngredientDetailRow = GetLabelingListOfIngredientDetailRow(listOfIngredientsDetailRow);
		if (labelingListOfIngredientDetailRow == null)
			return Task.CompletedTask;

		labelingListOfIngredientDetailRow.TargetValue = (double?)arg.CellValue;
		Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);

		return Task.CompletedTask;
	}

	protected override void OnPrintValueHeaderChanged(bool printValue)
	{
		// Extra constraint information rows are skipped; for every other row, the chained
		// assignment sets the grid row and its labeling row to the same flag.
		foreach (var row in ListOfIngredientDetailRows.Where(x => !x.IsExtraConstraintInformationRow))
		{
			var labelingListOfIngredientDetailRow = GetLabelingListOfIngredientDetailRow(row);
			row.PrintValue = labelingListOfIngredientDetailRow.PrintValue = printValue;
		}

		Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);
	}

	protected override void OnCategorySplitHeaderChanged(bool splitCategory)
	{
		// Only top-level rows (no ParentHierarchicalKey) that are not declaration ingredients
		// carry the split flag.
		foreach (var row in ListOfIngredientDetailRows.Where(x => !x.IsExtraConstraintInformationRow && x.ParentHierarchicalKey == null && !x.IsDeclarationIngredientRow))
		{
			var labelingListOfIngredientDetailRow = GetLabelingListOfIngredientDetailRow(row);
			row.SplitCategory = labelingListOfIngredientDetailRow.SplitCategory = splitCategory;
			// DisableChildRows runs for either flag value; only turning splitting off also clears
			// the child rows' constraints.
			DisableChildRows(row);

			if (!splitCategory)
				RemoveChildRowConstraints(row);
		}

		Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);
	}

	/// <summary>
	/// Marks the labeling row's Remove flag, clears its constraint values, updates child rows, and
	/// recomputes visual values before default priorities are added for the new flag.
	/// </summary>
	protected override Task OnRemoveEdited(RowCellValue arg)
	{
		var listOfIngredientsDetailRow = arg.CurrentRow as ListOfIngredientDetailRow;
		var labelingListOfIngredientDetailRow = GetLabelingListOfIngredientDetailRow(listOfIngredientsDetailRow);
		// A null cell value gives a null flag rather than false.
		var shouldRemove = (bool?)arg.CellValue;

		if (labelingListOfIngredientDetailRow == null)
			return Task.CompletedTask;

		labelingListOfIngredientDetailRow.Remove = shouldRemove;
		ClearConstraintValues(listOfIngredientsDetailRow, labelingListOfIngredientDetailRow);
		HandleChildRowsRemoveAction(listOfIngredientsDetailRow);
		ResetVisualValues();
		AddDefaultPriorities(shouldRemove, listOfIngredientsDetailRow);

		Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);
		return Task.CompletedTask;
	}

	protected override void OnRemoveHeaderChanged(bool remove)
	{
		foreach (var row in ListOfIngredientDetailRows.Where(x => !x.IsExtraConstraintInformationRow))
		{
			var labelingListOfIngredientDetailRow = GetLabelingListOfIngredientDetailRow(row);
			row.Remove = labelingListOfIngredientDetailRow.Remove = remove;

			// Constraints are cleared only when rows are being removed; clearing the header flag
			// leaves existing constraints in place.
			if (remove)
				ClearConstraintValues(row, labelingListOfIngredientDetailRow);

			HandleChildRowsRemoveAction(row);
			AddDefaultPriorities(remove, row);
		}

		// Visual values are reset once after the loop rather than once per row.
		ResetVisualValues();
		Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);
	}

	/// <summary>
	/// Recomputes the actual total, copies each row's Value, NonHydratedValue and
	/// NonWaterHydratedValue into its visual counterparts, clears IsRecalculated, and then calls
	/// RecalculateToHundred.
	/// </summary>
	private void ResetVisualValues()
	{
		CalculateCurrentActualTotal();
		ListOfIngredientDetailRows.ForEach(x =>
		{
			x.VisualValue = x.Value;
			x.VisualNonHydratedValue = x.NonHydratedValue;
			x.VisualNonWaterHydratedValue = x.NonWaterHydratedValue;
		});
		IsRecalculated = false;
		RecalculateToHundred();
	}

	protected override void CreatePriorityColumn(NorrorelGridContext<ListOfIngredientDetailRow> ctx, int priorityId)
	{
		// Each cell reads its value, data type, decimals and read-only state from the row's
		// Priorities entry for priorityId; edits go to OnPriorityEdited with the id captured here.
		var field = ctx.AddFieldVariableType(PriorityColumnNameIdentifier, BestmixToken.Field_PriorityWithId.WithParams(priorityId),
			x => x.Priorities[priorityId].Value,
			x => x.Priorities[priorityId].DataType,
			null,
			x => x.Priorities[priorityId].NumberOfDecimals,
			x => x.Priorities[priorityId].IsReadOnlyRow, x => OnPriorityEdited(priorityId, x));

		// The header button passes this field to PriorityRemove so that exact field can be taken
		// out of the grid.
		field.HeaderButtons = new NorrorelMenuItemCollection
		{
			new NorrorelMenuButton(
				BestmixToken.Button_RemovePriority,
				NorrorelImage.IgnoreValue,
				CommandBuilder.Create(() => PriorityRemove(ctx, field, priorityId)),
				() => true)
		};
		field.IsSortable = false;
		field.AllowMoving = false;

		// When a rehydrated band exists, the new column is placed in it.
		if (_rehydratedGridBand != null)
			field.Band = _rehydratedGridBand;

		ctx?.ForceGridFieldChange();
	}

	/// <summary>
	/// Ordinary rows store the priority on their labeling row, while extra constraint information
	/// rows go through EditExtraConstraint; both paths end with CheckPriorityViolations.
	/// </summary>
	private Task OnPriorityEdited(int priorityId, RowCellValue arg)
	{
		var listOfIngredientRow = arg.CurrentRow as ListOfIngredientDetailRow;

		if (!listOfIngredientRow.IsExtraConstraintInformationRow)
		{
			var labelingListOfIngredientDetailRow = GetLabelingListOfIngredientDetailRow(listOfIngredientRow);

			if (labelingListOfIngredientDetailRow != null)
			{
				// A cell value that is not an int becomes null and is treated as clearing the
				// priority.
				var value = arg.CellValue as int?;

				value = CheckPriorityRange(priorityId, listOfIngredientRow, value);
				var priorityRow = labelingListOfIngredientDetailRow.Priorities.FirstOrDefault(x => x.Id == priorityId);

				// Example: with no entry for this id and a value of 5, a new entry is added and
				// then given Priority 5; with no entry and a null value, no entry is touched.
				if (priorityRow == null && value != null)
					labelingListOfIngredientDetailRow.Priorities.Add(priorityRow = new LabelingListOfIngredientDetailPriorityRow { Id = priorityId });

				if (priorityRow != null)
				{
					if (value != null)
					{
						priorityRow.Priority = value;

						AddDefaultExtraConstraintForPriority(priorityId);
					}
					else
					{
						// Clearing the value removes the entry and the extra constraints tied to
						// this priority.
						labelingListOfIngredientDetailRow.Priorities.Remove(priorityRow);

						RemoveExtraConstraintsForPriority(priorityId);
					}
				}

				// This runs even when no entry existed and the cell was cleared.
				Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);

				CheckPriorityViolations();
			}
		}
		else
		{
			EditExtraConstraint(arg, listOfIngredientRow, priorityId);
			CheckPriorityViolations();
		}


		return Task.CompletedTask;
	}

	/// <summary>
	/// Clamps to 0..100, so 150 becomes 100 and -3 becomes 0; null stays null because comparisons
	/// with null are false. The clamped value is written back to the grid row with the same
	/// HierarchicalKey, and First requires such a row to exist.
	/// </summary>
	private int? CheckPriorityRange(int priorityId, ListOfIngredientDetailRow listOfIngredientRow, int? priority)
	{
		priority = priority < 0 ? 0 : priority > 100 ? 100 : priority;

		ListOfIngredientDetailRows.First(x => x.HierarchicalKey == listOfIngredientRow.HierarchicalKey).Priorities[priorityId].Value = priority;

		return priority;
	}

	/// <summary>
	/// Nothing happens when the field is null or the answer is not Yes; comparing with != true also
	/// treats a null result as no.
	/// </summary>
	private void PriorityRemove(NorrorelGridContext<ListOfIngredientDetailRow> ctx, NorrorelGridField field, int priorityId)
	{
		if (field == null)
			return;

		if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedPriority.WithParams(field.Token), BestmixToken.MsgBox_RemoveSelectedPriorityTitle.WithParams(field.Token), MsgBoxButton.YesNo, MsgBoxImage.Question, false, false, MsgBoxResult.Yes) != true)
			return;

		var labelingListOfIngredientsDetails = GetDetailsSelectedRowFromBlob();

		// Without labeling details the priority data stays on the rows, but the column is still
		// removed from the grid.
		if (labelingListOfIngredientsDetails != null)
		{
			ListOfIngredientDetailRows.ForEach(x => x.Priorities.Remove(priorityId));

			labelingListOfIngredientsDetails.DetailRows.ForEach(x =>
			 x.Priorities.RemoveAll(y => y.Id == priorityId));

			labelingListOfIngredientsDetails.ExtraConstraints.RemoveAll(x => x.PriorityId == priorityId);
		}

		ctx.GridFields.Remove(field);
		ctx?.ForceGridFieldChange();

		// Only removing the highest id lowers the counter: with columns 1, 2 and 3, removing 3
		// leaves 2, and removing the last remaining column resets it to 0. Removing a lower id
		// leaves the counter unchanged.
		if (priorityId == _maxPriorityId)
		{
			var hasExistingPriorityColumns = ctx.GridFields.Any(x => x.HeaderTokenName == PriorityColumnNameIdentifier);

			_maxPriorityId = (hasExistingPriorityColumns ? _maxPriorityId - 1 : 0);
		}

		Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);

		CheckPriorityViolations();
	}

	/// <summary>
	/// Acts only when labeling details exist; the new id is the raised counter, and extra
	/// constraint rows are added before the column is created in the active grid.
	/// </summary>
	public void PriorityAdd()
	{
		if (GetDetailsSelectedRowFromBlob() != null)
		{
			_maxPriorityId++;

			AddExtraConstraintDetailRows();

			CreatePriorityColumn(ActiveGridContext, _maxPriorityId);
		}
	}

	/// <summary>
	/// The grid shows percentages while the labeling row stores fractions, so 25 becomes 0.25; a
	/// cell value that is not a double clears the bound.
	/// </summary>
	protected override Task OnConstraintEdited(RowCellValue arg, string constraintType)
	{
		var listOfIngredientsDetailRow = arg.CurrentRow as ListOfIngredientDetailRow;
		var labelingListOfIngredientDetailRow = GetLabelingListOfIngredientDetailRow(listOfIngredientsDetailRow);
		if (labelingListOfIngredientDetailRow == null)
			return Task.CompletedTask;

		if (constraintType == "Minimum")
			labelingListOfIngredientDetailRow.Minimum = arg.CellValue is double value ? value / 100 : default(double?);

		if (constraintType == "Maximum")
			labelingListOfIngredientDetailRow.Maximum = arg.CellValue is double value ? value / 100 : default(double?);

		if (constraintType == "NonWaterMinimum")
			labelingListOfIngredientDetailRow.NonWaterMinimum = arg.CellValue is double value ? value / 100 : default(double?);

		if (constraintType == "NonWaterMaximum")
			labelingListOfIngredientDetailRow.NonWaterMaximum = arg.CellValue is double value ? value / 100 : default(double?);

		// The optimization status is reset to Loaded and the declaration marked dirty even when
		// constraintType matches none of the four names.
		Entity.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name;
		Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);
		return Task.CompletedTask;
	}
	/// <summary>
	/// A column-wide restore covers every row; otherwise only the active grid's selected item is
	/// restored. Unknown field names change nothing.
	/// </summary>
	private void RestoreSettings(string fieldName, bool shouldRestoreForColumn)
	{
		var rows = shouldRestoreForColumn
				? ListOfIngredientDetailRows
				: [ActiveGridContext.SelectedItem];

		switch (fieldName)
		{
			case "PrintValue":
				ApplyDefaultPrintValue(rows);
				break;

			case "SplitCategory":
				ApplyDefaultSplitCategory(rows);
				break;

			case "Remove":
				ApplyDefaultRemove(rows);
				break;
		}
	}
	/// <summary>
	/// Declaration ingredient rows combine the labeling component's PrintValue with the
	/// ingredient's PrintPercentage, category rows with the category's PrintValue, and composition
	/// rows use the component's value alone; rows in none of these groups keep their value.
	/// </summary>
	private void ApplyDefaultPrintValue(IReadOnlyCollection<ListOfIngredientDetailRow> rows)
	{
		foreach (var row in rows.Where(x => x.IsDeclarationIngredientRow && !x.CompositionRow))
		{
			var declarationIngredient = SelectedDeclarationIngredients.GetValueForKey(row.MaterialId);
			row.PrintValue = SelectedLabelingComponent.PrintValue && declarationIngredient.PrintPercentage;
			OnPrintValueEdited(new RowCellValue(row, null));
			// HasSetPrintValue is cleared after OnPrintValueEdited runs, then the change is
			// announced so the grid redraws the cell.
			row.HasSetPrintValue = false;
			row.NotifyOfPropertyChange(nameof(row.PrintValue));
		}

		foreach (var row in rows.Where(x => !x.IsDeclarationIngredientRow && !x.CompositionRow && x.DeclarationCategoryId.HasValue))
		{
			var declarationCategory = SelectedDeclarationCategories.GetValueForKey(row.DeclarationCategoryId.Value);
			row.PrintValue = SelectedLabelingComponent.PrintValue && declarationCategory.PrintValue;
			OnPrintValueEdited(new RowCellValue(row, null));
			row.HasSetPrintValue = false;
			row.NotifyOfPropertyChange(nameof(row.PrintValue));
		}

		foreach (var row in rows.Where(x => x.CompositionRow))
		{
			row.PrintValue = SelectedLabelingComponent.PrintValue;
			OnPrintValueEdited(new RowCellValue(row, null));
			row.HasSetPrintValue = false;
			row.NotifyOfPropertyChange(nameof(row.PrintValue));
		}
	}

	/// <summary>
	/// Category rows pass the category and its overlay for the component's AlternativeSetId, or
	/// null when none matches, to GetSplitCategoryValue. A composition row that also has a category
	/// is set by both loops, and the composition value is written last.
	/// </summary>
	protected override void ApplyDefaultSplitCategory(IEnumerable<ListOfIngredientDetailRow> rows)
	{
		foreach (var row in rows.Where(x => !x.IsDeclarationIngredientRow && x.DeclarationCategoryId.HasValue))
		{
			var declarationCategory = SelectedDeclarationCategories.GetValueForKey(row.DeclarationCategoryId.Value);
			var alternativeSetValue = declarationCategory.AlternativeSetOverlays.FirstOrDefault(x => x.Id == SelectedLabelingComponent.AlternativeSetId);

			row.SplitCategory = GetSplitCategoryValue(row, declarationCategory, alternativeSetValue);
			OnSplitCategoryEdited(new RowCellValue(row, null));
			row.HasSetSplitCategory = false;
			row.NotifyOfPropertyChange(nameof(row.SplitCategory));
		}

		foreach (var row in rows.Where(x => x.CompositionRow))
		{
			row.SplitCategory = SelectedLabelingComponent.SplitCategory;
			OnSplitCategoryEdited(new RowCellValue(row, null));
			row.HasSetSplitCategory = false;
			row.NotifyOfPropertyChange(nameof(row.SplitCategory));
		}
	}
}
