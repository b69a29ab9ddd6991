using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for SaveAsIngredientIntermediateDialogView.xaml
/// </summary>
public partial class SaveAsIngredientIntermediateDialogView : NorrorelUserControl
{
    public SaveAsIngredientIntermediateDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
