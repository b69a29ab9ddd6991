/*
 * Carries back only the main formula's typed id after a consolidated constraint type change, which
 * tells the caller which main formula the change belongs to.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetConsolidatedCompositionConstraintTypeResult : CustomFunctionArgument
{
	public FormulaDataSetConsolidatedCompositionConstraintTypeResult(NorrorelTypedId mainFormulaTypedId)
	{
		MainFormulaTypedId = mainFormulaTypedId;
	}

	public NorrorelTypedId MainFormulaTypedId { get; }
}
