/*
 * Takes the same inputs as the set-composition-state argument, but asks which of the listed main
 * recipes may take the named state. The matching result answers with a set of allowed typed ids.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class RecipeMultiblendValidateCanSetRecipeCompositionStateArg : CustomFunctionArgument
{
	[JsonConstructor]
	public RecipeMultiblendValidateCanSetRecipeCompositionStateArg() { }
	/// <summary>
	/// Puts the single typed id into a new one-item list, so checking one recipe and checking many
	/// go through the same list.
	/// </summary>
	public RecipeMultiblendValidateCanSetRecipeCompositionStateArg(NorrorelTypedId mainRecipeTypedId, string compositionStateName)
	{
		MainRecipeTypedIds = new List<NorrorelTypedId>() { mainRecipeTypedId };
		CompositionStateName = compositionStateName;
	}

	public RecipeMultiblendValidateCanSetRecipeCompositionStateArg(List<NorrorelTypedId> mainRecipeTypedIds, string compositionStateName)
	{
		MainRecipeTypedIds = mainRecipeTypedIds;
		CompositionStateName = compositionStateName;
	}
	public List<NorrorelTypedId> MainRecipeTypedIds { get; set; }
	public string CompositionStateName { get; set; }
}
