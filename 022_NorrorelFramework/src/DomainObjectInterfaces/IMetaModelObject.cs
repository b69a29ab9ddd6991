namespace Norrorel.Framework.DomainObjectInterfaces
{
  /// <summary>
  /// Marks a type that the meta model describes (NorrorelMetaModelInitializer scans for it).
  /// </summary>
  public interface IMetaModelObject
  {
  }
}
