using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Labels;

/// <summary>
/// Interaction logic for DeclarationMethodCreateView.xaml
/// </summary>
public partial class DeclarationMethodCreateView : NorrorelUserControl
{
    public DeclarationMethodCreateView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
