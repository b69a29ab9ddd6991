using Jaldatia.Launcher.Shared;
using Microsoft.Extensions.Logging;

namespace Bestmix
{
    /// <summary>
    /// Writes the log of a class that runs before the application's own logging exists into the startup dump.
    /// </summary>
    public class StartupDumpLogger<T> : ILogger<T>
    {
        private readonly StartupDump _startupDump;

        public StartupDumpLogger(StartupDump startupDump)
        {
            _startupDump = startupDump;
        }

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;
            if (exception != null)
                _startupDump.LogException(exception, typeof(T).Name + ": " + formatter(state, exception));
            else
                _startupDump.LogMessage(typeof(T).Name, $"{logLevel}: {formatter(state, null)}");
        }
    }
}
