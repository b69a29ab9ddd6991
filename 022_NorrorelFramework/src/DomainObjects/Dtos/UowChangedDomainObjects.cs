using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.DomainObjects.Dtos
{
  /// <summary>
  /// UoW that shows whom has been changed.
  /// This Dto pushes the changes to the client so you can refetch that exact object.
  /// </summary>
  public class UowChangedDomainObjects
  {
    /// <summary>
    /// Each list stays null unless it is assigned, so readers must check for null.
    /// </summary>
    public List<IDomainObject> InsertedDomainObjects { get; set; }
    public List<IDomainObject> UpdatedDomainObjects { get; set; }
    public List<IDomainObject> DeletedDomainObjects { get; set; }
  }
}
