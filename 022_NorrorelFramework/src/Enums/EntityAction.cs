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
  }
}
