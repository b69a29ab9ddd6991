/*
 * Value counterpart of the consolidated type argument. The material is located by a consolidated
 * material argument without a main formula id, IsMainLevel takes the place of a node id, and the
 * field, untyped value and type name are passed on unchanged.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetMaterialConstraintValueFromConsolidatedDetailPerRecipeArg : CustomFunctionArgument
{
	public FormulaDataSetMaterialConstraintValueFromConsolidatedDetailPerRecipeArg(
		FormulaDataConsolidatedMaterialArg formulaMaterialArg,
		string fieldName,
		object newValue,
		string constraintTypeName,
		bool isMainLevel)
	{
		FormulaMaterialArg = formulaMaterialArg;
		FieldName = fieldName;
		NewValue = newValue;
		ConstraintTypeName = constraintTypeName;
		IsMainLevel = isMainLevel;
	}

	public FormulaDataConsolidatedMaterialArg FormulaMaterialArg { get; }
	public string FieldName { get; }
	public object NewValue { get; }
	public string ConstraintTypeName { get; }
	public bool IsMainLevel { get; }
}
