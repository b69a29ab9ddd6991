/*
 * Holds recipe-comparison framework composition rows in an observable collection, which starts
 * either empty or filled from a given row sequence.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;

public class CompareRecipeFrameworkCompositionRowCollection : NorrorelObservableCollection<CompareRecipeFrameworkCompositionRow>
{
	public CompareRecipeFrameworkCompositionRowCollection()
	{

	}

	public CompareRecipeFrameworkCompositionRowCollection(IEnumerable<CompareRecipeFrameworkCompositionRow> items)
	{
		// Seeds the new collection with every supplied row through the inherited AddRange.
		AddRange(items);
	}
}
