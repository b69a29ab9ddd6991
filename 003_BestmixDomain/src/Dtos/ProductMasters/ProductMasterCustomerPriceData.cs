/*
 * Price of a product master for one customer and currency; the price may be null.
 */
namespace Bestmix.Domain.Dtos.ProductMasters
{
    public class ProductMasterCustomerPriceData
    {
        public int ProductMasterId { get; set; }
        public int CustomerId { get; set; }
        public int CurrencyId { get; set; }
        public double? Price { get; set; }
    }
}
