/*
 * A DevExpress popup editor that shows ItemsSource as a list of checkable rows, for either single
 * or multiple selection. Each time the popup opens, UpdateSelectionValues wraps every item in a
 * SelectionValue whose Checked state reflects the current EditValue, and exposes the rows through
 * a filterable view. When the popup closes in Normal mode, UpdateEditValue writes the checked rows
 * back to EditValue: a single object in single-select mode, or a List<object> otherwise. The rows
 * are a working copy, so ticks made while the popup is open reach EditValue only on that close.
 * Both edit templates are looked up by resource key in the constructor.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Caliburn.Micro;
using DevExpress.Xpf.Editors;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// Besides the dependency properties, the CLR setters raise INotifyPropertyChanged, which
    /// template bindings to plain properties such as ShowClearAndRemovePipe depend on. Values set
    /// from XAML or through a binding go straight to SetValue and skip those setter notifications;
    /// only the registered change callbacks run in that case.
    /// </summary>
    public class NorrorelRoundedComboBox : PopupBaseEdit, IHasAutomationId, INotifyPropertyChanged
    {
        /// <summary>
        /// Registered read-only, so only the private setter below can write through this key; other
        /// code reads the value through SearchPlaceholderProperty and cannot assign it.
        /// </summary>
        private static readonly DependencyPropertyKey SearchPlaceholderPropertyKey = DependencyProperty.RegisterReadOnly(nameof(SearchPlaceholder),
                                                                                                                         typeof(string),
                                                                                                                         typeof(NorrorelRoundedComboBox),
                                                                                                                         new PropertyMetadata(null));

        public static readonly DependencyProperty SearchPlaceholderProperty = SearchPlaceholderPropertyKey.DependencyProperty;

        public string SearchPlaceholder
        {
            get => (string)GetValue(SearchPlaceholderProperty);
            private set
            {
                // Ordinal comparison skips redundant SetValue calls and change events when the
                // same text is assigned again.
                if (string.Equals(SearchPlaceholder, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(SearchPlaceholderPropertyKey, value);
                OnPropertyChanged(nameof(SearchPlaceholder));
            }
        }

        public static readonly DependencyProperty SearchSubjectTokenProperty = DependencyProperty.Register(nameof(SearchSubjectToken),
                                                                                                           typeof(NorrorelTranslateToken),
                                                                                                           typeof(NorrorelRoundedComboBox),
                                                                                                           new PropertyMetadata(null, SearchSubjectTokenPropertyChangedCallback));

        public NorrorelTranslateToken SearchSubjectToken
        {
            get => (NorrorelTranslateToken)GetValue(SearchSubjectTokenProperty);
            set
            {
                if (Equals(SearchSubjectToken, value))
                {
                    return;
                }

                SetValue(SearchSubjectTokenProperty, value);
                OnPropertyChanged(nameof(SearchSubjectToken));
            }
        }

        /// <summary>
        /// Runs on every change of the dependency property, including changes made by bindings that
        /// bypass the CLR setter, so the placeholder text stays in step with the token.
        /// </summary>
        private static void SearchSubjectTokenPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NorrorelRoundedComboBox)d).UpdateSearchPlaceholder();
        }

        /// <summary>
        /// Builds the placeholder from the search label followed by the lowercased subject. For
        /// example, if the label translates to "Search" and the subject to "Customers", the result
        /// is "Search customers". With no subject token, the placeholder is cleared to null.
        /// </summary>
        private void UpdateSearchPlaceholder()
        {
            if (SearchSubjectToken is null)
            {
                SearchPlaceholder = null;
                return;
            }

            var searchLabel = NorrorelTranslateToken.SearchLabel.TokenTranslatedValue;
            // A missing translation becomes an empty string, which leaves a trailing space, as in
            // "Search ". ToLower uses the current culture.
            var subject = (SearchSubjectToken.TokenTranslatedValue ?? string.Empty).ToLower();
            SearchPlaceholder = $"{searchLabel} {subject}";
        }

        public static readonly DependencyProperty RemoveCommandProperty = DependencyProperty.Register(nameof(RemoveCommand),
                                                                                                       typeof(ICommand),
                                                                                                       typeof(NorrorelRoundedComboBox));

        public ICommand RemoveCommand
        {
            get => (ICommand)GetValue(RemoveCommandProperty);
            set
            {
                if (Equals(RemoveCommand, value))
                {
                    return;
                }

                SetValue(RemoveCommandProperty, value);
                // ShowClearAndRemovePipe is derived from RemoveCommand, so bindings to it must be
                // told to re-read when this changes.
                OnPropertyChanged(nameof(ShowClearAndRemovePipe));
                OnPropertyChanged(nameof(RemoveCommand));
            }
        }

        /// <summary>
        /// Items are matched against EditValue when the popup opens. In single-select mode the
        /// match is by reference; in multi-select mode it uses List.Contains, which calls Equals.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource),
                                                                                                    typeof(IEnumerable<IHasDisplayValue>),
                                                                                                    typeof(NorrorelRoundedComboBox));

        public IEnumerable<IHasDisplayValue> ItemsSource
        {
            get => (IEnumerable<IHasDisplayValue>)GetValue(ItemsSourceProperty);
            set
            {
                if (Equals(ItemsSource, value))
                {
                    return;
                }

                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged(nameof(ItemsSource));
            }
        }

        public static readonly DependencyProperty LabelTextProperty = DependencyProperty.Register(nameof(LabelText),
                                                                                                  typeof(string),
                                                                                                  typeof(NorrorelRoundedComboBox));

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set
            {
                if (string.Equals(LabelText, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(LabelTextProperty, value);
                OnPropertyChanged(nameof(LabelText));
            }
        }

        /// <summary>
        /// Passed into each SelectionValue when the rows are built, so a change only affects rows
        /// created the next time the popup opens. When null, rows fall back to
        /// IHasDisplayValue.DisplayValue or ToString.
        /// </summary>
        public static readonly DependencyProperty ComboBoxDisplayMemberProperty = DependencyProperty.Register(nameof(ComboBoxDisplayMember),
                                                                                                              typeof(string),
                                                                                                              typeof(NorrorelRoundedComboBox));

        public string ComboBoxDisplayMember
        {
            get => (string)GetValue(ComboBoxDisplayMemberProperty);
            set
            {
                if (string.Equals(ComboBoxDisplayMember, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(ComboBoxDisplayMemberProperty, value);
                OnPropertyChanged(nameof(ComboBoxDisplayMember));
            }
        }

        /// <summary>
        /// Decides the shape of EditValue: a single item when true, a List&lt;object&gt; of items
        /// when false. OnLoaded reads it to decide whether to create ClearCommand, so changing it
        /// after loading does not add or remove that command.
        /// </summary>
        public static readonly DependencyProperty IsSingleSelectProperty = DependencyProperty.Register(nameof(IsSingleSelect),
                                                                                                 typeof(bool),
                                                                                                 typeof(NorrorelRoundedComboBox));

        public bool IsSingleSelect
        {
            get => (bool)GetValue(IsSingleSelectProperty);
            set
            {
                if (IsSingleSelect == value)
                {
                    return;
                }

                SetValue(IsSingleSelectProperty, value);
                OnPropertyChanged(nameof(IsSingleSelect));
            }
        }

        /// <summary>
        /// Applied only in OnLoaded, and only when EditValue is still null at that point. In
        /// multi-select mode it must be a List&lt;object&gt;, or EditValueHasValue and
        /// UpdateSelectionValues will treat it as empty.
        /// </summary>
        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register(nameof(DefaultValue),
                                                                                                     typeof(object),
                                                                                                     typeof(NorrorelRoundedComboBox));

        public object DefaultValue
        {
            get => GetValue(DefaultValueProperty);
            set
            {
                if (Equals(DefaultValue, value))
                {
                    return;
                }

                SetValue(DefaultValueProperty, value);
                OnPropertyChanged(nameof(DefaultValue));
            }
        }

        public static readonly DependencyProperty AutomationIdProperty = DependencyProperty.Register(nameof(AutomationId),
                                                                                                     typeof(string),
                                                                                                     typeof(NorrorelRoundedComboBox),
                                                                                                     new PropertyMetadata(null, OnAutomationIdChanged));

        public string AutomationId
        {
            get => (string)GetValue(AutomationIdProperty);
            set
            {
                if (string.Equals(AutomationId, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(AutomationIdProperty, value);
                OnPropertyChanged(nameof(AutomationId));
            }
        }

        /// <summary>
        /// Copies the id onto the standard UI Automation property, so automation clients can find
        /// the control by the same id that IHasAutomationId exposes.
        /// </summary>
        private static void OnAutomationIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var popup = (NorrorelRoundedComboBox)d;
            var newValue = (string)e.NewValue;

            popup.SetValue(AutomationProperties.AutomationIdProperty, newValue);
        }

        /// <summary>
        /// Stays null until the control loads, and is created only when IsSingleSelect is false at
        /// that time. As a result, ShowClearAndRemovePipe can only be true in multi-select mode.
        /// </summary>
        public ICommand ClearCommand
        {
            get;
            private set
            {
                if (Equals(ClearCommand, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(ShowClearAndRemovePipe));
                OnPropertyChanged(nameof(ClearCommand));
            }
        }

        /// <summary>
        /// Replaced with a fresh list on every popup open. It is null when ItemsSource is null.
        /// </summary>
        public List<SelectionValue> SelectionValues
        {
            get;
            set
            {
                if (Equals(SelectionValues, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(SelectionValues));
            }
        }

        /// <summary>
        /// True when a label is set and EditValueHasValue reports a value. It is recomputed on
        /// EditValue changes and on Loaded, not when LabelText changes.
        /// </summary>
        public bool ShowSemicolon
        {
            get;
            private set
            {
                if (ShowSemicolon == value)
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(ShowSemicolon));
            }
        }

        public bool ShowClearAndRemovePipe => ClearCommand != null
                                              && RemoveCommand != null;

        /// <summary>
        /// Translated once, when the control is constructed; the text is fixed for the control's
        /// lifetime after that.
        /// </summary>
        public string ClearCommandText { get; } = NorrorelTranslateToken.Button_Clear.TokenTranslatedValue;

        public string RemoveCommandText { get; } = NorrorelTranslateToken.Remove.TokenTranslatedValue;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// FindResource throws if either template key cannot be resolved from this element's
        /// resource lookup. The last call sets the placeholder from the initial token value, which
        /// is null unless a default changes it.
        /// </summary>
        public NorrorelRoundedComboBox()
        {
            IsTextEditable = false;
            PopupFooterButtons = PopupFooterButtons.None;

            EditNonEditableTemplate = (ControlTemplate)FindResource("NorrorelRoundedComboBoxEditTemplate");
            PopupContentTemplate = (ControlTemplate)FindResource("NorrorelRoundedComboBoxPopupTemplate");

            FocusPopupOnOpen = true;
            // Keeps ShowSemicolon in step with EditValue, whether the value comes from the popup,
            // from a binding or from DefaultValue.
            EditValueChanged += (_, _) => { UpdateShowSemicolon(); };
            Loaded += (_, _) => { OnLoaded(); };
            UpdateSearchPlaceholder();
        }

        /// <summary>
        /// WPF raises Loaded again when the element re-enters the visual tree. Each time, the
        /// default is reapplied if EditValue is null, and ClearCommand is created anew.
        /// </summary>
        private void OnLoaded()
        {
            if (EditValue == null
                && DefaultValue != null)
            {
                EditValue = DefaultValue;
            }

            if (IsSingleSelect == false)
            {
                // ClearSelection only unchecks the working rows; EditValue becomes empty on the
                // next Normal close.
                ClearCommand = DevExpress.Mvvm.Native.DelegateCommandFactory.Create(ClearSelection, false);
            }

            UpdateShowSemicolon();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The base handler runs first. Enter with no modifier keys then opens the popup, so
            // the keyboard alone can reach the list.
            base.OnKeyDown(e);

            if (e.Key == Key.Enter && DevExpress.Xpf.Editors.Helpers.ModifierKeysHelper.NoModifiers(Keyboard.Modifiers))
            {
                OpenPopupCommand.Execute(null);
            }
        }

        /// <summary>
        /// Rebuilding on each open starts the rows from the current EditValue, which discards ticks
        /// left over from an earlier open that was not closed in Normal mode.
        /// </summary>
        protected override void OnPopupOpened()
        {
            base.OnPopupOpened();
            UpdateSelectionValues();
        }

        /// <summary>
        /// Does nothing before the first open, because SelectionValues is still null.
        /// </summary>
        private void ClearSelection()
        {
            if (SelectionValues == null)
            {
                return;
            }

            foreach (var selectionValue in SelectionValues)
            {
                selectionValue.Checked = false;
            }
        }

        private void UpdateShowSemicolon()
        {
            ShowSemicolon = LabelText != null && EditValueHasValue();
        }

        protected override void OnPopupClosed()
        {
            base.OnPopupClosed();

            // Only a Normal close commits the rows to EditValue; any other close mode leaves
            // EditValue as it was.
            if (PopupCloseMode == PopupCloseMode.Normal)
            {
                UpdateEditValue();
            }
        }

        /// <summary>
        /// Treats a bare Enter as the accept gesture, which makes the popup close in a way that
        /// commits the selection.
        /// </summary>
        protected override bool IsClosePopupWithAcceptGesture(Key key, ModifierKeys modifiers)
        {
            return key == Key.Enter && DevExpress.Xpf.Editors.Helpers.ModifierKeysHelper.NoModifiers(modifiers);
        }

        private void UpdateSelectionValues()
        {
            // Handlers on the old rows are removed first, so discarded rows no longer drive the
            // single-select logic and are not kept alive by this control.
            if (SelectionValues != null)
            {
                foreach (var arg in SelectionValues)
                {
                    arg.PropertyChanged -= OnSelectionValuePropertyChanged;
                }
            }

            if (IsSingleSelect)
            {
                // EditValue == x compares references, because both operands are reference types
                // with no == overload. An EditValue that is equal to an item but is a different
                // instance leaves every row unchecked.
                SelectionValues = ItemsSource?.Select(x => new SelectionValue(ComboBoxDisplayMember)
                                                           {
                                                               Checked = EditValue == x,
                                                               Value = x
                                                           }).ToList();
            }
            else
            {
                // Any EditValue that is not a List<object>, including null or another collection
                // type, is treated as an empty selection, so no row starts checked.
                var selectedItems = EditValue as List<object> ?? [];

                SelectionValues = ItemsSource?.Select(x => new SelectionValue(ComboBoxDisplayMember)
                                                           {
                                                               Checked = selectedItems.Contains(x),
                                                               Value = x
                                                           }).ToList();
            }

            // Subscriptions are added only after the initial Checked values are set, so building
            // the rows does not trigger OnSelectionValuePropertyChanged.
            if (SelectionValues != null)
            {
                foreach (var arg in SelectionValues)
                {
                    arg.PropertyChanged += OnSelectionValuePropertyChanged;
                }
            }

            // A new list gives a new default view. The filter must therefore be attached again
            // each time, which is why it is set here and not once.
            SelectionValuesView = SelectionValues != null ? CollectionViewSource.GetDefaultView(SelectionValues) : null;

            if (SelectionValuesView != null)
            {
                SelectionValuesView.Filter = FilterPredicate;
            }
        }

        /// <summary>
        /// Keeps at most one row checked in single-select mode, and once a row is checked, one
        /// always stays checked. For example, with A checked: checking B unchecks A, and unchecking
        /// B while it is the only checked row turns it back on. Multi-select rows are left alone.
        /// </summary>
        private void OnSelectionValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var changedSelectionValue = (SelectionValue)sender;

            if (IsSingleSelect)
            {
                if (e.PropertyName != nameof(SelectionValue.Checked))
                {
                    return;
                }

                if (changedSelectionValue.Checked)
                {
                    // Unchecking each other row re-enters this handler with Checked false. That
                    // call reaches the All check, finds the changed row still checked, and does
                    // nothing.
                    foreach (var selectionValue in SelectionValues.Where(x => x != changedSelectionValue))
                    {
                        selectionValue.Checked = false;
                    }
                    return;
                }

                // If nothing started checked, the user can check a row but cannot then return to
                // having no row checked.
                if (SelectionValues.All(x => x.Checked == false))
                {
                    changedSelectionValue.Checked = true;
                }
            }
        }

        /// <summary>
        /// Does nothing if the popup was never opened, since no rows exist yet.
        /// </summary>
        private void UpdateEditValue()
        {
            if (SelectionValues == null)
            {
                return;
            }

            if (IsSingleSelect)
            {
                // SingleOrDefault throws if more than one row is checked. The single-select
                // handler prevents that for user ticks, so it only yields the one checked item or
                // null.
                EditValue = SelectionValues.SingleOrDefault(x => x.Checked)?.Value;
                return;
            }

            // Produces a new List<object> holding the checked items in ItemsSource order; an empty
            // list means nothing is selected.
            EditValue = SelectionValues.Where(x => x.Checked).Select(x => x.Value).ToList();
        }

        /// <summary>
        /// In multi-select mode an empty list counts as no value, so ShowSemicolon is false both
        /// for null and for an empty selection.
        /// </summary>
        private bool EditValueHasValue()
        {
            if (IsSingleSelect)
            {
                return EditValue != null;
            }

            return EditValue is List<object> editValues && editValues.Any();
        }

        /// <summary>
        /// Defaults to an empty string. Every change refreshes the view, which re-runs
        /// FilterPredicate on each row.
        /// </summary>
        public static readonly DependencyProperty FilterTextProperty = DependencyProperty.Register(nameof(FilterText),
                                                                                                  typeof(string),
                                                                                                  typeof(NorrorelRoundedComboBox),
                                                                                                  new PropertyMetadata(string.Empty, FilterTextPropertyChangedCallback));

        public string FilterText
        {
            get => (string)GetValue(FilterTextProperty);
            set
            {
                if (string.Equals(FilterText, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(FilterTextProperty, value);
                OnPropertyChanged(nameof(FilterText));
            }
        }

        /// <summary>
        /// Before the first popup open there is no view, so the change has nothing to refresh.
        /// </summary>
        private static void FilterTextPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NorrorelRoundedComboBox)d).SelectionValuesView?.Refresh();
        }

        public ICollectionView SelectionValuesView
        {
            get;
            private set
            {
                if (Equals(SelectionValuesView, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(SelectionValuesView));
            }
        }

        /// <summary>
        /// An empty or whitespace-only filter shows every row. Otherwise the filter is a
        /// case-insensitive substring match on DisplayValue, so "ber" matches "Berlin", and a row
        /// with a null display value shows only for a blank filter.
        /// </summary>
        private bool FilterPredicate(object obj)
        {
            if (obj is not SelectionValue selectionValue)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(FilterText))
            {
                return true;
            }

            var displayValue = selectionValue.DisplayValue ?? string.Empty;
            return displayValue.IndexOf(FilterText, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static readonly DependencyProperty ShowFilterTextBoxProperty = DependencyProperty.Register(nameof(ShowFilterTextBox),
                                                                                                          typeof(bool),
                                                                                                          typeof(NorrorelRoundedComboBox),
                                                                                                          new PropertyMetadata(true, ShowFilterTextBoxPropertyChangedCallback));

        public bool ShowFilterTextBox
        {
            get => (bool)GetValue(ShowFilterTextBoxProperty);
            set
            {
                if (ShowFilterTextBox == value)
                {
                    return;
                }

                SetValue(ShowFilterTextBoxProperty, value);
                OnPropertyChanged(nameof(ShowFilterTextBox));
            }
        }

        /// <summary>
        /// Hiding the filter box also clears FilterText. Through the FilterText callback this
        /// refreshes the view, so no rows stay hidden by text the user can no longer see or edit.
        /// </summary>
        private static void ShowFilterTextBoxPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool newValue)
            {
                if (newValue == false)
                {
                    ((NorrorelRoundedComboBox)d).FilterText = string.Empty;
                }
            }
        }

        /// <summary>
        /// Defaults to true. Its only effect is through the templates that bind to it.
        /// </summary>
        public static readonly DependencyProperty ShowApplyButtonProperty = DependencyProperty.Register(nameof(ShowApplyButton),
                                                                                                        typeof(bool),
                                                                                                        typeof(NorrorelRoundedComboBox),
                                                                                                        new PropertyMetadata(true));

        public bool ShowApplyButton
        {
            get => (bool)GetValue(ShowApplyButtonProperty);
            set
            {
                if (ShowApplyButton == value)
                {
                    return;
                }

                SetValue(ShowApplyButtonProperty, value);
                OnPropertyChanged(nameof(ShowApplyButton));
            }
        }

        /// <summary>
        /// Defaults to false. As with ShowApplyButton, only template bindings use it.
        /// </summary>
        public static readonly DependencyProperty ShowSelectedValueLabelProperty = DependencyProperty.Register(nameof(ShowSelectedValueLabel),
                                                                                                               typeof(bool),
                                                                                                               typeof(NorrorelRoundedComboBox),
                                                                                                               new PropertyMetadata(false));

        public bool ShowSelectedValueLabel
        {
            get => (bool)GetValue(ShowSelectedValueLabelProperty);
            set
            {
                if (ShowSelectedValueLabel == value)
                {
                    return;
                }

                SetValue(ShowSelectedValueLabelProperty, value);
                OnPropertyChanged(nameof(ShowSelectedValueLabel));
            }
        }

        /// <summary>
        /// Row wrapper used while the popup is open. It pairs an item with its checked state and
        /// the text that is shown and filtered on.
        /// </summary>
        public class SelectionValue : PropertyChangedBase
        {
            private readonly string _comboBoxDisplayMember;

            /// <summary>
            /// The display member is fixed when the row is created; a later change to the control's
            /// ComboBoxDisplayMember does not reach rows that already exist.
            /// </summary>
            public SelectionValue(string comboBoxDisplayMember) => _comboBoxDisplayMember = comboBoxDisplayMember;

            public bool Checked
            {
                get;
                set
                {
                    // Raising an event only on a real change matters here: the control's handler
                    // sets Checked on other rows, and the guard ends that chain once the values
                    // settle.
                    if (field == value)
                    {
                        return;
                    }

                    field = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Checked)));
                }
            }

            public object Value
            {
                get;
                set
                {
                    if (Equals(field, value))
                    {
                        return;
                    }

                    field = value;
                    // DisplayValue is computed from Value, so its change is announced as well,
                    // keeping bound text and the filter in step.
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayValue)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Value)));
                }
            }

            /// <summary>
            /// With no display member, the text comes from IHasDisplayValue.DisplayValue if Value
            /// implements it, otherwise from ToString. With a member name, the named property is
            /// read through GetPropertyValue, and the result must be a string or null, because the
            /// direct cast throws for any other type.
            /// </summary>
            public string DisplayValue
            {
                get
                {
                    if (_comboBoxDisplayMember == null)
                    {
                        if (Value is IHasDisplayValue hasDisplayValue)
                        {
                            return hasDisplayValue.DisplayValue;
                        }
                        return Value?.ToString();
                    }
                    return (string)Value?.GetPropertyValue(_comboBoxDisplayMember);
                }
            }
        }
    }
}
