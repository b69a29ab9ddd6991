/*
 * Only loads the view's XAML-defined content through InitializeComponent and adds no code-behind
 * logic.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Norrorel.Framework.Frontend.Views.CommonControls;

public partial class TabbedFlyoutView : NorrorelUserControl
{
    public TabbedFlyoutView()
    {
        InitializeComponent();
    }
}
