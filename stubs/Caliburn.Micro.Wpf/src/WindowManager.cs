// Stand-in for Caliburn.Micro's WPF IWindowManager/WindowManager (Caliburn.Micro.Platform, not served): locates the
// model's view, wraps it in a window, binds it, applies the settings and keeps window and model closing together.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);

        Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        public virtual async Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = await CreateWindowAsync(rootModel, true, context, settings);
            return window.ShowDialog();
        }

        public virtual async Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            // A navigation window or the model already shown in a window are not wrapped again.
            var window = await CreateWindowAsync(rootModel, false, context, settings);
            // Here the model is always wrapped in a new window and shown. Caliburn.Micro instead
            // navigates to the model as a page when the application's main window is a
            // NavigationWindow.
            window.Show();
        }

        protected virtual async Task<Window> CreateWindowAsync(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = EnsureWindow(rootModel, ViewLocator.LocateForModel(rootModel, null, context), isDialog);
            ViewModelBinder.Bind(rootModel, view, context);

            if (rootModel is IHaveDisplayName && !BindingOperations.IsDataBound(view, Window.TitleProperty))
                view.SetBinding(Window.TitleProperty, new Binding("DisplayName") { Mode = BindingMode.TwoWay });

            ApplySettings(view, settings);

            var conductor = new WindowConductor(rootModel, view);
            await conductor.InitialiseAsync();

            return view;
        }

        protected virtual Window EnsureWindow(object model, object view, bool isDialog)
        {
            if (view is Window window)
            {
                var owner = InferOwnerOf(window);
                if (owner != null && isDialog)
                    window.Owner = owner;
                return window;
            }

            window = new Window
            {
                Content = view,
                SizeToContent = SizeToContent.WidthAndHeight
            };
            window.SetValue(View.IsGeneratedProperty, true);

            var inferredOwner = InferOwnerOf(window);
            if (inferredOwner != null)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.Owner = inferredOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            return window;
        }

        /// <summary>The active window of the application, if it is not the window itself.</summary>
        protected virtual Window InferOwnerOf(Window window)
        {
            var application = Application.Current;
            if (application == null)
                return null;

            var active = application.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            active ??= PresentationSource.FromVisual(application.MainWindow) != null ? application.MainWindow : null;
            return active == window ? null : active;
        }

        /// <summary>Sets each setting on the window's property of that name.</summary>
        protected static void ApplySettings(object target, IEnumerable<KeyValuePair<string, object>> settings)
        {
            if (settings == null)
                return;

            var type = target.GetType();
            foreach (var pair in settings)
            {
                var property = type.GetProperty(pair.Key);
                if (property != null && property.CanWrite)
                    property.SetValue(target, pair.Value, null);
            }
        }

        /// <summary>Activates the model with its window, and closes each when the other closes.</summary>
        private sealed class WindowConductor
        {
            private readonly object _model;
            private readonly Window _view;
            private bool _deactivatingFromView;
            private bool _deactivateFromViewModel;
            private bool _actuallyClosing;

            public WindowConductor(object model, Window view)
            {
                _model = model;
                _view = view;
            }

            public async Task InitialiseAsync()
            {
                if (_model is IActivate activator)
                    await activator.ActivateAsync();

                if (_model is IDeactivate deactivatable)
                {
                    _view.Closed += Closed;
                    deactivatable.Deactivated += Deactivated;
                }

                if (_model is IGuardClose)
                    _view.Closing += Closing;
            }

            private async void Closed(object sender, EventArgs e)
            {
                _view.Closed -= Closed;
                _view.Closing -= Closing;

                if (_deactivateFromViewModel)
                    return;

                var deactivatable = (IDeactivate)_model;
                _deactivatingFromView = true;
                await deactivatable.DeactivateAsync(true);
                _deactivatingFromView = false;
            }

            private Task Deactivated(object sender, DeactivationEventArgs e)
            {
                if (!e.WasClosed)
                    return Task.CompletedTask;

                ((IDeactivate)_model).Deactivated -= Deactivated;

                if (_deactivatingFromView)
                    return Task.CompletedTask;

                _deactivateFromViewModel = true;
                _actuallyClosing = true;
                _view.Close();
                _actuallyClosing = false;
                _deactivateFromViewModel = false;
                return Task.CompletedTask;
            }

            private async void Closing(object sender, System.ComponentModel.CancelEventArgs e)
            {
                if (e.Cancel)
                    return;

                if (_actuallyClosing)
                {
                    _actuallyClosing = false;
                    return;
                }

                // The window stays open until the model agrees; then it is closed again.
                e.Cancel = true;
                var canClose = await ((IGuardClose)_model).CanCloseAsync(CancellationToken.None);
                if (!canClose)
                    return;

                _actuallyClosing = true;
                // The window is closed again without restoring the DialogResult it had when the
                // close was first asked for. Caliburn.Micro keeps that result and sets it again,
                // so a dialog still returns it from ShowDialogAsync.
                await _view.Dispatcher.InvokeAsync(() => _view.Close());
            }
        }
    }
}
