/*
 * Exposes a read-only site description string.
 */
namespace Norrorel.Framework.DomainObjectInterfaces;

public interface IHasSiteDescription
{
  string SiteDescription { get; }
}
