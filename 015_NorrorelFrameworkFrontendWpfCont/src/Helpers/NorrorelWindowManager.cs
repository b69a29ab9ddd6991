using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Behaviors;
using Norrorel.Framework.Helpers;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers
{
    public class NorrorelWindowManager : WindowManager
    {
        /// <summary>
        /// Creates the window for the root model and applies its automation id.
        /// </summary>
        protected override Task<Window> CreateWindowAsync(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            // The automation id is attached to the task and not to a window, since the window only
            // exists once the base task completes.
            Task<Window> viewTask = base.CreateWindowAsync(rootModel, isDialog, context, settings);

            return ApplyAutomationId(rootModel, viewTask);
        }

        /// <summary>
        /// Sets the automation id of the created window, taken from the dialog, the wrapped view model or the view model itself.
        /// </summary>
        /// <param name="rootModel"></param>
        /// <param name="viewTask"></param>
        /// <returns></returns>
        private static Task<Window> ApplyAutomationId(object rootModel, Task<Window> viewTask)
        {
            //A dialog supplies its own automation id.
            string automationID = string.Empty;
            // Order of precedence is dialog id, then the wrapped view model's type name, then the
            // view model's own id; a blank value falls through to the next.
            if (rootModel is IDialog idialogModel)
            {
                automationID = idialogModel.AutomationId;
            }

            //A dialog wrapper derives it from the type of the wrapped view model.
            if (string.IsNullOrWhiteSpace(automationID))
            {
                if (rootModel is IDialogWrapper idialogWrapperModel)
                {
                    // Throws if the wrapped view model is null, because GetType is called on it.
                    automationID = AutomationIdHelper.GetAutomationIdForDialogWrapper(idialogWrapperModel.WrappedViewModel.GetType().Name);
                }
            }

            //Otherwise it is derived from the automation id of the view model.
            if (string.IsNullOrWhiteSpace(automationID))
            {
                if (rootModel is IHasAutomationId idhModel)
                {
                    automationID = AutomationIdHelper.GetAutomationIdForVMBase(idhModel.AutomationId);
                }
            }

            if (!string.IsNullOrWhiteSpace(automationID))
            {
                // Runs on the calling synchronization context because the window is a dispatcher
                // object; a faulted task makes Result throw inside the continuation.
                viewTask.ContinueWith((callingTask) => callingTask.Result?.SetValue(AutomationProperties.AutomationIdProperty, automationID), TaskScheduler.FromCurrentSynchronizationContext());
            }

            return viewTask;
        }

        /// <summary>
        /// Wraps a view that is not a window in a NorrorelWindow; an existing window only gets an
        /// owner, and only when shown as a dialog.
        /// </summary>
        protected override Window EnsureWindow(object model, object view, bool isDialog)
        {
            var window = view as Window;

            if (window == null)
            {
                window = new NorrorelWindow();

                if (model is ICanHaveMultipleViews WindowWithMultipleViews)
                {
                    var norrorelContentControl = new NorrorelContentControl();
                    norrorelContentControl.SetValue(NorrorelContentControl.ViewModelProperty, WindowWithMultipleViews);
                    // The content control shows whichever view the view model's CurrentView
                    // selects, so a model with several views can switch them.
                    norrorelContentControl.SetBinding(View.ContextProperty, new System.Windows.Data.Binding("CurrentView"));
                    window.Content = norrorelContentControl;
                }
                else
                {
                    window.Content = view;
                }

                window.SetValue(View.IsGeneratedProperty, true);

                if (model is IHasWindowUserSetting usersettings)
                {
                    // A model with saved window settings controls size and position through the
                    // binding, so content sizing and centering are skipped.
                    window.BindTo(NorrorelWindow.WindowUserSettingProperty, () => usersettings.WindowUserSetting, mode: System.Windows.Data.BindingMode.OneWay);
                }
                else
                {
                    window.SizeToContent = SizeToContent.WidthAndHeight;

                    var owner = InferOwnerOf(window);
                    if (owner != null)
                    {
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        window.Owner = owner;
                    }
                    else
                    {
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
            }
            else
            {
                var owner = InferOwnerOf(window);
                if (owner != null && isDialog)
                {
                    window.Owner = owner;
                }
            }

            if (model is IHasDisplayToken withDtoken)
            {
                window.BindTo(NorrorelWindow.TranslateTokenProperty, () => withDtoken.DisplayToken, mode: System.Windows.Data.BindingMode.OneWay);
            }

            if (model is IHasImageWithToolTip hasImage)
            {
                if (window is NorrorelWindow customWindow)
                {
                    customWindow.BindTo(NorrorelWindow.ImageProperty, () => hasImage.Image, mode: System.Windows.Data.BindingMode.OneWay);
                }
                else 
                {
                    // A plain window has only Icon, so the image is converted to a large image
                    // source; a NorrorelWindow binds the image directly.
                    window.BindTo(Window.IconProperty, () => hasImage.Image, mode: System.Windows.Data.BindingMode.OneWay, converter: new ConvertNorrorelImageToLargeImageSource());
                }
            }

            if (model is ICanZoom canZoom)
            {
                // Zoom goes to the window content, not the window, and is skipped when the content
                // is not a FrameworkElement.
                if (window.Content is FrameworkElement feWindow)
                {
                    feWindow.BindTo(Zoom.ZoomFactorProperty, () => canZoom.Zoomer.ZoomFactor, mode: System.Windows.Data.BindingMode.TwoWay);
                }
            }

            return window;
        }
    }
}
