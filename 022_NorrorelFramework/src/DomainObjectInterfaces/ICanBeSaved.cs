/*
 * Captures and writes back the identity, timestamp and audit fields of any ICanBeSaved entity.
 * GetGenericSaveData copies the six values into a new GenericSaveData. RestoreSaveData assigns
 * them from such a snapshot onto an entity, so a snapshot taken before a change can later be
 * written back.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public static class ICanBeSavedExtensions
  {
    public static GenericSaveData GetGenericSaveData(this ICanBeSaved entity)
    {
      return new GenericSaveData(entity.Id, entity.Ts, entity.CreatedOn,entity.CreatedBy,entity.ModifiedOn,entity.ModifiedBy);
    }

    public static void RestoreSaveData(this ICanBeSaved entity, GenericSaveData saveData)
    {
      entity.Id = saveData.Id;
      entity.Ts = saveData.Ts;
      entity.ModifiedOn = saveData.ModifiedOn;
      entity.ModifiedBy = saveData.ModifiedBy;
      entity.CreatedOn = saveData.CreatedOn;
      entity.CreatedBy = saveData.CreatedBy;
    }
  }

  /// <summary>
  /// Implements ICanBeSaved itself, so a snapshot can also be passed to the extension methods
  /// above.
  /// </summary>
  public class GenericSaveData : ICanBeSaved
  {
    public GenericSaveData(int id, string ts, DateTime createdOn, string createdBy, DateTime modifiedOn, string modifiedBy)
    {
      Id = id;
      Ts = ts;
      CreatedOn = createdOn;
      CreatedBy = createdBy;
      ModifiedOn = modifiedOn;
      ModifiedBy = modifiedBy;
    }

    public int Id { get; set; }
    public string Ts { get; set; }
    public DateTime CreatedOn { get; set; }
    public string CreatedBy { get; set; }
    public DateTime ModifiedOn { get; set; }
    public string ModifiedBy { get; set; }
  }
}
