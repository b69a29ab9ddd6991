/*
 * Counts nested closing scopes. Each BeginClosing raises the count and returns a scope whose first
 * Dispose lowers it, so IsClosing stays true until every open scope is disposed. With two nested
 * scopes, IsClosing is still true after the inner one ends.
 */
namespace Norrorel.Framework.Frontend.ViewModels.Helpers
{
    public class ClosingTracker
    {
        private int _counter;

        public bool IsClosing => _counter > 0;

        public IDisposable BeginClosing()
        {
            _counter++;
            return new Scope(this);
        }

        private void EndClosing()
        {
            _counter--;
            if (_counter < 0)
                throw new InvalidOperationException("EndClosing called more times than BeginClosing.");
        }

        private sealed class Scope : IDisposable
        {
            private readonly ClosingTracker _tracker;
            private bool _disposed;

            public Scope(ClosingTracker tracker)
            {
                _tracker = tracker;
            }

            public void Dispose()
            {
                // Repeated Dispose calls on one scope lower the count only once.
                if (_disposed) return;
                _tracker.EndClosing();
                _disposed = true;
            }
        }
    }
}
