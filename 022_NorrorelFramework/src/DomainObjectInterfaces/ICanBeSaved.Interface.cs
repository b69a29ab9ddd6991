/*
 * Combines an id and audit fields with a settable Ts string.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface ICanBeSaved : IHasId, IHasAuditFields
  {
    String Ts { get; set; }
  }
}
