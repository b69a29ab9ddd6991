using System.Windows.Controls;

namespace Norrorel.Framework.Frontend.Views.CommonControls;

public partial class ReasonForChangeView : UserControl
{
    /// <summary>
    /// Derives from plain UserControl rather than NorrorelUserControl, unlike the other views here.
    /// </summary>
    public ReasonForChangeView()
    {
    }
}
