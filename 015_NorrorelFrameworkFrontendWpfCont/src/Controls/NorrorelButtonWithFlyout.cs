/*
 * A user control that pairs an image button with a DevExpress flyout whose content comes from a
 * Caliburn.Micro view model. A click or an optional key gesture runs one open command. That
 * command opens the flyout and, with Ctrl held, also runs an extra command. Opening the flyout
 * activates the view model synchronously and closing deactivates it. Each change of
 * FlyoutViewModel, and each Loaded, rebuilds the flyout content and gives the view model a
 * provider through which it can close the flyout. Opened and Closed cast FlyoutViewModel to
 * IActivate and IDeactivate, so before the flyout opens the view model must be set and implement
 * both interfaces.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors.Flyout;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Caliburn.Micro;
using RelayCommand = Norrorel.Framework.Frontend.WpfControls.Helpers.RelayCommand;
using AsyncHelpers = Norrorel.Framework.Helpers.AsyncHelpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelButtonWithFlyout : NorrorelUserControl
{
    /// <summary>
    /// Created once in the constructor and handed to every view model assigned later.
    /// </summary>
    private readonly FlyoutProvider _flyoutProvider;

    public static readonly DependencyProperty FlyoutViewModelProperty = DependencyProperty.Register(nameof(FlyoutViewModel), typeof(IFlyoutAware), typeof(NorrorelButtonWithFlyout), new PropertyMetadata(null, FlyoutViewModelChangedCallback));

    static NorrorelButtonWithFlyout()
    {
        // The type-wide handler runs on every Loaded of every instance and rebuilds the content
        // for the current view model, even if the view model was set earlier.
        EventManager.RegisterClassHandler(typeof(NorrorelButtonWithFlyout), LoadedEvent, new RoutedEventHandler(NorrorelButtonWithFlyout_Loaded));
    }

    private static void NorrorelButtonWithFlyout_Loaded(Object sender, RoutedEventArgs e)
    {
        var myBar = (NorrorelButtonWithFlyout)sender;
        // FlyoutViewModel may still be null at load time.
        myBar.FlyoutViewModelChangedCallback(myBar.FlyoutViewModel);
    }

    private NorrorelFlyoutControl FlyoutControl { get; }

    /// <summary>
    /// Parameterless form: no key gesture, no extra command, and right-side placement.
    /// </summary>
    public NorrorelButtonWithFlyout() : this(null, null)
    {
    }

    public NorrorelButtonWithFlyout(KeyGesture keyGesture, ICommand extraCommand = null, FlyoutPlacement placement = FlyoutPlacement.Right)
    {
        Button = new NorrorelImageButton
        {
            GlyphAlignment = Dock.Bottom
        };

        // OpenOnHover is false, so the flyout opens only through the command; it closes when the
        // window deactivates or keyboard focus leaves it.
        FlyoutControl = new NorrorelFlyoutControl
        {
            Padding = new Thickness(0),
            Margin = new Thickness(0,0,0,5),
            Settings = new FlyoutSettings
            {
                Placement = placement,
                ShowIndicator = true,
                IndicatorHorizontalAlignment = HorizontalAlignment.Center,
                IndicatorVerticalAlignment = VerticalAlignment.Center

            },
            OpenOnHover = false,
            PlacementTarget = Button,
            VerticalAlignment = VerticalAlignment.Top,
            CloseOnWindowDeactivated = true,
            CloseOnKeyboardFocusMovedOutside = true,
            IsTabStop = false
        };

        FlyoutControl.Opened += FlyoutControlOnOpened;
        FlyoutControl.Closed += FlyoutControlOnClosed;

        // The lambda reads FlyoutControl when it is called, not when the provider is created.
        _flyoutProvider = new FlyoutProvider(() => FlyoutControl);

        // Setting it to a relay command allow us to capture when the button is clicked
        // so we can load the view model only then.
        var openCommand = new RelayCommand(_ =>
                                           {
                                               // Only allow showing the flyout if the button is visible on screen
                                               if (Button.IsVisible)
                                               {
                                                   FlyoutControl.IsOpen = true;
                                               }
                                               // The extra command runs only while a Ctrl key is
                                               // down and its CanExecute allows it, whether or not
                                               // the flyout opened; for example, a Ctrl+click on a
                                               // visible button opens the flyout and also runs it.
                                               if (extraCommand is not null && extraCommand.CanExecute(null) && (Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl)))
                                               {
                                                   extraCommand.Execute(null);
                                               }
                                           }, _ => !FlyoutControl.IsOpen);
        // The command's can-execute check returns false while the flyout is open, so further
        // clicks or key presses do nothing until it closes.
        Button.Command = openCommand;
        var grid = new Grid();
        // Both sit in the same grid cell; the button is added last and is drawn over the flyout.
        grid.Children.Add(FlyoutControl);
        grid.Children.Add(Button);
        Content = grid;
        if (keyGesture is not null)
        {
            // As an input binding on the grid, the gesture fires only while keyboard focus is
            // inside this control.
            grid.InputBindings.Add(new KeyBinding(openCommand, keyGesture));
        }
    }
    

    public IFlyoutAware FlyoutViewModel
    {
        get => (IFlyoutAware)GetValue(FlyoutViewModelProperty);
        set => SetValue(FlyoutViewModelProperty, value);
    }

    public NorrorelImageButton Button { get; }

    private void FlyoutControlOnOpened(object sender, EventArgs e)
    {
        // RunSync blocks the UI thread until activation finishes.
        AsyncHelpers.RunSync(() => ((IActivate)FlyoutViewModel).ActivateAsync(CancellationToken.None));
    }

    private void FlyoutControlOnClosed(object sender, EventArgs e)
    {
        // Passing false deactivates without closing the view model, so it can be activated again
        // the next time the flyout opens.
        AsyncHelpers.RunSync(() => ((IDeactivate)FlyoutViewModel).DeactivateAsync(false, CancellationToken.None));
    }

    /// <summary>
    /// A value that is not IFlyoutAware is forwarded as null.
    /// </summary>
    private static void FlyoutViewModelChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((NorrorelButtonWithFlyout)d).FlyoutViewModelChangedCallback(e.NewValue as IFlyoutAware);
    }

    private void FlyoutViewModelChangedCallback(IFlyoutAware newViewModel)
    {
        // The view model may be null, for example when FlyoutViewModel is cleared.
        newViewModel?.SetFlyoutProvider(_flyoutProvider);

        // A new ContentControl is made on each call; View.SetModel lets Caliburn.Micro locate and
        // attach the view for the model, and a null model leaves it empty.
        var contentControl = new ContentControl();
        View.SetModel(contentControl, newViewModel);
        FlyoutControl.Content = contentControl;
    }

    /// <summary>
    /// Given to view models so they can close the flyout; each GetFlyout call wraps the current
    /// flyout control.
    /// </summary>
    private class FlyoutProvider : IFlyoutProvider
    {
        private readonly Func<NorrorelFlyoutControl> _flyoutControlProvider;

        public FlyoutProvider(Func<NorrorelFlyoutControl> flyoutControlProvider)
        {
            _flyoutControlProvider = flyoutControlProvider;
        }

        public IFlyout GetFlyout()
        {
            return new FlyoutWrapper(_flyoutControlProvider());
        }

        private class FlyoutWrapper : IFlyout
        {
            private readonly NorrorelFlyoutControl _norrorelFlyoutControl;

            public FlyoutWrapper(NorrorelFlyoutControl norrorelFlyoutControl)
            {
                _norrorelFlyoutControl = norrorelFlyoutControl;
            }

            public void Close()
            {
                // Closes through the flyout control's own CloseCommand rather than by setting
                // IsOpen.
                _norrorelFlyoutControl.CloseCommand.Execute(null);
            }
        }
    }
}
