/*
 * Code-behind for a NorrorelUserControl; its only constructor step turns the paired XAML into the
 * control's visual tree.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Labels;

/// <summary>
/// Interaction logic for DeclarationSetEditView.xaml
/// </summary>
public partial class DeclarationSetEditView : NorrorelUserControl
{
    public DeclarationSetEditView()
    {
        // Any code using named elements must run after this call.
        InitializeComponent();
    }
}
