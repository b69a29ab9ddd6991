/*
 * Declares a window deriving from NorrorelWindow whose empty constructor adds nothing beyond the
 * base window's behaviour.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wrappers;

public partial class ClassicShowOnceDialogWrapperView : NorrorelWindow
{
	public ClassicShowOnceDialogWrapperView()
	{
	}
}
