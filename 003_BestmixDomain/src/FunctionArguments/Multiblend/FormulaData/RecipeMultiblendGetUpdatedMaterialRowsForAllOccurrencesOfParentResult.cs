/*
 * Returns the updated composition detail rows. The list is kept by reference, not copied, so this
 * object and the caller share it, and it is null if null was passed.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend.Rows;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class RecipeMultiblendGetUpdatedMaterialRowsForAllOccurrencesOfParentResult : CustomFunctionArgument
{
	public RecipeMultiblendGetUpdatedMaterialRowsForAllOccurrencesOfParentResult(
		List<RecipeMultiblendFormulaDetailCompositionRow> updatedRows)
	{
		UpdatedRows = updatedRows;
	}
	public List<RecipeMultiblendFormulaDetailCompositionRow> UpdatedRows { get; }
}
