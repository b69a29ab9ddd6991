/*
 * Plain pair of a product id and a site id; the parameterless constructor leaves both at zero.
 */
namespace Bestmix.Domain.Dtos.Ingredients
{
    public class ProductIdWithSiteId
    {
        public ProductIdWithSiteId()
        {
        }

        public ProductIdWithSiteId(int productId, int siteId)
        {
            ProductId = productId;
            SiteId = siteId;
        }

        public int ProductId { get; set; }

        public int SiteId { get; set; }
    }
}
