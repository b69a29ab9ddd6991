/*
 * Declares a user control with no behavior of its own beyond constructing the XAML-defined
 * content.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.ProductCommunications;

/// <summary>
/// Interaction logic for ProcessProductCommunicationDialogView.xaml
/// </summary>
public partial class ProcessProductCommunicationDialogView : NorrorelUserControl
{
    public ProcessProductCommunicationDialogView()
    {
        // Runs the markup load.
        InitializeComponent();
    }
}
