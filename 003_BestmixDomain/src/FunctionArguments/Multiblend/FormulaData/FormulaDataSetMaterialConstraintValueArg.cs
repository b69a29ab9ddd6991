/*
 * Sets one named field of a material's constraint, with the material located by the embedded
 * main-formula material argument. The constraint type name travels with the value, and the value
 * is an object, so it is not type-checked here.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetMaterialConstraintValueArg : CustomFunctionArgument
{
	public FormulaDataSetMaterialConstraintValueArg(
		FormulaDataMaterialArg formulaMaterialArg,
		string fieldName,
		object newValue,
		string constraintTypeName)
	{
		FormulaMaterialArg = formulaMaterialArg;
		FieldName = fieldName;
		NewValue = newValue;
		ConstraintTypeName = constraintTypeName;
	}

	public FormulaDataMaterialArg FormulaMaterialArg { get; }
	public string FieldName { get; }
	public object NewValue { get; }
	public string ConstraintTypeName { get; }	
}
