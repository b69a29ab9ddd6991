/*
 * Declares how data moves between objects: a check whether another object needs overwriting, and
 * overwriting from or to that object. OverwriteFrom can optionally protect fields, while
 * OverwriteTo must be told whether to.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IOverwritable
  {
    Boolean NeedsOverwriting(Object newObject);
    Object OverwriteFrom(Object newObject, Boolean protectFields = false);
    Object OverwriteTo(Object newObject, Boolean protectFields);
  } 
}
