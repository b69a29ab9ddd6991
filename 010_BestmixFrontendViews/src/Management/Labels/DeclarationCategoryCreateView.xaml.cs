using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Labels;

/// <summary>
/// Interaction logic for DeclarationCategoryCreateView.xaml
/// </summary>
public partial class DeclarationCategoryCreateView : NorrorelUserControl
{
    public DeclarationCategoryCreateView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
