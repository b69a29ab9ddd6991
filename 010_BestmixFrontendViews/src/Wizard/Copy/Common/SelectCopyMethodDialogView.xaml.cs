using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.Copy.Common;

/// <summary>
/// Interaction logic for SelectCopyMethodDialogView.xaml
/// </summary>
public partial class SelectCopyMethodDialogView : NorrorelUserControl
{
    public SelectCopyMethodDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
