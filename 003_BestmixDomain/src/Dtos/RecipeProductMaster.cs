/*
 * Links a recipe to a product master and records whether the recipe is the active version.
 * Sequence is optional and stays null when the constructor is not given one.
 */
namespace Bestmix.Domain.Dtos
{
    public class RecipeProductMaster
    {
        public RecipeProductMaster(int recipeId, int productMasterId, bool activeVersion, int? sequence = null)
        {
            RecipeId = recipeId;
            ProductMasterId = productMasterId;
            ActiveVersion = activeVersion;
            Sequence = sequence;
        }

        public int RecipeId { get; set; }
        public int ProductMasterId { get; set; }
        public bool ActiveVersion { get; set; }
        public int? Sequence { get; set; }
    }
}
