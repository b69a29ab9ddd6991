/*
 * Holds a nullable status id and a flag to ignore status permissions.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasStatusId
  {
    Int32? StatusId { get; set; }
    Boolean IgnoreStatusPermissions { get; set; }
  }
}
