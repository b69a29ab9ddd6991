
/*
 * Prices a product, identified by code, site and customer code, together with the recipe and
 * recipe version it relates to, in a given price weight unit.
 */
namespace Bestmix.ImportExport.Domain.Dtos
{
    public class ImportExportProductPrice
    {
        public string ProductCode { get; set; }
        public string ProductSiteCode { get; set; }
        public string ProductCustomerCode { get; set; }
        public string RecipeCode { get; set; }
        public string RecipeSiteCode { get; set; }
        public string RecipeCustomerCode { get; set; }
        public int RecipeVersion { get; set; }
        public double? Price { get; set; }
        public string PriceWeightUnitCode { get; set; }
    }
}
