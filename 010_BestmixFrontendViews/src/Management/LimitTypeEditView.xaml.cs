using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for LimitTypeEditView.xaml
/// </summary>
public partial class LimitTypeEditView : NorrorelUserControl
{
    public LimitTypeEditView()
    {
        // Loads the XAML markup; this constructor sets no DataContext and holds no logic.
        InitializeComponent();
    }
}
