/*
 * Sets one named field of a consolidated composition constraint for an ingredient of a formula,
 * addressed by int ids and a concentrate flag.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetConsolidatedCompositionConstraintValueArg : CustomFunctionArgument
{
	public FormulaDataSetConsolidatedCompositionConstraintValueArg(
		int formulaId,
		int ingredientId,
		bool isConcentrate,
		string fieldName,
		double? newValue)
	{
		FormulaId = formulaId;
		IngredientId = ingredientId;
		IsConcentrate = isConcentrate;

		FieldName = fieldName;
		NewValue = newValue;
	}

	public int FormulaId { get; }
	public int IngredientId { get; }
	public bool IsConcentrate { get; }

	public string FieldName { get; }
	/// <summary>
	/// Nullable double: unlike the material-level value arguments, which take object, only a number
	/// or null can be passed.
	/// </summary>
	public double? NewValue { get; }
}
