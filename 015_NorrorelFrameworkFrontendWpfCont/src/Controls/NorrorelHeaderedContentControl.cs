/*
 * Gives a headered content control a template built in code, with a header border docked at the
 * top and a content presenter filling the rest. The header is either set directly or taken from a
 * translate token, which also supplies the tooltip. Changes to ViewModel go through the change
 * handler of NorrorelContentControl. The header and content styling properties reach the visual
 * parts through TemplatedParent bindings, so changing them after construction updates the visuals.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// A headered content control that hosts a view model's view (like NorrorelContentControl) under
    /// a header that is either set directly or translated from <see cref="TranslateToken"/>.
    /// </summary>
    public class NorrorelHeaderedContentControl : HeaderedContentControl, IHasTranslateToken
    {
        /// <summary>
        /// The change callback is the one NorrorelContentControl uses, so whatever it does with a
        /// new view model happens here too.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(object), typeof(NorrorelHeaderedContentControl), new PropertyMetadata(null, NorrorelContentControl.OnViewModelChanged));
        /// <summary>
        /// WPF does not run the change callback for a default value, so a new control has no header
        /// from a token until a token is assigned.
        /// </summary>
        public static readonly DependencyProperty TranslateTokenProperty = DependencyProperty.Register(nameof(TranslateToken), typeof(NorrorelTranslateToken), typeof(NorrorelHeaderedContentControl), new PropertyMetadata(NorrorelTranslateToken.NullToken, OnTranslateTokenChanged));
        public static readonly DependencyProperty HeaderAlignmentProperty = DependencyProperty.Register(nameof(HeaderAlignment), typeof(HorizontalAlignment), typeof(NorrorelHeaderedContentControl), new PropertyMetadata(HorizontalAlignment.Stretch));
        /// <summary>
        /// The default is read once, when the type's static fields are initialized, so a later
        /// change to the system font size does not alter it.
        /// </summary>
        public static readonly DependencyProperty HeaderFontSizeProperty = DependencyProperty.Register(nameof(HeaderFontSize), typeof(double), typeof(NorrorelHeaderedContentControl), new PropertyMetadata(SystemFonts.MessageFontSize));
        public static readonly DependencyProperty HeaderMarginProperty = DependencyProperty.Register(nameof(HeaderMargin), typeof(Thickness), typeof(NorrorelHeaderedContentControl), new PropertyMetadata(new Thickness(0)));
        public static readonly DependencyProperty ContentMarginProperty = DependencyProperty.Register(nameof(ContentMargin), typeof(Thickness), typeof(NorrorelHeaderedContentControl), new PropertyMetadata(new Thickness(0)));
        /// <summary>
        /// By default only a one-unit line is drawn below the header, in the control's BorderBrush.
        /// </summary>
        public static readonly DependencyProperty HeaderBorderThicknessProperty = DependencyProperty.Register(nameof(HeaderBorderThickness), typeof(Thickness), typeof(NorrorelHeaderedContentControl), new PropertyMetadata(new Thickness(0, 0, 0, 1)));
        /// <summary>
        /// The template turns this colour into a brush with ConvertNorrorelColorToBrush, so a
        /// transparent default paints no header background.
        /// </summary>
        public static readonly DependencyProperty HeaderBackgroundColorProperty = DependencyProperty.Register(nameof(HeaderBackgroundColor), typeof(NorrorelColor), typeof(NorrorelHeaderedContentControl), new PropertyMetadata(NorrorelColor.Transparent));

        public NorrorelHeaderedContentControl()
        {
            // Template is set as a local value, which outranks a Template setter in a style, so a
            // style alone cannot swap this template. Each instance builds its own template here.
            Template = CreateTemplate();
        }

        public object ViewModel
        {
            get => GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public NorrorelTranslateToken TranslateToken
        {
            get => (NorrorelTranslateToken)GetValue(TranslateTokenProperty);
            set => SetValue(TranslateTokenProperty, value);
        }

        public HorizontalAlignment HeaderAlignment
        {
            get => (HorizontalAlignment)GetValue(HeaderAlignmentProperty);
            set => SetValue(HeaderAlignmentProperty, value);
        }

        public double HeaderFontSize
        {
            get => (double)GetValue(HeaderFontSizeProperty);
            set => SetValue(HeaderFontSizeProperty, value);
        }

        public Thickness HeaderMargin
        {
            get => (Thickness)GetValue(HeaderMarginProperty);
            set => SetValue(HeaderMarginProperty, value);
        }

        public Thickness ContentMargin
        {
            get => (Thickness)GetValue(ContentMarginProperty);
            set => SetValue(ContentMarginProperty, value);
        }

        public Thickness HeaderBorderThickness
        {
            get => (Thickness)GetValue(HeaderBorderThicknessProperty);
            set => SetValue(HeaderBorderThicknessProperty, value);
        }

        public NorrorelColor HeaderBackgroundColor
        {
            get => (NorrorelColor)GetValue(HeaderBackgroundColorProperty);
            set => SetValue(HeaderBackgroundColorProperty, value);
        }

        /// <summary>
        /// A token replaces the header with its translated value (and its tooltip); a null token
        /// leaves the header as it is.
        /// </summary>
        private static void OnTranslateTokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Clearing the token to null returns early, so Header and ToolTip keep whatever the
            // previous token gave them.
            if (d is not NorrorelHeaderedContentControl control || e.NewValue is not NorrorelTranslateToken token)
            {
                return;
            }

            // Header and ToolTip both come from the new token, so assigning a token overrides a
            // header set directly before it.
            control.BindTo(HeaderProperty, () => token.TokenTranslatedValue);
            control.BindTo(ToolTipProperty, () => token.TokenTranslatedTooltip);
        }

        /// <summary>
        /// Header row (border with the header) above the content, both sized by this control's
        /// header and content properties.
        /// </summary>
        private static ControlTemplate CreateTemplate()
        {
            var template = new ControlTemplate(typeof(NorrorelHeaderedContentControl));

            var dockPanel = new FrameworkElementFactory(typeof(DockPanel));

            var headerBorder = new FrameworkElementFactory(typeof(Border));
            // The header border is the first child and is docked to the top. DockPanel fills by
            // default with its last child, which is the content presenter, so the content takes
            // the remaining space.
            headerBorder.SetValue(DockPanel.DockProperty, Dock.Top);
            headerBorder.SetBinding(Border.BackgroundProperty, new Binding(nameof(HeaderBackgroundColor)) { RelativeSource = RelativeSource.TemplatedParent, Converter = new ConvertNorrorelColorToBrush() });
            headerBorder.SetBinding(Border.BorderThicknessProperty, new Binding(nameof(HeaderBorderThickness)) { RelativeSource = RelativeSource.TemplatedParent });
            headerBorder.SetBinding(Border.BorderBrushProperty, new Binding(nameof(BorderBrush)) { RelativeSource = RelativeSource.TemplatedParent });

            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            // ContentSource "Header" makes the presenter show the control's Header, using
            // HeaderTemplate and HeaderTemplateSelector in the same way.
            header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            header.SetBinding(HorizontalAlignmentProperty, new Binding(nameof(HeaderAlignment)) { RelativeSource = RelativeSource.TemplatedParent });
            header.SetBinding(MarginProperty, new Binding(nameof(HeaderMargin)) { RelativeSource = RelativeSource.TemplatedParent });
            // TextElement.FontSize is inherited, so text inside the header uses HeaderFontSize
            // unless it sets its own size. The content area keeps the control's FontSize.
            header.SetBinding(TextElement.FontSizeProperty, new Binding(nameof(HeaderFontSize)) { RelativeSource = RelativeSource.TemplatedParent });
            headerBorder.AppendChild(header);
            dockPanel.AppendChild(headerBorder);

            // No ContentSource is set here, so the presenter falls back to the default, Content,
            // and shows the control's Content.
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(MarginProperty, new Binding(nameof(ContentMargin)) { RelativeSource = RelativeSource.TemplatedParent });
            // The content follows the standard HorizontalContentAlignment and
            // VerticalContentAlignment, while the header uses HeaderAlignment.
            content.SetBinding(HorizontalAlignmentProperty, new Binding(nameof(HorizontalContentAlignment)) { RelativeSource = RelativeSource.TemplatedParent });
            content.SetBinding(VerticalAlignmentProperty, new Binding(nameof(VerticalContentAlignment)) { RelativeSource = RelativeSource.TemplatedParent });
            dockPanel.AppendChild(content);

            // WPF creates this factory tree once for each control each time the template is
            // applied.
            template.VisualTree = dockPanel;
            return template;
        }
    }
}
