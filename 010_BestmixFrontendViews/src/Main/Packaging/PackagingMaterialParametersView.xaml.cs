/*
 * Partial WPF control that contributes only a constructor, which instantiates the markup from its
 * XAML.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Packaging;

/// <summary>
/// Interaction logic for PackagingMaterialParametersView.xaml
/// </summary>
public partial class PackagingMaterialParametersView : NorrorelUserControl
{
    public PackagingMaterialParametersView()
    {
        // Builds the element tree.
        InitializeComponent();
    }
}
