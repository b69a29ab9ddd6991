using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for AlternativeSetEditView.xaml
/// </summary>
public partial class AlternativeSetEditView : NorrorelUserControl
{
    public AlternativeSetEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
