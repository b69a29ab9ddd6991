/*
 * Asks for one named field of one material's composition entry to take a new value. The value is
 * an untyped object, so its type is not checked here.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetCompositionValueArg : CustomFunctionArgument
{
	public FormulaDataSetCompositionValueArg(FormulaDataMaterialArg formulaMaterialArg, string fieldName, object newValue)
	{
		FormulaMaterialArg = formulaMaterialArg;

		FieldName = fieldName;
		NewValue = newValue;
	}

	public FormulaDataMaterialArg FormulaMaterialArg { get; }
	public string FieldName { get; }
	public object NewValue { get; }
}
