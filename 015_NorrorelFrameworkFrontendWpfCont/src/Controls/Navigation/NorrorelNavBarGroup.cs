/*
 * Extends the DevExpress navigation bar group with background color, header color and header
 * visibility as dependency properties. Their CLR setters skip a write when the value is unchanged
 * and otherwise raise PropertyChanged. It also adds a static FontFamily that hides the inherited
 * instance property.
 */
using Norrorel.Framework.NorrorelEnums;
using DevExpress.Xpf.NavBar;
using System.Windows;
using System.Windows.Media;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Navigation
{
    public class NorrorelNavBarGroup : NavBarGroup
    {
        /// <summary>
        /// Static and not a dependency property, so one value is shared by every group. Setting
        /// FontFamily through a variable of this type does not touch a group's own font.
        /// </summary>
        public static new FontFamily FontFamily { get; set; }

        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.Register(nameof(BackgroundColor), typeof(NorrorelColor), typeof(NorrorelNavBarGroup), new PropertyMetadata(NorrorelColor.Transparent));

        public NorrorelColor BackgroundColor
        {
            get { return (NorrorelColor)GetValue(BackgroundColorProperty); }
            set
            {
                // WPF bindings and XAML call SetValue directly and bypass this setter. Only code
                // calling the CLR setter gets the equality check and the notification.
                if (Equals(BackgroundColor, value))
                    return;
                SetValue(BackgroundColorProperty, value);
                RaisePropertyChanged(nameof(BackgroundColor));
            }
        }

        public static readonly DependencyProperty HeaderColorProperty =
            DependencyProperty.Register(nameof(HeaderColor), typeof(NorrorelColor), typeof(NorrorelNavBarGroup), new PropertyMetadata(null));
        public NorrorelColor HeaderColor
        {
            get { return (NorrorelColor)GetValue(HeaderColorProperty); }
            set
            {
                if (Equals(HeaderColor, value))
                    return;
                SetValue(HeaderColorProperty, value);
                RaisePropertyChanged(nameof(HeaderColor));
            }
        }

        public static readonly DependencyProperty HeaderVisibleProperty =
            DependencyProperty.Register(nameof(HeaderVisible), typeof(bool), typeof(NorrorelNavBarGroup), new PropertyMetadata(true));

        public bool HeaderVisible
        {
            get { return (bool)GetValue(HeaderVisibleProperty); }
            set
            {
                if (HeaderVisible == value)
                    return;
                SetValue(HeaderVisibleProperty, value);
                RaisePropertyChanged(nameof(HeaderVisible));
            }
        }
    }
}
