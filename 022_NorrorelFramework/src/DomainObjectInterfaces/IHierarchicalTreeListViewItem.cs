/*
 * Exposes string keys for an item and for its parent in a tree list view.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHierarchicalTreeListViewItem
  {
    string HierarchicalKey { get; }
    string ParentHierarchicalKey { get; }
  }
}
