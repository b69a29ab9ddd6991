namespace Norrorel.Framework.DomainObjectInterfaces
{
  /// <summary>
  /// Options of a copy, carried as JSON by GenericCopyArgument.
  /// </summary>
  public interface ICopyArgument
  {
  }
}
