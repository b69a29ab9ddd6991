/*
 * Code-behind with no logic of its own; constructing the control builds its layout from the paired
 * XAML.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for SelectionEditView.xaml
/// </summary>
public partial class SelectionEditView : NorrorelUserControl
{
    public SelectionEditView()
    {
        // Any code touching named controls must come after this call.
        InitializeComponent();
    }
}
