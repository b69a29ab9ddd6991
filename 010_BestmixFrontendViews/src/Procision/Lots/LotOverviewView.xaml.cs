/*
 * WPF user control derived from NorrorelUserControl; construction only loads its markup-defined
 * element tree.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.Lots;

/// <summary>
/// Interaction logic for LotOverviewView.xaml
/// </summary>
public partial class LotOverviewView : NorrorelUserControl
{
    public LotOverviewView()
    {
        InitializeComponent();
    }
}
