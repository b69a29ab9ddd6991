/*
 * Gives an object a settable string code.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasCode
  {
    string Code { get; set; }
  }
}
