/*
 * Exposes a read-only flag telling whether the object has a password.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface ICanHavePassword
  {
    bool HasPassword { get; }
  }
}
