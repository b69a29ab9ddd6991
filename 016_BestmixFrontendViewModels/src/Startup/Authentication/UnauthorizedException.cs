/*
 * Exception that carries only a message; the authentication clients throw it when an MSAL sign-in
 * fails.
 */
namespace Bestmix.Frontend.ViewModels.Startup.Authentication;

public class UnauthorizedException : Exception
{
    public UnauthorizedException(string message) : base(message)
    {
    }
}
