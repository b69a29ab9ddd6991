/*
 * Changes one material's constraint type, with the material located by the embedded material
 * argument. It carries both the previous and the new type name, so the receiver gets both without
 * a lookup, plus an int node id.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetMaterialConstraintTypeArg : CustomFunctionArgument
{
	public FormulaDataSetMaterialConstraintTypeArg(
		int nodeId,
		FormulaDataMaterialArg formulaMaterialArg,
		string previousConstraintTypeName,
		string constraintTypeName)
	{
		NodeId = nodeId;
		FormulaMaterialArg = formulaMaterialArg;
		PreviousConstraintTypeName = previousConstraintTypeName;
		ConstraintTypeName = constraintTypeName;
	}

	public int NodeId { get; }
	public FormulaDataMaterialArg FormulaMaterialArg { get; }
	public string PreviousConstraintTypeName { get; }
	public string ConstraintTypeName { get; }
}
