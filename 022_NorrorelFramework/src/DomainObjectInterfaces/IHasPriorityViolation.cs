/*
 * Exposes a nullable visual value, a settable priority violation flag, an IsMinimumDifferencePerc
 * flag, the priority indexes, and a lookup that returns an untyped priority for a given id.
 */
using System;
using System.Collections.Generic;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasPriorityViolation
  {
    Double? VisualValue { get; }
    Boolean PriorityViolation { get; set; }
    Boolean IsMinimumDifferencePerc { get; }
    IEnumerable<Int32> PriorityIndexes { get; }
    Object Priority(Int32 priorityId);
  }
}
