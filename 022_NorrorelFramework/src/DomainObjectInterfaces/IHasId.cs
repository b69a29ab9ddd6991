/*
 * Gives an object a settable integer id.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasId
  {
    int Id { get; set;
    }
  }
}
