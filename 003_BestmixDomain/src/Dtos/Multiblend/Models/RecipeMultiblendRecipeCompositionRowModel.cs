/*
 * Flat row pairing an id with its recipe composition as a raw JSON string.
 */
namespace Bestmix.Domain.Dtos.Multiblend.Models
{
    public class RecipeMultiblendRecipeCompositionRowModel
    {
        public RecipeMultiblendRecipeCompositionRowModel()
        {
        }

        public int Id { get; set; }
        public string CompositionJson { get; set; }
    }
}
