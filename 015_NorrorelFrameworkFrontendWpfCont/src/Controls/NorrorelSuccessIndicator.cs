/*
 * Shows an OK or Cancel icon beside a red failure-reason label, stacked horizontally at a fixed
 * height. Each of the three dependency properties calls Refresh when it changes, so the whole
 * display is rebuilt from the current FailureReason and OnlyIndicateFailure. A null or NullToken
 * failure reason counts as success.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Mvvm.Native;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
	public class NorrorelSuccessIndicator : StackPanel
	{
		/// <summary>
		/// The value itself is never read; changing it (for example through a binding) only forces
		/// Refresh to re-evaluate the display.
		/// </summary>
		public static readonly DependencyProperty TriggerValueProperty =
			DependencyProperty.Register(nameof(TriggerValue), typeof(object),
				typeof(NorrorelSuccessIndicator), new PropertyMetadata(null, OnTriggerValueChanged));


		public static readonly DependencyProperty FailureReasonProperty =
			DependencyProperty.Register(nameof(FailureReason), typeof(NorrorelTranslateToken), typeof(NorrorelSuccessIndicator), new PropertyMetadata(null, OnFailureReasonChanged));
		public static readonly DependencyProperty OnlyIndicateFailureProperty =
			DependencyProperty.Register(nameof(OnlyIndicateFailure), typeof(bool), typeof(NorrorelSuccessIndicator), new PropertyMetadata(false, OnOnlyIndicateFailureChanged));

		private readonly NorrorelImage _succesImage;
		private readonly NorrorelImage _failureImage;

		private readonly NorrorelImageControl _imageControl;
		private readonly NorrorelLabel _failureReasonLabel;


		public NorrorelSuccessIndicator()
		{
			_succesImage = NorrorelImage.Ok;
			_failureImage = NorrorelImage.Cancel;
			_imageControl = new NorrorelImageControl();
			_failureReasonLabel = new NorrorelLabel();

			_imageControl.ImageSize = NorrorelImageSize.VerySmall;
			// Refresh is not called here, so the icon stays empty until one of the properties
			// changes.
			_imageControl.Image = NorrorelImage.None;
			_failureReasonLabel.Foreground = NorrorelColor.Error.ToSolidColorBrush();
			_failureReasonLabel.Margin = new Thickness(5, 4, 0, 0);

			this.Orientation = Orientation.Horizontal;
			this.Children.Add(_imageControl);
			this.Children.Add(_failureReasonLabel);
			// Fixed height keeps the row from changing size when the label collapses or appears.
			this.Height = 22;
			
		}

		public object TriggerValue
		{
			get { return GetValue(TriggerValueProperty); }
			set { SetValue(TriggerValueProperty, value); }
		}

		private static void OnTriggerValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			NorrorelSuccessIndicator norrorelSuccessIndicator = ((NorrorelSuccessIndicator)d);
			norrorelSuccessIndicator.Refresh();
		}

		public NorrorelTranslateToken FailureReason
		{
			get { return ((NorrorelTranslateToken)GetValue(FailureReasonProperty)); }
			set { SetValue(FailureReasonProperty, value); }
		}

		private static void OnFailureReasonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			NorrorelSuccessIndicator norrorelSuccessIndicator = ((NorrorelSuccessIndicator)d);
			norrorelSuccessIndicator.Refresh();
		}

		public bool OnlyIndicateFailure
		{
			get { return (bool)GetValue(OnlyIndicateFailureProperty); }
			set { SetValue(OnlyIndicateFailureProperty, (bool)value); }
		}

		private static void OnOnlyIndicateFailureChanged(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			NorrorelSuccessIndicator norrorelSuccessIndicator = ((NorrorelSuccessIndicator)d);
			norrorelSuccessIndicator.Refresh();
		}

		private void Refresh()
		{
			// Null and NullToken are both treated as "no failure", i.e. success.
			if (this.FailureReason == null || this.FailureReason == NorrorelTranslateToken.NullToken)
			{
				// With OnlyIndicateFailure true, success shows no icon at all; the None image is
				// collapsed further down.
				_imageControl.Image = OnlyIndicateFailure ? NorrorelImage.None : _succesImage;
				_imageControl.ToolTip = null;
				_failureReasonLabel.TranslateToken = NorrorelTranslateToken.NullToken;
			}
			else 
			{
				_imageControl.Image = _failureImage;
				// The tooltip repeats the translated failure text on the icon.
				_imageControl.ToolTip = this.FailureReason.TokenTranslatedValue;
				_failureReasonLabel.TranslateToken = this.FailureReason;
			}

			// Visibility follows the chosen image rather than the branch taken, so the
			// success-with-OnlyIndicateFailure case collapses the icon too.
			_imageControl.Visibility = _imageControl.Image == NorrorelImage.None
				? Visibility.Collapsed : Visibility.Visible;

			// Compares by Name rather than by reference; in the success branch the label was just
			// set to NullToken, so it collapses.
			_failureReasonLabel.Visibility = _failureReasonLabel.TranslateToken.Name == NorrorelTranslateToken.NullToken.Name ? Visibility.Collapsed : Visibility.Visible;

		}
	}
}
