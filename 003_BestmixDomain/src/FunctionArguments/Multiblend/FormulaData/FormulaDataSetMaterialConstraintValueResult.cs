/*
 * Reports back after a material constraint value is set. It holds a list of main recipe typed ids
 * and two flags recording whether the parent formula occurs more than once and whether the
 * material is an enzyme.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetMaterialConstraintValueResult : CustomFunctionArgument
{
	public FormulaDataSetMaterialConstraintValueResult(
		List<NorrorelTypedId> mainRecipeTypedIds,
		bool parentOccursMultipleTimes,
		bool materialIsEnzyme)
	{
		MainRecipeTypedIds = mainRecipeTypedIds;
		ParentOccursMultipleTimes = parentOccursMultipleTimes;
		MaterialIsEnzyme = materialIsEnzyme;
	}

	/// <summary>
	/// Stored as passed in, so it may be empty or null.
	/// </summary>
	public List<NorrorelTypedId> MainRecipeTypedIds { get; }
	public bool ParentOccursMultipleTimes { get; }
	public bool MaterialIsEnzyme { get; }
}
