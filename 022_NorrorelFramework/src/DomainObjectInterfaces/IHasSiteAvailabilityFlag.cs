/*
 * Exposes a read-only flag for availability at the selected site.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
    public interface IHasSiteAvailabilityFlag
    {
      bool IsAvailableForSelectedSite { get; }
    }
}
