/*
 * Builds a WPF form at run time from a form context's field descriptions, with each generated
 * editor bound to a path under the control's Entity property. Changing FormContext, Entity or
 * FormFields first tears the current form down through Unbind, then calls BuildForm, which only
 * builds once all three are set and the control is loaded. Loaded triggers a build and Unloaded a
 * teardown. BuildForm lays out one grid row per visible field, takes each editor from
 * CreateValueControl and records it in a list that Focus, Unbind and the editor event handlers
 * depend on. Editor events report edits back to the field objects, and the entity's field-error
 * collection is forwarded to the context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Behaviors;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.UserSettings.Controls;
using Binding = System.Windows.Data.Binding;
using BindingExtension = Norrorel.Framework.Frontend.WpfControls.Helpers.BindingExtension;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelFormControl : NorrorelContentControl
    {
        /// <summary>
        /// Editors created by CreateValueControl, in form order. Focus searches this list for a
        /// field's editor, and Unbind walks it to detach the handlers attached during building, so
        /// an editor missing from the list would keep its handlers after teardown.
        /// </summary>
        private readonly List<UIElement> _formControls = new();
        /// <summary>
        /// The entity instance the current content was built for. BuildForm compares it by
        /// reference to skip a rebuild, and Unbind resets it to null so the next build runs. It
        /// also decides which field-error collection gets unsubscribed, so it may only be cleared
        /// after UnsubscribeFromFieldErrors has run; Unbind keeps that order.
        /// </summary>
        private object _builtForEntity;

        /// <summary>
        /// Loaded and Unloaded drive building and teardown, so a form that is removed from and
        /// re-added to the visual tree is rebuilt from its current properties. With IsTabStop
        /// false, tabbing passes straight into the generated editors instead of stopping on this
        /// container.
        /// </summary>
        public NorrorelFormControl()
        {
            Unloaded += OnUnloaded;
            Loaded += OnLoaded;
            IsTabStop = false;
        }

        /// <summary>
        /// Moves focus back to the default field when an already built form becomes visible again.
        /// The call is queued on the dispatcher, so it runs after the visibility change has been
        /// processed rather than inside it.
        /// </summary>
        void NorrorelFormControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            NorrorelFormControl form = (NorrorelFormControl)sender;

            if (!form.IsLoaded)
            {
                return;
            }

            // Acts only on a change to true, only after BuildForm has recorded an entity, and only
            // when focus is not already inside the form, so reappearing never takes focus away
            // from an editor the user chose.
            if (e.NewValue is bool visible && visible && _builtForEntity != null && 
                !form.IsKeyboardFocusWithin)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    Focus(FormContext?.DefaultFocusPropertyPath);
                }));
            }
        }

        /// <summary>
        /// Property changes that arrive before loading reach BuildForm, which returns early while
        /// IsLoaded is false, so the first real build usually happens here. If BuildForm still
        /// returns early, the editor list is empty and the Focus call does nothing. The visibility
        /// handler is attached here and removed on unload, so it is subscribed once per load cycle.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            BuildForm();
            Focus(FormContext?.DefaultFocusPropertyPath);
            IsVisibleChanged += NorrorelFormControl_IsVisibleChanged;
        }

        /// <summary>
        /// Teardown clears _builtForEntity, so the next Loaded builds fresh content even when the
        /// entity instance has not changed.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Unbind();
            IsVisibleChanged -= NorrorelFormControl_IsVisibleChanged;
        }

        /// <summary>
        /// Detaches everything BuildForm attached. Field errors are unsubscribed first because that
        /// step reads _builtForEntity, which is nulled at the end. On a form that was never built,
        /// the list is empty and _builtForEntity is null, so only the property resets run.
        /// </summary>
        private void Unbind()
        {
            UnsubscribeFromFieldErrors();
            foreach (UIElement control in _formControls)
            {
                if (control is BaseEdit baseEdit)
                {
                    baseEdit.EditValueChanged -= OnEditValueChanged;
                    baseEdit.EditValueChanging -= OnEditValueChanging;
                    baseEdit.SourceUpdated -= OnSourceUpdated;
                    baseEdit.LostFocus -= OnLostFocus;
                }

                // Look-up editors get their GridContext cleared, which releases their link to the
                // field's grid context along with the editor.
                if (control is NorrorelLookUpEditControl lookUp)
                {
                    lookUp.GridContext = null;
                }

                // Editors that keep user settings are unregistered from their settings object,
                // when they have one, so the registration does not outlive the discarded editor.
                if (control is ISupportsUserSettings supportsUserSettings)
                {
                    supportsUserSettings.UserSettings?.Unregister(supportsUserSettings, true);
                }
            }

            // BuildForm gives the context a delegate to this control's Focus. Clearing it here
            // stops the context from focusing editors that are about to be dropped.
            if (FormContext != null)
            {
                FormContext.Focus = null;
            }
            _formControls.Clear();
            Content = null;
            _builtForEntity = null;
        }

        /// <summary>
        /// Read only inside BuildForm and registered without a change callback, so changing it has
        /// no effect on the layout until the next rebuild. When false, the grid is wrapped in a
        /// NorrorelScrollViewer.
        /// </summary>
        public static readonly DependencyProperty DisableScrollingProperty =
            DependencyProperty.Register("DisableScrolling", typeof(bool), typeof(NorrorelFormControl),
                new PropertyMetadata(false));

        public bool DisableScrolling
        {
            get => (bool)GetValue(DisableScrollingProperty);
            set => SetValue(DisableScrollingProperty, value);
        }

        /// <summary>
        /// The default is 3 px above and below. The margin is applied to every value grid and, for
        /// labelled fields, to the label panel, where Left is added to the field's Indentation and
        /// a Right of 0 is replaced by 20. Like DisableScrolling, it is only read during a build.
        /// </summary>
        public static readonly DependencyProperty ChildMarginProperty =
            DependencyProperty.Register("ChildMargin", typeof(Thickness), typeof(NorrorelFormControl),
                new PropertyMetadata(new Thickness(0, 3, 0, 3)));

        public Thickness ChildMargin
        {
            get { return (Thickness)GetValue(ChildMarginProperty); }
            set { SetValue(ChildMarginProperty, value); }
        }

        /// <summary>
        /// Consumers normally set only this property: its change callback binds FormFields and
        /// Entity to the context, and those bindings trigger the build.
        /// </summary>
        public static readonly DependencyProperty FormContextProperty =
            DependencyProperty.Register("FormContext", typeof(INorrorelFormContext), typeof(NorrorelFormControl), new PropertyMetadata(null, OnFormContextChanged));

        public INorrorelFormContext FormContext
        {
            get => (INorrorelFormContext)GetValue(FormContextProperty);
            set => SetValue(FormContextProperty, value);
        }

        /// <summary>
        /// Tears down the old form, then binds FormFieldsProperty to the context's FormFields and
        /// EntityProperty to its DynamicEntity. Each of those bindings fires its own change
        /// callback, and that callback calls BuildForm.
        /// </summary>
        private static void OnFormContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NorrorelFormControl form = d as NorrorelFormControl;
            form.Unbind();
            if (form == null)
            {
                return;
            }

            if (!(e.NewValue is INorrorelFormContext formContext))
            {
                return;
            }

            // Each of the two bindings raises a property change that calls Unbind and then tries
            // BuildForm. The first change may find the other property still null, so the build
            // normally happens on the second one, and only when the control is loaded.
            form.BindTo(FormFieldsProperty, () => formContext.FormFields);
            form.BindTo(EntityProperty, formContext.DynamicEntity);
        }

        /// <summary>
        /// The object the editors edit. Every value binding uses the path "Entity." plus the
        /// field's ValueBindingPath, resolved against this control, so editors read from and write
        /// to whatever instance is stored here.
        /// </summary>
        public static readonly DependencyProperty EntityProperty = DependencyProperty.Register("Entity",
            typeof(object), typeof(NorrorelFormControl), new PropertyMetadata(null, OnEntityChanged));

        public object Entity
        {
            get => GetValue(EntityProperty);
            set => SetValue(EntityProperty, value);
        }

        /// <summary>
        /// Any entity change, including a change to null, discards the built form. A rebuild is
        /// attempted only when fields and entity are both present; BuildForm still checks the
        /// context and IsLoaded itself.
        /// </summary>
        private static void OnEntityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NorrorelFormControl form = (NorrorelFormControl)d;
            form.Unbind();
            if (form.FormFields != null && form.Entity != null)
            {
                form.BuildForm();
            }
        }
        
        /// <summary>
        /// The dependency property is public so OnFormContextChanged can bind it, while the CLR
        /// accessor below is private. Its callback follows the same teardown-then-rebuild rule as
        /// Entity.
        /// </summary>
        public static readonly DependencyProperty FormFieldsProperty =
            DependencyProperty.Register("FormFields", typeof(NorrorelFormFieldCollection), typeof(NorrorelFormControl),
                new PropertyMetadata(null, OnFormFieldsChanged));
        private NorrorelFormFieldCollection FormFields
        {
            get => (NorrorelFormFieldCollection)GetValue(FormFieldsProperty);
            set => SetValue(FormFieldsProperty, value);
        }
        /// <summary>
        /// Same rule as OnEntityChanged: any change to the field collection, including to null,
        /// drops the current form before a rebuild is attempted.
        /// </summary>
        private static void OnFormFieldsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NorrorelFormControl form = (NorrorelFormControl)d;
            form.Unbind();
            if (form.FormFields != null && form.Entity != null)
            {
                form.BuildForm();
            }
        }
        /// <summary>
        /// Called at the end of BuildForm, after _builtForEntity has been set, so the collection it
        /// subscribes to belongs to the entity that is actually shown.
        /// </summary>
        private void SubscribeToFieldErrors()
        {
            // The cast assumes FieldErrors is an ObservableCollection<NorrorelFieldError>; a
            // different collection type throws InvalidCastException here.
            if (_builtForEntity is IHasFieldErrors entityWithFieldErrors && entityWithFieldErrors.FieldErrors != null)
            {
                ((ObservableCollection<NorrorelFieldError>)entityWithFieldErrors.FieldErrors).CollectionChanged += FieldErrorsChanged;
                // A synthetic Reset makes the context process the errors already present on the
                // entity, through the default branch of FieldErrorsChanged, so errors that existed
                // before the form was built are shown too.
                FieldErrorsChanged(entityWithFieldErrors.FieldErrors, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Must run while _builtForEntity still refers to the entity that was subscribed. If it ran
        /// after the reference was cleared or replaced, the handler would stay attached to the old
        /// collection.
        /// </summary>
        private void UnsubscribeFromFieldErrors()
        {
            if (_builtForEntity is IHasFieldErrors entityWithFieldErrors && entityWithFieldErrors.FieldErrors != null)
            {
                ((ObservableCollection<NorrorelFieldError>)entityWithFieldErrors.FieldErrors).CollectionChanged -= FieldErrorsChanged;
            }
        }

        /// <summary>
        /// Turns a collection change into per-field calls to the context. Add passes each new
        /// error's field name, Remove and Replace pass each old error's field name, and any other
        /// action (Reset, Move) passes null. For example, removing the single error for field
        /// "Name" leads to one ProcessFieldErrors call with "Name". For Replace, only the replaced
        /// items' names are passed.
        /// </summary>
        private void FieldErrorsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The sender is read as NorrorelFieldErrors; when the collection is not of that type,
            // null goes to ProcessFieldErrors.
            var fieldErrors = sender as NorrorelFieldErrors;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (NorrorelFieldError fieldError in e.NewItems.OfType<NorrorelFieldError>())
                    {
                        FormContext.ProcessFieldErrors(fieldErrors, fieldError.FieldName);
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    foreach (NorrorelFieldError fieldError in e.OldItems.OfType<NorrorelFieldError>())
                    {
                        FormContext.ProcessFieldErrors(fieldErrors, fieldError.FieldName);
                    }
                    break;

                default:
                    FormContext.ProcessFieldErrors(fieldErrors, null);
                    break;
            }
        }

        /// <summary>
        /// Creates the whole visual tree for the current entity. Steps: check the inputs, remember
        /// the entity, give the context the focus delegate, lay out one outer grid row per field,
        /// set Content, focus, subscribe to field errors, and finally ask the context to
        /// recalculate validity.
        /// </summary>
        private void BuildForm()
        {
            // A missing input or an unloaded control postpones building. A later property change
            // or the Loaded event retries.
            if (FormFields == null || FormContext == null || Entity == null || !IsLoaded)
            {
                return;
            }

            // Skips the build when this exact entity instance is already shown, for example when
            // Loaded fires while content from an earlier build is still in place. Every property
            // callback runs Unbind first, which resets this reference and allows the rebuild.
            if (_builtForEntity == Entity)
            {
                return;
            }
            _builtForEntity = Entity;

            // Lets the context move focus to a field by its value binding path through this
            // control's private Focus method.
            FormContext.Focus = Focus;

            // A null MaxHeight on the context leaves the form unbounded in height.
            MaxHeight = FormContext.MaxHeight.HasValue ? FormContext.MaxHeight.Value : double.PositiveInfinity;

            var grid = new Grid();
            // Makes the SharedSizeGroup names "C0" and "C1" line up across all the per-row inner
            // grids, so every label column gets one common width and every value column another.
            grid.SetValue(Grid.IsSharedSizeScopeProperty, true);
            int gridRowCounter = 0;
            // Fields whose TemplatedIsVisible is false are never built. DynamicIsVisible then
            // shows or hides the rows that were built, at run time.
            foreach (INorrorelFormField field in FormFields.Where(f => f.TemplatedIsVisible))
            {
                if (field.FieldType == NorrorelFormFieldType.Label && FormContext.ShowLabels == false)
                {
                    continue;
                }

                // A spacer takes a row of fixed pixel height with no content. For example, a
                // VerticalSpacer of 12 adds an empty 12 px row and moves later fields down by one
                // row.
                if (field.FieldType == NorrorelFormFieldType.Spacer)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(field.VerticalSpacer, GridUnitType.Pixel) });
                    gridRowCounter += 1;
                    continue;
                }

                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                var innerGrid = new Grid();

                if (FormContext.ShowLabels && field.ShowLabel)
                {
                    // With LabelWidth null, the label column is Auto-sized with a MinWidth of 200.
                    // With 150, it is fixed at 150 with MinWidth 150. With 250, it is fixed at 250
                    // with MinWidth 200, since the minimum is capped at 200.
                    innerGrid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        MinWidth = FormContext.LabelWidth != null && FormContext.LabelWidth < 200 ? FormContext.LabelWidth.Value : 200,
                        Width = FormContext.LabelWidth == null ? new GridLength(1, GridUnitType.Auto) : new GridLength(FormContext.LabelWidth.Value, GridUnitType.Pixel),
                        SharedSizeGroup = "C0"
                    });
                }
                // The value column takes the remaining width.
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition { SharedSizeGroup = "C1", Width = new GridLength(1, GridUnitType.Star) });

                Grid.SetColumnSpan(innerGrid, 2);
                // gridRowCounter always equals the index of the RowDefinition just added, because
                // each path that adds a row increments it exactly once.
                Grid.SetRow(innerGrid, gridRowCounter);
                // The whole row, label and value together, follows the field's dynamic visibility.
                innerGrid.BindTo<bool>(VisibilityProperty, field.DynamicIsVisible, converter: new BooleanToVisibilityConverter());

                if (FormContext.ShowLabels && field.ShowLabel)
                {
                    var label = new NorrorelLabel
                    {
                        TranslateToken = field.TranslateToken,
                        AllowCustomFormatting = field.ShowLabelWithCustomFormatting,
                        HorizontalAlignment = HorizontalAlignment.Left
                    };
                    // Custom formatting is switched on once from ShowLabelWithCustomFormatting and
                    // then bound to AllowTextCustomFormatting, so the bound value wins once the
                    // binding resolves.
                    label.BindTo(NorrorelLabel.AllowCustomFormattingProperty, () => field.AllowTextCustomFormatting);
                    label.BindTo(NorrorelLabel.TextStyleForCustomFormatProperty, ()=> field.RichTextStyle);

                    // A Text field with DisplayHeightInPixels becomes a tall multi-line box in
                    // CreateValueControl, so its label is top-aligned to line up with the first
                    // line instead of the middle.
                    if (field.FieldType == NorrorelFormFieldType.Text && field.DisplayHeightInPixels != null)
                    {
                        label.VerticalAlignment = VerticalAlignment.Top;
                    }
                    else
                    {
                        label.VerticalAlignment = VerticalAlignment.Center;
                    }

                    // Label and Information fields are rows without an editor. Their label goes
                    // directly into the outer grid, and the continue at the end of this block
                    // discards the inner grid prepared above, so no value control is created for
                    // them.
                    if (field.FieldType == NorrorelFormFieldType.Label || field.FieldType == NorrorelFormFieldType.Information)
                    {
                        label.BindTo(VisibilityProperty, field.DynamicIsVisible, converter: new BooleanToVisibilityConverter());
                        // Heading labels get 16 pt text, a height of 34 and 8/6 px vertical
                        // padding, keeping their horizontal padding.
                        if (field.FieldType == NorrorelFormFieldType.Label)
                        {
                            TextBlock.SetFontSize(label, 16);
                            label.Height = 34;
                            label.Padding = new Thickness(label.Padding.Left, 8, label.Padding.Right, 6);
                        }

                        if (field.ShowLabelAsBold)
                        {
                            TextBlock.SetFontWeight(label, FontWeights.Bold);
                        }

                        if (field.FieldType == NorrorelFormFieldType.Information)
                        {
                            // Bullet-point items apply the indentation to the bullet glyph further
                            // down instead of to the label, so indentation is never counted twice.
                            if (field.ShowAsBulletPointItem == false)
                            {
                                label.Margin = new Thickness(label.Margin.Left + field.Indentation, label.Margin.Top, label.Margin.Right, label.Margin.Bottom);
                            }
                        }

                        // Exactly one layout is chosen, in this order of precedence: information
                        // icon, information dialog button, bullet point, plain label.
                        if (field.InformationToken != null)
                        {
                            var stackPnl = new StackPanel { Orientation = Orientation.Horizontal };
                            stackPnl.Children.Add(label);
                            var infoToken = CreateInformationToken(field);
                            stackPnl.Children.Add(infoToken);

                            Grid.SetColumnSpan(stackPnl, 2);
                            Grid.SetRow(stackPnl, gridRowCounter);
                            grid.Children.Add(stackPnl);
                        }
                        else if (field.ShowInformationTokenDialogCommand != null)
                        {
                            var stackPnl = new StackPanel { Orientation = Orientation.Horizontal };
                            stackPnl.Children.Add(label);
                            var infoTokenDialogBtn = CreateInformationTokenDialogCommand(field);
                            stackPnl.Children.Add(infoTokenDialogBtn);

                            Grid.SetColumnSpan(stackPnl, 2);
                            Grid.SetRow(stackPnl, gridRowCounter);
                            grid.Children.Add(stackPnl);
                        }
                        else if(field.ShowAsBulletPointItem)
                        {
                            var stackPnl = new StackPanel { Orientation = Orientation.Horizontal };

                            // The font URI base is the folder of the executing assembly with a
                            // trailing separator, so the relative font path resolves inside that
                            // folder.
                            string currentFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                            var messageRegularFont = new FontFamily(new Uri(currentFolder + Path.DirectorySeparatorChar),"./Resources/Fonts/#Roboto");
                            var bulletPointTextBox = new TextBlock
                            {
                                Text = "•",
                                FontFamily = messageRegularFont,
                                FontSize = 10,
                                Margin = new Thickness(0, 0, 5, 0),
                                VerticalAlignment = VerticalAlignment.Center
                            };
                            stackPnl.Children.Add(bulletPointTextBox);
                            stackPnl.Children.Add(label);
                            bulletPointTextBox.Margin = new Thickness(bulletPointTextBox.Margin.Left + field.Indentation, bulletPointTextBox.Margin.Top, bulletPointTextBox.Margin.Right, bulletPointTextBox.Margin.Bottom);

                            Grid.SetColumnSpan(stackPnl, 2);
                            Grid.SetRow(stackPnl, gridRowCounter);
                            grid.Children.Add(stackPnl);
                        }
                        else
                        {
                            Grid.SetColumnSpan(label, 2);
                            Grid.SetRow(label, gridRowCounter);
                            grid.Children.Add(label);
                        }

                        // Label-only rows increment the row counter here because the continue
                        // skips the increment at the end of the loop body.
                        gridRowCounter++;
                        continue;
                    }

                    var panel = new StackPanel {Orientation = Orientation.Horizontal};
                    panel.Children.Add(label);

                    // The label panel's right margin is ChildMargin.Right when positive and 20
                    // otherwise. With the default ChildMargin and an Indentation of 16, the panel
                    // margin becomes 16,3,20,3.
                    double isRequiredMarginRight = ChildMargin.Right > 0 ? ChildMargin.Right : 20;
                    panel.Margin = new Thickness(ChildMargin.Left + field.Indentation, ChildMargin.Top, isRequiredMarginRight, ChildMargin.Bottom);

                    // Add * label
                    panel.Children.Add(CreateIsRequiredAsteriskLabel(field));

                    innerGrid.Children.Add(panel);
                }

                // The value grid has six Auto columns. The editor sits in column 0, postfix label
                // and information icon in column 1, the dialog button in column 1 or 2, the edit
                // button in column 2, the failure indicator in column 3, and toggle buttons from
                // column 4 on.
                Grid valueGrid = CreateValueGrid();
                Grid.SetColumn(valueGrid, 1);
                UIElement control = CreateValueControl(field);

                valueGrid.Children.Add(control);
                // The editor is registered here so Focus and Unbind can find it. Postfix labels,
                // buttons and indicators are not registered.
                _formControls.Add(control);
                if (field.ShowPostFixLabel)
                {
                    NorrorelLabel postFixLabel = CreatePostfixLabel(field);
                    Grid.SetColumn(postFixLabel, 1);
                    valueGrid.Children.Add(postFixLabel);
                }
                if (field.ShowInformationTokenDialogCommand != null)
                {
                    NorrorelImageButton infoTokenDialogBtn = CreateInformationTokenDialogCommand(field);
                    // With a postfix label present, the dialog button moves to column 2 so it does
                    // not share column 1 with the label.
                    Grid.SetColumn(infoTokenDialogBtn, field.ShowPostFixLabel ? 2 : 1);
                    valueGrid.Children.Add(infoTokenDialogBtn);
                }
                if (field.EditButtonDialogCommand != null)
                {
                    // The edit button's enabled state is copied once from EditButtonIsEnabled,
                    // while its visibility stays bound to EditButtonDynamicIsVisible.
                    NorrorelImageButton editButton = new NorrorelImageButton {BorderBrush = Brushes.Transparent, Command = field.EditButtonDialogCommand, ImageSize = NorrorelImageSize.Size16, Image = NorrorelImage.Edit, IsEnabled = field.EditButtonIsEnabled};
                    Grid.SetColumn(editButton, 2);
                    editButton.BindTo(VisibilityProperty, field.EditButtonDynamicIsVisible, converter: new ConvertBoolToVisibility());
                    valueGrid.Children.Add(editButton);
                }
                if (field.InformationToken != null)
                {
                    NorrorelImageControl infoTokenIcon = CreateInformationToken(field);
                    Grid.SetColumn(infoTokenIcon, 1);
                    valueGrid.Children.Add(infoTokenIcon);
                }
                if (field.ShowFailureIndicator)
                {
                    NorrorelSuccessIndicator failureIndicator = CreateFailureIndicator(field);
                    Grid.SetColumn(failureIndicator, 3);
                    valueGrid.Children.Add(failureIndicator);
                }

                // Each configured toggle button gets its own column starting at 4 and is added to
                // a manager created for this field only.
                if (field.ToggleTextButtons != null)
                {
                    var buttonControlManager = new NorrorelToggleTextButtonControlManager();
                    for (var i = 0; i < field.ToggleTextButtons.Length; i++)
                    {
                        var toggleTextButtonConfig = field.ToggleTextButtons[i];
                        var toggleTextButtonControl = new NorrorelToggleTextButtonControl(toggleTextButtonConfig.TranslateToken, toggleTextButtonConfig.Command, toggleTextButtonConfig.CanClickDynamic, toggleTextButtonConfig.IsSelected);
                        Grid.SetColumn(toggleTextButtonControl, 4 + i);
                        valueGrid.Children.Add(toggleTextButtonControl);
                        buttonControlManager.AddButton(toggleTextButtonControl);
                    }
                }

                innerGrid.Children.Add(valueGrid);

                grid.Children.Add(innerGrid);
                gridRowCounter++;
            }

            // Content is replaced only here, after the full grid is ready, so the previous content
            // stays in place until the new layout exists.
            if (DisableScrolling)
            {
                Content = grid;
            }
            else
            {
                Content = new NorrorelScrollViewer{Content = grid};
            }

            // The order matters: focus needs the editor list filled above, the error subscription
            // needs _builtForEntity set, and CalculateValidity runs last, once existing errors
            // have been processed.
            Focus(FormContext.DefaultFocusPropertyPath);
            SubscribeToFieldErrors();
            FormContext.CalculateValidity(false);
        }

        /// <summary>
        /// Builds the required-field asterisk. Its visibility comes from a multi-binding over the
        /// field's required and read-only flags, passed through
        /// RequiredAsteriskVisibilityConverter.
        /// </summary>
        private TextBlock CreateIsRequiredAsteriskLabel(INorrorelFormField field)
        {
            var isRequiredAsteriskLabel = new TextBlock
            {
                Style = (Style)FindResource("RequiredAsterisk")
            };

            if (field.FieldType == NorrorelFormFieldType.LookUpControl && !field.AllowNullInput)
            {
                isRequiredAsteriskLabel.Visibility = Visibility.Collapsed;
            }


            var isRequiredAsteriskLabelMultiBindingIsRequired = new MultiBinding();
            // The binding path and its source object are both taken from the field's
            // DynamicIsRequired expression; the read-only binding below is built the same way.
            isRequiredAsteriskLabelMultiBindingIsRequired.Bindings.Add(
                new NorrorelBinding(LambdaExtensions.PropertyPath(field.DynamicIsRequired, out object isRequiredSource))
                {
                    Source = isRequiredSource,
                    Mode = System.Windows.Data.BindingMode.OneWay
                });

            isRequiredAsteriskLabelMultiBindingIsRequired.Bindings.Add(
                new NorrorelBinding(LambdaExtensions.PropertyPath(field.DynamicIsReadOnly, out object isReadOnlySource))
                {
                    Source = isReadOnlySource,
                    Mode = System.Windows.Data.BindingMode.OneWay
                });

            isRequiredAsteriskLabelMultiBindingIsRequired.Converter = new RequiredAsteriskVisibilityConverter();

            isRequiredAsteriskLabel.SetBinding(
                VisibilityProperty,
                isRequiredAsteriskLabelMultiBindingIsRequired);

            return isRequiredAsteriskLabel;
        }

        /// <summary>
        /// Gives every field row the same six Auto-width column layout with ChildMargin around it,
        /// so side elements can be placed by column index.
        /// </summary>
        private Grid CreateValueGrid()
        {
            var valueGrid = new Grid
            {
                Margin = ChildMargin
            };
            valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            return valueGrid;
        }

        /// <summary>
        /// The postfix text is bound to DynamicPostfixToken, so it follows changes after the build.
        /// The 5 px left and top margin sets it apart from the editor.
        /// </summary>
        private static NorrorelLabel CreatePostfixLabel(INorrorelFormField field)
        {
            var label = new NorrorelLabel { Margin = new Thickness(5, 5, 0, 0) };
            label.BindTo(NorrorelLabel.TranslateTokenProperty, field.DynamicPostfixToken);
            return label;
        }
        
        /// <summary>
        /// The button runs ShowInformationTokenDialogCommand, and its visibility follows
        /// InformationDialogDynamicIsVisible.
        /// </summary>
        private static NorrorelImageButton CreateInformationTokenDialogCommand(INorrorelFormField field)
        {
            var infoDialogButton = new NorrorelImageButton
            {
                BorderBrush = Brushes.Transparent,
                Command = field.ShowInformationTokenDialogCommand,
                ImageSize = NorrorelImageSize.Size16,
                Image = NorrorelImage.Information,
                Background = Brushes.Transparent,
                Margin = new Thickness(3, 0, 0, 0)
            };
            infoDialogButton.BindTo(VisibilityProperty, field.InformationDialogDynamicIsVisible, converter: new ConvertBoolToVisibility());
            return infoDialogButton;
        }

        /// <summary>
        /// The tooltip is read from the information token once, when the icon is created, and is
        /// not bound.
        /// </summary>
        private static NorrorelImageControl CreateInformationToken(INorrorelFormField field)
        {
            var infoToken = new NorrorelImageControl
            {
                ImageSize = NorrorelImageSize.Size16,
                Image = NorrorelImage.Information,
                ToolTip = field.InformationToken.TokenTranslatedValue,
                Margin = new Thickness(7, 0, 0, 0)
            };

            return infoToken;
        }

        /// <summary>
        /// The indicator's TriggerValue is bound one-way to the same Entity path as the editor,
        /// without data-error validation. It has no explicit source, so the path resolves against
        /// the indicator's inherited DataContext. It is hidden while the field is read-only.
        /// </summary>
        private static NorrorelSuccessIndicator CreateFailureIndicator(INorrorelFormField field)
        {
            var failureIndicator = new NorrorelSuccessIndicator
            {
                Margin = new Thickness(3, 0, 0, 0)
            };
            failureIndicator.BindTo(NorrorelSuccessIndicator.OnlyIndicateFailureProperty, () => field.OnlyIndicateFailure);
            failureIndicator.BindTo(NorrorelSuccessIndicator.FailureReasonProperty, () => field.FailureReason);
            
            var valueBinding = new NorrorelBinding("Entity." + field.ValueBindingPath)
            {
                Mode = System.Windows.Data.BindingMode.OneWay,
                ValidatesOnDataErrors = false
            };
            failureIndicator.SetBinding(NorrorelSuccessIndicator.TriggerValueProperty, valueBinding);

            failureIndicator.BindTo(VisibilityProperty, field.DynamicIsReadOnly, converter: new ConvertBoolToVisibilityInverse());
            return failureIndicator;
        }

        /// <summary>
        /// With a non-empty path, focuses the editor whose field has that ValueBindingPath and
        /// returns even when none matches, so DefaultFocusedField is not used as a fallback.
        /// Without a path, it matches DefaultFocusedField through Equals. Only BaseEdit editors
        /// carry their field in Tag, so other controls are never matched. The loop does not stop at
        /// the first match, so if several editors match, the last one keeps focus.
        /// </summary>
        private void Focus(string valueBindingPath)
        {
            if (!String.IsNullOrEmpty(valueBindingPath))
            {
                foreach (UIElement control in _formControls)
                {
                    INorrorelFormField field = (control as BaseEdit)?.Tag as INorrorelFormField;
                    if (field?.ValueBindingPath == valueBindingPath)
                    {
                        control.Focus();
                        Keyboard.Focus(control);
                        FocusManager.SetFocusedElement(this, control);
                    }
                }
                return;
            }

            if (FormContext?.DefaultFocusedField != null)
            {
                foreach (UIElement control in _formControls)
                {
                    INorrorelFormField field = (control as BaseEdit)?.Tag as INorrorelFormField;
                    if (Equals(field, FormContext.DefaultFocusedField))
                    {
                        control.Focus();
                        Keyboard.Focus(control);
                        FocusManager.SetFocusedElement(this, control);
                    }
                }
            }
        }

        /// <summary>
        /// Picks and configures an editor by FieldType, then applies shared setup: enabled binding,
        /// read-only and border bindings, the Entity value binding, event handlers, width, tab stop
        /// and automation id. The converter chosen in the switch feeds the shared value binding.
        /// </summary>
        private UIElement CreateValueControl(INorrorelFormField field)
        {
            // OneTime takes precedence over OneWay, which takes precedence over the TwoWay
            // default. A field with both flags set binds OneTime.
            BindingMode bindingMode = field.IsOneTimeBinding
                ? BindingMode.OneTime
                : field.IsOneWayBinding
                    ? BindingMode.OneWay
                    : BindingMode.TwoWay;

            Control control = null;
            IValueConverter converter = null;

            // By default, edits reach the entity when the editor loses focus.
            // TriggersOnPropertyChanged pushes every change at once, and so also raises
            // SourceUpdated on every change.
            UpdateSourceTrigger updateSourceTrigger = field.TriggersOnPropertyChanged
                ? UpdateSourceTrigger.PropertyChanged
                : UpdateSourceTrigger.LostFocus;

            // Read-only check boxes return early as an image bound one-way. They skip all the
            // shared setup below: no Tag, no event handlers, no width or automation id, and no
            // place in Focus.
            if (field.IsReadOnly)
            {
                if (field.FieldType == NorrorelFormFieldType.CheckBox || field.FieldType == NorrorelFormFieldType.CheckBoxInverted)
                {
                    var checkBoxImageControl = new NorrorelCheckBoxImage();

                    var valueBinding = new NorrorelBinding($"Entity.{field.ValueBindingPath}")
                    {
                        Mode = BindingMode.OneWay
                    };

                    if (field.FieldType == NorrorelFormFieldType.CheckBoxInverted)
                    {
                        valueBinding.Converter = new ConvertBoolToInverse();
                    }
                    
                    // Using this control as DataContext makes "Entity.<path>" resolve against the
                    // form's Entity property.
                    checkBoxImageControl.DataContext = this;
                    checkBoxImageControl.SetBinding(NorrorelCheckBoxImage.IsCheckedProperty, valueBinding);

                    return checkBoxImageControl;
                }
            }

            switch (field.FieldType)
            {
                case NorrorelFormFieldType.Number:
                {
                        var integerControl = new NorrorelTextBox();
                        integerControl.BindTo(NorrorelTextBox.WatermarkTokenProperty, () => field.WatermarkToken);
                        integerControl.IsNumeric = true;
                        integerControl.IsInteger = field.IsInteger;
                        integerControl.BindTo(NorrorelTextBox.NumberOfDecimalsProperty, field.DynamicNumberOfDecimals);
                        integerControl.BindTo(NorrorelTextBox.IsRequiredProperty, field.DynamicIsRequired);
                        integerControl.BindTo(NorrorelTextBox.FailureReasonProperty, () => field.FailureReason);
                        control = integerControl;
                        break;
                    }
                // Min, max and increment are copied from the field. Integer fields switch the
                // editor to int values with floating-point input turned off.
                case NorrorelFormFieldType.SpinEdit:
                {
                        var spinEdit = new NorrorelSpinEdit { MinValue = field.MinimumSpinValue , MaxValue = field.MaximumSpinValue , Increment = field.SpinIncrement};
                        if (field.IsInteger)
                        {
                            spinEdit.EditValueType = typeof(int);
                            spinEdit.IsFloatValue = false;
                        }
                        
                        control = spinEdit;
                        break;
                    }
                case NorrorelFormFieldType.Decimal:
                    {
                        var decimalControl = new NorrorelTextBox();
                        decimalControl.BindTo(NorrorelTextBox.WatermarkTokenProperty, () => field.WatermarkToken);
                        decimalControl.IsNumeric = true;
                        decimalControl.IsInteger = false;
                        decimalControl.BindTo(NorrorelTextBox.NumberOfDecimalsProperty, field.DynamicNumberOfDecimals);
                        decimalControl.BindTo(NorrorelTextBox.IsRequiredProperty, field.DynamicIsRequired);
                        decimalControl.BindTo(NorrorelTextBox.FailureReasonProperty, () => field.FailureReason);
                        control = decimalControl;
                        break;
                    }
                case NorrorelFormFieldType.Text:
                    {
                        var textControl = new NorrorelTextBox();
                        control = textControl;

                        // A non-empty RegexMask turns on regular-expression masking with strong
                        // autocomplete. A null or empty mask leaves input unrestricted.
                        if (!String.IsNullOrEmpty(field.RegexMask))
                        {
                            textControl.MaskType = MaskType.RegEx;
                            textControl.Mask = field.RegexMask;
                            textControl.MaskAutoComplete = AutoCompleteType.Strong;
                        }
                        textControl.BindTo(TextEditBase.MaxLengthProperty, () => field.MaxLength);
                        textControl.BindTo(NorrorelTextBox.WatermarkTokenProperty, () => field.WatermarkToken);
                        textControl.BindTo(NorrorelTextBox.IsRequiredProperty, field.DynamicIsRequired);
                        textControl.BindTo(NorrorelTextBox.FailureReasonProperty, () => field.FailureReason);

                        // A display height makes the text box multi-line: Enter inserts new lines,
                        // text wraps from the top, and a vertical scroll bar appears when needed.
                        if (field.DisplayHeightInPixels != null)
                        {
                            textControl.AcceptsReturn = true;
                            textControl.TextWrapping = TextWrapping.Wrap;
                            textControl.VerticalContentAlignment = VerticalAlignment.Top;
                            textControl.Height = (double)field.DisplayHeightInPixels;
                            textControl.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                        }

                        // Rich-text fields get the edit converter. Plain one-way fields get a
                        // display converter that removes custom tags, and plain two-way fields get
                        // no converter.
                        if (field.AllowRichTextFormat)
                        {
                            textControl.AllowRichTextFormat = true;
                            converter = new RichTextEditConverter();
                        }
                        else if (field.IsOneWayBinding)
                        {
                            converter = new RichTextDisplayWithoutCustomTagsConverter();
                        }

                        textControl.LostFocusOnEnter = field.LostFocusOnEnter;
                        break;
                    }
                case NorrorelFormFieldType.MultiLanguageText:
                    {
                        var multilanguageControl = new NorrorelMultiLanguageTextBox();
                        // TypedValue is bound one-way to the same entity path that the shared
                        // EditValue binding also uses further down.
                        multilanguageControl.SetBinding(NorrorelMultiLanguageTextBox.TypedValueProperty, new Binding("Entity." + $"{field.ValueBindingPath}")
                        {
                            Source = this,
                            Mode = System.Windows.Data.BindingMode.OneWay
                        });

                        // MaxLength is bound only when positive, so a zero or negative value
                        // leaves the editor's own limit.
                        if (field.MaxLength > 0)
                        {
                            multilanguageControl.BindTo(TextEditBase.MaxLengthProperty, () => field.MaxLength);
                        }

                        multilanguageControl.BindTo(NorrorelCommandEdit.WatermarkTokenProperty, () => field.WatermarkToken);
                        multilanguageControl.BindTo(NorrorelMultiLanguageTextBox.FieldTokenProperty, () => field.TranslateToken, mode: System.Windows.Data.BindingMode.TwoWay);
                        multilanguageControl.BindTo(NorrorelCommandEdit.IsRequiredProperty, field.DynamicIsRequired);
                        multilanguageControl.BindTo(NorrorelCommandEdit.FailureReasonProperty, () => field.FailureReason);

                        // For read-only fields, each editor button is enabled only while
                        // DynamicIsReadOnly is false.
                        if (field.IsReadOnly)
                        {
                            foreach (ButtonInfoBase btninfo in multilanguageControl.Buttons)
                            {
                                btninfo.BindTo(UIElement.IsEnabledProperty, field.DynamicIsReadOnly, converter: new ConvertBoolToInverse());
                            }
                        }
                        multilanguageControl.FooterText = field.FooterText;
                        control = multilanguageControl;

                        if (field.AllowRichTextFormat)
                        {
                            multilanguageControl.AllowRichTextFormat = true;
                            converter = new RichMultiLanguageTextEditConverter();
                        }
                        break;
                    }
                case NorrorelFormFieldType.Password:
                    {
                        var passwordControl = new NorrorelPasswordBox();
                        control = passwordControl;

                        passwordControl.BindTo(NorrorelPasswordBox.IsRequiredProperty, field.DynamicIsRequired);
                        passwordControl.BindTo(NorrorelPasswordBox.FailureReasonProperty, () => field.FailureReason);
                        break;
                    }
                case NorrorelFormFieldType.Date:
                    {
                        // The style is looked up by the DateEdit type key in the resources, so the
                        // form uses the application's default date editor style.
                        var dateControl = new NorrorelDateEdit { Style = FindResource(typeof(DateEdit)) as Style };
                        control = dateControl;

                        dateControl.BindTo(NorrorelDateEdit.IsRequiredProperty, field.DynamicIsRequired);
                        dateControl.BindTo(NorrorelDateEdit.FailureReasonProperty, () => field.FailureReason);
                        break;
                    }
                case NorrorelFormFieldType.DateTimeWithoutTime:
                {
                        // The "G" mask is the .NET general date-and-time pattern and "T" below is
                        // the long-time pattern; both also serve as the display format.
                        var dateControl = new NorrorelDateEdit { StyleSettings = new DateEditNavigatorWithTimePickerStyleSettings(), Mask = "G", MaskUseAsDisplayFormat = true };
                        control = dateControl;

                        dateControl.BindTo(NorrorelDateEdit.IsRequiredProperty, field.DynamicIsRequired);
                        dateControl.BindTo(NorrorelDateEdit.FailureReasonProperty, () => field.FailureReason);
                        dateControl.BindTo(NorrorelDateEdit.DefaultIsEndOfDayProperty, () => field.DefaultIsEndOfDay);
                        break;
                    }
                case NorrorelFormFieldType.Time:
                    {
                        var dateControl = new NorrorelDateEdit { StyleSettings = new DateEditTimePickerStyleSettings(), Mask = "T", MaskUseAsDisplayFormat = true };
                        control = dateControl;

                        dateControl.BindTo(NorrorelDateEdit.IsRequiredProperty, field.DynamicIsRequired);
                        dateControl.BindTo(NorrorelDateEdit.FailureReasonProperty, () => field.FailureReason);
                        dateControl.BindTo(NorrorelDateEdit.DefaultIsEndOfDayProperty, () => field.DefaultIsEndOfDay);
                        break;
                    }
                case NorrorelFormFieldType.CheckBox:
                    {
                        var checkBox = new NorrorelCheckBox();
                        control = checkBox;
                        break;
                    }
                // The same check box as CheckBox; only the ConvertBoolToInverse converter on the
                // value binding differs.
                case NorrorelFormFieldType.CheckBoxInverted:
                {
                    var checkBox = new NorrorelCheckBox();
                    converter = new ConvertBoolToInverse();
                    control = checkBox;
                    break;
                }
                // The toggle switch binds IsChecked itself. The converter variable is still null
                // at this point, because no earlier case ran.
                case NorrorelFormFieldType.ToggleSwitch:
                    {
                        var toggleSwitch = new NorrorelToggleSwitch();
                        var valueBinding = new NorrorelBinding($"Entity.{field.ValueBindingPath}")
                        {
                            Mode = bindingMode,
                            Converter = converter,
                            UpdateSourceTrigger = updateSourceTrigger,
                            NotifyOnSourceUpdated = true
                        };
                        toggleSwitch.DataContext = this;
                        toggleSwitch.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, valueBinding);
                        control = toggleSwitch;
                        break;
                    }
                case NorrorelFormFieldType.EditCommand:
                    {
                        var commandControl = new NorrorelCommandEdit();
                        // Storing the editor's Clear method on the field lets field code empty the
                        // editor; the other cases that assign field.Clear follow the same pattern.
                        field.Clear = commandControl.Clear;
                        // The command passes the editor's parameter as a string to field.Command.
                        // Failures go to NorrorelFormControlHandleException, either as a field
                        // failure or rethrown.
                        commandControl.Command = new RelayCommand(
                           async o =>
                           {
                               try
                               {
                                   await field.Command(field, o as string);
                               }
                               catch (Exception ex)
                               {
                                   NorrorelFormControlHandleException(field, ex);
                               }
                           });

                        commandControl.CommandButtonText = field.TranslateToken;
                        commandControl.BindTo(TextEditBase.MaxLengthProperty, ()=> field.MaxLength);
                        commandControl.BindTo(NorrorelCommandEdit.WatermarkTokenProperty, ()=> field.WatermarkToken);
                        commandControl.BindTo(NorrorelCommandEdit.IsRequiredProperty, field.DynamicIsRequired);
                        commandControl.BindTo(NorrorelCommandEdit.FailureReasonProperty, () => field.FailureReason);
                        control = commandControl;
                        break;
                    }
                case NorrorelFormFieldType.MultiSelect:
                    {
                        var multiSelect = new NorrorelMultiSelect();
                        field.Clear = multiSelect.Clear;
                        multiSelect.SelectFromListCommand = new RelayCommand(
                           async o =>
                           {
                               try
                               {
                                   await field.Command(field, o as string);
                               }
                               catch (Exception ex)
                               {
                                   NorrorelFormControlHandleException(field, ex);
                               }
                           });

                        // Clearing calls OnClearClicked with no null check, so this field type
                        // relies on a handler being set.
                        multiSelect.ClearCommand = new RelayCommand(async o =>
                        {
                            try
                            {
                                await field.OnClearClicked(field, o as string);
                            }
                            catch (Exception ex)
                            {
                                NorrorelFormControlHandleException(field, ex);
                            }
                        });

                        multiSelect.Text = (string)field.TranslateToken;
                        multiSelect.BindTo(TextEditBase.MaxLengthProperty, () => field.MaxLength);
                        multiSelect.BindTo(NorrorelCommandEdit.WatermarkTokenProperty, ()=> field.WatermarkToken);
                        multiSelect.BindTo(NorrorelCommandEdit.IsRequiredProperty, field.DynamicIsRequired);
                        multiSelect.BindTo(NorrorelCommandEdit.FailureReasonProperty, () => field.FailureReason);
                        multiSelect.BindTo(NorrorelMultiSelect.IsTextEditableProperty, () => field.IsTextEditable);
                        
                        if (field.IsOneWayBinding)
                        {
                            converter = new RichTextDisplayWithoutCustomTagsConverter();
                        }

                        control = multiSelect;
                        break;
                    }
                case NorrorelFormFieldType.Combobox:
                {
                    var comboBoxControl = new NorrorelTokenCheckedComboBoxEditControl();
                    comboBoxControl.BindTo(LookUpEditBase.ItemsSourceProperty, field.ItemsSource);
                    comboBoxControl.BindTo(NorrorelTokenCheckedComboBoxEditControl.FailureReasonProperty, () => field.FailureReason);
                    comboBoxControl.DisplayMember = field.DisplayMember;
                    field.Clear = comboBoxControl.Clear;
                    control = comboBoxControl;
                    break;
                }
                case NorrorelFormFieldType.AutoComplete:
                {
                    var autoComplete = new NorrorelTokenComboBoxEditControl();
                    autoComplete.BindTo(LookUpEditBase.ItemsSourceProperty, field.ItemsSource);
                    autoComplete.BindTo(NorrorelTokenComboBoxEditControl.AllowCreateNewProperty, () => field.AllowCreateNew);
                    autoComplete.BindTo(NorrorelTokenComboBoxEditControl.FailureReasonProperty, () => field.FailureReason);
                    autoComplete.DisplayMember = field.DisplayMember;
                    field.Clear = autoComplete.Clear;
                    control = autoComplete;
                    break;

                    }
                // Clicking runs field.Command with an empty string. An alignment value outside the
                // four handled ones throws while the form is built.
                case NorrorelFormFieldType.Button:
                    {
                        var buttonControl = new NorrorelButton();
                        buttonControl.Click += async (_, _) =>
                        {
                            try
                            {
                                await field.Command(field, string.Empty);
                            }
                            catch (Exception ex)
                            {
                                NorrorelFormControlHandleException(field, ex);
                            }
                        };
                        buttonControl.Image = field.ButtonImage;
                        buttonControl.TranslateToken = field.ButtonToken;

                        switch (field.ButtonContentAlignment)
                        {
                            case NorrorelFormFieldContentAlignment.Left:
                                buttonControl.HorizontalContentAlignment = HorizontalAlignment.Left;
                                break;
                            case NorrorelFormFieldContentAlignment.Right:
                                buttonControl.HorizontalContentAlignment = HorizontalAlignment.Right;
                                break;
                            case NorrorelFormFieldContentAlignment.Center:
                                buttonControl.HorizontalContentAlignment = HorizontalAlignment.Center;
                                break;
                            case NorrorelFormFieldContentAlignment.Stretch:
                                buttonControl.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        // The button is enabled only while the field is not read-only. When
                        // DynamicIsEnabled is set, this binding is replaced below by one that
                        // combines both flags.
                        buttonControl.BindTo(UIElement.IsEnabledProperty, field.DynamicIsReadOnly, converter:new ConvertBoolToInverse());

                        control = buttonControl;
                        break;
                    }
                case NorrorelFormFieldType.RoundedButton:
                    {
                        var buttonControl = new NorrorelRoundedButton();
                        buttonControl.Margin = new Thickness(1, 0, 0, 0);
                        buttonControl.Click += async (_, _) =>
                        {
                            try
                            {
                                await field.Command(field, string.Empty);
                            }
                            catch (Exception ex)
                            {
                                NorrorelFormControlHandleException(field, ex);
                            }
                        };
                        buttonControl.TranslateToken = field.ButtonToken;
                        switch (field.ButtonContentAlignment)
                        {
                            case NorrorelFormFieldContentAlignment.Left:
                                buttonControl.HorizontalContentAlignment = HorizontalAlignment.Left;
                                break;
                            case NorrorelFormFieldContentAlignment.Right:
                                buttonControl.HorizontalContentAlignment = HorizontalAlignment.Right;
                                break;
                            case NorrorelFormFieldContentAlignment.Center:
                                buttonControl.HorizontalContentAlignment = HorizontalAlignment.Center;
                                break;
                            case NorrorelFormFieldContentAlignment.Stretch:
                                buttonControl.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                        buttonControl.BindTo(UIElement.IsEnabledProperty, field.DynamicIsReadOnly, converter: new ConvertBoolToInverse());
                        control = buttonControl;
                        break;
                    }
                case NorrorelFormFieldType.LookUpControl:
                {
                        var lookUpControl = new NorrorelLookUpEditControl();
                        lookUpControl.BindTo(NorrorelLookUpEditControl.NumberOfDecimalsProperty, field.DynamicNumberOfDecimals);
                        lookUpControl.BindTo(NorrorelLookUpEditControl.GridContextProperty, () => field.GridContext);
                        if (field.MaxLength > 0)
                        {
                            lookUpControl.BindTo(TextEditBase.MaxLengthProperty, () => field.MaxLength);
                        }
                        lookUpControl.BindTo(NorrorelLookUpEditControl.WatermarkTokenProperty, () => field.WatermarkToken);
                        lookUpControl.BindTo(NorrorelLookUpEditControl.IsRequiredProperty, field.DynamicIsRequired);
                        lookUpControl.BindTo(NorrorelLookUpEditControl.FailureReasonProperty, () => field.FailureReason);
                        lookUpControl.BindTo(NorrorelLookUpEditControl.AutoOpenPopupOnLoadProperty, ()=>field.ActivateEditorOnLoad);
                        lookUpControl.BindTo(NorrorelLookUpEditControl.ShowClearButtonProperty, field.DynamicHideClear, converter: new ConvertBoolToInverse());
                        lookUpControl.BindTo(NorrorelLookUpEditControl.SetDefaultValueProperty, ()=>field.SetDefaultValue);
                        lookUpControl.BindTo(NorrorelLookUpEditControl.SetFirstValueProperty, ()=>field.SetFirstValue);
                        // AllowNullInput drives both null acceptance and null on cleared text, and
                        // NullObject drives both the editor's NullValue and its own NullObject
                        // property.
                        lookUpControl.BindTo(BaseEdit.AllowNullInputProperty, ()=> field.AllowNullInput, mode:System.Windows.Data.BindingMode.TwoWay);
                        lookUpControl.BindTo(LookUpEditBase.AssignNullValueOnClearingEditTextProperty, ()=> field.AllowNullInput, mode:System.Windows.Data.BindingMode.TwoWay);
                        lookUpControl.BindTo(BaseEdit.NullValueProperty, ()=> field.NullObject, mode:System.Windows.Data.BindingMode.TwoWay);
                        lookUpControl.BindTo(NorrorelLookUpEditControl.NullObjectProperty, ()=> field.NullObject, mode:System.Windows.Data.BindingMode.TwoWay);
                        field.Clear = lookUpControl.Clear;
                        // A Command on a look-up field throws after the bindings are set up, which
                        // aborts the whole BuildForm. Selection goes through the grid context
                        // instead.
                        if (field.Command != null)
                        {
                            throw new NorrorelException(NorrorelExceptionCode.WpfFramework, $"When creating a LookupFormField, use the SelectFromList on the gridcontext, not the Command of the formfield", null, null);
                        }

                        control = lookUpControl;
                        break;
                    }
                case NorrorelFormFieldType.FilterEditTextBox:
                {
                    var searchTextControl = new NorrorelFilterEditTextBox { FilterFields = field.FilterEditFields };
                    field.Clear = searchTextControl.Clear;
                    searchTextControl.BindTo(TextEditBase.MaxLengthProperty, () => field.MaxLength);
                    searchTextControl.BindTo(NorrorelCommandEdit.WatermarkTokenProperty, ()=> field.WatermarkToken);
                    searchTextControl.BindTo(NorrorelCommandEdit.IsRequiredProperty, field.DynamicIsRequired);
                    searchTextControl.BindTo(NorrorelCommandEdit.FailureReasonProperty, () => field.FailureReason);
                    searchTextControl.BindTo(NorrorelFilterEditTextBox.FieldTokenProperty, () => field.TranslateToken, mode: System.Windows.Data.BindingMode.TwoWay);
                    control = searchTextControl;
                    break;
                    }
                case NorrorelFormFieldType.File:
                case NorrorelFormFieldType.MultiFile:
                {
                        // MultiFile uses the multi-file subclass. Everything else is configured
                        // identically for both types through the NorrorelFileEdit type.
                        var fileControl = field.FieldType == NorrorelFormFieldType.MultiFile ? (NorrorelFileEdit) new NorrorelMultiFileEdit() : new NorrorelFileEdit();
                        field.Clear = fileControl.Clear;
                        fileControl.BindTo(TextEditBase.MaxLengthProperty, () => field.MaxLength);
                        fileControl.BindTo(NorrorelCommandEdit.WatermarkTokenProperty, () => field.WatermarkToken);
                        fileControl.BindTo(NorrorelCommandEdit.IsRequiredProperty, field.DynamicIsRequired);
                        fileControl.BindTo(NorrorelCommandEdit.FailureReasonProperty, () => field.FailureReason);
                        fileControl.BindTo(NorrorelFileEdit.ShowClearButtonProperty, field.DynamicHideClear, converter:new ConvertBoolToInverse());
                        fileControl.BindTo(NorrorelFileEdit.FieldTokenProperty, () => field.TranslateToken, mode: System.Windows.Data.BindingMode.TwoWay);
                        fileControl.ButtonToken = field.ButtonToken;
                        fileControl.Filter = field.FileFilter;
                        fileControl.IsTextEditable = field.IsTextEditable;
                        fileControl.ClearCommand = new RelayCommand(async
                            o =>
                        {
                            try
                            {
                                // Without an OnClearClicked handler the clear command does
                                // nothing.
                                if (field.OnClearClicked != null)
                                {
                                    await field.OnClearClicked(field, o as string);
                                }
                            }
                            catch (Exception ex)
                            {
                                NorrorelFormControlHandleException(field, ex);
                            }
                        });
                        control = fileControl;
                        break;
                    }
                case NorrorelFormFieldType.Folder:
                {
                        var fileControl = new NorrorelFolderEdit();
                        field.Clear = fileControl.Clear;
                        fileControl.BindTo(TextEditBase.MaxLengthProperty, () => field.MaxLength);
                        fileControl.BindTo(NorrorelCommandEdit.WatermarkTokenProperty, () => field.WatermarkToken);
                        fileControl.BindTo(NorrorelCommandEdit.IsRequiredProperty, field.DynamicIsRequired);
                        fileControl.BindTo(NorrorelCommandEdit.FailureReasonProperty, () => field.FailureReason);
                        fileControl.BindTo(NorrorelFileEdit.FieldTokenProperty, () => field.TranslateToken, mode: System.Windows.Data.BindingMode.TwoWay);
                        fileControl.ButtonToken = field.ButtonToken;
                        control = fileControl;
                        break;
                    }
                case NorrorelFormFieldType.Printer:
                {
                    var fileControl = new NorrorelPrinterEdit();
                    field.Clear = fileControl.Clear;
                    fileControl.BindTo(TextEditBase.MaxLengthProperty, () => field.MaxLength);
                    fileControl.BindTo(NorrorelCommandEdit.WatermarkTokenProperty, () => field.WatermarkToken);
                    fileControl.BindTo(NorrorelCommandEdit.IsRequiredProperty, field.DynamicIsRequired);
                    fileControl.BindTo(NorrorelCommandEdit.FailureReasonProperty, () => field.FailureReason);
                    fileControl.BindTo(NorrorelFileEdit.FieldTokenProperty, () => field.TranslateToken, mode: System.Windows.Data.BindingMode.TwoWay);
                    fileControl.ButtonToken = field.ButtonToken;
                    control = fileControl;
                    break;
                }
                case NorrorelFormFieldType.ColorEdit:
                {
                        var colorControl = new NorrorelColorEdit();
                        // The palettes are copied once from the field rather than bound.
                        colorControl.SetValue(NorrorelColorEdit.CustomColorPalettesProperty, field.CustomColorPalettes);
                        control = colorControl;
                        converter = new ConvertNorrorelColorToMediaColor();
                        break;
                    }
                case NorrorelFormFieldType.FontEdit:
                {
                        var control1 = new NorrorelFontEdit();
                        control = control1;
                        converter = new ConvertNorrorelFontToMediaFont();
                        break;
                    }
                default:
                    // A field type without a case stops the build with an exception naming the
                    // type.
                    throw new NorrorelException(NorrorelExceptionCode.WpfFramework, $"Could not make FormFieldControl for type : {field.FieldType}");
            }

            // Editors that support it get the shared read-only background color.
            if (control is IHasBackgroundColors hasBackgroundColors)
            {
                hasBackgroundColors.BackgroundColorReadOnly = NorrorelColor.Textbox_Readonly_Background;
            }

            // Buttons show read-only through IsEnabled (bound in their cases above), so for them
            // the enabled flag is combined with the read-only flag instead of replacing it.
            if (field.DynamicIsEnabled != null && control is NorrorelButton or NorrorelRoundedButton)
            {
                control.SetBinding(IsEnabledProperty, new MultiBinding
                {
                    Converter = new ConvertBoolsUsingAnd(),
                    Bindings =
                    {
                        new NorrorelBinding<bool>(field.DynamicIsEnabled),
                        new NorrorelBinding<bool>(field.DynamicIsReadOnly) { Converter = new ConvertBoolToInverse() }
                    }
                });
            }
            else
            {
                control.BindTo(IsEnabledProperty, field.DynamicIsEnabled);
            }

            if (control is BaseEdit baseEdit)
            {
                // Hide error from control itself, because it is bugged. errors does not disappear when you fix them
                // Use FailureReason of field instead to override validation and use our own styling
                baseEdit.ShowError = false;
                baseEdit.ShowErrorToolTip = false;

                // Read-only state and border visibility stay bound, so they follow the field after
                // the build. The border is shown while HideBorder is false.
                baseEdit.BindTo(BaseEdit.IsReadOnlyProperty, field.DynamicIsReadOnly);
                baseEdit.BindTo(BaseEdit.ShowBorderProperty, ()=> field.HideBorder, converter: new ConvertBoolToInverse());

                // The field travels in Tag. Every event handler and Focus use it to find the field
                // behind an editor.
                control.Tag = field;

                // Edit value throttling (bound here because BindTo is not possible)
                if (field.BindingDelayInMilliseconds != null)
                {
                    baseEdit.EditValuePostMode = PostMode.Delayed;
                    // Delayed posting makes the editor wait this many milliseconds after the last
                    // change before posting EditValue, so a fast typist causes one update instead
                    // of one per keystroke.
                    baseEdit.EditValuePostDelay = (int)field.BindingDelayInMilliseconds;
                }

                // EditCommand editors are never bound to the entity and get no change handlers.
                // Their value only reaches code through the command.
                if (field.FieldType != NorrorelFormFieldType.EditCommand)
                {
                    if (field.ValueBindingPath != null)
                    {
                        var valueBinding =
                            new NorrorelBinding($"Entity.{field.ValueBindingPath}")
                            {
                                Mode = bindingMode,
                                Converter = converter,
                                UpdateSourceTrigger = updateSourceTrigger,
                                NotifyOnSourceUpdated = true
                            };

                        // The SourceUpdated handler depends on NotifyOnSourceUpdated, set on the
                        // binding above.
                        control.DataContext = this;
                        control.SetBinding(BaseEdit.EditValueProperty, valueBinding);
                        // ResetBinding reapplies the same binding object, which makes the editor
                        // read the value from the entity again.
                        field.ResetBinding = () =>
                        {
                            control.SetBinding(BaseEdit.EditValueProperty, valueBinding);
                        };
                        control.SourceUpdated += OnSourceUpdated;
                        control.LostFocus += OnLostFocus;
                    }

                    baseEdit.EditValueChanged += OnEditValueChanged;
                    baseEdit.EditValueChanging += OnEditValueChanging;
                }
            }

            // The DisplayWidth value cast to int is the width in pixels. None leaves Width unset,
            // so the editor sizes itself.
            if (field.DisplayWidth != DisplayWidth.None)
            {
                control.Width = (int) field.DisplayWidth;
            }

            // Read-only editors are taken out of the tab order.
            if (field.IsReadOnly)
            {
                control.IsTabStop = false; // Disable tabbing to readonly controls, they cannot get focus anyway...
            }

            control.HorizontalAlignment = HorizontalAlignment.Left;

            // The automation id is derived from the field's translate token and the name of its
            // field type.
            control.SetValue(System.Windows.Automation.AutomationProperties.AutomationIdProperty, AutomationIdHelper.GetAutomationIdForFormControl(field.TranslateToken, field.FieldType.ToString()));

            return control;
        }

        /// <summary>
        /// When ShowExceptionAsFormFieldFailure is set, the exception message becomes the field's
        /// failure text and the exception is absorbed. Otherwise the message is rethrown as an
        /// internal NorrorelException. From the button Click handlers, which are async void, that
        /// exception is raised on the UI synchronization context.
        /// </summary>
        private static void NorrorelFormControlHandleException(INorrorelFormField field, Exception ex)
        {
            if (field.ShowExceptionAsFormFieldFailure)
            {
                field.SetFailureReason(NorrorelTranslateToken.FromText(ex.Message));
            }
            else
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal, ex.Message);
            }
        }

        /// <summary>
        /// Setting both Handled and IsCancel when IsNewValueValid returns false rejects the change,
        /// so the editor keeps its old value.
        /// </summary>
        void OnEditValueChanging(object sender, EditValueChangingEventArgs e)
        {
            var editor = sender as BaseEdit;
            if (editor == null)
            {
                return;
            }

            if (!(editor.Tag is INorrorelFormField field))
            {
                return;
            }

            bool isCancel = !field.IsNewValueValid(e.OldValue, e.NewValue);
            e.Handled = e.IsCancel = isCancel;
        }

        /// <summary>
        /// Runs on every EditValue change, before any push to the entity, and reports the pending
        /// value through ValueEditing.
        /// </summary>
        void OnEditValueChanged(object sender, EditValueChangedEventArgs args)
        {
            var editor = sender as BaseEdit;
            if (editor == null)
            {
                return;
            }

            if (!(editor.Tag is INorrorelFormField field))
            {
                return;
            }
            
            // A look-up bound to a non-string field can receive typed text as a raw string; the
            // old value is put back into both the grid selection and the editor instead of passing
            // the string on, while fields typed as NorrorelFormField<string> take the normal path.
            if (field.FieldType == NorrorelFormFieldType.LookUpControl &&
                args.NewValue is string &&
                !(field is NorrorelFormField<string>)) // special case for 'filter lookups' - when you use a lookupedit as a filtering mechanism: Don't convert string to object, meaning you should always inherit from NorrorelFormField<string> when the value is a string, and not use an NorrorelFormField
            {
                // Fix issue where editor sets EditValue to string, so we restore it with OldValue
                field.GridContext.SelectedItem = args.OldValue;
                editor.EditValue = args.OldValue; 
            }
            else
            {
                // Reports the value as soon as the editor changes, independent of when the binding
                // writes it to the entity.
                field.ValueEditing(args.NewValue);
            }

            args.Handled = true;
        }

        /// <summary>
        /// Runs after the binding has written to the entity, so the entity already holds the value
        /// passed to ValueEdited. Validity is then recalculated for the whole form.
        /// </summary>
        void OnSourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs args)
        {
            var editor = sender as BaseEdit;
            if (editor == null)
            {
                return;
            }

            if (!(editor.Tag is INorrorelFormField field))
            {
                return;
            }

            field.ValueEdited((sender as BaseEdit).EditValue);
            FormContext.CalculateValidity(false);
        }

        /// <summary>
        /// Passes the editor's display text, which can be the formatted or masked text rather than
        /// the underlying value.
        /// </summary>
        void OnLostFocus(object sender, RoutedEventArgs args)
        {
            var editor = sender as BaseEdit;
            if (editor == null)
            {
                return;
            }

            if (!(editor.Tag is INorrorelFormField field))
            {
                return;
            }

            field.LostFocus(editor.DisplayText);
        }
    }
}
