using Norrorel.Framework.NorrorelEnums;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelRoundedDateEdit : NorrorelDateEdit, INotifyPropertyChanged
    {
        private static bool _isForcingPopupClosed;

        public NorrorelRoundedDateEdit()
        {
            IsTextEditable = false;
            PopupFooterButtons = PopupFooterButtons.OkCancel;

            EditNonEditableTemplate = (ControlTemplate)FindResource("NorrorelRoundedDateEditTemplate");
            PopupContentTemplate = (ControlTemplate)FindResource("NorrorelRoundedDateEditPopupTemplate");

            EditValueChanged += (_, _) => UpdateShowSemicolon();
            Loaded += (_, _) => OnLoaded();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (SuppressPopup)
            {
                // Полностью блокируем любые хоткеи/клавиши открывающие попап
                return;
            }
            base.OnKeyDown(e);
            if (e.Key == Key.Enter && DevExpress.Xpf.Editors.Helpers.ModifierKeysHelper.NoModifiers(Keyboard.Modifiers))
            {
                OpenPopupCommand.Execute(null);
            }
        }

        protected override bool IsClosePopupWithAcceptGesture(Key key, ModifierKeys modifiers)
        {
            return !SuppressPopup
                && key == Key.Enter
                && ModifierKeysHelper.NoModifiers(modifiers);
        }

        private void OnLoaded()
        {
            if (EditValue == null && DefaultValue != null
                && DependencyPropertyHelper.GetValueSource(this, DefaultValueProperty).BaseValueSource != BaseValueSource.Default)
                EditValue = DefaultValue;
            UpdateShowSemicolon();
        }

        #region Dependency Properties

        public static readonly DependencyProperty RemoveCommandProperty =
            DependencyProperty.Register(
                nameof(RemoveCommand),
                typeof(ICommand),
                typeof(NorrorelRoundedDateEdit));

        public ICommand RemoveCommand
        {
            get => (ICommand)GetValue(RemoveCommandProperty);
            set
            {
                if (Equals(RemoveCommand, value)) return;
                SetValue(RemoveCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly DependencyProperty LabelTextProperty =
            DependencyProperty.Register(
                nameof(LabelText),
                typeof(string),
                typeof(NorrorelRoundedDateEdit));

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set
            {
                if (string.Equals(LabelText, value)) return;
                SetValue(LabelTextProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly DependencyProperty DefaultValueProperty =
            DependencyProperty.Register(
                nameof(DefaultValue),
                typeof(DateTime),
                typeof(NorrorelRoundedDateEdit));

        public object DefaultValue
        {
            get => GetValue(DefaultValueProperty);
            set
            {
                if (Equals(DefaultValue, value)) return;
                SetValue(DefaultValueProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly DependencyProperty AutomationIdProperty =
            DependencyProperty.Register(
                nameof(AutomationId),
                typeof(string),
                typeof(NorrorelRoundedDateEdit),
                new PropertyMetadata(null, OnAutomationIdChanged));

        public string AutomationId
        {
            get => (string)GetValue(AutomationIdProperty);
            set
            {
                if (string.Equals(AutomationId, value)) return;
                SetValue(AutomationIdProperty, value);
                OnPropertyChanged();
            }
        }

        // Новый флаг подавления встроенных действий открытия попапа
        public static readonly DependencyProperty SuppressPopupProperty =
            DependencyProperty.Register(
                nameof(SuppressPopup),
                typeof(bool),
                typeof(NorrorelRoundedDateEdit),
                new PropertyMetadata(false));

        public bool SuppressPopup
        {
            get => (bool)GetValue(SuppressPopupProperty);
            set
            {
                if (SuppressPopup == value) return;
                SetValue(SuppressPopupProperty, value);
                OnPropertyChanged();
            }
        }

        private static void OnAutomationIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var b = (NorrorelRoundedDateEdit)d;
            var newAid = (string)e.NewValue;
            AutomationProperties.SetAutomationId(b, newAid);
        }

        #endregion Dependency Properties

        #region Properties

        public string RemoveCommandText { get; } = NorrorelTranslateToken.Remove.TokenTranslatedValue;

        private bool _showSemicolon;

        public bool ShowSemicolon
        {
            get => _showSemicolon;
            private set
            {
                if (_showSemicolon == value)
                    return;

                _showSemicolon = value;
                OnPropertyChanged();
            }
        }

        #endregion Properties

        #region Логика

        static NorrorelRoundedDateEdit()
        {
            IsPopupOpenProperty.OverrideMetadata(
                typeof(NorrorelRoundedDateEdit),
                new FrameworkPropertyMetadata(false, (d, e) =>
                {
                    if (d is not NorrorelRoundedDateEdit edit) return;
                    if (!(edit.SuppressPopup
                          && e.NewValue is bool on
                          && on)) return;

                    if (_isForcingPopupClosed) return;
                    try
                    {
                        _isForcingPopupClosed = true;
                        edit.IsPopupOpen = false;
                    }
                    catch
                    {
                        edit.Dispatcher.BeginInvoke(new Action(() => edit.IsPopupOpen = false), DispatcherPriority.Send);
                    }
                    finally
                    {
                        _isForcingPopupClosed = false;
                    }
                }));
        }

        private void UpdateShowSemicolon()
        {
            ShowSemicolon = LabelText != null && EditValueHasValue();
        }

        private bool EditValueHasValue() => EditValue != null;

        #endregion Логика

        [field: NonSerialized]
        [GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]

        public event PropertyChangedEventHandler? PropertyChanged;

        [GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        [DebuggerNonUserCode]
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler? propertyChanged = PropertyChanged;
            propertyChanged?.Invoke(this, eventArgs);
        }

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
