/*
 * Markup-only view: the code-behind keeps no state and simply loads its XAML when created.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Packaging;

/// <summary>
/// Interaction logic for PackagingMaterialPropertiesView.xaml
/// </summary>
public partial class PackagingMaterialPropertiesView : NorrorelUserControl
{
    public PackagingMaterialPropertiesView()
    {
        // Standard generated initialization.
        InitializeComponent();
    }
}
