using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.DomainObjectViewModels;

/// <summary>
/// Interaction logic for SpreadsheetDefinitionEditView.xaml
/// </summary>
public partial class SpreadsheetDefinitionEditView : NorrorelUserControl
{
    public SpreadsheetDefinitionEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
