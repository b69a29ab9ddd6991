using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.WpfControls.Behaviors;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Image = System.Windows.Controls.Image;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// Represents a custom command editor control that allows users to enter text and execute commands via a button.
    /// </summary>
    public class NorrorelCommandEdit : ButtonEdit, IHasBackgroundColors
    {
        /// <summary>
        /// The button used to execute the command.
        /// </summary>
        protected ButtonInfo CommandButton;
        
        /// <summary>
        /// Indicates whether the command button is required for the control.
        /// </summary>
        private readonly bool _isCommandButtonNeeded;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="NorrorelCommandEdit"/> class with the command button.
        /// </summary>
        public NorrorelCommandEdit() 
            : this(true)
        {
            
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="NorrorelCommandEdit"/> class.
        /// </summary>
        /// <param name="isCommandButtonNeeded">Indicates whether the command button is needed.</param>
        public NorrorelCommandEdit(bool isCommandButtonNeeded) : base()
        {
            // Turns off the default dropdown button so the only button is the command button added
            // below.
            AllowDefaultButton = false;
            GotFocus += OnGotFocus;
            LostFocus += OnLostFocus;

            _isCommandButtonNeeded = isCommandButtonNeeded;
            if (isCommandButtonNeeded)
            {
                // The button starts disabled and is enabled only when Command gets an ICommand.
                CommandButton = new ButtonInfo { ButtonKind = ButtonKind.Simple, Name = "NorrorelCommandEdit", IsEnabled = false, IsLeft = false };
                Buttons.Add(CommandButton);

                // The constructor runs before XAML sets properties, so this always reads the
                // default (true). A later change is handled in
                // ApplyEditValueAsCommandParameterChangedCallback.
                if (ApplyEditValueAsCommandParameter)
                {
                    CommandButton.BindTo<object>(ButtonInfo.CommandParameterProperty, () => EditValue);
                }
                else
                {
                    CommandButton.BindTo<object>(ButtonInfo.CommandParameterProperty, () => CommandParameter);
                }
            }
        }

        /// <summary>
        /// Button content is applied here, not in the constructor, because CommandButtonImage and
        /// the text and tooltip tokens are only set after construction.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            
            if (_isCommandButtonNeeded)
            {
                ApplyButtonContent();
            }
        }

        protected virtual void ApplyButtonContent()
        {
            // An image takes priority over text: when CommandButtonImage is set, CommandButtonText
            // is never bound.
            if (CommandButtonImage != null)
            {
                CommandButton.GlyphKind = GlyphKind.User;
                CommandButton.Content = new Image
                {
                    Source = CommandButtonImage.ToImageSource(NorrorelImageSize.Size16x16),
                    Width = 16,
                    Height = 16
                };
            }
            else
            {
                CommandButton.BindTo<string>(ButtonInfo.ContentProperty, () => CommandButtonText.TokenTranslatedValue);
            }

            // CommandButtonToolTip defaults to null, so this binding path has no value unless a
            // tooltip token is given.
            CommandButton.BindTo<string>(ButtonInfo.ToolTipProperty, () => CommandButtonToolTip.TokenTranslatedValue);
        }

        /// <summary>
        /// Handles the event that occurs when the control gains focus. 
        /// </summary>
        /// <param name="sender">The source of the event, typically the instance of the control receiving focus.</param>
        /// <param name="routedEventArgs">Event data containing information about the routed event.</param>
        private void OnGotFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            var editor = (NorrorelCommandEdit)sender;
            if (!editor.IsReadOnly)
            {
                editor.Dispatcher.BeginInvoke((Action)(() => { editor.SelectAll(); }));
            }
        }

        private void OnLostFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            var editor = (NorrorelCommandEdit)sender;
            // Pushes the typed text to the source on focus loss, but only for editable, enabled
            // editors, so read-only or disabled fields never write back.
            var bindingExpression = editor.GetBindingExpression(TextProperty);
            if (bindingExpression != null && !editor.IsReadOnly && editor.IsEnabled)
            {
                bindingExpression.UpdateSource();
            }
        }
        
        /// <summary>
        /// Handles changes to the IsReadOnly property, updating background and tab stop settings.
        /// </summary>
        protected override void OnIsReadOnlyChanged()
        {
            base.OnIsReadOnlyChanged();
            
            // Read-only editors leave the tab order and use the read-only background; making one
            // editable again clears the brush to the style's default.
            IsTabStop = !IsReadOnly;
            Background = IsReadOnly ? BackgroundColorReadOnly.ToSolidColorBrush() : null;
        }

        /// <summary>
        /// Handles the key down event, attempting to activate the command edit control.
        /// </summary>
        /// <param name="e">The event data for the key down event.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Inside a grid Enter is left to the grid, so the command does not run there.
            if (!IsUsedInGridControl && _isCommandButtonNeeded)
            {
                if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    // Runs the command with the button's bound parameter, which is EditValue or
                    // CommandParameter, only while the button is enabled and CanExecute allows it.
                    var command = CommandButton?.Command;
                    if (command != null && CommandButton.IsEnabled && command.CanExecute(CommandButton.CommandParameter))
                    {
                        command.Execute(CommandButton.CommandParameter);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the translation token for the command button's display text.
        /// </summary>
        public NorrorelTranslateToken CommandButtonText
        {
            get { return (NorrorelTranslateToken)GetValue(CommandButtonTextProperty); }
            set { SetValue(CommandButtonTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the image source for the command button in the command edit control.
        /// </summary>
        public NorrorelImage CommandButtonImage
        {
            get => (NorrorelImage)GetValue(CommandButtonImageProperty);
            set => SetValue(CommandButtonImageProperty, value);
        }

        /// <summary>
        /// Handles changes to the <see cref="CommandButtonImage"/> dependency property.
        /// Updates the command button content if the new value is of type <see cref="NorrorelImage"/>.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> whose property has changed.</param>
        /// <param name="e">Contains the new and old values of the property.</param>
        private static void ButtonImageChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (NorrorelCommandEdit)d;

            // Only a non-null image reapplies content. Clearing the image does not switch the
            // button back to text.
            if (e.NewValue is NorrorelImage && editor._isCommandButtonNeeded)
            {
                editor.ApplyButtonContent();
            }
        }

        /// <summary>
        /// Gets or sets the translation token used for the command button's tooltip.
        /// </summary>
        public NorrorelTranslateToken CommandButtonToolTip
        {
            get { return (NorrorelTranslateToken)GetValue(CommandButtonToolTipProperty); }
            set { SetValue(CommandButtonToolTipProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command that is executed when the control is activated via the command button.
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// Handles changes to the <see cref="Command"/> property, setting the command for the button and enabling or disabling
        /// the button accordingly.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> whose property has changed.</param>
        /// <param name="e">Event data that contains information about the property change, including the new value of the property.</param>
        private static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as NorrorelCommandEdit;
            if (control?.CommandButton == null)
            {
                return;
            }
            // A null or non-ICommand value only disables the button; the old command stays
            // assigned. When no button was created, this callback has nothing to act on.
            if (e.NewValue is not ICommand command)
            {
                control.CommandButton.IsEnabled = false;
            }
            else
            {
                ((CommandButtonInfo)control.CommandButton).Command = command;
                control.CommandButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="ApplyEditValueAsCommandParameter"/> property and updates the command button parameter binding accordingly.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> whose property has changed.</param>
        /// <param name="e">Provides information about the change to the property, including the new and old values.</param>
        private static void ApplyEditValueAsCommandParameterChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (NorrorelCommandEdit)d;

            // Rebinds the parameter source at run time; CommandButton is null when the control was
            // built without a button.
            if (e.NewValue is bool isCheck)
            {
                if (isCheck)
                {
                    editor.CommandButton?.BindTo<object>(ButtonInfo.CommandParameterProperty, () => editor.EditValue);
                }
                else
                {
                    editor.CommandButton?.BindTo<object>(ButtonInfo.CommandParameterProperty, () => editor.CommandParameter);
                }
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether the edit value should be automatically used as the command parameter.
        /// When this property is set to true, the system will assign the edit value directly to the command parameter, eliminating the need for manual parameter management.
        /// </summary>
        public bool ApplyEditValueAsCommandParameter
        {
            get { return (bool)GetValue(ApplyEditValueAsCommandParameterProperty); }
            set { SetValue(ApplyEditValueAsCommandParameterProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command parameter used by the command editing control.
        /// </summary>
        /// <value>
        /// An object that represents the parameter to be passed to the command associated with the control.
        /// The default value is null.
        /// </value>
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is used within a grid control.
        /// </summary>
        public bool IsUsedInGridControl
        {
            get { return (bool)GetValue(IsUsedInGridControlProperty); }
            set { SetValue(IsUsedInGridControlProperty, value); }
        }

        /// <summary>
        /// Gets or sets the translation token used as the watermark for the NorrorelCommandEdit control.
        /// </summary>
        public NorrorelTranslateToken WatermarkToken
        {
            get { return (NorrorelTranslateToken)GetValue(WatermarkTokenProperty); }
            set { SetValue(WatermarkTokenProperty, value); }
        }

        /// <summary>
        /// Handles changes to the <see cref="WatermarkToken"/> dependency property, updating the <see cref="NullText"/> property
        /// of the <see cref="NorrorelCommandEdit"/> instance.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> associated with the <see cref="WatermarkToken"/> property.</param>
        /// <param name="e">Event data that contains the new <see cref="NorrorelTranslateToken"/> value.</param>
        private static void WatermarkTokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null token or a non-token value gives null NullText, so no watermark is shown.
            var translateText = (e.NewValue as NorrorelTranslateToken)?.TokenTranslatedValue;
            var control = (NorrorelCommandEdit)d;
            control.NullText = translateText;
        }

        /// <summary>
        /// Gets or sets the background color of the editor when it is in read-only mode.
        /// </summary>
        public NorrorelColor BackgroundColorReadOnly
        {
            get => (NorrorelColor)GetValue(BackgroundColorReadOnlyProperty);
            set => SetValue(BackgroundColorReadOnlyProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is required for binding.
        /// </summary>
        public bool IsRequired
        {
            get => (bool)GetValue(IsRequiredProperty);
            set => SetValue(IsRequiredProperty, value);
        }

        /// <summary>
        /// Gets or sets the reason for failure in the <see cref="NorrorelCommandEdit"/> control.
        /// </summary>
        public string FailureReason
        {
            get => (string)GetValue(FailureReasonProperty);
            set => SetValue(FailureReasonProperty, value);
        }


        /// <summary>
        /// Handles changes to the <see cref="FailureReason"/> property by updating the border brush
        /// of the <see cref="NorrorelCommandEdit"/>.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> whose property has changed.</param>
        /// <param name="e">Event data representing the old and new values of the dependency property.</param>
        private static void FailureReasonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Any FailureReason that is not blank shows the error border, but read-only editors
            // never get it. Turning read-only on or off alone does not recompute the border.
            var control = d as NorrorelCommandEdit;
            if (control == null)
            {
                return;
            }
            control.BorderBrush = string.IsNullOrWhiteSpace(control.FailureReason) || control.IsReadOnly ? null : NorrorelColor.Error.ToSolidColorBrush();
        }

        /// <summary>
        /// Identifies the <see cref="CommandButtonText"/> dependency property.
        /// </summary>
        /// <value>
        /// A <see cref="DependencyProperty"/> representing the CommandButtonText property.
        /// </value>
        public static readonly DependencyProperty CommandButtonTextProperty =
            DependencyProperty.Register(
                nameof(CommandButtonText),
                typeof(NorrorelTranslateToken),
                typeof(NorrorelCommandEdit),
                new PropertyMetadata(NorrorelTranslateToken.FromText("...")));

        /// <summary>
        /// Identifies the <see cref="CommandButtonToolTip"/> dependency property.
        /// </summary>
        /// <value>
        /// A <see cref="DependencyProperty"/> representing the CommandButtonToolTip property.
        /// </value>
        public static readonly DependencyProperty CommandButtonToolTipProperty =
            DependencyProperty.Register(
                nameof(CommandButtonToolTip),
                typeof(NorrorelTranslateToken),
                typeof(NorrorelCommandEdit),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="CommandButtonImage"/> dependency property.
        /// </summary>
        /// <value>
        /// A <see cref="DependencyProperty"/> representing the CommandButtonImage property.
        /// </value>
        public static readonly DependencyProperty CommandButtonImageProperty =
            DependencyProperty.Register(
                nameof(CommandButtonImage),
                typeof(NorrorelImage),
                typeof(NorrorelCommandEdit),
                new PropertyMetadata(null, ButtonImageChangedCallback));

        /// <summary>
        /// Identifies the <see cref="Command"/> dependency property.
        /// </summary>
        /// <value>
        /// A <see cref="DependencyProperty"/> representing the Command property.
        /// </value>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(
                nameof(Command),
                typeof(ICommand),
                typeof(NorrorelCommandEdit),
                new PropertyMetadata(null, CommandChanged));

        /// <summary>
        /// Identifies the <see cref="ApplyEditValueAsCommandParameter"/> dependency property.
        /// </summary>
        /// <value>
        /// A <see cref="DependencyProperty"/> representing the ApplyEditValueAsCommandParameter property.
        /// </value>
        public static readonly DependencyProperty ApplyEditValueAsCommandParameterProperty =
            DependencyProperty.Register(
                nameof(ApplyEditValueAsCommandParameter),
                typeof(bool),
                typeof(NorrorelCommandEdit),
                new PropertyMetadata(true, ApplyEditValueAsCommandParameterChangedCallback));

        /// <summary>
        /// The Dependency Property for <see cref="CommandParameter"/>.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(
                nameof(CommandParameter),
                typeof(object),
                typeof(NorrorelCommandEdit),
                new PropertyMetadata(null));

        /// <summary>
        /// The Dependency Property for <see cref="IsUsedInGridControl"/>.
        /// </summary>
        public static readonly DependencyProperty IsUsedInGridControlProperty =
            DependencyProperty.Register(
                nameof(IsUsedInGridControl),
                typeof(bool),
                typeof(NorrorelCommandEdit),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="WatermarkToken"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty WatermarkTokenProperty =
            DependencyProperty.Register(
                nameof(WatermarkToken),
                typeof(NorrorelTranslateToken),
                typeof(NorrorelCommandEdit),
                new PropertyMetadata(NorrorelTranslateToken.NullToken, WatermarkTokenChanged));

        /// <summary>
        /// Identifies the <see cref="BackgroundColorReadOnlyProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorReadOnlyProperty =
            DependencyProperty.Register(
                nameof(BackgroundColorReadOnly),
                typeof(NorrorelColor),
                typeof(NorrorelCommandEdit),
                new PropertyMetadata(NorrorelColor.None));

        /// <summary>
        /// Identifies the <see cref="IsRequiredProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsRequiredProperty =
            DependencyProperty.Register(
                nameof(IsRequired),
                typeof(bool),
                typeof(NorrorelCommandEdit),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="FailureReasonProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FailureReasonProperty =
            DependencyProperty.Register(
                nameof(FailureReason),
                typeof(string),
                typeof(NorrorelCommandEdit),
                new PropertyMetadata(null, FailureReasonChanged));
    }
}
