using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;

namespace Bestmix.Frontend.Views;

public static class BestmixWpfHelper
{
	/// <summary>
	/// Class handlers are registered once, the first time any static member of this type is
	/// touched.
	/// </summary>
	static BestmixWpfHelper()
	{
		//taken from DevExpress.Xpf.Core.PopupMenu
		EventManager.RegisterClassHandler(typeof(PopupBorderControl), UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(OnPopupBorderControlPreviewMouseDown));

		EventManager.RegisterClassHandler(typeof(NorrorelGridControlBase), UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnGridControlPreviewKeyDown));

		//split button does not work, when bleding forms together eg RecipeEditView and RecipeAOfView
		EventManager.RegisterClassHandler(typeof(BarSplitButtonItem), UIElement.PreviewGotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(BarSplitButtonItemPreviewGotKeyboardFocus));
	}

	/// <summary>
	/// This is empty on purpose: calling it makes the static constructor run, which registers the
	/// class handlers.
	/// </summary>
	public static void ApplyOverrides()
	{
	}

	/// <summary>
	/// Before a split button takes keyboard focus, pending binding updates of the currently focused
	/// element are pushed.
	/// </summary>
	private static void BarSplitButtonItemPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
	{
		if (Keyboard.FocusedElement is FrameworkElement element)
		{
			FocusResetter.ForceBindingUpdates(element);
		}
	}

	/// <summary>
	/// Selected keys are forwarded from the grid to the surrounding screen, and the original event
	/// is marked handled so the grid ignores it.
	/// </summary>
	private static void OnGridControlPreviewKeyDown(object sender, KeyEventArgs e)
	{
		void BubbleUpKeyDownEvent(KeyEventArgs ev, object source)
		{
			// The clone is a bubbling KeyDown rather than a preview, so ancestor KeyDown handlers
			// receive it as normal input.
			var clone = new KeyEventArgs(ev.KeyboardDevice, ev.InputSource, ev.Timestamp, ev.Key)
			{
				RoutedEvent = UIElement.KeyDownEvent, Source = source,
			};
			var ie = clone;

			// Re-inject the event as if it just occurred naturally without my interference
			InputManager.Current.ProcessInput(ie);

			// Kill the current event so the Grid doesn't process it
			ev.Handled = true;
		}

		// The cast holds because the handler is registered only for NorrorelGridControlBase.
		var gridControl = (NorrorelGridControlBase)sender;
		switch (e.Key)
		{
			// Open record - Enter
			case Key.Enter when Keyboard.Modifiers == ModifierKeys.None:
				{
					// if editor row is open
					if (gridControl.View.IsEditing)
						return;

					// if not data row
					if (!gridControl.IsDataRowHandle(gridControl.View.FocusedRowHandle))
						return;

					// if any context menus are opened
					if (gridControl.View.ContextMenu?.IsOpen == true)
						return;
					// Enter stays with the grid while a cell is being edited, the focused row is
					// not a data row, or any menu is open.
					if(gridControl.View is TableView tableView)
					{
						if (tableView.GridMenu?.IsOpen == true)
							return;
					}
					if(gridControl.View is TreeListView treeListView)
					{
						if (treeListView.DataControlMenu?.IsOpen == true)
							return;
					}
					BubbleUpKeyDownEvent(e, gridControl);
					return;
				}
			// Refresh data - F5
			case Key.F5 when Keyboard.Modifiers == ModifierKeys.None:
			// Edit Grid - F2
			case Key.F2 when Keyboard.Modifiers is ModifierKeys.None or ModifierKeys.Shift:
			// Insert
			case Key.Insert when Keyboard.Modifiers is ModifierKeys.None or ModifierKeys.Shift:
				{
					// The event starts routing at the visual parent, so the grid itself never
					// handles these keys.
					var parent = VisualTreeHelper.GetParent(gridControl);
					BubbleUpKeyDownEvent(e, parent);
					break;
				}
			// Delete - Del
			case Key.Delete when Keyboard.Modifiers == ModifierKeys.None:
				{
					// If user is inside a read-only native input (TextBox) of a grid cell and pressed Delete
					if (e.OriginalSource is TextBox { IsReadOnly: true })
					{
						// Delete is forwarded only from a read-only text box, so editable cells
						// keep their normal Delete behaviour.
						BubbleUpKeyDownEvent(e, gridControl.View);
					}

					break;
				}
		}
	}

	/// <summary>
	/// A click where the hit test finds no visible content is raised again as a MouseDown; the
	/// original event is not marked handled.
	/// </summary>
	private static void OnPopupBorderControlPreviewMouseDown(object sender, MouseButtonEventArgs e)
	{
		if (sender is not PopupBorderControl popup)
			return;

		// 1. Check for "Real" content clicks
		if (VisualTreeHelper.HitTest(popup, Mouse.GetPosition(popup)) != null)
			return;

		// 2. Clone the ORIGINAL event.
		// We use the signature: (MouseDevice, Timestamp, Button)
		var clone = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton)
		{
			RoutedEvent = UIElement.MouseDownEvent,
		};
		var ie = clone;

		// 3. Re-inject the event as if it just occurred naturally
		InputManager.Current.ProcessInput(ie);
	}
}
