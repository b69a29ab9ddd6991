/*
 * Declares a view based on NorrorelUserControl whose empty constructor adds no logic of its own.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend;

public partial class RecipeMultiblendSaveDialogView : NorrorelUserControl
{
	public RecipeMultiblendSaveDialogView()
	{
	}
}
