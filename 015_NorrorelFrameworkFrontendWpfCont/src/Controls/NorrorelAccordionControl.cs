/*
 * Wraps the DevExpress accordion so that one NorrorelAccordionContext drives it: setting
 * AccordionContext binds the items, the selected item and the user-settings store from that
 * context. Items are read as NorrorelAccordionMenuItem objects with children under SubItems, and
 * selection is limited to sub-items. The store registers the control when assigned and on Loaded,
 * and unregisters it on Unloaded or when replaced. ReadUserSettingsFromControl and
 * ApplyUserSettingsToControl turn the control's state into JSON and back. A header button is bound
 * two-way to ExpandedOverride.
 */
using System.Linq.Expressions;
using System.Windows;
using DevExpress.Xpf.Accordion;
using Norrorel.Framework.Frontend.Classes.Accordion;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Extensions;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelAccordionControl : AccordionControl, ISupportsUserSettings
    {
        public NorrorelAccordionControl()
        {
            // Clicking an item while the accordion is collapsed runs no built-in action.
            CollapsedItemClickAction = CollapsedItemClickAction.None;
            BringSelectedItemIntoView = true;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // FindResource throws if no resource with this key is reachable, so the style must be
            // available when the control is constructed.
            this.ItemContainerStyle = (Style)FindResource("AccordionItemContainerStyle");
            this.ChildrenPath = "SubItems";
            SetHeaderTemplate();
            AllowVirtualization = false;
            SelectionUnit = SelectionUnit.SubItem;
            // Only items carrying a command can be selected; every item must be a
            // NorrorelAccordionMenuItem or the cast throws.
            CanSelectItem += NorrorelAccordionControl_CanSelectItem;
        }

        private void NorrorelAccordionControl_CanSelectItem(object sender, CanSelectItemEventArgs e)
        {
            e.CanSelect = ((NorrorelAccordionMenuItem)e.Item).Command is not null;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Both this handler and OnUserSettingsChanged call Register, so the store is told
            // about the control on assignment and again on each load.
            this.UserSettings?.Register(this);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.UserSettings?.Unregister(this, true);
        }

        private void SetHeaderTemplate()
        {
            this.ShowHeader = true;
            // The header is a code-built template whose only element is an expander button; its
            // IsExpanded follows ExpandedOverride both ways, so clicking it writes back to this
            // control.
            var headerTemplate = new DataTemplate();
            var button = new FrameworkElementFactory(typeof(NorrorelExpanderButton));
            button.SetBinding(NorrorelExpanderButton.IsExpandedProperty,
                new Binding("ExpandedOverride") { Source = this, Mode = BindingMode.TwoWay });
            button.SetValue(MarginProperty, new Thickness(3, 0, 0, 40));
            headerTemplate.VisualTree = button;
            this.HeaderContentTemplate = headerTemplate;
        }

        public static readonly DependencyProperty ExpandedOverrideProperty = DependencyProperty.Register(
            "ExpandedOverride", typeof(bool), typeof(NorrorelAccordionControl), new PropertyMetadata(false));

        public bool ExpandedOverride
        {
            get { return (bool)GetValue(ExpandedOverrideProperty); }
            set
            {
                // Bindings and XAML write the dependency property directly, so this check and
                // RaisePropertyChanged run only for code calling this setter, not for the header
                // binding.
                if (ExpandedOverride == value)
                {
                    return;
                }

                SetValue(ExpandedOverrideProperty, value);
                RaisePropertyChanged(nameof(ExpandedOverride));
            }
        }

        public static readonly DependencyProperty AccordionContextProperty = DependencyProperty.Register(
            nameof(AccordionContext), typeof(NorrorelAccordionContext), typeof(NorrorelAccordionControl), new(null, ContextChangedCallback));

        private static void ContextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (NorrorelAccordionControl)d;

            var newValue = e.NewValue;
            var ctx = newValue as NorrorelAccordionContext;
            // A null or non-context value returns here and leaves the bindings from any previous
            // context in place.
            if (ctx == null)
            {
                return;
            }
            self.BindTo(AccordionControl.ItemsSourceProperty, () => ctx.Items, BindingMode.OneWay);
            self.BindTo(AccordionControl.SelectedItemProperty, () => ctx.SelectedItem);
            // Binding UserSettings fires OnUserSettingsChanged, which registers the control with
            // the context's store.
            self.BindTo(UserSettingsProperty, () => ctx.UserSettings, BindingMode.OneWay);
        }

        public NorrorelAccordionContext AccordionContext
        {
            get { return (NorrorelAccordionContext)GetValue(AccordionContextProperty); }
            set
            {
                if (Equals(AccordionContext, value))
                {
                    return;
                }

                SetValue(AccordionContextProperty, value);
                RaisePropertyChanged(nameof(AccordionContext));
            }
        }

        public string ReadUserSettingsFromControl()
        {
            return new NorrorelAccordionControlSettings(this).ToJson();
        }

        public void ApplyUserSettingsToControl(string serializedSettings)
        {
            // Null or empty text leaves the control as it is; otherwise the JSON becomes a
            // settings object that applies itself to this control.
            if (!string.IsNullOrEmpty(serializedSettings))
            {
                serializedSettings.FromJson<NorrorelAccordionControlSettings>().ApplySettings(this);
            }
        }

        public static readonly DependencyProperty UserSettingsProperty = DependencyProperty.Register(
            nameof(UserSettings), typeof(IControlUserSetting), typeof(NorrorelAccordionControl),
            new PropertyMetadata(null, OnUserSettingsChanged));

        private static void OnUserSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Unregisters from the old store before registering with the new one; a null on either
            // side is skipped.
            var control = (NorrorelAccordionControl)d;
            (e.OldValue as IControlUserSetting)?.Unregister(control, true);
            (e.NewValue as IControlUserSetting)?.Register(control);
        }

        public IControlUserSetting UserSettings
        {
            get { return (IControlUserSetting)GetValue(UserSettingsProperty); }
            set
            {
                if (Equals(UserSettings, value))
                {
                    return;
                }

                SetValue(UserSettingsProperty, value);
                RaisePropertyChanged(nameof(UserSettings));
            }
        }
    }
}
