using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for FormulaLibraryValuesView.xaml
/// </summary>
public partial class FormulaLibraryValuesView : NorrorelUserControl
{
    public FormulaLibraryValuesView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
