/*
 * Exposes a read-only modification date and time.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasModifiedOn
  {
    DateTime ModifiedOn { get; }
  }
}
