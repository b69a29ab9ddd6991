/*
 * Holds a nullable, settable user id, alongside read-only flags for private and public.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasIsPrivate
  {
    Int32? UserId { get; set; }
    Boolean IsPrivate { get; }
    Boolean IsPublic { get; }
  }
}
