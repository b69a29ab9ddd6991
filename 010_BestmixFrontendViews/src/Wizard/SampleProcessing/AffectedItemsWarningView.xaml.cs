using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.SampleProcessing;

/// <summary>
/// Interaction logic for AffectedItemsWarningView.xaml
/// </summary>
public partial class AffectedItemsWarningView : NorrorelUserControl
{
    public AffectedItemsWarningView()
    {
        // Builds the XAML tree, including its grid; named elements exist only after this call.
        InitializeComponent();
    }
}
