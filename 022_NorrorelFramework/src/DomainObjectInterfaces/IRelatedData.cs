namespace Norrorel.Framework.DomainObjectInterfaces
{
  /// <summary>
  /// Data loaded alongside a record; it is not serialized or cloned with it.
  /// </summary>
  public interface IRelatedData
  {
  }
}
