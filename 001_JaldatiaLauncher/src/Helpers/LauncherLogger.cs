/*
 * Adapts the Microsoft.Extensions.Logging interface to the static Logger. Trace is dropped and the
 * rest is prefixed with the name of T. Error and Critical go to Logger.Error along with the
 * exception, and everything else goes to Logger.Info.
 */
using Microsoft.Extensions.Logging;

namespace Jaldatia.Launcher.Helpers;

public class LauncherLogger<T> : ILogger<T>, Microsoft.Extensions.Logging.ILogger
{
    public IDisposable BeginScope<TState>(TState state) => null;

    public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Debug;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        if (!IsEnabled(logLevel))
        {
            return;
        }

        var message = "[" + typeof(T).Name + "] " + formatter(state, exception);
        if (logLevel >= LogLevel.Error)
        {
            Logger.Error(message, exception);
        }
        else
        {
            Logger.Info(message);
        }
    }
}
