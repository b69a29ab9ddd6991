/*
 * Partial WPF user control whose constructor does no setup beyond the base class.
 */
using System.Windows;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Common;

public partial class AllergenSelectionTableSelectionValueView : NorrorelUserControl
{
    public AllergenSelectionTableSelectionValueView()
    {
    }
}
