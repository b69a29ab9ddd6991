/*
 * Extends the DevExpress dock layout manager so its layout is saved and restored through an
 * attached IControlUserSetting object. The control is registered with that object on load and
 * whenever UserSettings gets a new value, refreshed after each finished dock operation, and
 * unregistered on unload. Saved state moves as a JSON string from ReadUserSettingsFromControl to
 * ApplyUserSettingsToControl, and a "Reset layout" menu entry asks the same object to restore the
 * initial settings.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings.Controls;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core.Serialization;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using Newtonsoft.Json;
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelDockControl : DockLayoutManager, ISupportsUserSettings
    {
        public NorrorelDockControl()
        {
            ClosedPanelsBarVisibility = ClosedPanelsBarVisibility.Manual;

            Loaded += (s, e) =>
            {
                UserSettings?.Register(this);
            };
            // Each completed docking operation pushes the new layout to the settings object, so
            // the stored layout follows user changes.
            DockOperationCompleted += (s, e) =>
            {
                UserSettings?.RefreshUserSetting(this);
            };
            Unloaded += (s, e) =>
            {
                UserSettings?.Unregister(this, true);
            };

            FloatingMode = FloatingMode.Desktop;
            // Sends DevExpress layout serialization through AllowPropertySerialize so that single
            // properties can be left out of saved and restored layouts.
            AddHandler(DXSerializer.AllowPropertyEvent, new AllowPropertyEventHandler(AllowPropertySerialize));
        }

        
        protected override void OnInitialized()
        {
            base.OnInitialized();
            
            BarButtonItem resetCustomization = new BarButtonItem()
            {
                Name = "Reset",
                Content = "Reset layout",
            };
            resetCustomization.ItemClick += (object sender, ItemClickEventArgs args) =>
            {
                UserSettings?.ResetInitialSettingsToControl(this);
            };
            // One item instance goes into both menus, so a single click handler serves both.
            ContextMenuCustomizations.Add(resetCustomization);
            ItemSelectorMenuCustomizations.Add(resetCustomization);
        }

        private void AllowPropertySerialize(object sender, AllowPropertyEventArgs e)
        {
            // FloatingMode is left out so a restored layout cannot replace the Desktop mode set in
            // the constructor.
            if (e.DependencyProperty == DockLayoutManager.FloatingModeProperty)
            {
                // Prevent serialization and deserialization of the current property
                e.Allow = false;
            }
        }

        public string ReadUserSettingsFromControl()
        { 
            NorrorelDockControlSettings data = new NorrorelDockControlSettings(this);
            return data.ToJson();
        }

        public void ApplyUserSettingsToControl(string serializedSettings)
        {           // Check if settings are empty/null
            // Null or empty means nothing was stored, and the current layout stays as it is.
            if (string.IsNullOrEmpty(serializedSettings))
            {
                // No settings to apply - skip initialization
                return;
            }

            // Parses JSON made by ReadUserSettingsFromControl, and the resulting settings object
            // writes its values onto this control.
            NorrorelDockControlSettings data = serializedSettings.FromJson<NorrorelDockControlSettings>();
            data.ApplySettings(this);
        }

        public static readonly DependencyProperty UserSettingsProperty = DependencyProperty.Register(nameof(UserSettings), typeof(IControlUserSetting), typeof(NorrorelDockControl), new PropertyMetadata(default(IControlUserSetting),
           new PropertyChangedCallback((DependencyObject s, DependencyPropertyChangedEventArgs e) => (e.NewValue as IControlUserSetting)?.Register((NorrorelDockControl)s))));

        public IControlUserSetting UserSettings
        {
            get => (IControlUserSetting)GetValue(UserSettingsProperty);
            set => SetValue(UserSettingsProperty, value);
        }
    }
}
