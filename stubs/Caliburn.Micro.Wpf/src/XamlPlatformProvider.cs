// Stand-in for Caliburn.Micro's WPF XamlPlatformProvider (Caliburn.Micro.Platform, not served): the dispatcher,
// view-loaded hooks and the close action that Caliburn.Micro.Core's Screen uses.
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public class XamlPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher _dispatcher;

        public XamlPlatformProvider()
        {
            _dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        public bool InDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public bool PropertyChangeNotificationsOnUIThread => true;

        private bool CheckAccess() => _dispatcher == null || _dispatcher.CheckAccess();

        public void BeginOnUIThread(Action action) => _dispatcher.BeginInvoke(action);

        public Task OnUIThreadAsync(Func<Task> action)
        {
            return CheckAccess() ? action() : _dispatcher.InvokeAsync(action).Task.Unwrap();
        }

        public void OnUIThread(Action action)
        {
            if (CheckAccess())
                action();
            else
                _dispatcher.Invoke(action);
        }

        public object GetFirstNonGeneratedView(object view) => View.GetFirstNonGeneratedView(view);

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            if (view is not FrameworkElement element)
                return;

            if (element.IsLoaded)
            {
                handler(element);
                return;
            }

            RoutedEventHandler loaded = null;
            loaded = (_, _) =>
            {
                element.Loaded -= loaded;
                handler(element);
            };
            element.Loaded += loaded;
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            if (view is not FrameworkElement element)
                return;

            EventHandler updated = null;
            updated = (_, _) =>
            {
                element.LayoutUpdated -= updated;
                handler(element);
            };
            element.LayoutUpdated += updated;
        }

        /// <summary>
        /// Closes the view when it is a window (a model shown by the window manager is bound to its window), with the
        /// dialog result when it is a dialog. A view hosted inside another view (a tab, a dialog's content) is left
        /// alone: Screen.TryCloseAsync has already asked its conductor to close it, and its window is another model's.
        /// </summary>
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            foreach (var contextualView in views)
            {
                var window = contextualView as Window;
                if (window == null)
                    continue;

                return _ =>
                {
                    if (dialogResult != null && System.Windows.Interop.ComponentDispatcher.IsThreadModal)
                    {
                        try
                        {
                            window.DialogResult = dialogResult;
                            return Task.CompletedTask;
                        }
                        catch (InvalidOperationException)
                        {
                            // Not shown as a dialog: closed below.
                        }
                    }

                    window.Close();
                    return Task.CompletedTask;
                };
            }

            return _ => Task.CompletedTask;
        }
    }
}
