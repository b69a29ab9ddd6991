/*
 * Runs work on the WPF application dispatcher and reads the Caps Lock state. Each read of
 * FocusResetter or FocusCleaner builds a new FocusResetter; Invoke(Action) does nothing without a
 * current application, while Invoke<T> requires one.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;
using Norrorel.Framework.Helpers;
using System;
using System.Windows;
using System.Windows.Input;
using Key = System.Windows.Input.Key;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers;

public class UiThreadInvoker : IUiThreadInvoker
{
    public IFocusResetter FocusResetter => new FocusResetter(true);

    public IFocusResetter FocusCleaner => new FocusResetter(false);

    public void Invoke(Action method)
    {
        Application.Current?.Dispatcher?.Invoke(method);
    }

    public T Invoke<T>(Func<T> method)
    {
       return System.Windows.Application.Current.Dispatcher.Invoke(method);
    }

    public bool IsCapsLockToggled()
    {
        return Keyboard.IsKeyToggled(Key.CapsLock);
    }
}
