/*
 * WPF user control extending NorrorelUserControl; construction does nothing beyond loading its
 * XAML.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Products;

/// <summary>
/// Interaction logic for ProductMasterTemplateEditView.xaml
/// </summary>
public partial class ProductMasterTemplateEditView : NorrorelUserControl
{
    public ProductMasterTemplateEditView()
    {
        // Loads the generated content; nothing else runs here.
        InitializeComponent();
    }
}
