/*
 * Flat row for one ingredient price list with its own price values and an optional customer
 * overlay holding the overlay's price values.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend.Models
{
    public class RecipeMultiblendIngredientPricelistRowModel
    {
        public RecipeMultiblendIngredientPricelistRowModel()
        {
        }

        public int Id { get; set; }
        public string Code { get; set; }
        public int FolderId { get; set; }
        public int PricelistCustomerId { get; set; }
        public int UnitId { get; set; }
        public List<RecipeMultiblendIngredientPricelistValueRowModel> IngredientPriceValues { get; set; }
        /// <summary>
        /// The overlay id is nullable but the overlay customer id is a plain int, so with no
        /// overlay the customer id reads 0; test CustomerOverlayId to tell whether an overlay
        /// exists.
        /// </summary>
        public int? CustomerOverlayId { get; set; }
        public int CustomerOverlayCustomerId { get; set; }
        public List<RecipeMultiblendIngredientPricelistValueRowModel> CustomerOverlayIngredientPriceValues { get; set; }
    }
}
