/*
 * Pairs a settable data type name with a read-only NorrorelDataType value.
 */
using System;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjectInterfaces;

public interface IHasDataType
{
  String DataTypeName { get; set; }
  NorrorelDataType DataType { get; }
}
