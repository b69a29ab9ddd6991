using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for SelectFromListDialogWithConfirmationView.xaml
/// </summary>
public partial class SelectFromListDialogWithConfirmationView : NorrorelUserControl
{
    public SelectFromListDialogWithConfirmationView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
