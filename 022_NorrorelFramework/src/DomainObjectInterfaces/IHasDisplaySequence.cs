/*
 * Holds a nullable, settable double that is used as the display sequence.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasDisplaySequence
  {
    Double? DisplaySequence { get; set; }
  }
}
