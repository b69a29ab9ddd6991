/*
 * Minimal WPF view class; everything visible is declared in its XAML.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.MaterialPriceLists;

/// <summary>
/// Interaction logic for PriceListView.xaml
/// </summary>
public partial class PriceListView : NorrorelUserControl
{
    public PriceListView()
    {
        // Builds that declared content.
        InitializeComponent();
    }
}
