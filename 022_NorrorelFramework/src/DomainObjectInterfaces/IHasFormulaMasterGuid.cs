/*
 * Holds a nullable, settable GUID for a formula master.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasFormulaMasterGuid
  {
    Guid? FormulaMasterGuid { get; set; }
  }
}
