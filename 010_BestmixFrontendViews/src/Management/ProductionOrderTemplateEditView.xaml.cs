/*
 * Code-behind of a NorrorelUserControl whose sole constructor only loads the markup-declared
 * content.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for ProductionOrderTemplateEditView.xaml
/// </summary>
public partial class ProductionOrderTemplateEditView : NorrorelUserControl
{
    public ProductionOrderTemplateEditView()
    {
        // Omitting this call leaves the control blank.
        InitializeComponent();
    }
}
