/*
 * Extends a DevExpress bar button with three bindable dependency properties: a translate token
 * that supplies the button text, an image that supplies the 32-size large glyph, and a command
 * action that runs on click. The token reaches Content through a property-changed callback. The
 * image reaches LargeGlyph through a one-way binding set up during initialization. The command is
 * read only when the item is clicked.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Enums;
using DevExpress.Xpf.Bars;
using Microsoft.Xaml.Behaviors;

namespace Bestmix.Frontend.Reporting
{
    /// <summary>
    /// Bar button whose caption comes from a translate token, its large glyph from a Norrorel
    /// image, and whose click runs an InvokeCommandAction.
    /// </summary>
    public class NorrorelBarButtonItem : BarButtonItem
    {
        public NorrorelBarButtonItem()
        {
            // A click executes the Command held by ButtonCommand with a null parameter. The
            // InvokeCommandAction is used only as a holder for that command. If either
            // ButtonCommand or its Command is unset, the click does nothing.
            ItemClick += delegate(object s, ItemClickEventArgs e)
                         {
                             ButtonCommand?.Command?.Execute(null);
                         };
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The binding is created after base initialization and is one-way, so later changes to
            // ButtonImage update the glyph. The converter turns the image into an ImageSource at
            // size A32.
            this.BindTo(LargeGlyphProperty, () => ButtonImage, BindingMode.OneWay, new ConvertNorrorelImageToImageSource(NorrorelImageSize.A32));
        }

        public static readonly DependencyProperty ButtonTokenProperty =
            DependencyProperty.Register(
                "ButtonToken",
                typeof (NorrorelTranslateToken), typeof (NorrorelBarButtonItem), new PropertyMetadata(NorrorelTranslateToken.NullToken, OnButtonTokenChanged)
                );

        public NorrorelTranslateToken ButtonToken
        {
            get { return (NorrorelTranslateToken) GetValue(ButtonTokenProperty); }
            set { SetValue(ButtonTokenProperty, value); }
        }

        private static void OnButtonTokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uc = (NorrorelBarButtonItem) d;
            var token = e.NewValue as NorrorelTranslateToken;
            // When the new value is not a NorrorelTranslateToken, such as null, Content is
            // cleared. The NullToken default does not raise this callback, so Content stays unset
            // until a token is assigned.
            uc.Content = token?.TokenTranslatedValue;
        }

        /// <summary>
        /// No change callback is registered. The action is only looked up at click time, so
        /// replacing it takes effect on the next click.
        /// </summary>
        public static readonly DependencyProperty ButtonCommandProperty =
    DependencyProperty.Register(
        "ButtonCommand",
typeof(InvokeCommandAction), typeof(NorrorelBarButtonItem), new PropertyMetadata(default(InvokeCommandAction),default));

        public InvokeCommandAction ButtonCommand
        {
            get { return (InvokeCommandAction)GetValue(ButtonCommandProperty); }
            set { SetValue(ButtonCommandProperty, value); }
        }

        public static readonly DependencyProperty ButtonImageProperty =
           DependencyProperty.Register(
               "ButtonImage",
               typeof(NorrorelImage), typeof(NorrorelBarButtonItem), new PropertyMetadata(default));

        public NorrorelImage ButtonImage
        {
            get { return (NorrorelImage)GetValue(ButtonImageProperty); }
            set { SetValue(ButtonImageProperty, value); }
        }
    }
}
