/*
 * Immutable pairing of a product id with a recipe id, both fixed at construction.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class ProductLinkedToRecipe
    {
        public ProductLinkedToRecipe(int productId, int recipeId)
        {
            ProductId = productId;
            RecipeId = recipeId;
        }

        public int ProductId { get; }

        public int RecipeId { get; }
    }
}
