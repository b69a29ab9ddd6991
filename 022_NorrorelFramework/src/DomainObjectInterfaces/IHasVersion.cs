/*
 * Exposes an integer version and a nullable display version.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasVersion
  {
    Int32 Version { get; }
    Int32? DisplayVersion { get; }
  }
}
