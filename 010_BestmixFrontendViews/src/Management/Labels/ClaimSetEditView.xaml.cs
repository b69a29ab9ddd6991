/*
 * A WPF user control on NorrorelUserControl; construction loads its XAML markup and adds no other
 * logic.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Labels;

/// <summary>
/// Interaction logic for ClaimSetEditView.xaml
/// </summary>
public partial class ClaimSetEditView : NorrorelUserControl
{
    public ClaimSetEditView()
    {
        // Creates the declared element tree, then wires named fields.
        InitializeComponent();
    }
}
