using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.Query;

/// <summary>
/// Interaction logic for FindUsedInRecipeResultSideBySideView.xaml
/// </summary>
public partial class FindUsedInRecipeResultSideBySideView : NorrorelUserControl
{
    public FindUsedInRecipeResultSideBySideView()
    {
        // Builds the XAML tree, including its grid; named elements exist only after this call.
        InitializeComponent();
    }
}
