/*
 * WPF user control deriving from NorrorelUserControl; the constructor only loads its XAML.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.SiteManagement;

/// <summary>
/// Interaction logic for SiteEditView.xaml
/// </summary>
public partial class SiteEditView : NorrorelUserControl
{
    public SiteEditView()
    {
        // Without it no content appears.
        InitializeComponent();
    }
}
