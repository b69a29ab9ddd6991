using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for RecipeLabelPreviewView.xaml
/// </summary>
public partial class RecipeLabelPreviewView : NorrorelUserControl
{
    public RecipeLabelPreviewView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
