/*
 * Flat row of swing deviations, as raw JSON, for one recipe, animal type and product master.
 */
namespace Bestmix.Domain.Dtos.Multiblend.Models
{
    public class RecipeMultiblendRecipeSwingDataRowModel
    {
        public RecipeMultiblendRecipeSwingDataRowModel()
        {
        }

        public int RecipeId { get; set; }
        public int AnimalTypeId { get; set; }
        public int ProductMasterId { get; set; }
        public string SwingDeviationsJson { get; set; }
    }
}
