/*
 * Flat row linking one ingredient price list to one site, with the price values that apply there;
 * the list is null until assigned.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend.Models
{
    public class RecipeMultiblendIngredientPricelistSiteOverlayRowModel
    {
        public RecipeMultiblendIngredientPricelistSiteOverlayRowModel()
        {
        }

        public int IngredientPricelistId { get; set; }
        public int SiteId { get; set; }
        public List<RecipeMultiblendIngredientPricelistValueRowModel> IngredientPriceValues { get; set; }
    }
}
