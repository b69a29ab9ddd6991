/*
 * Exposes a UserSessionInfo through a single get-only property.
 */
namespace Norrorel.Framework.Tracking;

public interface IUserSessionProvider
{
    UserSessionInfo UserSession { get; }
}
