/*
 * Does the same change as the node-based type argument, but locates the material through a
 * consolidated material argument, which has no main formula id. It carries an IsMainLevel flag in
 * place of a node id, and both type names travel together.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetMaterialConstraintTypeFromConsolidatedDetailPerRecipeArg : CustomFunctionArgument
{
	public FormulaDataSetMaterialConstraintTypeFromConsolidatedDetailPerRecipeArg(
		FormulaDataConsolidatedMaterialArg formulaMaterialArg,
		string previousConstraintTypeName,
		string constraintTypeName,
		bool isMainLevel)
	{
		FormulaMaterialArg = formulaMaterialArg;
		PreviousConstraintTypeName = previousConstraintTypeName;
		ConstraintTypeName = constraintTypeName;
		IsMainLevel = isMainLevel;
	}

	public FormulaDataConsolidatedMaterialArg FormulaMaterialArg { get; }
	public string PreviousConstraintTypeName { get; }
	public string ConstraintTypeName { get; }
	public bool IsMainLevel { get; }
}
