/*
 * Identifies a property by its object type and its property name.
 */
using System;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IRepresentProperty
  {
    Type ObjectType { get; set; }
    String PropertyName { get; set; }
  }
}
