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

  /// <summary>
  /// The sub types of the record are the values of TDomainSubType.
  /// </summary>
  public interface IHasDomainSubType<TDomainSubType> : IHasDomainSubType where TDomainSubType : NorrorelDomainSubType
  {
  }
}
