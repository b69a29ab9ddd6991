using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend;

/// <summary>
/// Interaction logic for RecipeMultiblendEditView.xaml
/// </summary>
public partial class RecipeMultiblendEditView : NorrorelUserControl
{
    public RecipeMultiblendEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
