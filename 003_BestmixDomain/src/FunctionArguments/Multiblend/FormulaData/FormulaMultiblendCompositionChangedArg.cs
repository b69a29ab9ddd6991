/*
 * Reports a composition change of one recipe as its id plus the current and previous change sets.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Trackers.Multiblend;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaMultiblendCompositionChangedArg
	: CustomFunctionArgument
{
	public FormulaMultiblendCompositionChangedArg(
		 int recipeId
		,FormulaChanges currentChanges
		,FormulaChanges previousChanges)
	{		 
		 RecipeId = recipeId;
		 CurrentChanges = currentChanges;
		 PreviousChanges = previousChanges;
	}

	/// <summary>
	/// Copies the three values out of a changed-event args object. The properties are get-only, so
	/// in code the constructors are the only place they can be set.
	/// </summary>
	public FormulaMultiblendCompositionChangedArg(FormulaChangedEventArgs eventArgs)
	{
		RecipeId = eventArgs.RecipeId;
		CurrentChanges = eventArgs.CurrentChanges;
		PreviousChanges = eventArgs.PreviousChanges;
	}

	/// <summary>
	/// Leaves every property at its default value; RecipeId is 0.
	/// </summary>
	public FormulaMultiblendCompositionChangedArg()
	{
	}

	public int RecipeId { get; }
	public FormulaChanges CurrentChanges { get; }
	public FormulaChanges PreviousChanges { get; }
}
