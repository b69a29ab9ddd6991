/*
 * Holds a settable System.Type that gives the blob's data type.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasCustomBlobDataType
  {
    Type BlobDataType { get; set; }
  }
}
