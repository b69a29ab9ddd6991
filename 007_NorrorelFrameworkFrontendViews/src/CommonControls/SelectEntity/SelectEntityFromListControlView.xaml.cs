/*
 * Partial code-behind class deriving from NorrorelUserControl, declaring only a parameterless
 * constructor.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Norrorel.Framework.Frontend.Views.CommonControls.SelectEntity;

/// <summary>
/// Interaction logic for SelectEntityFromListControlView.xaml
/// </summary>
public partial class SelectEntityFromListControlView : NorrorelUserControl
{
    /// <summary>
    /// Only the implicit base-class constructor runs here, because the body sets nothing.
    /// </summary>
    public SelectEntityFromListControlView()
    {
    }
}
