/*
 * DevExpress check editor whose caption and optional tooltip come from a translation token, and
 * which can act like a radio button. The constructor overrides EditValue metadata once for this
 * type, adding a coerce callback that holds the value at true while ActAsRadioButton is set and
 * the box is checked. Content is hidden from callers, so the caption comes only through
 * TranslateToken.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using System.Windows;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelCheckBox : CheckEdit, IHasTranslateToken
    {
        public NorrorelCheckBox()
        {
            // OverrideMetadata throws if called a second time for the same type, so this check
            // lets every instance after the first skip it.
            if (!DependencyPropertyHelper2.IsMetadataOverriden(BaseEdit.EditValueProperty, typeof(NorrorelCheckBox)))
            {
                BaseEdit.EditValueProperty.OverrideMetadata(typeof(NorrorelCheckBox), new FrameworkPropertyMetadata(
                    new PropertyChangedCallback((DependencyObject o, DependencyPropertyChangedEventArgs args) => { }), EditValueCallback));
            }
        }

        public static object EditValueCallback(DependencyObject d, object basevalue)
        {
            var self = (NorrorelCheckBox)d;

            // Example: with ActAsRadioButton true and the box checked, setting EditValue to false
            // is coerced back to true, so a click cannot clear it; otherwise the requested value
            // is kept.
            return self.ActAsRadioButton && self.IsChecked == true ? true : basevalue;
        }

        new private object Content
        {
            get { return base.Content; }
            set { base.Content = value; }
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            // Bindings are set before base initialisation. EnableTooltip is read only here, so
            // changing it later neither adds nor removes the tooltip binding.
            this.BindTo(ContentProperty, () => TranslateToken.TokenTranslatedValue);
            if (EnableTooltip)
            {
                this.BindTo(ToolTipProperty, () => TranslateToken.TokenTranslatedTooltip);
            }

            base.OnInitialized(e);
        }

        public static readonly DependencyProperty EnableTooltipProperty = DependencyProperty.Register(
            nameof(EnableTooltip), typeof(bool), typeof(NorrorelCheckBox), new PropertyMetadata(false));

        public bool EnableTooltip
        {
            get { return (bool)GetValue(EnableTooltipProperty); }
            set { SetValue(EnableTooltipProperty, value); }
        }

        public static readonly DependencyProperty TranslateTokenProperty = DependencyProperty.Register(
            nameof(TranslateToken), typeof(NorrorelTranslateToken), typeof(NorrorelCheckBox), new PropertyMetadata(NorrorelTranslateToken.NullToken));

        public NorrorelTranslateToken TranslateToken
        {
            get { return (NorrorelTranslateToken)GetValue(TranslateTokenProperty); }
            set { SetValue(TranslateTokenProperty, value); }
        }

        public static readonly DependencyProperty ActAsRadioButtonProperty =
            DependencyProperty.Register(nameof(ActAsRadioButton), typeof(bool), typeof(NorrorelCheckBox), new PropertyMetadata(false));

        public bool ActAsRadioButton
        {
            get { return (bool)GetValue(ActAsRadioButtonProperty); }
            set { SetValue(ActAsRadioButtonProperty, value); }
        }
    }
}
