/*
 * Returns, as an Int32, the number of elements that an object holds.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasNumberOfElements
  {
    Int32 GetNumberOfElements();  
  }
}
