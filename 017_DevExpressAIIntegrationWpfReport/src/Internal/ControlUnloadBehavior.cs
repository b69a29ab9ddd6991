/*
 * Runs a bound command once, when the attached element unloads or its window closes, whichever
 * happens first.
 */
using DevExpress.Mvvm.UI.Interactivity;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
namespace DevExpress.AIIntegration.Wpf.Reporting.Internal {
	public class ControlUnloadBehavior : Behavior<FrameworkElement> {
		public static readonly DependencyProperty UnloadCommandProperty = DependencyProperty.Register(
			nameof(UnloadCommand), typeof(ICommand), typeof(ControlUnloadBehavior), new PropertyMetadata(default(ICommand)));
		public ICommand UnloadCommand {
			get { return (ICommand)GetValue(UnloadCommandProperty); }
			set { SetValue(UnloadCommandProperty, value); }
		}
		protected override void OnAttached() {
			base.OnAttached();
			// Subscribing waits until Loaded priority, so the element is in a window by then and
			// Window.GetWindow can find the window whose Closed event is watched.
			AssociatedObject.Dispatcher.BeginInvoke(new Action(Subscribe), DispatcherPriority.Loaded);
		}
		protected override void OnDetaching() {
			Unsubscribe();
			base.OnDetaching();
		}
		void OnUnload(object sender, EventArgs e) {
			// Unsubscribing before executing stops the second of the two events from reaching this
			// handler, so the command runs only once.
			Unsubscribe();
			if(UnloadCommand?.CanExecute(null) == true)
				UnloadCommand.Execute(null);
		}
		void Subscribe() {
			AssociatedObject.Unloaded += OnUnload;
			var window = Window.GetWindow(AssociatedObject);
			if(window != null)
				window.Closed += OnUnload;
		}
		void Unsubscribe() {
			AssociatedObject.Unloaded -= OnUnload;
			var window = Window.GetWindow(AssociatedObject);
			if(window != null)
				window.Closed -= OnUnload;
		}
	}
}
