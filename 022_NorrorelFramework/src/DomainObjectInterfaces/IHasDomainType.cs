/*
 * Exposes the domain type twice, once as a name string and once as a NorrorelDomainType.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjectInterfaces;

public interface IHasDomainType
{
  string DomainTypeName { get;  }
  NorrorelDomainType DomainType { get; }
}
