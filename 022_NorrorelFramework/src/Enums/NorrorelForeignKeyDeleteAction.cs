namespace Norrorel.Framework.Enums;

public enum NorrorelForeignKeyDeleteAction
{
  /// <summary>
  /// Custom has no comment; its handling is outside this enum.
  /// </summary>
  Custom,

  /// <summary>
  /// Do not apply the delete action to to the source.
  /// It is the external fk reference responsibility to take care of any issues resulting from this setting
  /// </summary>
  Ignore,

  /// <summary>
  /// Do not apply the delete action to to the source.
  /// Clear the fkfield on the sources once the target entity is deleted.
  /// </summary>
  Nullable,

  /// <summary>
  /// Do not apply the delete action to to the source.
  /// Delete only the blob-row on the target entity when the source entity is being deleted.
  /// Do not try to delete any source entity if a target blob exists for that entity.
  /// </summary>
  DeleteBlobRow,

  /// <summary>
  /// Do not apply the delete action to to the source.
  /// The source entity delete will have no impact on the target entity.
  /// But prevent deletion of target entites if the are still linked to any source entities.
  /// </summary>
  Blocking,

  /// <summary>
  /// Apply the delete action to to the source.
  /// The deletion of the source entity will trigger automatic deletion of target entites
  /// that are related to the source. Deletion can be cascaded as far down as needed
  /// </summary>
  CascadeDeleteRelatedChild,

  /// <summary>
  /// Apply the delete action to to the source.
  /// The deletion of the source entity will trigger automatic deletion of target entites
  /// that are related to the source. Deletion can be cascaded as far down as needed
  /// In this case however we intend to fully delete the full entity in stead of only
  /// the relationship to the entity.
  /// </summary>
  CascadeDeleteFullEntity,

  SetNullVariable,

  Ignorevariable,
  // Other names the callers use for the members above (one meaning per name).
  SetNullOnDelete = Nullable, SetToNull = Nullable, SetNull = Nullable, Nullify = Nullable, SetToZero = Nullable,
  SetToNoneOnParentDelete = Nullable,
  // NoAction, as in SQL: the referenced entity cannot be deleted while it is referenced.
  NoAction = Blocking,
  Restrict = Blocking, PreventDeleteOnForeignRecord = Blocking, RestrictDelete = Blocking, Block = Blocking, Cancel = Blocking,
  // Deleting the referenced entity deletes the referring relation with it.
  CascadeDelete = CascadeDeleteRelatedChild, Cascade = CascadeDeleteRelatedChild, Delete = CascadeDeleteRelatedChild,
  ExecuteOnParent = CascadeDeleteRelatedChild,
  CascadeReference = DeleteBlobRow, CascadeAndSetOtherBlobsNonDefault = DeleteBlobRow,
  DoNothing = Ignore, DoNotInclude = Ignore, Keep = Ignore, LeaveForeignKeyValueAsIs = Ignore, None = Ignore,
  Intercept = Ignore, UpdateR = Ignore, Both = Ignore
}
