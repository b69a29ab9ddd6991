/*
 * Records the id and the date of the source object a copy came from; both values are nullable.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasCopiedFrom
  {
    Int32? CopiedFromId { get; set; }

    DateTime? CopiedFromOn { get; set; }
  }
}
