/*
 * Places an item in a hierarchy by its id, a nullable parent id and a sibling position.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHierarchical
  {
    int HierarchicalId { get; }
    Int32? ParentId { get; set; }
    Int32 SiblingPosition { get; set; }
  }
}
