using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Norrorel.Framework.Frontend.Views.Base
{
    // --- Base ---
    public partial class OverviewView : NorrorelUserControl { public OverviewView() { InitializeComponent(); } }
}
