/*
 * Exposes a read-only flag for assignment to the selected site.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
    public interface IHasAssignedToSiteFlag 
    {
      bool IsAssignedToSelectedSite { get; }
    }
}
