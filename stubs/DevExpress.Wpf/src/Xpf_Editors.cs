// Stand-in for DevExpress WPF (DevExpress.Xpf.Editors), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Editors
{
    // Stand-in for DevExpress DevExpress.Xpf.Editors.BoolToVisibilityConverter.
    public class BoolToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => value is true ? Visibility.Visible : Visibility.Collapsed;
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => value is Visibility v && v == Visibility.Visible;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.AutoCompleteType.
    public enum AutoCompleteType { None, Strong }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.BaseEdit.
    public class BaseEdit : Control, IBaseEdit
    {
        public static readonly DependencyProperty BorderTemplateProperty = DependencyProperty.Register("BorderTemplate", typeof(ControlTemplate), typeof(BaseEdit), new PropertyMetadata(null));
        public ControlTemplate BorderTemplate { get => (ControlTemplate)GetValue(BorderTemplateProperty); set => SetValue(BorderTemplateProperty, value); }
        public static readonly DependencyProperty AllowNullInputProperty = DependencyProperty.Register("AllowNullInput", typeof(bool), typeof(BaseEdit), new PropertyMetadata(false));
        public bool AllowNullInput { get => (bool)GetValue(AllowNullInputProperty); set => SetValue(AllowNullInputProperty, value); }
        public static readonly DependencyProperty DisplayFormatStringProperty = DependencyProperty.Register("DisplayFormatString", typeof(object), typeof(BaseEdit), new PropertyMetadata(null));
        public dynamic DisplayFormatString { get => GetValue(DisplayFormatStringProperty); set => SetValue(DisplayFormatStringProperty, value); }
        public static readonly DependencyProperty DisplayTemplateProperty = DependencyProperty.Register("DisplayTemplate", typeof(DataTemplate), typeof(BaseEdit), new PropertyMetadata(null));
        public DataTemplate DisplayTemplate { get => (DataTemplate)GetValue(DisplayTemplateProperty); set => SetValue(DisplayTemplateProperty, value); }
        /// <summary>
        /// This is a stored string that nothing in the stub updates, whereas DevExpress derives the
        /// display text from EditValue and the display format.
        /// </summary>
        public string DisplayText { get; set; }
        /// <summary>
        /// None of these three events is raised in this stub, because EditValue is registered
        /// without a change callback. DevExpress raises EditValueChanging before a new value is
        /// taken (cancellable through IsCancel), EditValueChanged after it, and CustomDisplayText
        /// when the shown text is built.
        /// </summary>
        public event EventHandler<CustomDisplayTextEventArgs> CustomDisplayText;
        public event EditValueChangedEventHandler EditValueChanged;
        public event EventHandler<EditValueChangingEventArgs> EditValueChanging;
        public static readonly DependencyProperty EditValuePostDelayProperty = DependencyProperty.Register("EditValuePostDelay", typeof(object), typeof(BaseEdit), new PropertyMetadata(null));
        public dynamic EditValuePostDelay { get => GetValue(EditValuePostDelayProperty); set => SetValue(EditValuePostDelayProperty, value); }
        public static readonly DependencyProperty EditValuePostModeProperty = DependencyProperty.Register("EditValuePostMode", typeof(object), typeof(BaseEdit), new PropertyMetadata(null));
        public dynamic EditValuePostMode { get => GetValue(EditValuePostModeProperty); set => SetValue(EditValuePostModeProperty, value); }
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register("EditValue", typeof(object), typeof(BaseEdit), new PropertyMetadata(null));
        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(BaseEdit), new PropertyMetadata(false));
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public static readonly DependencyProperty NullTextProperty = DependencyProperty.Register("NullText", typeof(string), typeof(BaseEdit), new PropertyMetadata(null));
        public string NullText { get => (string)GetValue(NullTextProperty); set => SetValue(NullTextProperty, value); }
        public static readonly DependencyProperty NullValueProperty = DependencyProperty.Register("NullValue", typeof(object), typeof(BaseEdit), new PropertyMetadata(null));
        public dynamic NullValue { get => GetValue(NullValueProperty); set => SetValue(NullValueProperty, value); }
        /// <summary>
        /// The default here is false, whereas a DevExpress editor shows its border unless
        /// ShowBorder is set to false.
        /// </summary>
        public static readonly DependencyProperty ShowBorderProperty = DependencyProperty.Register("ShowBorder", typeof(bool), typeof(BaseEdit), new PropertyMetadata(false));
        public bool ShowBorder { get => (bool)GetValue(ShowBorderProperty); set => SetValue(ShowBorderProperty, value); }
        public bool ShowError { get; set; }
        public bool ShowErrorToolTip { get; set; }
        public static readonly DependencyProperty StyleSettingsProperty = DependencyProperty.Register("StyleSettings", typeof(object), typeof(BaseEdit), new PropertyMetadata(null));
        public dynamic StyleSettings { get => GetValue(StyleSettingsProperty); set => SetValue(StyleSettingsProperty, value); }
        private EditStrategyBase _editStrategy;
        protected internal EditStrategyBase EditStrategy => _editStrategy ??= CreateEditStrategy();
        protected virtual EditStrategyBase CreateEditStrategy() => new EditStrategyBase(this);
        public virtual void SelectAll() { }
        public static readonly RoutedEvent EditValueChangedEvent = EventManager.RegisterRoutedEvent("EditValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BaseEdit));
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.ButtonEdit.
    public class ButtonEdit : TextEdit
    {
        /// <summary>
        /// FormatDisplayText returns null and nothing here calls it, so no display text is ever
        /// formatted from the edit value.
        /// </summary>
        protected virtual string FormatDisplayText(object editValue, bool applyFormatting) => default;
        protected virtual void OnIsReadOnlyChanged() { }
        protected virtual void OnLoadedInternal() { }
        public static readonly DependencyProperty IsTextEditableProperty = DependencyProperty.Register("IsTextEditable", typeof(bool), typeof(ButtonEdit), new PropertyMetadata(false));
        public bool IsTextEditable { get => (bool)GetValue(IsTextEditableProperty); set => SetValue(IsTextEditableProperty, value); }
        public bool AllowDefaultButton { get; set; }
        /// <summary>
        /// The buttons and AllowDefaultButton are only stored, and this stub draws no buttons.
        /// DevExpress shows each ButtonInfo beside the text, plus a default button when
        /// AllowDefaultButton is set.
        /// </summary>
        public ObservableCollection<ButtonInfoBase> Buttons { get; } = new ObservableCollection<ButtonInfoBase>();
        public dynamic EditStrategy { get; set; }
        public dynamic EditValueType { get; set; }
        public dynamic RaiseEditValueChangedEvent(params object[] args) => null;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.ButtonInfo.
    public class ButtonInfo : ButtonInfoBase
    {
        public bool IsLeft { get; set; }
        /// <summary>
        /// Click is never raised and Command is never executed in this stub, whereas DevExpress
        /// raises Click and runs Command, with CommandParameter, when the button is pressed.
        /// </summary>
        public event RoutedEventHandler Click;
        public ICommand Command { get; set; }
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonInfo), new PropertyMetadata(null));
        public dynamic CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public dynamic GlyphKind { get; set; }
        public bool IsDefaultButton { get; set; }
        public ButtonKind ButtonKind { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.ButtonInfoBase.
    public class ButtonInfoBase : ContentControl
    {
        public new DataTemplate Template { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.ButtonKind.
    public enum ButtonKind { Simple }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.CheckEdit.
    public class CheckEdit : BaseEdit
    {
        public static readonly DependencyProperty CheckedGlyphProperty = DependencyProperty.Register("CheckedGlyph", typeof(object), typeof(CheckEdit), new PropertyMetadata(null));
        public dynamic CheckedGlyph { get => GetValue(CheckedGlyphProperty); set => SetValue(CheckedGlyphProperty, value); }
        /// <summary>
        /// IsChecked is a plain bool here with no link to EditValue. In DevExpress it is a nullable
        /// bool kept in step with EditValue, where null means the indeterminate state.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(CheckEdit), new PropertyMetadata(false));
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public static readonly DependencyProperty UncheckedGlyphProperty = DependencyProperty.Register("UncheckedGlyph", typeof(object), typeof(CheckEdit), new PropertyMetadata(null));
        public dynamic UncheckedGlyph { get => GetValue(UncheckedGlyphProperty); set => SetValue(UncheckedGlyphProperty, value); }
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(CheckEdit), new PropertyMetadata(null));
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.CheckedTokenComboBoxStyleSettings.
    public class CheckedTokenComboBoxStyleSettings
    {
        public dynamic NewTokenPosition { get; set; }
        public string NewTokenText { get; set; }
        public bool AllowEditTokens { get; set; }
        public dynamic FilterOutSelectedTokens { get; set; }
        public bool ShowTokenButtons { get; set; }
        public ControlTemplate TokenBorderTemplate { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.ComboBoxEdit.
    public class ComboBoxEdit : LookUpEditBase
    {
        protected virtual void OnItemsSourceChanged(object oldvalue, object itemsSource) { }
        protected virtual void OnPopupOpened() { }
        public bool AutoComplete { get; set; }
        public dynamic ClearSelectionOnBackspace { get; set; }
        public dynamic ImmediatePopup { get; set; }
        public bool IsCaseSensitiveFilter { get; set; }
        public dynamic PopupElement { get; set; }
        public double PopupMaxHeight { get; set; }
        public double PopupMinHeight { get; set; }
        public dynamic SelectAllOnAcceptPopup { get; set; }
        public bool ShowNullText { get; set; }
        public dynamic ValidateOnEnterKeyPressed { get; set; }
        public dynamic ValidateOnTextInput { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.CommandButtonInfo.
    public class CommandButtonInfo : ButtonInfo
    {
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(CommandButtonInfo), new PropertyMetadata(null));
        public dynamic CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandButtonInfo), new PropertyMetadata(null));
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.ContentDisplayMode.
    public enum ContentDisplayMode { Value }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.CustomDisplayTextEventArgs.
    public class CustomDisplayTextEventArgs : RoutedEventArgs
    {
        public string DisplayText { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.CustomPalette.
    public class CustomPalette : Palette
    {
        public CustomPalette() { }
        public CustomPalette(object name, IEnumerable<Color> colors) { Name = name; Colors.AddRange(colors); }
        public object Name { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.DateEdit.
    public class DateEdit : PopupBaseEdit
    {
        /// <summary>
        /// This is declared as a new virtual method returning null rather than as an override.
        /// BaseEdit.EditStrategy therefore never calls it and still builds a plain
        /// EditStrategyBase, whereas a DevExpress DateEdit supplies its own date edit strategy.
        /// </summary>
        protected virtual EditStrategyBase CreateEditStrategy() => default;
        protected virtual bool IsClosePopupWithAcceptGesture(Key key, ModifierKeys modifiers) => default;
        protected virtual void OnIsReadOnlyChanged() { }
        public dynamic ClosePopupOnLostFocus { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.DateEditNavigatorWithTimePickerStyleSettings.
    public class DateEditNavigatorWithTimePickerStyleSettings
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.DateEditStrategy.
    public class DateEditStrategy : TextEditStrategy
    {
        protected virtual object GetDefaultValue() => default;
        public DateEditStrategy(DateEdit editor) : base(editor) { }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.DateEditTimePickerStyleSettings.
    public class DateEditTimePickerStyleSettings
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.EditStrategyBase.
    public class EditStrategyBase
    {
        public EditStrategyBase(BaseEdit editor) { Editor = editor; }
        public BaseEdit Editor { get; }
        public bool IsValueChanged { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.EditValueChangedEventArgs.
    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        public dynamic NewValue { get; set; }
        public dynamic OldValue { get; set; }
        public EditValueChangedEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.EditValueChangedEventHandler.
    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    // Stand-in for DevExpress DevExpress.Xpf.Editors.EditValueChangingEventArgs.
    public class EditValueChangingEventArgs : RoutedEventArgs
    {
        public bool IsCancel { get; set; }
        public dynamic NewValue { get; set; }
        public dynamic OldValue { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.FontEdit.
    public class FontEdit : ComboBoxEdit
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.GlyphKind.
    public enum GlyphKind { Apply, Cancel, None, User }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.HyperlinkEdit.
    public class HyperlinkEdit : TextEditBase
    {
        public TextTrimming TextTrimming { get; set; }
        /// <summary>
        /// This event is never raised in this stub, whereas DevExpress raises it when the user
        /// activates the hyperlink.
        /// </summary>
        public event EventHandler RequestNavigation;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.IBaseEdit.
    public interface IBaseEdit
    {
        void SelectAll();
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.ImageCheckEditStyleSettings.
    public class ImageCheckEditStyleSettings
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.InplaceBaseEdit.
    public class InplaceBaseEdit
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.ListBoxEdit.
    public class ListBoxEdit : BaseEdit
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.LookUpEditBase.
    // Stand-in for DevExpress.Xpf.Editors.ListItemCollection: the items of a list editor.
    public class ListItemCollection : ObservableCollection<object>
    {
        public void AddRange(object[] items)
        {
            foreach (var item in items)
                Add(item);
        }
    }

    public class LookUpEditBase : PopupBaseEdit
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(LookUpEditBase), new PropertyMetadata(null));
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public DevExpress.Data.Filtering.FilterCondition FilterCondition { get; set; }
        public static readonly DependencyProperty AssignNullValueOnClearingEditTextProperty = DependencyProperty.Register("AssignNullValueOnClearingEditText", typeof(bool), typeof(LookUpEditBase), new PropertyMetadata(false));
        public bool AssignNullValueOnClearingEditText { get => (bool)GetValue(AssignNullValueOnClearingEditTextProperty); set => SetValue(AssignNullValueOnClearingEditTextProperty, value); }
        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register("DisplayMember", typeof(string), typeof(LookUpEditBase), new PropertyMetadata(null));
        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }
        public static readonly DependencyProperty IncrementalFilteringProperty = DependencyProperty.Register("IncrementalFiltering", typeof(object), typeof(LookUpEditBase), new PropertyMetadata(null));
        public dynamic IncrementalFiltering { get => GetValue(IncrementalFilteringProperty); set => SetValue(IncrementalFilteringProperty, value); }
        public static readonly DependencyProperty ValueMemberProperty = DependencyProperty.Register("ValueMember", typeof(string), typeof(LookUpEditBase), new PropertyMetadata(null));
        public string ValueMember { get => (string)GetValue(ValueMemberProperty); set => SetValue(ValueMemberProperty, value); }
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(LookUpEditBase), new PropertyMetadata(null));
        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public ListItemCollection Items { get; } = new ListItemCollection();
        public event RoutedEventHandler SelectedIndexChanged;
        /// <summary>
        /// Changing SelectedIndex raises SelectedIndexChanged with bare RoutedEventArgs. The
        /// default of -1 means no selection, and setting the same index twice raises it once, since
        /// WPF calls the callback only on a real change. SelectedIndex, SelectedItem, EditValue,
        /// Items and ItemsSource are not kept in step here. For example, setting SelectedIndex to 2
        /// leaves SelectedItem null, whereas DevExpress updates all of them together.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(LookUpEditBase), new PropertyMetadata(-1, (d, e) => ((LookUpEditBase)d).SelectedIndexChanged?.Invoke(d, new RoutedEventArgs())));
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.MaskType.
    public enum MaskType { Numeric, RegEx }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.NewTokenPosition.
    public enum NewTokenPosition { Far, None }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.NumericMaskOptions.
    public static class NumericMaskOptions
    {
        public static readonly DependencyProperty AlwaysShowDecimalSeparatorProperty = DependencyProperty.Register("AlwaysShowDecimalSeparator", typeof(object), typeof(NumericMaskOptions), new PropertyMetadata(null));
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.OpenPopupEventArgs.
    public class OpenPopupEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.PasswordBoxEdit.
    public class PasswordBoxEdit : TextEditBase
    {
        protected virtual void OnIsReadOnlyChanged() { }
        public ControlTemplate EditTemplate { get; set; }
        public dynamic PasswordChar { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.PopupBaseEdit.
    public class PopupBaseEdit : ButtonEdit
    {
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(PopupBaseEdit), new PropertyMetadata(false));
        public bool IsPopupOpen { get => (bool)GetValue(IsPopupOpenProperty); set => SetValue(IsPopupOpenProperty, value); }
        public void ClosePopup() => IsPopupOpen = false;
        /// <summary>
        /// Each read builds a new command whose only effect is to set IsPopupOpen to true. It does
        /// not check IsReadOnly or ShowPopupIfReadOnly, which DevExpress checks before opening a
        /// read-only editor's popup, and no popup is shown.
        /// </summary>
        public ICommand OpenPopupCommand => new DevExpress.Mvvm.Native.DelegateCommandFactory.ActionCommand(_ => IsPopupOpen = true);
        protected virtual bool IsClosePopupWithAcceptGesture(Key key, ModifierKeys modifiers) => default;
        /// <summary>
        /// Nothing calls OnPopupClosed or OnPopupOpened in this stub, because IsPopupOpen has no
        /// change callback. DevExpress calls them as the popup closes and opens.
        /// </summary>
        protected virtual void OnPopupClosed() { }
        protected virtual void OnPopupOpened() { }
        public static readonly DependencyProperty PopupContentTemplateProperty = DependencyProperty.Register("PopupContentTemplate", typeof(ControlTemplate), typeof(PopupBaseEdit), new PropertyMetadata(null));
        public ControlTemplate PopupContentTemplate { get => (ControlTemplate)GetValue(PopupContentTemplateProperty); set => SetValue(PopupContentTemplateProperty, value); }
        public static readonly DependencyProperty ShowPopupIfReadOnlyProperty = DependencyProperty.Register("ShowPopupIfReadOnly", typeof(bool), typeof(PopupBaseEdit), new PropertyMetadata(false));
        public bool ShowPopupIfReadOnly { get => (bool)GetValue(ShowPopupIfReadOnlyProperty); set => SetValue(ShowPopupIfReadOnlyProperty, value); }
        public dynamic FocusPopupOnOpen { get; set; }
        public dynamic PopupCloseMode { get; set; }
        public dynamic PopupFooterButtons { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.PopupCloseMode.
    public enum PopupCloseMode { Normal }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.PopupColorEdit.
    public class PopupColorEdit : PopupBaseEdit
    {
        public ObservableCollection<Palette> Palettes { get; } = new ObservableCollection<Palette>();
        public double PopupMaxHeight { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.PopupFooterButtons.
    public enum PopupFooterButtons { None, OkCancel }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.PostMode.
    public enum PostMode { Delayed, Immediate }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.PredefinedPalette.
    public class PredefinedPalette : Palette
    {
        public dynamic TypeNameSerializable { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.ProgressBarEdit.
    public class ProgressBarEdit : BaseEdit
    {
        public dynamic ContentDisplayMode { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.RadioListBoxEditStyleSettings.
    public class RadioListBoxEditStyleSettings
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.SpinEdit.
    public class SpinEdit : ButtonEdit
    {
        /// <summary>
        /// MinValue, MaxValue and Increment are only stored. Nothing here clamps EditValue to the
        /// range or spins by Increment, whereas DevExpress keeps the value within MinValue and
        /// MaxValue and steps it by Increment.
        /// </summary>
        public decimal? MinValue { get; set; }
        public decimal? MaxValue { get; set; }
        public decimal Increment { get; set; } = 1m;
        public bool AllowRoundOutOfRangeValue { get; set; }
        public bool IsFloatValue { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.TextEdit.
    public class TextEdit : TextEditBase
    {
        /// <summary>
        /// This always returns false without validating anything, whereas DevExpress runs the
        /// editor's validation and reports whether the value passed.
        /// </summary>
        public virtual bool DoValidate() => default;
        /// <summary>
        /// Nothing calls this in this stub, because IsReadOnly has no change callback, whereas
        /// DevExpress calls it when IsReadOnly changes.
        /// </summary>
        protected virtual void OnIsReadOnlyChanged() { }
        public static readonly DependencyProperty AllowSpinOnMouseWheelProperty = DependencyProperty.Register("AllowSpinOnMouseWheel", typeof(bool), typeof(TextEdit), new PropertyMetadata(false));
        public bool AllowSpinOnMouseWheel { get => (bool)GetValue(AllowSpinOnMouseWheelProperty); set => SetValue(AllowSpinOnMouseWheelProperty, value); }
        public static readonly DependencyProperty MaskAutoCompleteProperty = DependencyProperty.Register("MaskAutoComplete", typeof(object), typeof(TextEdit), new PropertyMetadata(null));
        public dynamic MaskAutoComplete { get => GetValue(MaskAutoCompleteProperty); set => SetValue(MaskAutoCompleteProperty, value); }
        /// <summary>
        /// Mask, MaskType and the other mask settings are only stored, and no input is masked or
        /// formatted in this stub.
        /// </summary>
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof(string), typeof(TextEdit), new PropertyMetadata(null));
        public string Mask { get => (string)GetValue(MaskProperty); set => SetValue(MaskProperty, value); }
        public static readonly DependencyProperty MaskTypeProperty = DependencyProperty.Register("MaskType", typeof(object), typeof(TextEdit), new PropertyMetadata(null));
        public dynamic MaskType { get => GetValue(MaskTypeProperty); set => SetValue(MaskTypeProperty, value); }
        public static readonly DependencyProperty MaskUseAsDisplayFormatProperty = DependencyProperty.Register("MaskUseAsDisplayFormat", typeof(bool), typeof(TextEdit), new PropertyMetadata(false));
        public bool MaskUseAsDisplayFormat { get => (bool)GetValue(MaskUseAsDisplayFormatProperty); set => SetValue(MaskUseAsDisplayFormatProperty, value); }
        public dynamic AcceptsReturn { get; set; }
        public dynamic EditCore { get; set; }
        public dynamic HorizontalScrollBarVisibility { get; set; }
        public dynamic MaskCulture { get; set; }
        /// <summary>
        /// Select and SelectAll act on EditBox, a TextBox made with the editor that nothing in this
        /// stub links to Text or EditValue. The selection therefore does not reflect the editor's
        /// value, as it does in DevExpress.
        /// </summary>
        public void Select(int start, int length) => EditBox.Select(start, length);
        public dynamic SelectAllOnGotFocus { get; set; }
        public dynamic SelectAllOnMouseUp { get; set; }
        public dynamic SelectionStart { get; set; }
        public dynamic VerticalScrollBarVisibility { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.TextEditBase.
    public class TextEditBase : BaseEdit
    {
        public override void SelectAll() => EditBox.SelectAll();
        public void Clear() { EditValue = null; }
        public static readonly DependencyProperty EditNonEditableTemplateProperty = DependencyProperty.Register("EditNonEditableTemplate", typeof(ControlTemplate), typeof(TextEditBase), new PropertyMetadata(null));
        public ControlTemplate EditNonEditableTemplate { get => (ControlTemplate)GetValue(EditNonEditableTemplateProperty); set => SetValue(EditNonEditableTemplateProperty, value); }
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(object), typeof(TextEditBase), new PropertyMetadata(null));
        public dynamic MaxLength { get => GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        /// <summary>
        /// Text is its own dependency property with no link to EditValue here, so setting one
        /// leaves the other unchanged. DevExpress keeps Text and EditValue in step.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextEditBase), new PropertyMetadata(null));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(object), typeof(TextEditBase), new PropertyMetadata(null));
        public dynamic TextWrapping { get => GetValue(TextWrappingProperty); set => SetValue(TextWrappingProperty, value); }
        protected internal TextBox EditBox { get; } = new TextBox();
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.ToggleSwitch.
    public class ToggleSwitch : BaseEdit
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.TokenComboBoxStyleSettings.
    public class TokenComboBoxStyleSettings
    {
        public dynamic NewTokenPosition { get; set; }
        public string NewTokenText { get; set; }
        public bool AllowEditTokens { get; set; }
        public ControlTemplate TokenBorderTemplate { get; set; }
        public bool ShowTokenButtons { get; set; }
        public bool EnableTokenWrapping { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.ValidationSettings.
    public static class ValidationSettings
    {
        public static readonly DependencyProperty IsValidationEnabledProperty =
            DependencyProperty.RegisterAttached("IsValidationEnabled", typeof(bool), typeof(ValidationSettings), new PropertyMetadata(true));

        public static bool GetIsValidationEnabled(DependencyObject element) => (bool)element.GetValue(IsValidationEnabledProperty);

        public static void SetIsValidationEnabled(DependencyObject element, bool value) => element.SetValue(IsValidationEnabledProperty, value);
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.EditorControl.
    public class EditorControl
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Palette.
    public abstract class Palette
    {
        public List<Color> Colors { get; } = new List<Color>();
        public Color this[int index] => Colors[index];
        public int Count => Colors.Count;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.SearchControl.
    public class SearchControl : Control
    {
        public string SearchText { get; set; }
    }
}
