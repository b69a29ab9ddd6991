using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Labels;

/// <summary>
/// Interaction logic for LabelEditView.xaml
/// </summary>
public partial class LabelEditView : NorrorelUserControl
{
    public LabelEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
