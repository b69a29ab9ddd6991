/*
 * Exposes the new, deleted and dirty state flags of a meta-model object.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IChildDomainObject : IMetaModelObject
  {
    bool IsNew { get; }
    bool IsDeleted { get; }
    bool IsDirty { get; }
  }
}
