/*
 * Keeps the wizard's three row collections in step after a user edits a material's constraint in
 * the change-composition batch step. An edit handler records the change on the edited row, sets
 * ConstraintChanged, and awaits ExecuteFunction to send the new value. It then copies the named
 * field from the matching entry in BaseProcessingRows into MaterialProcessingRows and
 * RecipeAndMaterialProcessingRows. Finally it flags the edited row as Update if it was NoAction.
 * The copy reads the base row, so other views only show the new value if that base row already
 * holds it.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
public partial class ChangeCompositionProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingChangeCompositionPerRecipeRow>
{
	/// <summary>
	/// Copies the single field fieldName from the matching base row into every per-material row
	/// whose material is in norrorelTypedIds and whose recipe is in recipeIds. An empty list
	/// matches no rows, and then nothing changes.
	/// </summary>
	private void UpdateMaterialProcessingRows(List<NorrorelTypedId> norrorelTypedIds, List<int> recipeIds, string fieldName)
	{
		// A row matches when its material is anywhere in norrorelTypedIds and its recipe is
		// anywhere in recipeIds, so the lists act as a cross product. For example, materials [A,
		// B] with recipes [1, 2] update A/1, A/2, B/1 and B/2 alike.
		foreach (var materialProcessingRowToUpdate in MaterialProcessingRows.Where(x => norrorelTypedIds.Contains(x.MaterialTypedId) && recipeIds.Contains(x.RecipeId)))
		{
			// The source is the first base row with the same recipe and material pair. Its
			// constraint and composition objects are read once per target row.
			var row = BaseProcessingRows.FirstOrDefault(x => x.RecipeId == materialProcessingRowToUpdate.RecipeId && x.MaterialTypedId == materialProcessingRowToUpdate.MaterialTypedId);
			var materialConstraint = row.MaterialConstraint;
			var compositionValue = row.CompositionValue;

			// The callers pass nameof of the edited property, so each case label has to match that
			// property name exactly.
			switch (fieldName)
			{
				// Each Visual* case copies the shown value together with its paired underlying
				// value. This keeps a target row from showing one number while holding another.
				case "VisualMinimum":
					materialProcessingRowToUpdate.MaterialConstraint.VisualMinimum = materialConstraint.VisualMinimum;
					materialProcessingRowToUpdate.MaterialConstraint.Minimum = materialConstraint.Minimum;
					break;
				case "VisualMaximum":
					materialProcessingRowToUpdate.MaterialConstraint.VisualMaximum = materialConstraint.VisualMaximum;
					materialProcessingRowToUpdate.MaterialConstraint.Maximum = materialConstraint.Maximum;
					break;
				case "VisualLowerLimit":
					materialProcessingRowToUpdate.MaterialConstraint.VisualLowerLimit = materialConstraint.VisualLowerLimit;
					materialProcessingRowToUpdate.MaterialConstraint.LowerLimit = materialConstraint.LowerLimit;
					break;
				case "VisualUpperLimit":
					materialProcessingRowToUpdate.MaterialConstraint.VisualUpperLimit = materialConstraint.VisualUpperLimit;
					materialProcessingRowToUpdate.MaterialConstraint.UpperLimit = materialConstraint.UpperLimit;
					break;
				case "VisualProductionMinimum":
					materialProcessingRowToUpdate.MaterialConstraint.VisualProductionMinimum = materialConstraint.VisualProductionMinimum;
					materialProcessingRowToUpdate.MaterialConstraint.VisualProductionParametersProductionMinimum = materialConstraint.VisualProductionParametersProductionMinimum;
					break;
				case "VisualCapacity":
					materialProcessingRowToUpdate.MaterialConstraint.VisualCapacity = materialConstraint.VisualCapacity;
					materialProcessingRowToUpdate.MaterialConstraint.VisualParametersCapacity = materialConstraint.VisualParametersCapacity;
					break;
				case "VisualStepValue":
					materialProcessingRowToUpdate.MaterialConstraint.VisualStepValue = materialConstraint.VisualStepValue;
					materialProcessingRowToUpdate.MaterialConstraint.VisualProductionParametersStepValue = materialConstraint.VisualProductionParametersStepValue;
					break;
				// This field has no paired value, so only the name is copied.
				case "ConstraintTypeName":
					materialProcessingRowToUpdate.MaterialConstraint.ConstraintTypeName = materialConstraint.ConstraintTypeName;
					break;
				// The amount fields exclude each other. Copying the absolute amount clears the
				// percentage, the quantity and its unit on the target.
				case "VisualAmountAbsolute":
					materialProcessingRowToUpdate.CompositionValue.VisualAmountAbsolute = compositionValue.VisualAmountAbsolute;
					materialProcessingRowToUpdate.CompositionValue.VisualAmountPercentage = null;
					materialProcessingRowToUpdate.CompositionValue.VisualQuantity = null;
					materialProcessingRowToUpdate.CompositionValue.QuantityUnitId = null;
					break;
				// A percentage likewise clears the absolute amount, the quantity and the unit.
				case "VisualAmountPercentage":
					materialProcessingRowToUpdate.CompositionValue.VisualAmountPercentage = compositionValue.VisualAmountPercentage;
					materialProcessingRowToUpdate.CompositionValue.VisualAmountAbsolute = null;
					materialProcessingRowToUpdate.CompositionValue.VisualQuantity = null;
					materialProcessingRowToUpdate.CompositionValue.QuantityUnitId = null;
					break;
				// A quantity clears the absolute and percentage amounts but leaves QuantityUnitId
				// alone, since a quantity is read together with its unit.
				case "VisualQuantity":
					materialProcessingRowToUpdate.CompositionValue.VisualQuantity = compositionValue.VisualQuantity;
					materialProcessingRowToUpdate.CompositionValue.VisualAmountAbsolute = null;
					materialProcessingRowToUpdate.CompositionValue.VisualAmountPercentage = null;
					break;
				// A unit change keeps the quantity and clears only the absolute and percentage
				// amounts.
				case "QuantityUnitId":
					materialProcessingRowToUpdate.CompositionValue.QuantityUnitId = compositionValue.QuantityUnitId;
					materialProcessingRowToUpdate.CompositionValue.VisualAmountAbsolute = null;
					materialProcessingRowToUpdate.CompositionValue.VisualAmountPercentage = null;
					break;
				case "Use":
					materialProcessingRowToUpdate.MaterialConstraint.Use = materialConstraint.Use;
					break;
				// Any name not listed throws, including the underlying names such as Minimum or
				// LowerLimit. Only the Visual* form of each pair is accepted.
				default:
					throw new Exception("Unsupported fieldName");
			}

			// Both result names are copied whatever field was named. This way each target row
			// shows the same action and previous action as its base row.
			materialProcessingRowToUpdate.AlternateChangeCompositionResultName = row.AlternateChangeCompositionResultName;
			materialProcessingRowToUpdate.ChangeCompositionResultName = row.ChangeCompositionResultName;
		}
	}

	/// <summary>
	/// Applies the same match rule, field copy and amount clearing as UpdateMaterialProcessingRows,
	/// but to RecipeAndMaterialProcessingRows. The two switches list the same cases, so a field
	/// name accepted by one is accepted by the other only while both list it.
	/// </summary>
	private void UpdateRecipeAndMaterialProcessingRows(List<NorrorelTypedId> norrorelTypedIds, List<int> recipeIds, string fieldName)
	{
		// With the single-item lists the handlers pass, this matches only the rows for one recipe
		// and material pair.
		foreach (var recipeAndMaterialProcessingRowsToUpdate in RecipeAndMaterialProcessingRows.Where(x => norrorelTypedIds.Contains(x.MaterialTypedId) && recipeIds.Contains(x.RecipeId)))
		{
			// As above, the source values come from the base row with the same recipe and
			// material.
			var row = BaseProcessingRows.FirstOrDefault(x => x.RecipeId == recipeAndMaterialProcessingRowsToUpdate.RecipeId && x.MaterialTypedId == recipeAndMaterialProcessingRowsToUpdate.MaterialTypedId);
			var materialConstraint = row.MaterialConstraint;
			var compositionValue = row.CompositionValue;

			switch (fieldName)
			{
				case "VisualMinimum":
					recipeAndMaterialProcessingRowsToUpdate.MaterialConstraint.VisualMinimum = materialConstraint.VisualMinimum;
					recipeAndMaterialProcessingRowsToUpdate.MaterialConstraint.Minimum = materialConstraint.Minimum;
					break;
				case "VisualMaximum":
					recipeAndMaterialProcessingRowsToUpdate.MaterialConstraint.VisualMaximum = materialConstraint.VisualMaximum;
					recipeAndMaterialProcessingRowsToUpdate.MaterialConstraint.Maximum = materialConstraint.Maximum;
					break;
				case "VisualLowerLimit":
					recipeAndMaterialProcessingRowsToUpdate.MaterialConstraint.VisualLowerLimit = materialConstraint.VisualLowerLimit;
					recipeAndMaterialProcessingRowsToUpdate.MaterialConstraint.LowerLimit = materialConstraint.LowerLimit;
					break;
				case "VisualUpperLimit":
					recipeAndMaterialProcessingRowsToUpdate.MaterialConstraint.VisualUpperLimit = materialConstraint.VisualUpperLimit;
					recipeAndMaterialProcessingRowsToUpdate.MaterialConstraint.UpperLimit = materialConstraint.UpperLimit;
					break;
				case "VisualProductionMinimum":
					recipeAndMaterialProcessingRowsToUpdate.MaterialConstraint.VisualProductionMinimum = materialConstraint.VisualProductionMinimum;
					recipeAndMaterialProcessingRowsToUpdate.MaterialConstraint.VisualProductionParametersProductionMinimum = materialConstraint.VisualProductionParametersProductionMinimum;
					break;
				case "VisualCapacity":
					recipeAndMaterialProcessingRowsToUpdate.MaterialConstraint.VisualCapacity = materialConstraint.VisualCapacity;
					recipeAndMaterialProcessingRowsToUpdate.MaterialConstraint.VisualParametersCapacity = materialConstraint.VisualParametersCapacity;
					break;
				case "VisualStepValue":
					recipeAndMaterialProcessingRowsToUpdate.MaterialConstraint.VisualStepValue = materialConstraint.VisualStepValue;
					recipeAndMaterialProcessingRowsToUpdate.MaterialConstraint.VisualProductionParametersStepValue = materialConstraint.VisualProductionParametersStepValue;
					break;
				case "ConstraintTypeName":
					recipeAndMaterialProcessingRowsToUpdate.MaterialConstraint.ConstraintTypeName = materialConstraint.ConstraintTypeName;
					break;
				case "VisualAmountAbsolute":
					recipeAndMaterialProcessingRowsToUpdate.CompositionValue.VisualAmountAbsolute = compositionValue.VisualAmountAbsolute;
					recipeAndMaterialProcessingRowsToUpdate.CompositionValue.VisualAmountPercentage = null;
					recipeAndMaterialProcessingRowsToUpdate.CompositionValue.VisualQuantity = null;
					recipeAndMaterialProcessingRowsToUpdate.CompositionValue.QuantityUnitId = null;
					break;
				case "VisualAmountPercentage":
					recipeAndMaterialProcessingRowsToUpdate.CompositionValue.VisualAmountPercentage = compositionValue.VisualAmountPercentage;
					recipeAndMaterialProcessingRowsToUpdate.CompositionValue.VisualAmountAbsolute = null;
					recipeAndMaterialProcessingRowsToUpdate.CompositionValue.VisualQuantity = null;
					recipeAndMaterialProcessingRowsToUpdate.CompositionValue.QuantityUnitId = null;
					break;
				case "VisualQuantity":
					recipeAndMaterialProcessingRowsToUpdate.CompositionValue.VisualQuantity = compositionValue.VisualQuantity;
					recipeAndMaterialProcessingRowsToUpdate.CompositionValue.VisualAmountAbsolute = null;
					recipeAndMaterialProcessingRowsToUpdate.CompositionValue.VisualAmountPercentage = null;
					break;
				case "QuantityUnitId":
					recipeAndMaterialProcessingRowsToUpdate.CompositionValue.QuantityUnitId = compositionValue.QuantityUnitId;
					recipeAndMaterialProcessingRowsToUpdate.CompositionValue.VisualAmountAbsolute = null;
					recipeAndMaterialProcessingRowsToUpdate.CompositionValue.VisualAmountPercentage = null;
					break;
				case "Use":
					recipeAndMaterialProcessingRowsToUpdate.MaterialConstraint.Use = materialConstraint.Use;
					break;
				default:
					throw new Exception("Unsupported fieldName");
			}

			// Result names are mirrored here too, so both collections agree with the base row on
			// the pending action.
			recipeAndMaterialProcessingRowsToUpdate.AlternateChangeCompositionResultName = row.AlternateChangeCompositionResultName;
			recipeAndMaterialProcessingRowsToUpdate.ChangeCompositionResultName = row.ChangeCompositionResultName;
		}
	}

	/// <summary>
	/// Applies a new constraint type chosen for one material in one recipe. It stores the type on
	/// the row, sends it to the server, mirrors it into the other collections, and marks the row
	/// for update.
	/// </summary>
	private async Task ConstraintTypeChanged(BatchProcessingChangeCompositionMaterialRow row, BestmixFormulaMaterialConstraintType constraintType)
	{
		row.ConstraintType = constraintType;
		// Set before the server call, so the flag is already raised even if the awaited call does
		// not complete.
		ConstraintChanged = true;

		// The argument carries the type's Name rather than the type object, together with the
		// material and recipe that identify the row.
		var customFunctionArgument = new SetMaterialConstraintTypeChangeCompositionBatchProcessingArg(row.MaterialTypedId, row.RecipeId, constraintType.Name);
		// Awaited before the copies below, so the other collections are updated only after this
		// call returns.
		await ExecuteFunction(ApiFunction.SetConstraintTypeChangeCompositionBatchProcessing, Configuration, customFunctionArgument, null);

		// Single-item collection expressions limit the copy to this one recipe and material. The
		// nameof here yields "ConstraintTypeName", which selects the matching case.
		UpdateMaterialProcessingRows([row.MaterialTypedId], [row.RecipeId], nameof(row.MaterialConstraint.ConstraintTypeName));
		UpdateRecipeAndMaterialProcessingRows([row.MaterialTypedId], [row.RecipeId], nameof(row.MaterialConstraint.ConstraintTypeName));

		// A row that had no action is switched to Update, keeping NoAction as its alternate
		// result. A row already showing any other result keeps it unchanged.
		if (row.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
		{
			row.AlternateChangeCompositionResultName = row.ChangeCompositionResultName;
			row.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
		}
	}

	/// <summary>
	/// Handles an edit of a material's Use flag from a grid cell. By the time this runs, the row's
	/// MaterialConstraint.Use already holds the new value, because the handler only reads it and
	/// does not assign it.
	/// </summary>
	private async Task MaterialUseChanged(RowCellValue rowCell)
	{
		// The cast throws if the cell's current row is not a change-composition material row.
		var row = (BatchProcessingChangeCompositionMaterialRow)rowCell.CurrentRow;

		ConstraintChanged = true;

		// The Use value is read from the row as it now stands and sent with the row's material and
		// recipe.
		var customFunctionArgument = new SetMaterialUseChangeCompositionBatchProcessingArg(row.MaterialTypedId, row.RecipeId, row.MaterialConstraint.Use);
		await ExecuteFunction(ApiFunction.SetUseChangeCompositionBatchProcessing, Configuration, customFunctionArgument, null);

		// Runs after the server call returns and copies Use, plus the result names, from the base
		// row for this recipe and material.
		UpdateMaterialProcessingRows([row.MaterialTypedId], [row.RecipeId], nameof(row.MaterialConstraint.Use));
		UpdateRecipeAndMaterialProcessingRows([row.MaterialTypedId], [row.RecipeId], nameof(row.MaterialConstraint.Use));

		// Same promotion as for a constraint type change: NoAction moves to the alternate result
		// and the row becomes Update.
		if (row.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
		{
			row.AlternateChangeCompositionResultName = row.ChangeCompositionResultName;
			row.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
		}
	}
}
