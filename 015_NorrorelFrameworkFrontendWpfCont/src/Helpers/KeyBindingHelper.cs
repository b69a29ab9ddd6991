/*
 * Copies the KeyBindings declared on a FrameworkElement into its parent Window's InputBindings
 * while the element is visible. RegisterForAllFrameworkElements installs a class-wide Loaded
 * handler, which creates one helper per loaded element that has key bindings. The helper attaches
 * the bindings when the element is visible and detaches them on each visibility change,
 * re-attaching if still visible. On Unloaded it detaches them and unhooks its own handlers.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers
{
	public class KeyBindingHelper
	{
		private readonly FrameworkElement _elementWithKeyBindings;
		private Window _parentWindow;
		private KeyBinding[] _attachedKeyBindings;

		private KeyBindingHelper(FrameworkElement elementWithKeyBindings)
		{
			_elementWithKeyBindings = elementWithKeyBindings;
		}

		public static void RegisterForAllFrameworkElements()
		{
			EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.LoadedEvent, new RoutedEventHandler(FrameworkElementLoaded));
		}

		private static void FrameworkElementLoaded(object sender, RoutedEventArgs e)
		{
			var fe = (FrameworkElement)sender;
			// Elements without a KeyBinding get no helper. Each Loaded event on a qualifying
			// element creates a new helper.
			if (fe.InputBindings.OfType<KeyBinding>().Any())
			{
				var helper = new KeyBindingHelper(fe);
				helper.Initialize();
			}
		}

		private void Initialize()
		{
			if (_elementWithKeyBindings.IsVisible)
			{
				AttachToWindow();
			}

			_elementWithKeyBindings.IsVisibleChanged += IsVisibleChanged;
			_elementWithKeyBindings.Unloaded += Unloaded;
		}

		private void IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Detaching first means toggling visibility never adds the same bindings to the window
			// twice.
			DetachFromWindow();
			if (_elementWithKeyBindings.IsVisible)
			{
				AttachToWindow();
			}
		}

		private void Unloaded(object sender, RoutedEventArgs e)
		{
			DetachFromWindow();
			_elementWithKeyBindings.IsVisibleChanged -= IsVisibleChanged;
			_elementWithKeyBindings.Unloaded -= Unloaded;
		}

		private void AttachToWindow()
		{
			// GetWindow returns null when the element is not inside a Window. Nothing is attached
			// then, and DetachFromWindow returns early.
			_parentWindow = Window.GetWindow(_elementWithKeyBindings);
			if (_parentWindow == null)
			{
				return;
			}

			// The array keeps the exact instances added, so detaching removes those even if the
			// element's own InputBindings change later.
			_attachedKeyBindings = _elementWithKeyBindings.InputBindings.OfType<KeyBinding>().ToArray();
			_parentWindow.InputBindings.AddRange(_attachedKeyBindings);
		}

		private void DetachFromWindow()
		{
			if (_parentWindow == null)
			{
				return;
			}

			foreach (KeyBinding keyBinding in _attachedKeyBindings)
			{
				_parentWindow.InputBindings.Remove(keyBinding);
			}

			_parentWindow = null;
			_attachedKeyBindings = null;
		}
	}
}
