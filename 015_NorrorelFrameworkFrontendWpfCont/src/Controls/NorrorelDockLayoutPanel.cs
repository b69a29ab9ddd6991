/*
 * Adapts the DevExpress layout panel so its caption and tooltip come from a translation token and
 * its header carries a framework colour. Two flags drive panel state: Hidden hides or shows the
 * panel's root through the dock manager, and AllowChange switches all user interaction options
 * together. Both work through property-changed callbacks, so they take effect only when the value
 * actually changes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Docking;
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// <br> Is a LayoutPanel with implemented translation of Caption and Tooltip based on <see cref="TranslateToken"/>'s TokenTranslatedValue value</br> 
    /// </summary>
    public class NorrorelDockLayoutPanel : LayoutPanel, IHasTranslateToken
    { 
        /// <summary>
        /// The metadata default is Transparent, but the constructor sets LayoutPanel_Header on
        /// every instance, so that is the value seen unless overridden.
        /// </summary>
        public static readonly DependencyProperty HeaderBackgroundColorProperty = DependencyProperty.Register(nameof(HeaderBackgroundColor), typeof(NorrorelColor), typeof(NorrorelDockLayoutPanel), new PropertyMetadata(NorrorelColor.Transparent));
        public static readonly DependencyProperty HiddenProperty = DependencyProperty.Register(nameof(Hidden), typeof(bool), typeof(NorrorelDockLayoutPanel), new FrameworkPropertyMetadata(false, HiddenChangedCallback));
        /// <summary>
        /// The NullToken default gives the caption and tooltip bindings a token to read before one
        /// is assigned.
        /// </summary>
        public static readonly DependencyProperty TranslateTokenProperty = DependencyProperty.Register(nameof(TranslateToken), typeof(NorrorelTranslateToken), typeof(NorrorelDockLayoutPanel), new PropertyMetadata(NorrorelTranslateToken.NullToken));
        /// <summary>
        /// Because the default is true, AllowChangeChanged does not run at construction, and the
        /// DevExpress options keep their own values until AllowChange is first set to false.
        /// </summary>
        public static readonly DependencyProperty AllowChangeProperty = DependencyProperty.Register(nameof(AllowChange), typeof(bool), typeof(NorrorelDockLayoutPanel), new PropertyMetadata(true, AllowChangeChanged));

        public NorrorelDockLayoutPanel()
        {
            HeaderBackgroundColor = NorrorelColor.LayoutPanel_Header;
        }

        /// <summary>
        /// Hiding the base Caption behind a private member stops callers using this type from
        /// setting it, because the caption comes from the binding made in OnInitialized.
        /// </summary>
        private new object Caption
        {
            get => base.Caption;
            set => base.Caption = value;
        }

        protected override void OnInitialized()
        {
            // Bindings are made before the base initialization runs, tying Caption and ToolTip to
            // the token's translated text.
            this.BindTo(CaptionProperty, () => TranslateToken.TokenTranslatedValue);
            this.BindTo(ToolTipProperty, () => TranslateToken.TokenTranslatedTooltip);
            base.OnInitialized();
        }

        public NorrorelColor HeaderBackgroundColor
        {
            get { return (NorrorelColor)GetValue(HeaderBackgroundColorProperty); }
            set { SetValue(HeaderBackgroundColorProperty, value); }
        }

        public bool Hidden
        {
            get { return (bool)GetValue(HiddenProperty); }
            set { SetValue(HiddenProperty, value); }
        }

        /// <summary>
        /// Hides or shows the view of this panel's root item through the owning DockLayoutManager,
        /// according to the new value. Does nothing while no manager is attached.
        /// </summary>
        private static void HiddenChangedCallback(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var x = (NorrorelDockLayoutPanel)d;
            var root = x.GetRoot();
            var manager = root?.GetDockLayoutManager();
            // With no manager the change is ignored, though the flag still holds the new value.
            if (manager == null) return;
            if ((bool)e.NewValue) manager.HideView(root);
            else manager.ShowView(root);
        }

        /// <summary>
        ///  <br>See also <xmp>ITranslateToken</xmp> definition</br>
        /// </summary>
        public NorrorelTranslateToken TranslateToken
        {
            get { return (NorrorelTranslateToken)GetValue(TranslateTokenProperty); }
            set { SetValue(TranslateTokenProperty, value); }
        }


        /// <summary>
        /// <br> Allow or disable interaction with panel </br>
        /// </summary>
        public bool AllowChange
        {
            get { return (bool)GetValue(AllowChangeProperty); }
            set { SetValue(AllowChangeProperty, value); }
        }

        private static void AllowChangeChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            NorrorelDockLayoutPanel root = (NorrorelDockLayoutPanel)d;
            // Example: AllowChange = false turns off minimize, hide, dock, float and close and
            // removes the close button, hide button and control box, and true turns all eight back
            // on.
            bool val = (bool)e.NewValue;
            root.AllowMinimize = val;
            root.AllowHide = val;
            root.AllowDock = val;
            root.AllowFloat = val;
            root.AllowClose = val;
            root.ShowCloseButton = val;
            root.ShowHideButton = val;
            root.ShowControlBox = val;
        }
    }
}
