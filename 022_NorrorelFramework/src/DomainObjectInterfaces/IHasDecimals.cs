/*
 * Gives the number of decimals, plus a separate nullable number of decimals for reports.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasDecimals
  {
    int NumberOfDecimals { get; }

    Int32? NumberOfDecimalsOnReport { get; }
  }
}
