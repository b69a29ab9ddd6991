/*
 * Exposes the name of the permission version as a string.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasPermissionVersion
  {
    String PermissionVersionName { get; }
  }
}
