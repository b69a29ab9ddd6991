/*
 * Holds a tenant's description, its identifier text and the server URL for that tenant.
 */
namespace Norrorel.Framework.DomainObjects.Dtos
{
  public class TenantServerSettings
  {
    public TenantServerSettings()
    {
    }

    public string TenantDescription { get; set; }
    public string TenantGuid { get; set; }
    public string ServerUrl { get; set; }
  }
}
