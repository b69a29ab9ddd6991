/*
 * Combines a search text box and a navigation control into one control, with the typed text
 * filtering the navigation items shown below it. FilterString is a plain property that notifies
 * through PropertyChanged. The text box writes it on every keystroke, and a binding passes it on
 * to the navigation control's FilterText. HasFilter, derived from FilterString, shows or hides a
 * clear button inside the text box's border template. Pressing Escape or the clear button resets
 * FilterString to null. NavigationItems, UserSettings and WatermarkToken are forwarded to the
 * child controls through bindings whose source is this control.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.WpfControls.Controls.Buttons;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using DevExpress.Xpf.Editors;


namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelFilterNavigationTextBox : NorrorelUserControl, INotifyPropertyChanged
    {
        #region Dependency properties

        public static readonly DependencyProperty NavigationItemsProperty =
            DependencyProperty.Register(nameof(NavigationItems), typeof(NorrorelNavigationItemCollection),
                typeof(NorrorelFilterNavigationTextBox));

        public static readonly DependencyProperty UserSettingsProperty =
            DependencyProperty.Register(nameof(UserSettings), typeof(IControlUserSetting),
                typeof(NorrorelFilterNavigationTextBox));

        public static readonly DependencyProperty WatermarkTokenProperty =
            DependencyProperty.Register(nameof(WatermarkToken), typeof(NorrorelTranslateToken),
                typeof(NorrorelFilterNavigationTextBox), new PropertyMetadata(NorrorelTranslateToken.UILabel_Search));

        #endregion

        /// <summary>
        /// This class lists INotifyPropertyChanged, and the interface maps to this event, so
        /// bindings on FilterString and HasFilter receive its notifications.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        public NorrorelFilterNavigationTextBox()
        {
            CreateLayout();
        }

        #region Properties

        private string _filterString;

        /// <summary>
        /// Any binding that reads this property does so through PropertyChanged, since it is not a
        /// dependency property.
        /// </summary>
        public string FilterString
        {
            get => _filterString;
            set
            {
                // An ordinal comparison skips writes of equal text; null and an empty string count
                // as different here.
                if (string.Equals(_filterString, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _filterString = value;
                // HasFilter is raised before FilterString, so the clear button's visibility is
                // already updated when listeners of FilterString run.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasFilter)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FilterString)));
            }
        }

        /// <summary>
        /// Null or "" gives false, and "a" gives true; this drives the clear button's Visibility.
        /// </summary>
        public bool HasFilter => !string.IsNullOrEmpty(_filterString);

        private void CreateLayout()
        {
            // The single column holds the text box in an auto-height row 0 and the navigation
            // control in a star-height row 1 that fills the remaining space.
            Grid grid = new()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                }
            };
            NorrorelTextBox textBox = new()
            {
                FontSize = 12,
                BorderTemplate = CreateFilterBorderTemplate(),

            };
            textBox.SetBinding(
                NorrorelTextBox.WatermarkTokenProperty,
                new System.Windows.Data.Binding(nameof(WatermarkToken)) { Source = this });
            textBox.SetValue(Grid.ColumnProperty, 0);
            textBox.SetValue(Grid.RowProperty, 0);
            // UpdateSourceTrigger.PropertyChanged pushes each keystroke into FilterString at once,
            // instead of waiting for focus to leave.
            textBox.SetBinding(TextEditBase.TextProperty, new System.Windows.Data.Binding(nameof(FilterString)) { Source = this, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
            textBox.KeyUp += OnFilterKeyUp;
            grid.Children.Add(textBox);

            NorrorelNavigationControl navigationControl = new()
            {
            };
            navigationControl.SetBinding(
                NorrorelNavigationControl.NavigationItemsProperty,
                new System.Windows.Data.Binding(nameof(NavigationItems)) { Source = this });
            // Forwards the same FilterString to the navigation control, so typing filters its
            // items.
            navigationControl.SetBinding(
                NorrorelNavigationControl.FilterTextProperty,
                new System.Windows.Data.Binding(nameof(FilterString)) { Source = this });
            navigationControl.SetBinding(
                NorrorelNavigationControl.UserSettingsProperty,
                new System.Windows.Data.Binding(nameof(UserSettings)) { Source = this });
            navigationControl.SetValue(Grid.ColumnProperty, 0);
            navigationControl.SetValue(Grid.RowProperty, 1);
            grid.Children.Add(navigationControl);
            this.Content = grid;

        }

        /// <summary>
        /// Only this setter raises PropertyChanged; a value set through a binding or XAML calls
        /// SetValue directly and skips it.
        /// </summary>
        public NorrorelNavigationItemCollection NavigationItems
        {
            get => (NorrorelNavigationItemCollection)GetValue(NavigationItemsProperty);
            set
            {
                if (Equals(NavigationItems, value))
                {
                    return;
                }

                SetValue(NavigationItemsProperty, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NavigationItems)));
            }
        }

        /// <summary>
        /// for textbox and searchbox
        /// </summary>
        /// <returns></returns>
        private ControlTemplate CreateFilterBorderTemplate()
        {
            // Builds the text box border as a grid of three columns: a search icon, the text in a
            // star-width column, and a clear button.
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            // Margin applied inside the border.
            grid.SetValue(MarginProperty, new Thickness(2)); // inner
            System.Windows.FrameworkElementFactory columnDefinition1 = new System.Windows.FrameworkElementFactory(typeof(ColumnDefinition));
            columnDefinition1.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
            grid.AppendChild(columnDefinition1);
            System.Windows.FrameworkElementFactory columnDefinition2 = new System.Windows.FrameworkElementFactory(typeof(ColumnDefinition));
            columnDefinition2.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Star));
            grid.AppendChild(columnDefinition2);
            System.Windows.FrameworkElementFactory columnDefinition3 = new System.Windows.FrameworkElementFactory(typeof(ColumnDefinition));
            columnDefinition3.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
            grid.AppendChild(columnDefinition3);

            System.Windows.FrameworkElementFactory rowDefinition = new System.Windows.FrameworkElementFactory(typeof(RowDefinition));
            rowDefinition.SetValue(RowDefinition.HeightProperty, GridLength.Auto);
            grid.AppendChild(rowDefinition);
            FrameworkElementFactory buttonImage = new FrameworkElementFactory(typeof(NorrorelImageControl));
            buttonImage.SetValue(NorrorelImageControl.ImageProperty, NorrorelImage.Search);
            buttonImage.SetValue(NorrorelImageControl.ImageSizeProperty, Norrorel.Framework.Enums.NorrorelImageSize.Image16);
            buttonImage.SetValue(Grid.RowProperty, 0);
            buttonImage.SetValue(Grid.ColumnProperty, 0);
            grid.AppendChild(buttonImage);
            // Hosts the text box's own content in the middle column.
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(ContentPresenter));
            text.SetValue(Grid.RowProperty, 0);
            text.SetValue(Grid.ColumnProperty, 1);
            grid.AppendChild(text);

            // ✖
            FrameworkElementFactory clearButton = new FrameworkElementFactory(typeof(NorrorelMiniButton));
            clearButton.SetValue(NorrorelMiniButton.ImageProperty, NorrorelImage.IgnoreValue);
            // Setting null goes through the FilterString setter, so HasFilter turns false and the
            // button collapses itself.
            clearButton.SetValue(NorrorelMiniButton.ClickActionProperty, (System.Action)(() => { FilterString = null; }));
            clearButton.SetValue(NorrorelMiniButton.IsSmallButtonProperty, true);
            clearButton.SetValue(Grid.RowProperty, 0);
            clearButton.SetValue(Grid.ColumnProperty, 2);
            // Bound to this control rather than to the templated element, since HasFilter lives on
            // this class.
            clearButton.SetBinding(VisibilityProperty,
                new System.Windows.Data.Binding(nameof(HasFilter))
                { Source = this, Converter = new ConvertBoolToVisibility() });
            grid.AppendChild(clearButton);
            return new ControlTemplate(typeof(ContentControl)) { VisualTree = grid };

        }
        /// <summary>
        /// Swallows ENTER while a filter is active and clears the filter on ESCAPE
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFilterKeyUp(object sender, KeyEventArgs e)
        {
            // Enter is marked handled only while a filter is active; with empty text it passes on.
            if (e.Key == Key.Return && HasFilter)
            {
                e.Handled = true;
            }
            // handle user ESCAPE - that should hide the navigationcontrol
            if (e.Key == Key.Escape)
            {
                // Clearing goes through the setter, which hides the clear button and passes null
                // to the navigation control's FilterText.
                FilterString = null;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The same Equals guard as NavigationItems applies.
        /// </summary>
        public IControlUserSetting UserSettings
        {
            get => (IControlUserSetting)GetValue(UserSettingsProperty);
            set
            {
                if (Equals(UserSettings, value))
                {
                    return;
                }

                SetValue(UserSettingsProperty, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UserSettings)));
            }
        }

        /// <summary>
        /// watermark when textbox is empty
        /// </summary>
        public NorrorelTranslateToken WatermarkToken
        {
            get => (NorrorelTranslateToken)GetValue(WatermarkTokenProperty);
            set
            {
                if (Equals(WatermarkToken, value))
                {
                    return;
                }

                SetValue(WatermarkTokenProperty, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(WatermarkToken)));
            }
        }

        #endregion

        /// <summary>
        /// Raises the class's own event, not the one hidden in the base class.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
