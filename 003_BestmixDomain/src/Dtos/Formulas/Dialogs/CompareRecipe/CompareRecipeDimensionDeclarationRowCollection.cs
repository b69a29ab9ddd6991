/*
 * A typed observable collection of CompareRecipeDimensionDeclarationRow items that adds no members
 * of its own.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
	public class CompareRecipeDimensionDeclarationRowCollection : NorrorelObservableCollection<CompareRecipeDimensionDeclarationRow>
	{
	}
}
