/*
 * Code-behind with no handlers; the view is built entirely from its markup on construction.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for NutrientSelectionTableEditView.xaml
/// </summary>
public partial class NutrientSelectionTableEditView : NorrorelUserControl
{
    public NutrientSelectionTableEditView()
    {
        // Generated loader call.
        InitializeComponent();
    }
}
