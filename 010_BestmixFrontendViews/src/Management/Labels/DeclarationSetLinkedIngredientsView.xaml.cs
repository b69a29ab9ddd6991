using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Labels;

/// <summary>
/// Interaction logic for DeclarationSetLinkedIngredientsView.xaml
/// </summary>
public partial class DeclarationSetLinkedIngredientsView : NorrorelUserControl
{
    public DeclarationSetLinkedIngredientsView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
