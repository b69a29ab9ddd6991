// Stand-in for DevExpress WPF (DevExpress.Xpf.Editors.Settings), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Editors.Settings
{
    // Stand-in for DevExpress DevExpress.Xpf.Editors.Settings.BaseEditSettings.
    public class BaseEditSettings : FrameworkContentElement
    {
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(EditSettingsHorizontalAlignment), typeof(BaseEditSettings), new PropertyMetadata(EditSettingsHorizontalAlignment.Default));
        public EditSettingsHorizontalAlignment HorizontalContentAlignment { get => (EditSettingsHorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); set => SetValue(HorizontalContentAlignmentProperty, value); }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Settings.CheckEditSettings.
    public class CheckEditSettings : BaseEditSettings
    {
        public dynamic CheckedGlyph { get; set; }
        public dynamic StyleSettings { get; set; }
        public dynamic UncheckedGlyph { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Settings.ComboBoxEditSettings.
    public class ComboBoxEditSettings : LookUpEditSettingsBase
    {
        public double PopupMaxHeight { get; set; }
        public dynamic ApplyItemTemplateToSelectedItem { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Settings.DateEditSettings.
    public class DateEditSettings : PopupBaseEditSettings
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.
    public enum EditSettingsHorizontalAlignment { Default, Left, Center, Right, Stretch }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Settings.LookUpEditSettingsBase.
    public class LookUpEditSettingsBase : PopupBaseEditSettings
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(LookUpEditSettingsBase), new PropertyMetadata(null));
        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Settings.SpinEditSettings.
    public class SpinEditSettings : ButtonEditSettings
    {
        /// <summary>
        /// These are plain properties in this stub, so a XAML binding on them fails to load, unlike
        /// DevExpress, where the range settings are dependency properties.
        /// </summary>
        public bool IsFloatValue { get; set; }
        public dynamic MinValue { get; set; }
        public dynamic MaxValue { get; set; }
        public bool AllowRoundOutOfRangeValue { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Settings.TextEditSettings.
    public class TextEditSettings : BaseEditSettings
    {
        /// <summary>
        /// Plain auto-properties here, so binding Mask, MaskType or DisplayFormat from XAML fails,
        /// unlike DevExpress, where they are dependency properties.
        /// </summary>
        public bool AllowSpinOnMouseWheel { get; set; }
        public dynamic MaskType { get; set; }
        public string Mask { get; set; }
        public string DisplayFormat { get; set; }
        public bool MaskUseAsDisplayFormat { get; set; }
        public bool AllowNullInput { get; set; }
        public dynamic MaskAutoComplete { get; set; }
        public dynamic MaxLength { get; set; }
        public bool ShowTooltipForTrimmedText { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Settings.PopupBaseEditSettings.
    public class PopupBaseEditSettings : ButtonEditSettings
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Settings.ButtonEditSettings.
    public class ButtonEditSettings : TextEditSettings
    {
        public ObservableCollection<ButtonInfoBase> Buttons { get; } = new ObservableCollection<ButtonInfoBase>();
    }
}
