/*
 * Turns a TextBox into a label-like view whose text can be selected and copied but not edited:
 * read-only, caret hidden, borderless, transparent and skipped by Tab.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Editors.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
///     Вариант Label, позволяющей выделение и копирование текста
/// </summary>
public class NorrorelLabelWithCopySelect : TextBox
{
	public NorrorelLabelWithCopySelect()
	{
		IsReadOnly = true;
		IsReadOnlyCaretVisible = false;

		BorderBrush = null;
		FocusVisualStyle = null;
		Padding = new Thickness( 2 );

		Background = BrushHelper.ToSolidColorBrush( Colors.Transparent );
		Foreground = BrushHelper.ToSolidColorBrush( SystemColors.ControlTextColor );
		BorderThickness = new Thickness( 0 );
		IsTabStop = false;
		
		// This later assignment wins, so the effective padding is 3,3,0,0, not the uniform 2 set
		// above.
		Padding = new Thickness(3, 3, 0, 0);
	}
}
