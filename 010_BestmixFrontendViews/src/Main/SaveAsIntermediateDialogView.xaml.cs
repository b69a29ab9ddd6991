using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for SaveAsIntermediateDialogView.xaml
/// </summary>
public partial class SaveAsIntermediateDialogView : NorrorelUserControl
{
    public SaveAsIntermediateDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
