/*
 * Exposes version information as a read-only text string.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces;

public interface IHasVersionInformation
{
  String VersionInformationText { get; }
}
