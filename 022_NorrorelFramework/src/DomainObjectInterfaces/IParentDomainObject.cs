/*
 * Marks the object's child domain objects either as saved or as new.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IParentDomainObject
  {
    void MarkChildDomainObjectsAsSaved();
    void MarkChildDomainObjectsAsNew();
  }
}
