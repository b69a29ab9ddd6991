/*
 * Like the type-change result, returns just the main formula's typed id after a consolidated
 * constraint value has been set.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetConsolidatedCompositionConstraintValueResult : CustomFunctionArgument
{
	public FormulaDataSetConsolidatedCompositionConstraintValueResult(NorrorelTypedId mainFormulaTypedId)
	{
		MainFormulaTypedId = mainFormulaTypedId;
	}

	public NorrorelTypedId MainFormulaTypedId { get; }
}
