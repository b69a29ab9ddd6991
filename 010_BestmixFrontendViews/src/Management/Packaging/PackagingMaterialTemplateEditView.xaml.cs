/*
 * Code-behind for a NorrorelUserControl; constructing an instance loads the layout from its XAML
 * file, and this code has no state.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Packaging;

/// <summary>
/// Interaction logic for PackagingMaterialTemplateEditView.xaml
/// </summary>
public partial class PackagingMaterialTemplateEditView : NorrorelUserControl
{
    public PackagingMaterialTemplateEditView()
    {
        // Generated markup loader; it must run before named elements are used.
        InitializeComponent();
    }
}
