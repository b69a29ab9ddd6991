/*
 * Adds rounded styling, side images and a highlight flag to a dropdown button whose text and
 * tooltip come from the inherited translation token. The constructor sets the look shared by every
 * style, and ColorStyle picks one of four colour schemes that RoundedButtonColorStyler applies.
 * Each change of ColorStyle clears the button's resources before the new scheme is applied.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.WpfControls.Controls.Buttons.RoundedButton;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Editors.Helpers;
using System;
using System.Windows;
using System.Windows.Media;
namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// <br> Is a rounded NorrorelDropdownButton </br>
    /// <br> See documentation regarding ColorStyle : <see cref="ColorStyleProperty"/>`</br>
    /// </summary>
    public class NorrorelRoundedDropdownButton : NorrorelDropDownButton
    {
        /// <summary>
        /// IsHighlighted, LeftImage and RightImage have no change callbacks here, and the shown
        /// code only stores them, with defaults of false and NorrorelImage.None.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register(nameof(IsHighlighted), typeof(bool), typeof(NorrorelRoundedDropdownButton), new PropertyMetadata(false));
        public static readonly DependencyProperty LeftImageProperty = DependencyProperty.Register(nameof(LeftImage), typeof(NorrorelImage), typeof(NorrorelRoundedDropdownButton), new PropertyMetadata(NorrorelImage.None));
        public static readonly DependencyProperty RightImageProperty = DependencyProperty.Register(nameof(RightImage), typeof(NorrorelImage), typeof(NorrorelRoundedDropdownButton), new PropertyMetadata(NorrorelImage.None));
        /// <summary>
        /// The callback runs only when the value changes, so a button left at, or set to,
        /// SecondaryBlue0 never runs ButtonStyleChanged, while setting PrimaryBlue0 and then
        /// SecondaryBlue0 runs it twice.
        /// </summary>
        public static readonly DependencyProperty ColorStyleProperty = DependencyProperty.Register(nameof(ColorStyle), typeof(ButtonColorStyle), typeof(NorrorelRoundedDropdownButton), new PropertyMetadata(ButtonColorStyle.SecondaryBlue0, ButtonStyleChanged));


        public NorrorelRoundedDropdownButton()
        {
            Background = BrushHelper.ToSolidColorBrush(Colors.White);
            FontWeight = FontWeights.Bold;
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
            ArrowPadding = new Thickness(0);
            // Image starts empty, and this type declares its own LeftImage and RightImage.
            Image = null;
        }


        protected override void OnInitialized(EventArgs e)
        {
            // Content and ToolTip are bound to the translated text of the inherited TranslateToken
            // before the base initialization runs.
            this.BindTo(ContentProperty, () => TranslateToken.TokenTranslatedValue);
            this.BindTo(ToolTipProperty, () => TranslateToken.TokenTranslatedTooltip);

            base.OnInitialized(e);
        }

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        public NorrorelImage LeftImage
        {
            get { return (NorrorelImage)GetValue(LeftImageProperty); }
            set { SetValue(LeftImageProperty, value); }
        }

        public NorrorelImage RightImage
        {
            get { return (NorrorelImage)GetValue(RightImageProperty); }
            set { SetValue(RightImageProperty, value); }
        }


        /// <summary>
        /// <br> Current supported styles: <see cref="ButtonColorStyle.SecondaryBlue0"/>, <see cref="ButtonColorStyle.PrimaryBlue0"/>, <see cref="ButtonColorStyle.SecondaryRed1"/>, <see cref="ButtonColorStyle.PrimaryRed1"/>' </br>
        /// <br> Default `ButtonColorStyle.SecondaryBlue0`</br>
        /// </summary>
        public ButtonColorStyle ColorStyle
        {
            get { return (ButtonColorStyle)GetValue(ColorStyleProperty); }
            set { SetValue(ColorStyleProperty, value); }
        }

        private static void ButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NorrorelRoundedDropdownButton button = (NorrorelRoundedDropdownButton)d;
            // Clearing removes every resource on the button, not only those an earlier style
            // added, so the previous scheme cannot carry over into the new one.
            if (button.Resources.Count > 0)
            {
                button.Resources.Clear();
            }

            // ColorStyle already holds the new value here, so the switch matches e.NewValue.
            switch (button.ColorStyle)
            {
                case ButtonColorStyle.PrimaryBlue0:
                    new RoundedButtonColorStyler().ApplyPrimaryNormalStyle(button);
                    break;

                case ButtonColorStyle.SecondaryBlue0:
                    new RoundedButtonColorStyler().ApplySecondaryNormalStyle(button);
                    break;

                case ButtonColorStyle.PrimaryRed1:
                    new RoundedButtonColorStyler().ApplyPrimaryRedStyle(button);
                    break;

                case ButtonColorStyle.SecondaryRed1:
                    new RoundedButtonColorStyler().ApplySecondaryRedStyle(button);
                    break;

                default:
                    // Any other enum value throws, so an unsupported style fails inside the
                    // SetValue call after the resources have already been cleared.
                    throw new NotImplementedException($"Selected {nameof(ButtonColorStyle)}.{button.ColorStyle} is not implemented yet.");
            }
        }


    }
}
