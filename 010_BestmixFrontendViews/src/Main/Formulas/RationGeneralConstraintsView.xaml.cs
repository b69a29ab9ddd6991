/*
 * Code-behind for RationGeneralConstraintsView; all visuals come from its XAML, loaded in the
 * constructor.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for RationGeneralConstraintsView.xaml
/// </summary>
public partial class RationGeneralConstraintsView : NorrorelUserControl
{
    public RationGeneralConstraintsView()
    {
        // Builds the markup content; later constructor code follows it.
        InitializeComponent();
    }
}
