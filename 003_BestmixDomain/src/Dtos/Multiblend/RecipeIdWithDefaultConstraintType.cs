/*
 * Pairs a recipe id with the name of its default constraint type; both properties stay settable.
 */
namespace Bestmix.Domain.Dtos.Multiblend
{
	public class RecipeIdWithDefaultConstraintType
	{
		public RecipeIdWithDefaultConstraintType(int recipeId, string defaultConstraintTypeName)
		{
			RecipeId = recipeId;
			DefaultConstraintTypeName = defaultConstraintTypeName;
		}
		public int RecipeId { get; set; }
		public string DefaultConstraintTypeName { get; set; }
	}
}
