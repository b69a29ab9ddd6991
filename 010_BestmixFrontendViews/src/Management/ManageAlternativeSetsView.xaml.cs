/*
 * Code-behind for a WPF NorrorelUserControl; the constructor loads the XAML layout, and no other
 * behavior is defined here.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for ManageAlternativeSetsView.xaml
/// </summary>
public partial class ManageAlternativeSetsView : NorrorelUserControl
{
    public ManageAlternativeSetsView()
    {
        // Parses the markup once per instance, creating every declared element.
        InitializeComponent();
    }
}
