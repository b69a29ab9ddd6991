using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.EntityProcessing;

/// <summary>
/// Interaction logic for ProcessingWrapperDialogView.xaml
/// </summary>
public partial class ProcessingWrapperDialogView : NorrorelUserControl
{
    public ProcessingWrapperDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
