/*
 * A password editor whose template puts a PasswordBox and a Label showing the plain Text in the
 * same grid cell, with an eye button beside them. Pressing the eye button shows the Label and
 * hides the dots, and releasing it switches back. RevealPassWord is coerced to false unless a
 * one-shot flag, raised just before the control's own SetValue, lets the value through. Read-only
 * mode removes the tab stop and applies a read-only background, and a non-blank FailureReason
 * gives the border an error color.
 */
using Norrorel.Framework.Frontend.WpfControls.Behaviors;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using System.Runtime.CompilerServices;
using System.Windows;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
	public class NorrorelPasswordBox : PasswordBoxEdit, IHasBackgroundColors
	{
		/// <summary>
		/// No public setter. The coercion below turns any value not set by the reveal handlers into
		/// false.
		/// </summary>
		public static readonly DependencyProperty RevealPassWordProperty = DependencyProperty.Register(
			"RevealPassWord", typeof(bool), typeof(NorrorelPasswordBox),
			new PropertyMetadata(default(bool), null, CoerceRevealPasswordCallback));

		/// <summary>
		/// Default true. It is bound to the PasswordBox visibility, so the dots show unless the
		/// password is revealed.
		/// </summary>
		public static readonly DependencyProperty RevealDotsProperty = DependencyProperty.Register("RevealDots",
			typeof(bool), typeof(NorrorelPasswordBox), new PropertyMetadata(true));

		/// <summary>
		/// Raised by ProtectedSetRevealPassword and cleared by the next coercion, so it allows
		/// exactly one value through.
		/// </summary>
		private bool _revealPasswordAuthorized;

		public NorrorelPasswordBox()
		{
			PasswordChar = '•';
			SetEditTemplate();
		}

		private void SetEditTemplate()
		{
			ControlTemplate controlTemplate = new ControlTemplate(typeof(EditorControl));

			//Note that custom namings have the prefix "AD_"

			//Grid
			FrameworkElementFactory grid = new FrameworkElementFactory(typeof(NorrorelGrid));
			// Column 0 takes the remaining width for the editor and the overlay label; column 1
			// sizes to the eye button.
			grid.SetValue(NorrorelGrid.ColumnsProperty, "*,auto");

			#region Passwordbox

			//The built in passwordbox
			FrameworkElementFactory passwordBox = new FrameworkElementFactory(typeof(PasswordBox));
			passwordBox.SetValue(Control.BorderThicknessProperty, new Thickness(1, 0, 0, 0));
			passwordBox.Name = "PART_Editor";
			passwordBox.SetValue(Grid.ColumnProperty, 0);

			//and set its visibility depending on RevealDots
			passwordBox.SetBinding(VisibilityProperty, new Binding("RevealDots")
			{
				Source = this,
				Converter = new BooleanToVisibilityConverter()
			});
			passwordBox.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
			grid.AppendChild(passwordBox);

			#endregion

			#region Label

			//A separate label placed at top of the passwordbox to display the password itself
			FrameworkElementFactory label = new FrameworkElementFactory(typeof(Label));
			label.Name = "AD_PART_Hidden";
			// Shows this control's Text in plain form in the same column as the PasswordBox,
			// visible only while RevealPassWord is true.
			label.SetBinding(ContentControl.ContentProperty, new Binding("Text") {Source = this});
			label.SetValue(Grid.ColumnProperty, 0);

			//(just below the passwordbox but above the Reveal button)

			//and set its visibility depending on RevealPassword
			label.SetBinding(VisibilityProperty, new Binding("RevealPassWord")
			{
				Source = this,
				Converter = new BooleanToVisibilityConverter()
			});

			//Some layout settings
			label.SetValue(BackgroundProperty, Brushes.White);
			label.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
			// The negative top margin lines the label text up over the PasswordBox.
			label.SetValue(MarginProperty, new Thickness(3, -2, 0, 0));

			grid.AppendChild(label);

			#endregion

			#region Button

			//A layout button (using an image inside it) normally placed at the end of the passwordbox used to override mouse click event in case the user is pressing it
			FrameworkElementFactory unmaskButton = new FrameworkElementFactory(typeof(Button));
			unmaskButton.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
			unmaskButton.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

			//Some layout related properties
			unmaskButton.SetValue(Control.BorderThicknessProperty, new Thickness(0));
			unmaskButton.SetValue(Control.BorderBrushProperty, Brushes.White);
			unmaskButton.SetValue(Control.BackgroundProperty, Brushes.White);
			// ThemeName None keeps DevExpress theming from restyling the button.
			unmaskButton.SetValue(ThemeManager.ThemeNameProperty, "None");
			// Not a tab stop, so keyboard focus skips the eye button.
			unmaskButton.SetValue(Control.IsTabStopProperty, false);
			unmaskButton.SetValue(MarginProperty, new Thickness(-1, 1, 1, 1));
			// FindResource throws if the key can't be found, so RevealPasswordStyle must be
			// resolvable when the constructor runs.
			unmaskButton.SetValue(StyleProperty, FindResource("RevealPasswordStyle"));


			//Here starts some hack
			//We need to add mouse down and mouse up events to the new button
			unmaskButton.AddHandler(PreviewMouseLeftButtonDownEvent,
				new MouseButtonEventHandler(PassWordVisibilityPressed));
			unmaskButton.AddHandler(PreviewMouseLeftButtonUpEvent,
				new MouseButtonEventHandler(PassWordVisibilityReleased));

			//The "Eye" image
			FrameworkElementFactory enableUnmaskImage = new FrameworkElementFactory(typeof(NorrorelImageControl));
			enableUnmaskImage.SetValue(NorrorelImageControl.ImageProperty, NorrorelImage.View);
			enableUnmaskImage.SetValue(NorrorelImageControl.ImageSizeProperty, NorrorelImageSize.Small);
			unmaskButton.SetValue(Grid.ColumnProperty, 1);
			unmaskButton.AppendChild(enableUnmaskImage);

			grid.AppendChild(unmaskButton);

			#endregion

			controlTemplate.VisualTree = grid;
			// A template is sealed before use, so no later changes to it are possible.
			controlTemplate.Seal();

			EditTemplate = controlTemplate;
		}

		private static object CoerceRevealPasswordCallback(DependencyObject d, object basevalue)
		{
			// Each coercion consumes the flag. Example: ProtectedSetRevealPassword(true) raises
			// the flag and its SetValue coerces to true. A later SetValue(true) from elsewhere
			// finds the flag false and coerces to false.
			if(!((NorrorelPasswordBox)d).CallerForRevealPasswordAuthorized())
				return false;

			return basevalue;
		}

		public bool RevealPassWord => (bool)GetValue(RevealPassWordProperty);
		public bool RevealDots => (bool)GetValue(RevealDotsProperty);

		private bool CallerForRevealPasswordAuthorized()
		{
			bool value = _revealPasswordAuthorized;
			_revealPasswordAuthorized = false;
			return value;
		}

		/// <summary>
		/// Only the two handler names are accepted, and both handlers pass their name explicitly.
		/// RevealDots is always set to the opposite of the reveal value.
		/// </summary>
		private void ProtectedSetRevealPassword(bool value, [CallerMemberName] string callerName = "")
		{
			if(callerName == "PassWordVisibilityPressed" || callerName == "PassWordVisibilityReleased")
			{
				_revealPasswordAuthorized = true;
				SetValue(RevealPassWordProperty, value);
				SetValue(RevealDotsProperty, !value);
			}
		}

		private void PassWordVisibilityPressed(object sender, MouseButtonEventArgs args)
		{
			// Reveals only when the button is reported as pressed.
			ProtectedSetRevealPassword(args.ButtonState == MouseButtonState.Pressed, "PassWordVisibilityPressed");
		}

		private void PassWordVisibilityReleased(object sender, MouseButtonEventArgs args)
		{
			// Releasing always switches back to dots.
			ProtectedSetRevealPassword(false, "PassWordVisibilityReleased");
		}

		protected override void OnIsReadOnlyChanged()
		{
			base.OnIsReadOnlyChanged();

			IsTabStop = !IsReadOnly;
			// The read-only background comes from BackgroundColorReadOnly; otherwise Background is
			// set to null.
			Background = IsReadOnly ? BackgroundColorReadOnly.ToSolidColorBrush() : null;
		}

		public static readonly DependencyProperty BackgroundColorReadOnlyProperty = DependencyProperty.Register(
			"BackgroundColorReadOnly", typeof(NorrorelColor), typeof(NorrorelPasswordBox),
			new PropertyMetadata(NorrorelColor.None));

		public NorrorelColor BackgroundColorReadOnly
		{
			get => (NorrorelColor)GetValue(BackgroundColorReadOnlyProperty);
			set => SetValue(BackgroundColorReadOnlyProperty, value);
		}

		public static readonly DependencyProperty IsRequiredProperty =
			DependencyProperty.Register("IsRequired", typeof(bool), typeof(NorrorelPasswordBox),
				new PropertyMetadata(false));

		public bool IsRequired
		{
			get => (bool)GetValue(IsRequiredProperty);
			set => SetValue(IsRequiredProperty, value);
		}

		public static readonly DependencyProperty FailureReasonProperty = DependencyProperty.Register(
			"FailureReason", typeof(string), typeof(NorrorelPasswordBox),
			new PropertyMetadata(default, FailureReasonChanged));

		public string FailureReason
		{
			get => (string)GetValue(FailureReasonProperty);
			set => SetValue(FailureReasonProperty, value);
		}

		private static void FailureReasonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The border is recalculated only when FailureReason changes. IsReadOnly is checked at
			// that moment, so a non-blank reason on an editable box shows the error color and
			// anything else clears the brush.
			if(d is not NorrorelPasswordBox control) return;

			control.BorderBrush = string.IsNullOrWhiteSpace(control.FailureReason) || control.IsReadOnly
				? null
				: NorrorelColor.Error.ToSolidColorBrush();
		}
	}
}
