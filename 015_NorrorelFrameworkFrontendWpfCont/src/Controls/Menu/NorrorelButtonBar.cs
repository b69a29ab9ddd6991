/*
 * Configures a DevExpress toolbar as a horizontal button bar with customization turned off, and
 * builds its items from a NorrorelMenuItemCollection. Assigning Buttons throws away the previous
 * NorrorelMenuControlBuilder, makes a new one and sets ItemsSource to the bar items it produces.
 * ButtonBarStyle and IsExpanded both go through ApplyStyle, which sets the display mode and glyph
 * size. Whichever of the two changed last decides the look. The builder is kept in a field so it
 * can be disposed when Buttons is replaced or the control is unloaded.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums.ButtonBar;
using DevExpress.Xpf.Bars;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Menu
{
    public class NorrorelButtonBar : ToolBarControl
    {
        public NorrorelButtonBar()
        {
            AllowCustomizationMenu = false;
            AllowQuickCustomization = false;
            Orientation = Orientation.Horizontal;
            this.Unloaded += OnUnloaded;
            // Property-changed callbacks do not run for a default value, so the default Large
            // style is applied here by hand.
            this.ApplyStyle(ButtonBarStyle);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Disposes the builder from the last Buttons assignment but keeps the reference. The
            // next Buttons change disposes it again before creating a new one.
            _controlBuilder?.Dispose();
        }

        public string AutomationID
        {
            get { return (string)GetValue(AutomationIDProperty); }
            set { SetValue(AutomationIDProperty, value); }
        }
        public static readonly DependencyProperty AutomationIDProperty =
            DependencyProperty.Register(nameof(AutomationID), typeof(string), typeof(NorrorelButtonBar), new PropertyMetadata(null, OnAutomationIDChanged));

        private static void OnAutomationIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var buttonBar = (NorrorelButtonBar)d;
            var automationID = (string)e.NewValue;

            // The id is written to the inner Bar of the base toolbar control, not to this control,
            // so UI automation finds it on the bar element.
            buttonBar.Bar.SetValue(AutomationProperties.AutomationIdProperty, automationID);
        }

        public NorrorelMenuItemCollection Buttons
        {
            get { return (NorrorelMenuItemCollection)GetValue(ButtonsProperty); }
            set { SetValue(ButtonsProperty, value); }
        }

        public static readonly DependencyProperty ButtonsProperty =
            DependencyProperty.Register(nameof(Buttons), typeof(NorrorelMenuItemCollection), typeof(NorrorelButtonBar), new PropertyMetadata(null, OnButtonItemsChanged));

        private NorrorelMenuControlBuilder _controlBuilder;
        /// <summary>
        /// Rebuilds every item whenever the whole Buttons collection object is replaced. Changes
        /// made inside the same collection instance do not reach this callback.
        /// </summary>
        private static void OnButtonItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var buttonBar = (NorrorelButtonBar)d;
            var menuItemCollection = (NorrorelMenuItemCollection)e.NewValue;

            buttonBar._controlBuilder?.Dispose();
            // A new builder is created even when the new collection is null or empty. Unload
            // therefore always has a current builder to dispose after the first assignment.
            buttonBar._controlBuilder = new NorrorelMenuControlBuilder();

            // Null and empty collections both clear ItemsSource rather than leaving the old
            // buttons on the bar.
            if (menuItemCollection.IsNullOrEmpty())
            {
                buttonBar.ItemsSource = null;
                return;
            }

            var items = new List<IBarItem>();
            buttonBar._controlBuilder.AddChildren(items, menuItemCollection, style: ToolBarStyle.ButtonBar);
            buttonBar.ItemsSource = items;
        }

        public NorrorelButtonBarStyle ButtonBarStyle
        {
            get { return (NorrorelButtonBarStyle)GetValue(ButtonBarStyleProperty); }
            set { SetValue(ButtonBarStyleProperty, value); }
        }

        public static readonly DependencyProperty ButtonBarStyleProperty =
            DependencyProperty.Register(nameof(ButtonBarStyle), typeof(NorrorelButtonBarStyle), typeof(NorrorelButtonBar), new PropertyMetadata(NorrorelButtonBarStyle.Large, ButtonBarStyleChanged));

        private static void ButtonBarStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var norrorelButtonBar = (NorrorelButtonBar)d;
            var style = (NorrorelButtonBarStyle)e.NewValue;
            // The null check on style skips ApplyStyle when the property is cleared, so the bar
            // keeps the display settings it already has.
            if (norrorelButtonBar != null && style != null)
            {
                norrorelButtonBar.ApplyStyle(style);
            }
        }

        private void ApplyStyle(NorrorelButtonBarStyle style)
        {
            // Maps the bar's display mode: TextBelow gives Content, OnlyText gives
            // ContentAndGlyph, and any other value gives Default.
            BarItemDisplayMode = style.DisplayMode == ButtonBarDisplayMode.TextBelow ? BarItemDisplayMode.Content : style.DisplayMode == ButtonBarDisplayMode.OnlyText ? BarItemDisplayMode.ContentAndGlyph : BarItemDisplayMode.Default;
            // Small and Large map to the DevExpress glyph sizes of the same name. Any other value
            // falls back to Default.
            GlyphSize = style.GlyphSize == ButtonBarGlyphSize.Small ? DevExpress.Xpf.Bars.GlyphSize.Small : style.GlyphSize == ButtonBarGlyphSize.Large ? DevExpress.Xpf.Bars.GlyphSize.Large : DevExpress.Xpf.Bars.GlyphSize.Default;
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(NorrorelButtonBar), new PropertyMetadata(true, OnExpandedChanged));

        private static void OnExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var norrorelButtonBar = (NorrorelButtonBar)d;
            var expanded = (bool)e.NewValue;
            // true applies Large and false applies Small, replacing whatever ButtonBarStyle set,
            // although the ButtonBarStyle property value itself stays unchanged. The default of
            // true never triggers this callback.
            norrorelButtonBar.ApplyStyle(expanded ? NorrorelButtonBarStyle.Large : NorrorelButtonBarStyle.Small);
        }
    }
}
