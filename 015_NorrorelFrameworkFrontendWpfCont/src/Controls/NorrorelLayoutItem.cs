using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.LayoutControl;
using System;
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelLayoutItem : LayoutItem
    {

        /// <summary>
        /// The default is NorrorelTranslateToken.Empty, so the callback does not run until a token
        /// is assigned.
        /// </summary>
        public static readonly DependencyProperty LabelTokenProperty =
            DependencyProperty.Register("LabelToken", typeof(NorrorelTranslateToken), typeof(NorrorelLayoutItem),
                new PropertyMetadata(NorrorelTranslateToken.Empty, LabelTokenChangedCallback));

        #region [public]

        public NorrorelLayoutItem()
        {
            HorizontalContentAlignment = HorizontalAlignment.Left;
            VerticalContentAlignment = VerticalAlignment.Center;
            LabelHorizontalAlignment = HorizontalAlignment.Left;
            LabelVerticalAlignment = VerticalAlignment.Center;

        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Binds Label to the translated value so that it follows later retranslation, not only
            // changes of the token.
            this.BindTo(LabelProperty, () => LabelToken.TokenTranslatedValue);
        }

        private static void LabelTokenChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null token leaves the current Label unchanged. Once initialized, Label is bound to
            // the token (OnInitialized), so no value is written here in the binding's place.
            if(!(e.NewValue is NorrorelTranslateToken norrorelTranslateTokenNew) || ((NorrorelLayoutItem) d).IsInitialized)
                return;
            ((NorrorelLayoutItem) d).Label = norrorelTranslateTokenNew.TokenTranslatedValue;
        }

        public NorrorelTranslateToken LabelToken
        {
            get => (NorrorelTranslateToken)GetValue(LabelTokenProperty);
            set => SetValue(LabelTokenProperty, value);
        }

        #endregion
    }
}
