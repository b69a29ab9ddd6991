/*
 * Gives an object a settable integer customer id.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasCustomerId
  {
    int CustomerId { get; set; }
  }
}
