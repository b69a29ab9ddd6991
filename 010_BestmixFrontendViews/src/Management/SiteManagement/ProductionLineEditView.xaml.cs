/*
 * Code-behind of a NorrorelUserControl; construction only loads the element tree defined in its
 * XAML.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.SiteManagement;

/// <summary>
/// Interaction logic for ProductionLineEditView.xaml
/// </summary>
public partial class ProductionLineEditView : NorrorelUserControl
{
    public ProductionLineEditView()
    {
        InitializeComponent();
    }
}
