/*
 * Declares a markup-driven control; its constructor only triggers the XAML load.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Labels;

/// <summary>
/// Interaction logic for LabelOverviewView.xaml
/// </summary>
public partial class LabelOverviewView : NorrorelUserControl
{
    public LabelOverviewView()
    {
        // Generated method that builds the tree.
        InitializeComponent();
    }
}
