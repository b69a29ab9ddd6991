using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for ListOfIngredientsPreviewView.xaml
/// </summary>
public partial class ListOfIngredientsPreviewView : NorrorelUserControl
{
    public ListOfIngredientsPreviewView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
