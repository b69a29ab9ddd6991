/*
 * A TextBlock for list items whose Inlines are rebuilt whenever CustomFormattedText changes. The
 * text first gets an optional dash or pipe prefix. It then becomes either a single normal-weight
 * run, or, when AllowCustomFormatting is true, one run per RichTextParser segment with bold,
 * italic and underline styling. Color sets the background brush, and EnableTooltip decides once,
 * at initialization, whether ToolTip gets bound.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using Norrorel.Framework.NorrorelEnums;
using System.Windows.Media.Animation;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Utilities;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.ListView
{
    public class NorrorelListViewItem : TextBlock
    {
        protected override void OnInitialized(EventArgs e)
        {
            // EnableTooltip is read only here, so changing it after initialization has no effect.
            if (this.EnableTooltip == true)
            {
                this.BindTo(FrameworkElement.ToolTipProperty, () => this.ToolTip);
            }
            base.OnInitialized(e);
        }

        /// <summary>
        /// AllowCustomFormatting, WithDash and WithPipe have no change callbacks; they are read
        /// only when CustomFormattedText changes, so they must be set before it to take effect.
        /// </summary>
        public static readonly DependencyProperty AllowCustomFormattingProperty = DependencyProperty.Register("AllowCustomFormatting", typeof(bool), typeof(NorrorelListViewItem), new PropertyMetadata(false, null));
        public bool AllowCustomFormatting
        {
            get { return (bool)GetValue(AllowCustomFormattingProperty); }
            set { SetValue(AllowCustomFormattingProperty, value); }
        }

        public static readonly DependencyProperty WithDashProperty = DependencyProperty.Register("WithDash", typeof(bool), typeof(NorrorelListViewItem), new PropertyMetadata(false, null));
        public bool WithDash
        {
            get { return (bool)GetValue(WithDashProperty); }
            set { SetValue(WithDashProperty, value); }
        }

        public static readonly DependencyProperty WithPipeProperty = DependencyProperty.Register("WithPipe", typeof(bool), typeof(NorrorelListViewItem), new PropertyMetadata(false, null));
        public bool WithPipe
        {
            get { return (bool)GetValue(WithPipeProperty); }
            set { SetValue(WithPipeProperty, value); }
        }

        public static readonly DependencyProperty CustomFormattedTextProperty =
        DependencyProperty.Register("CustomFormattedText", typeof(string), typeof(NorrorelListViewItem), new PropertyMetadata(null, CustomFormattedTextChanged));
        public string CustomFormattedText
        {
            get { return (string)GetValue(CustomFormattedTextProperty); }
            set { SetValue(CustomFormattedTextProperty, value); }
        }
        private static void CustomFormattedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NorrorelListViewItem)d;

            var stringValue = e.NewValue as string;


            control.BuildFormatedText(stringValue);
        }
        private void BuildFormatedText(string stringValue)
        {
            // Null or empty text returns before Inlines is cleared, so the previously built text
            // stays displayed.
            if (string.IsNullOrEmpty(stringValue)) return;

            // WithDash wins when both flags are set; for example "abc" becomes "- abc", or "| abc"
            // with WithPipe alone.
            if (this.WithDash)
            {
                stringValue = this.SetValueWithDash(stringValue);
            }
            else if (this.WithPipe)
            {
                stringValue = this.SetValueWithPipe(stringValue);
            }
            if (AllowCustomFormatting)
            {
                // Clearing here keeps repeated changes from stacking runs; the plain-text branch
                // below clears as well before adding its run.
                this.Inlines.Clear();

                var richTextInfo = RichTextParser.SegmentFormattedString(stringValue);

                foreach (var rtlb in richTextInfo)
                {
                    var run = new Run(){Text = rtlb.Value};

                    // Each style name recomputes Text from the raw segment value, so for a segment
                    // that is both Bold and Italic the later name's text wins, while both weight
                    // and style stay applied.
                    foreach (var n in rtlb.TextStyleNames)
                    {
                        switch (n)
                        {
                            case "Bold":
                                // A bold segment "Name" is shown as "| Name"; an empty segment
                                // stays empty rather than getting a bare prefix.
                                run.Text = rtlb.Value == "" ? "": "| " + rtlb.Value;
                                run.FontWeight = FontWeights.Bold;
                                break;
                            case "Italic":
                                // An italic segment "x" is shown as " (x)", leading space
                                // included.
                                run.Text = rtlb.Value == "" ? "" : " (" + rtlb.Value + ")";
                                run.FontStyle = FontStyles.Italic;
                                break;
                            case "Underline":
                                // Underline changes only the decoration, not the text; unknown
                                // style names are ignored.
                                run.TextDecorations = System.Windows.TextDecorations.Underline;
                                break;
                        }
                    }

                    this.Inlines.Add(run);
                }
            }
            else
            {
                this.Inlines.Clear();
                this.Inlines.Add(new Run() { Text = stringValue, FontWeight = FontWeights.Normal });
            }
        }

        /// <summary>
        /// BuildFormatedText only calls this with non-empty text, giving "- value"; for empty input
        /// the empty separator makes the result just "-".
        /// </summary>
        string SetValueWithDash(string value)
        {
            var separator = string.IsNullOrEmpty(value) ? string.Empty : " ";
            ReadOnlySpan<string> span = ["-", value];
            return string.Join(separator, span);
        }

        /// <summary>
        /// Works the same way as SetValueWithDash but with "|": "abc" gives "| abc", and empty
        /// input gives "|".
        /// </summary>
        string SetValueWithPipe(string value)
        {
            var separator = string.IsNullOrEmpty(value) ? string.Empty : " ";
            ReadOnlySpan<string> span = ["|", value];
            return string.Join(separator, span);
        }

        public static readonly DependencyProperty EnableTooltipProperty = DependencyProperty.Register("EnableTooltip", typeof(bool), typeof(NorrorelListViewItem), new PropertyMetadata(false));
        public bool EnableTooltip
        {
            get { return (bool)GetValue(EnableTooltipProperty); }
            set { SetValue(EnableTooltipProperty, value); }
        }

        public static readonly DependencyProperty ColorProperty =
             DependencyProperty.Register("Color", typeof(NorrorelColor), typeof(NorrorelListViewItem), new PropertyMetadata(NorrorelColor.Transparent, ColorChanged));

        public NorrorelColor Color
        {
            get { return (NorrorelColor)this.GetValue(ColorProperty); }
            set { this.SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// Each change replaces Background with a new brush built from the new NorrorelColor.
        /// </summary>
        private static void ColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NorrorelListViewItem)d;
            // Callers must pass a NorrorelColor; the default is Transparent, so a fresh item has a
            // transparent background until Color is set.
            var color = e.NewValue as NorrorelColor;
            control.Background = color.ToSolidColorBrush();
        }

    }
}
