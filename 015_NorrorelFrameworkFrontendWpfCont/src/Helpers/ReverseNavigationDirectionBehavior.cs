using System.Windows.Input;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Editors;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers;

/// <summary>
/// Reverses the arrow keys of a combo box whose list opens upwards: Up moves to the next item and Down to the
/// previous one, the way the items appear on screen.
/// </summary>
public class ReverseNavigationDirectionBehavior : Behavior<LookUpEditBase>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.PreviewKeyDown += OnPreviewKeyDown;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.PreviewKeyDown -= OnPreviewKeyDown;
        base.OnDetaching();
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        var step = e.Key switch { Key.Up => 1, Key.Down => -1, _ => 0 };
        if (step == 0)
            return;
        var index = AssociatedObject.SelectedIndex + step;
        if (index >= 0 && index < AssociatedObject.Items.Count)
            AssociatedObject.SelectedIndex = index;
        e.Handled = true;
    }
}
