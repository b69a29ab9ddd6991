/*
 * Flat row of product master data for export: code, site, customer, recipe, descriptions and extra
 * ingredients as raw JSON, and the name of the extra ingredient action.
 */
namespace Bestmix.Domain.Dtos.Multiblend.Models
{
    public class RecipeMultiblendProductMasterForExportDataRowModel
    {
        public RecipeMultiblendProductMasterForExportDataRowModel()
        {
        }

        public int Id { get; set; }
        public string Code { get; set; }
        public int SiteId { get; set; }
        public int CustomerId { get; set; }
        public string DescriptionJson { get; set; }
        public string ExtendedDescriptionJson { get; set; }
        public int RecipeId { get; set; }
        public string ExtraIngredientsJson { get; set; }
        public string ExtraIngredientActionName { get; set; }
    }
}
