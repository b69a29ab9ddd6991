/*
 * Exposes the filter characters string of an object.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasFilterCharacters
  {
    string FilterCharacters { get; }
  }
}
