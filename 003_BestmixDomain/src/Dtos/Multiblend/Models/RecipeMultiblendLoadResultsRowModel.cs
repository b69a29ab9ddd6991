/*
 * Flat row pairing an id with its composition as a raw JSON string.
 */
namespace Bestmix.Domain.Dtos.Multiblend.Models
{
    public class RecipeMultiblendLoadResultsRowModel
    {
        public RecipeMultiblendLoadResultsRowModel()
        {
        }

        public int Id { get; set; }
        public string CompositionJson { get; set; }
    }
}
