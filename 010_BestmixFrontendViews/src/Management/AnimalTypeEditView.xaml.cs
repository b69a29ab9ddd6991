using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for AnimalTypeEditView.xaml
/// </summary>
public partial class AnimalTypeEditView : NorrorelUserControl
{
    public AnimalTypeEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
