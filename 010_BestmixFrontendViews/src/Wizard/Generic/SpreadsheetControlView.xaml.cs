using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.Generic;

/// <summary>
/// Interaction logic for SpreadsheetControlView.xaml
/// </summary>
public partial class SpreadsheetControlView : NorrorelUserControl
{
    public SpreadsheetControlView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
