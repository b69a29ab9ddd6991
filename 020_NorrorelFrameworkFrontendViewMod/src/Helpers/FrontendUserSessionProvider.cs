/*
 * Exposes the current session of the shared context as a UserSessionInfo built from its tenant,
 * user name and session token, so tracking code can read it without depending on the context
 * itself.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Tracking;

namespace Norrorel.Framework.Frontend.ViewModels.Helpers
{
    public class FrontendUserSessionProvider : IUserSessionProvider
    {
        private readonly INorrorelContext _norrorelContext;
        public FrontendUserSessionProvider(INorrorelContext norrorelContext)
        {
            _norrorelContext = norrorelContext;
        }

        public UserSessionInfo UserSession
        {
            get
            {
                // A missing context and a context without a session both give null, so callers
                // must handle a null UserSession.
                var session = _norrorelContext?.Session;
                if (session == null)
                    return null;

                return new UserSessionInfo(
                    session.Tenant,
                    session.Username,
                    session.SessionToken
                );
            }
        }
    }
}
