/*
 * Exposes a read-only automation id string for the object.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasAutomationId
  {
    String AutomationId { get; }
  }
}
