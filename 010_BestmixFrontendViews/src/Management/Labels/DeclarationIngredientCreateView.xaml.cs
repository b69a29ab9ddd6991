using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Labels;

/// <summary>
/// Interaction logic for DeclarationIngredientCreateView.xaml
/// </summary>
public partial class DeclarationIngredientCreateView : NorrorelUserControl
{
    public DeclarationIngredientCreateView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
