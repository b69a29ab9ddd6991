using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.Generic;

/// <summary>
/// Interaction logic for SaveSpreadsheetDefinitionView.xaml
/// </summary>
public partial class SaveSpreadsheetDefinitionView : NorrorelUserControl
{
    public SaveSpreadsheetDefinitionView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
