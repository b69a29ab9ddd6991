/*
 * Exposes the read-only domain key string of an object.
 */
using System;

namespace Norrorel.Framework.DomainObjects.Domainkeys
{
  public interface IHasDomainKey
  {
    String DomainKey { get; }
  }
}
