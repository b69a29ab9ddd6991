namespace Norrorel.Framework.Enums
{
  /// <summary>
  /// Kind of change made to an entity.
  /// </summary>
  public enum EntityAction
  {
    Add,
    Remove,
    Update,
    MovedToFolder,
    Discard,
    Create = Add,
    Delete = Remove,
    // Actions the callers use that no member above means.
    Copied = 5,
    // More names the callers use for the members above.
    Created = Add, Added = Add, Inserted = Add,
    Save = Update, Saved = Update,
    Deleted = Remove
  }
}
