using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Domainkeys;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  /// <summary>
  /// The subtype is stored by name; DomainSubType is the typed value read from that name.
  /// </summary>
  public interface IHasDomainSubType
  {
    String DomainSubTypeName { get; set; }
    NorrorelDomainSubType DomainSubType { get; }
  }
}
