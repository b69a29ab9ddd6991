using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend;

/// <summary>
/// Interaction logic for RecipeMultiblendIntermediateView.xaml
/// </summary>
public partial class RecipeMultiblendIntermediateView : NorrorelUserControl
{
    public RecipeMultiblendIntermediateView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
