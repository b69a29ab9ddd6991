namespace Norrorel.Framework.DomainObjectInterfaces
{
  /// <summary>
  /// A hierarchical item that can be shown as a tree node with its token and image.
  /// </summary>
  public interface IDisplayHierarchical : IHierarchical, IHasId, IHasDisplayToken, IHasImage
  {
  }
}
