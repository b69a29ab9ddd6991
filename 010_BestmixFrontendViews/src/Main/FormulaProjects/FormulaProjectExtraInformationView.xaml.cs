using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.FormulaProjects;

/// <summary>
/// Interaction logic for FormulaProjectExtraInformationView.xaml
/// </summary>
public partial class FormulaProjectExtraInformationView : NorrorelUserControl
{
    public FormulaProjectExtraInformationView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
