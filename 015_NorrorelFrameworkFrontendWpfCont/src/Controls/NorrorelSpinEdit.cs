/*
 * Spin editor that lets out-of-range values be rounded into range and selects all its text on
 * focus unless read-only. The selection is queued on the dispatcher so it runs after focus
 * handling.
 */
using DevExpress.Xpf.Editors;
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelSpinEdit : SpinEdit
{
    public NorrorelSpinEdit()
    {
        base.GotFocus += OnGotFocus;
        AllowRoundOutOfRangeValue = true;
    }

    private void OnGotFocus(object sender, RoutedEventArgs routedEventArgs)
    {
        var editor = (NorrorelSpinEdit)sender;
        if (!editor.IsReadOnly) editor.Dispatcher.BeginInvoke(() => { editor.SelectAll(); });
    }
}
