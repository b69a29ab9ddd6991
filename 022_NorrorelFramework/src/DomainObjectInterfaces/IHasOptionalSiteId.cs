/*
 * Exposes a read-only, nullable site id.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasOptionalSiteId
  {
    Int32? SiteId { get; }
  }
}
