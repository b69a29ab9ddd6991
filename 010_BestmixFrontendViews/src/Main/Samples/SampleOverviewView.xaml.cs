/*
 * A NorrorelUserControl whose constructor's only work is to load the XAML markup defining its
 * visual tree.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Samples;

/// <summary>
/// Interaction logic for SampleOverviewView.xaml
/// </summary>
public partial class SampleOverviewView : NorrorelUserControl
{
    public SampleOverviewView()
    {
        // The generated loader parses the markup; it runs once, during construction.
        InitializeComponent();
    }
}
