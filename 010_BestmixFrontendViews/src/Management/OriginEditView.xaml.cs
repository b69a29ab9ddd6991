using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for OriginEditView.xaml
/// </summary>
public partial class OriginEditView : NorrorelUserControl
{
    public OriginEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
