/*
 * Carries the inputs of a batch save: the entities to save, the names of the fields to write, and
 * whether audit fields are stored as given.
 */
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Core
{
  public interface IBatchSaveArgs
  {
    List<IDomainObject> Entities { get; }
    string[] FieldsToSave { get; }
    bool SaveAuditFieldsAsIs { get; }
  }
}
