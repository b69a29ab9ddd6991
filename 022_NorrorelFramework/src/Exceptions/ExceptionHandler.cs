/*
 * Routes exceptions to a single handler for the whole application, which is installed once at
 * startup. Until a handler is set, Handle sends each exception to NorrorelTracker instead.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.Exceptions
{
    public static class ExceptionHandler
    {
        private static Action<Exception> _exceptionHandler;

        public static void SetExceptionHandler(Action<Exception> exceptionHandler)
        {
            // Ensure.That checks that no handler is set yet, so registering a handler a second
            // time breaks that rule.
            Ensure.That(_exceptionHandler == null, "Since this is a static handler it should only be set once during the application lifetime (at startup).");
            _exceptionHandler = exceptionHandler;
        }

        public static void Handle(Exception exception)
        {
            if (_exceptionHandler == null)
            {
                Tracking.NorrorelTracker.TrackException(exception);
                return;
            }

            _exceptionHandler(exception);
        }
    }
}
