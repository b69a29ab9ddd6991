using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend;

/// <summary>
/// Interaction logic for RecipeMultiblendExtraInformationView.xaml
/// </summary>
public partial class RecipeMultiblendExtraInformationView : NorrorelUserControl
{
    public RecipeMultiblendExtraInformationView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
