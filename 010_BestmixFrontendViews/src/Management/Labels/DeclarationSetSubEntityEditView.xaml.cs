using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Labels;

/// <summary>
/// Interaction logic for DeclarationSetSubEntityEditView.xaml
/// </summary>
public partial class DeclarationSetSubEntityEditView : NorrorelUserControl
{
    public DeclarationSetSubEntityEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
