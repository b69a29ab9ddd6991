/*
 * Gives the lookup editor keyboard focus when it loads, and clears it each time the Caliburn.Micro
 * screen in its DataContext deactivates.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Caliburn.Micro;
using DevExpress.Xpf.Editors;

namespace Norrorel.Framework.Frontend.Views.CommonControls;

public partial class SelectEntitiesFromFlyoutView : NorrorelUserControl
{
    public SelectEntitiesFromFlyoutView()
    {
        InitializeComponent();
    }

    private void LookUpEditControl_OnLoaded(object sender, RoutedEventArgs e)
    {
        Keyboard.Focus((NorrorelLookUpEditControl)sender);
    }

    private void LookUpEditControl_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // The previous screen is unhooked first, so a replaced screen no longer clears this
        // editor.
        if (e.OldValue is IScreen oldScreen)
        {
            oldScreen.Deactivated -= OnDeactivated;
        }

        if (e.NewValue is IScreen newScreen)
        {
            newScreen.Deactivated += OnDeactivated;
        }
    }

    /// <summary>
    /// The event expects a Task-returning handler, so the synchronous clear returns a completed
    /// task.
    /// </summary>
    private Task OnDeactivated(object sender, DeactivationEventArgs e)
    {
        LookUpEditControl.Clear();
        return Task.CompletedTask;
    }
}
