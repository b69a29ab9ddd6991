/*
 * Flat row giving one ingredient's analysis values, as raw JSON, and nullable dry matter at one
 * site.
 */
namespace Bestmix.Domain.Dtos.Multiblend.Models
{
    public class RecipeMultiblendIngredientSiteOverlayRowModel
    {
        public RecipeMultiblendIngredientSiteOverlayRowModel()
        {
        }

        public int IngredientId { get; set; }
        public int SiteId { get; set; }
        public string AnalysisValuesJson { get; set; }

        public double? DryMatterValue { get; set; }
    }
}
