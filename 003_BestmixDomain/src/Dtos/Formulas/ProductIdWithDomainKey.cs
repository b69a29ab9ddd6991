/*
 * Pairs a product id with a domain key and a main-product flag; the empty constructor leaves 0,
 * null and false until the properties are set.
 */
namespace Bestmix.Domain.Dtos.Formulas
{
  using Newtonsoft.Json;
  public class ProductIdWithDomainKey
  {
    public ProductIdWithDomainKey()
    {
      
    }
    public ProductIdWithDomainKey(int productId,string domainKey,bool isMainProduct)
    {
      ProductId = productId;
      DomainKey=domainKey;
      IsMainProduct=isMainProduct;
    }
    public int ProductId { get; set; }
    public string DomainKey { get; set; }
    public bool IsMainProduct { get; set; }
  }
}
