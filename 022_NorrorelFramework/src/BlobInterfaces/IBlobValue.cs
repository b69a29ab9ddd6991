namespace Norrorel.Framework.BlobInterfaces
{
  /// <summary>
  /// Marks a concrete BLOB value.
  /// </summary>
  public interface IBlobValue
  {
  }
}
