using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Labels;

/// <summary>
/// Interaction logic for DeclarationSetEditLinkedIngredientsView.xaml
/// </summary>
public partial class DeclarationSetEditLinkedIngredientsView : NorrorelUserControl
{
    public DeclarationSetEditLinkedIngredientsView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
