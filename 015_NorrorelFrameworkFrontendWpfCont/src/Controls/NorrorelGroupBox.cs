/*
 * Shows a DevExpress layout group as a group box whose header is a grid with a bold translated
 * title and a right-aligned customization area, and whose header background follows the collapse
 * state. The constructor wires settings registration to Loaded and Unloaded, hooks IsCollapsed
 * changes to recompute HeaderColor, and installs a GroupBox style that binds the title background
 * back to HeaderColor through an ancestor lookup. Property setters skip equal values and raise
 * PropertyChanged. Clicking the group's own element toggles the collapse, and collapsing the last
 * collapsible sibling resets the height of the one before it. Settings travel as JSON through
 * NorrorelGroupBoxSettings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json;
using PropertyChanged;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.LayoutControl;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
	public class NorrorelGroupBox : NorrorelLayoutGroup, ISupportsUserSettings, INotifyPropertyChanged
	{
		public NorrorelGroupBox()
		{
			// The GroupBox view makes the base group render through a DevExpress GroupBox, which
			// is the type the GroupBoxStyle below targets.
			View = LayoutGroupView.GroupBox;
			// Registration also happens when UserSettings is assigned (see its property callback),
			// so Register can be reached both on assignment and on Loaded; with no settings object
			// both handlers do nothing.
			Loaded += (s, e) => UserSettings?.Register(this);
			Unloaded += (s, e) => UserSettings?.Unregister(this, true);
			MaxHeight = 2160;
			// WPF throws when metadata is overridden twice for the same type, so only the first
			// constructed instance performs the override and later ones skip it.
			if (!DevExpress.Xpf.Core.DependencyPropertyHelper2.IsMetadataOverriden(IsCollapsedProperty, typeof(NorrorelGroupBox)))
			{
				// Because the callback fires only on changes, the initial colour must still be set
				// explicitly at the end of the constructor.
				IsCollapsedProperty.OverrideMetadata(typeof(NorrorelGroupBox), new FrameworkPropertyMetadata((o, args) => (o as NorrorelGroupBox)?.SetHeaderColor()));
			}
			// GroupBox Style zuweisen:
			Style groupBoxStyle = new Style { TargetType = typeof(DevExpress.Xpf.LayoutControl.GroupBox) };
			// The binding searches upward for the first NorrorelGroupBox ancestor of the styled
			// GroupBox, so TitleBackground follows HeaderColor; HeaderColor is a plain CLR
			// property, so this binding refreshes only through its PropertyChanged event.
			groupBoxStyle.Setters.Add(new Setter
			{
				Property = DevExpress.Xpf.LayoutControl.GroupBox.TitleBackgroundProperty,
				Value = new Binding("HeaderColor") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(NorrorelGroupBox), 1) }
			});
			groupBoxStyle.Setters.Add(new Setter { Property = System.Windows.Controls.Control.ForegroundProperty, Value = System.Windows.Media.Colors.Gray.ToSolidColorBrush() });
			GroupBoxStyle = groupBoxStyle;
			// The header is built before the colour is set; SetHeaderColor then gives HeaderColor
			// its first value while IsCollapsed still holds its initial value.
			CreateHeaderLayout();
			SetHeaderColor();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Label and border share the single star column, so the border sits on top of the row at
		/// its right edge while the label stays at the left; every binding uses Source = this so it
		/// follows this control regardless of the header's own DataContext.
		/// </summary>
		protected void CreateHeaderLayout()
		{
			Grid grid = new Grid();
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			grid.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
			// HeaderMargin and HeaderHeight are read from this control, so changing either
			// property reshapes the header grid at runtime.
			grid.SetBinding(MarginProperty, new Binding("HeaderMargin") { Source = this });
			grid.SetBinding(HeightProperty, new Binding("HeaderHeight") { Source = this });
			NorrorelLabel label = new NorrorelLabel();
			label.SetValue(TextBlock.FontSizeProperty, 16.0);
			label.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            label.SetValue(HeightProperty, Constants.DEFAULTBUTTONSIZE_ENTITYDETAILMINIBAR);
			// The title text comes only from TranslateToken; the label has no other text source
			// here.
			label.SetBinding(NorrorelLabel.TranslateTokenProperty, new Binding("TranslateToken") { Source = this });
			label.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
			label.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
			label.SetValue(Grid.ColumnProperty, 0);
			grid.Children.Add(label);
			Border backgroundBorder = new Border();
			backgroundBorder.HorizontalAlignment = HorizontalAlignment.Right;
			backgroundBorder.VerticalAlignment = VerticalAlignment.Center;
			// This brush is fixed to the expanded header colour at full opacity and is not tied to
			// HeaderColor, so it keeps the same colour when the group collapses.
			backgroundBorder.SetValue(Border.BackgroundProperty, NorrorelEnums.NorrorelColor.GroupBox_Header.ToSolidColorBrush(1.0));
			backgroundBorder.SetValue(Grid.ColumnProperty, 0);
			ContentControl customizationArea = new ContentControl();
			customizationArea.SetValue(FocusableProperty, true);
			customizationArea.SetBinding(ContentControl.ContentProperty, new Binding("HeaderCustomizationArea") { Source = this });
			customizationArea.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
			customizationArea.SetValue(System.Windows.Controls.Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Right);

			customizationArea.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
			customizationArea.SetValue(System.Windows.Controls.Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);

			// Forwarding DataContext lets content placed in HeaderCustomizationArea bind against
			// the same data as the group itself.
			customizationArea.SetBinding(DataContextProperty, new Binding("DataContext") { Source = this });
			backgroundBorder.Child = customizationArea;
			grid.Children.Add(backgroundBorder);
			Header = grid;
		}

		#region "DependencyProperty HeaderHeight"
		/// <summary>
		/// The 32.0 default feeds the header grid's Height binding.
		/// </summary>
		public static readonly DependencyProperty HeaderHeightProperty = DependencyProperty.Register("HeaderHeight", typeof(double), typeof(NorrorelGroupBox), new PropertyMetadata(32.0));

		public double HeaderHeight
		{
			get { return (double)GetValue(HeaderHeightProperty); }
			set
			{
				// OnPropertyChanged runs only through this CLR setter; XAML and bindings write the
				// dependency property directly with SetValue and bypass it.
				if (HeaderHeight == value) return;
				SetValue(HeaderHeightProperty, value);
				OnPropertyChanged(nameof(HeaderHeight));
			}
		}
		#endregion "DependencyProperty HeaderHeight"

		#region "DependencyProperty HeaderMargin"
		public static readonly DependencyProperty HeaderMarginProperty = DependencyProperty.Register("HeaderMargin", typeof(Thickness), typeof(NorrorelGroupBox), new PropertyMetadata(new Thickness(0.0, 0.0, 0.0, 0.0)));

		public Thickness HeaderMargin
		{
			get { return (Thickness)GetValue(HeaderMarginProperty); }
			set
			{
				if (HeaderMargin == value) return;
				SetValue(HeaderMarginProperty, value);
				OnPropertyChanged(nameof(HeaderMargin));
			}
		}
		#endregion "DependencyProperty HeaderMargin"

		#region "DependencyProperty RemoveBlankSpace"
		public static readonly DependencyProperty RemoveBlankSpaceProperty = DependencyProperty.Register(
			"RemoveBlankSpace", typeof(bool), typeof(NorrorelGroupBox),
			new PropertyMetadata(false, SetBorders));

		public bool RemoveBlankSpace
		{
			get { return (bool)GetValue(RemoveBlankSpaceProperty); }
			set
			{
				if (RemoveBlankSpace == value) return;
				SetValue(RemoveBlankSpaceProperty, value);
				OnPropertyChanged(nameof(RemoveBlankSpace));
			}
		}

		/// <summary>
		/// Acts only when the flag becomes true; setting it back to false leaves the zeroed margin
		/// and padding in place.
		/// </summary>
		private static void SetBorders(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (NorrorelGroupBox)d;
			if (control.RemoveBlankSpace)
			{
				control.GroupBox.Margin = new Thickness(0);
				control.GroupBox.Padding = new Thickness(0);
			}
		}
		#endregion "DependencyProperty RemoveBlankSpace"

		#region "DependencyProperty HeaderCustomizationArea"
		/// <summary>
		/// Any object placed here becomes the content of the right-aligned ContentControl in the
		/// header.
		/// </summary>
		public static readonly DependencyProperty HeaderCustomizationAreaProperty = DependencyProperty.Register("HeaderCustomizationArea", typeof(object), typeof(NorrorelGroupBox), new PropertyMetadata(null));

		public object HeaderCustomizationArea
		{
			get => GetValue(HeaderCustomizationAreaProperty);
			set
			{
				if (Equals(HeaderCustomizationArea, value))
					return;
				SetValue(HeaderCustomizationAreaProperty, value);
				OnPropertyChanged(nameof(HeaderCustomizationArea));
			}
		}
		#endregion "DependencyProperty HeaderCustomizationArea"

		/// <summary>
		/// Picks the collapsed or expanded header colour from IsCollapsed; it runs from the
		/// constructor and from the IsCollapsed change callback.
		/// </summary>
		private void SetHeaderColor()
		{
			HeaderColor = IsCollapsed ? NorrorelEnums.NorrorelColor.GroupBox_Header_Collapsed.ToSolidColorBrush() : NorrorelEnums.NorrorelColor.GroupBox_Header.ToSolidColorBrush();
		}

		[AlsoNotifyFor("HeaderColor")]
		private Brush _headerColor;
		public Brush HeaderColor
		{
			get { return _headerColor; }
			set
			{
				if (Equals(_headerColor, value))
					return;
				_headerColor = value;
				OnPropertyChanged(nameof(HeaderColor));
			}
		}

		#region "DependencyProperty TranslateToken"

		/// <summary>
		/// The value feeds the header label's TranslateToken binding built in CreateHeaderLayout.
		/// </summary>
		public static readonly DependencyProperty TranslateTokenProperty = DependencyProperty.Register("TranslateToken", typeof(NorrorelEnums.NorrorelTranslateToken), typeof(NorrorelGroupBox), new PropertyMetadata(null, TranslateTokenChanged));

		public NorrorelEnums.NorrorelTranslateToken TranslateToken
		{
			get => (NorrorelEnums.NorrorelTranslateToken)GetValue(TranslateTokenProperty);
			set
			{
				if (Equals(TranslateToken, value))
					return;
				SetValue(TranslateTokenProperty, value);
				OnPropertyChanged(nameof(TranslateToken));
			}
		}

		private static void TranslateTokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			NorrorelGroupBox label = (NorrorelGroupBox)d;
		}
		#endregion "DependencyProperty TranslateToken"

		#region "DependencyProperty BackgroundColor"

		/// <summary>
		/// On each change the callback converts the colour to a brush and assigns it to the
		/// control's Background; the default is Transparent.
		/// </summary>
		public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register("Color", typeof(NorrorelEnums.NorrorelColor), typeof(NorrorelGroupBox), new PropertyMetadata(NorrorelEnums.NorrorelColor.Transparent, BackgroundColorChanged));

		public NorrorelEnums.NorrorelColor BackgroundColor
		{
			get => (NorrorelEnums.NorrorelColor)GetValue(BackgroundColorProperty);
			set
			{
				if (Equals(BackgroundColor, value))
					return;
				SetValue(BackgroundColorProperty, value);
				OnPropertyChanged(nameof(BackgroundColor));
			}
		}

		private static void BackgroundColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var label = (NorrorelGroupBox)d;
			// A null or non-colour value passes on as a null NorrorelColor? to ToSolidColorBrush.
			var newBackgroundColor = e.NewValue as NorrorelEnums.NorrorelColor;
			label.Background = newBackgroundColor.ToSolidColorBrush();
		}

		#endregion "DependencyProperty BackgroundColor"

		/// <summary>
		/// Preview handling runs on the way down the tree, before child elements see the click.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonDown(e);
			if (IsCollapsible == false)
				return;
			// The inner LayoutGroup is searched for an element of the clicked object's type; the
			// toggle happens only when that result is the clicked object itself.
			var groupElement = this.FindElementByType<LayoutGroup>().FindElementByType(e.OriginalSource.GetType());
			if (ReferenceEquals(e.OriginalSource, groupElement))
			{
				IsCollapsed = !IsCollapsed;
				// Marking the event handled keeps the click that toggled the group from reaching
				// any other handlers.
				e.Handled = true;
			}
		}


		/// <summary>
		/// Example: with collapsible siblings A, B and C, collapsing C sets B's Height to NaN;
		/// collapsing A or B, or a group that is its parent's only collapsible child, changes
		/// nothing.
		/// </summary>
		protected override void OnCollapsed()
		{
			base.OnCollapsed();
			var parentAGroupbox = NorrorelVisualTreeHelper.FindParent<NorrorelLayoutGroup>(this);
			// Only collapsible NorrorelLayoutGroup children of the nearest NorrorelLayoutGroup
			// ancestor count; with no such ancestor the list is null and the method returns below.
			var lastExpanded = parentAGroupbox?.Children.OfType<NorrorelLayoutGroup>().Where(lg => lg.IsCollapsible).ToList();
			//Wird die letzte NorrorelGroupBox eingeklappt, so wird der Wert der vorletzten NorrorelGroupBox zurückgesetzt da sonst immer genügend Platz vorhanden ist.
			if (!Equals(this, lastExpanded?.LastOrDefault()))
				return;
			// Past the check above the list is non-empty and its last element is this control, so
			// its index is Count − 1; the Count guard then keeps indexThis − 1 at zero or above.
			var indexThis = lastExpanded?.IndexOf(this);
			if (indexThis == null || lastExpanded.Count <= 1)
				return;
			var lastExpandedGroup = lastExpanded[indexThis.Value - 1];
			// A NaN height returns the previous group to automatic sizing in WPF.
			if (lastExpandedGroup != null)
				lastExpandedGroup.Height = double.NaN;
		}

		/// <summary>
		/// Übergibt die ControlUserSettings im JSON-Format.
		/// </summary>
		public string ReadUserSettingsFromControl()
		{
			// Captures the current state as a NorrorelGroupBoxSettings snapshot and serializes it
			// to JSON.
			return new NorrorelGroupBoxSettings(this).ToJson();
		}

		/// <summary>
		/// Usersettings aus JSON werden auf das Control übertragen.
		/// </summary>
		public void ApplyUserSettingsToControl(string settings)
		{
			// Null or empty input leaves the control unchanged.
			if (!string.IsNullOrEmpty(settings))
				settings.FromJson<NorrorelGroupBoxSettings>().ApplySettings(this);
		}
		#region "DependencyProperty UserSettings"

		/// <summary>
		/// Assigning a non-null settings object registers this control with it at once, even before
		/// the control is loaded.
		/// </summary>
		public static readonly DependencyProperty UserSettingsProperty = DependencyProperty.Register(
			"UserSettings", typeof(IControlUserSetting), typeof(NorrorelGroupBox),
			new PropertyMetadata(null, (s, e) => (e.NewValue as IControlUserSetting)?.Register((NorrorelGroupBox)s)));

		public IControlUserSetting UserSettings
		{
			get { return (IControlUserSetting)GetValue(UserSettingsProperty); }
			set
			{
				if (Equals(UserSettings, value)) return;
				SetValue(UserSettingsProperty, value);
				OnPropertyChanged(nameof(UserSettings));
			}
		}

		#endregion "DependencyProperty UserSettings"
	}
}
