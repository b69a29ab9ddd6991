/*
 * Requests a new constraint type, given by name, for one ingredient in a formula's consolidated
 * composition. Unlike the material arguments, formula and ingredient are plain int ids rather than
 * typed ids, and nothing is checked.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetConsolidatedCompositionConstraintTypeArg : CustomFunctionArgument
{
	public FormulaDataSetConsolidatedCompositionConstraintTypeArg(
		int formulaId,
		int ingredientId,
		bool isConcentrate,
		string constraintTypeName)
	{
		FormulaId = formulaId;
		IngredientId = ingredientId;
		IsConcentrate = isConcentrate;
		ConstraintTypeName = constraintTypeName;
	}

	public int FormulaId { get; }
	
	public int IngredientId { get; }
	
	public bool IsConcentrate { get; }	
	public string ConstraintTypeName { get; }
}
