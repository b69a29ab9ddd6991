using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Common;

/// <summary>
/// Interaction logic for InputResultParametersView.xaml
/// </summary>
public partial class InputResultParametersView : NorrorelUserControl
{
    public InputResultParametersView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
