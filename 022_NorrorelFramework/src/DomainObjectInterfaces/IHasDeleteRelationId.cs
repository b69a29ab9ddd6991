/*
 * Identifies a delete relation by its source type name, target type name and referencing field
 * name.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasDeleteRelationId
  {
    string SourceTypeName { get; set; }
    string TargetTypeName { get; set; }
    string ReferencedByFieldName { get; set; }
  }
}
