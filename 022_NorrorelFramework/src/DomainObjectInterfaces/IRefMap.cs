/*
 * Describes a single reference from a source entity (domain type, id and blob) to a target entity
 * (domain type and id). It carries a byte delete action, flags for security blocking,
 * delete-action blocking, database foreign keys and cascading, the fk field name, a key, and a
 * read-table flag. Instances compare through IEquatable.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IRefMap : IEquatable<IRefMap>
  {
    short SourceDomainType { get; set; }
    int SourceId { get; set; }
    short SourceBlob { get; set; }
    short TargetDomainType { get; set; }
    int TargetId { get; set; }
    byte DeleteAction { get; set; }
    bool IsBlockedBySecurity { get; set; }
    bool IsBlockedByDeleteAction { get; }
    bool IsBlocked { get; }
    bool IsDatabaseForeignKey { get; set; }
    bool IsCascadeDeleteAction { get; }
    string FkFieldName { get; set; }
    string RefMapKey { get; }
    bool FromReadTable { get; set; }
  }
}
