using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for MeasuresView.xaml
/// </summary>
public partial class MeasuresView : NorrorelUserControl
{
    public MeasuresView()
    {
        // Builds the XAML tree, including its grid; named elements exist only after this call.
        InitializeComponent();
    }
}
