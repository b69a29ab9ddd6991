using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for AnimalTypeSwingView.xaml
/// </summary>
public partial class AnimalTypeSwingView : NorrorelUserControl
{
    public AnimalTypeSwingView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
