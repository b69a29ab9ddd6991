/*
 * Adds a read-only password string to the flag that says whether a password exists.
 */
namespace Norrorel.Framework.DomainObjectInterfaces;

public interface IHasPassword : ICanHavePassword
{
  string Password { get; }
}
