using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.ImportExport;

/// <summary>
/// Interaction logic for SelectImportExportView.xaml
/// </summary>
public partial class SelectImportExportView : NorrorelUserControl
{
    public SelectImportExportView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
