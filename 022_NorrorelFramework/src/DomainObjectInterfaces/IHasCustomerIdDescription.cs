/*
 * Exposes a customer id and its description, both read-only.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasCustomerIdDescription
  {
    Int32 CustomerId { get; }
    String CustomerDescription { get; }
  }
}
