/*
 * Pairs a recipe production property Id with a site Id.
 */
namespace Bestmix.Domain.Dtos
{
    public class RecipeProductionPropertySite
    {
		public int RecipeProductionPropertyId { get; set; }
		public int SiteId { get; set; }
    }
}
