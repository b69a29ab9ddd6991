/*
 * Extends the DevExpress LookUpEdit with framework behaviour: editor defaults, custom editor
 * buttons, rules for the display text and binding to a grid context. Setting GridContext makes
 * OnGridContextChanged rebind the items, display and value members, filter, commands, busy state,
 * watermark and user settings to that context, and rebuild the popup template. The popup grid
 * receives the current selection when it loads and each time the popup opens. Items come either
 * from ItemsSource directly or from a DynamicItems expression that is turned into an ItemsSource
 * binding. Filter and DynamicFilterValues are mapped to FilterCriteria, then RefreshData runs. The
 * _calculatingCustomDisplayText flag and KeepDisplayValue link the display-text handler to the
 * items-source and edit-value handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using Expression = System.Linq.Expressions.Expression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Behaviors;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
/// Also takes part in user settings: it serialises its state to JSON and reapplies it through the
/// registered IControlUserSetting.
/// </summary>
public class NorrorelLookUpEditControl : LookUpEdit, IHasBackgroundColors, ISupportsUserSettings
{
    /// <summary>
    /// Setting this to true removes the local AssignNullValueOnClearingEditText value that the
    /// constructor assigns. The editor then falls back to that property's default or any other
    /// value source. Setting it to false does nothing.
    /// </summary>
    public static readonly DependencyProperty ClearAssignNullValueOnClearingEditTextProperty =
        DependencyProperty.Register("ClearAssignNullValueOnClearingEditText", typeof(bool), typeof(NorrorelLookUpEditControl), new PropertyMetadata(false, AssignNullValueOnClearingEditTextOverrideChanged));
    
    
    public bool ClearAssignNullValueOnClearingEditText
    {
        get => (bool)GetValue(ClearAssignNullValueOnClearingEditTextProperty);
        set => SetValue(ClearAssignNullValueOnClearingEditTextProperty, value);
    }    
    
    /// <summary>
    /// When true, OnCustomDisplayText shows an empty string instead of the display member for bound
    /// values whose Permission is EntityPermission.None.
    /// </summary>
    public static readonly DependencyProperty HideEditValueWhenNoPermissionProperty =
        DependencyProperty.Register("HideEditValueWhenNoPermission", typeof(bool), typeof(NorrorelLookUpEditControl), new PropertyMetadata(false));

    public bool HideEditValueWhenNoPermission
    {
        get => (bool)GetValue(HideEditValueWhenNoPermissionProperty);
        set => SetValue(HideEditValueWhenNoPermissionProperty, value);
    }
    
    /// <summary>
    /// Each button is created once per control and added to Buttons at most once, because every add
    /// in OnLoadedInternal is guarded by a Contains check.
    /// </summary>
    private readonly ButtonInfo _selectFromListButton = new ButtonInfo();
    private readonly ButtonInfo _defaultButton = new ButtonInfo();
    private readonly ButtonInfo _clearButton = new ButtonInfo();
    /// <summary>
    /// Always added last in OnLoadedInternal. ShowSpinnerChanged toggles its IsSpinning state.
    /// </summary>
    private readonly NorrorelSpinnerButtonInfo _spinnerbutton = new() { Size = 18 };
    /// <summary>
    /// Re-entrancy guard for OnCustomDisplayText. Assigning Text inside the handler could raise
    /// CustomDisplayText again, so nested calls return at once while the flag is set.
    /// </summary>
    private bool _calculatingCustomDisplayText;

    static NorrorelLookUpEditControl()
    {
        // A null default means OnLoadedInternal copies a caret brush to the inner TextBox only
        // when one has been set explicitly.
        CaretBrushProperty.OverrideMetadata(typeof(NorrorelLookUpEditControl), new FrameworkPropertyMetadata(null));
    }

    public NorrorelLookUpEditControl()
    {
        // An empty NullText keeps the box blank until WatermarkToken or a grid context supplies a
        // watermark.
        NullText = "";
        ShowNullText = true;
        IncrementalFiltering = true;
        ImmediatePopup = true;
        AutoComplete = true;
        IsPopupAutoWidth = true;
        AutoPopulateColumns = false;
        
        // Immediate posting pushes each selection to EditValue at once, so
        // OnNorrorelEditValueChanged and RefreshData run on every change.
        EditValuePostMode = PostMode.Immediate;
        // This local value can be removed again through ClearAssignNullValueOnClearingEditText.
        AssignNullValueOnClearingEditText = true;
        
        // Validation errors are shown through FailureReason and the border brush instead of the
        // built-in error display.
        ShowError = false;
        GotFocus += OnGotFocus;
        IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
        Loaded += NorrorelLookUpEditControl_Loaded;
        Unloaded += OnUnloaded;

        // Some additional default attribute settings
        ClearSelectionOnBackspace = true;
        // Together with OnGotFocus, these settings select the whole text whenever the user enters
        // or accepts a value, so typing replaces it.
        SelectAllOnAcceptPopup = true;
        SelectAllOnGotFocus = true;
        SelectAllOnMouseUp = true;
        // These handlers stay attached for the life of the control. OnUnloaded removes only the
        // Loaded handler.
        CustomDisplayText += OnCustomDisplayText;
        PopupOpening += OnPopupOpening;
        EditValueChanged += OnNorrorelEditValueChanged;

    }

    protected override void OnPreviewMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
    {
        // Marking the tunnelling event handled also marks the bubbling MouseWheel event, so the
        // wheel never scrolls through the items while the pointer is over the editor.
        e.Handled = true;
    }
    
    protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
    {
        // While the popup is closed, Left and Right are swallowed and the caret does not move.
        // While it is open, they reach the base handler for popup navigation.
        if (!IsPopupOpen)
        {
            if (e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = true;
                return;
            }
        }

        base.OnPreviewKeyDown(e);
    }

    private static void AssignNullValueOnClearingEditTextOverrideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Reacts only to a change to true. A change back to false leaves
        // AssignNullValueOnClearingEditText as it is.
        if (d is NorrorelLookUpEditControl control && e.NewValue is bool value && value)
        {
            control.ClearValue(AssignNullValueOnClearingEditTextProperty);
        }
    }
    
    private void NorrorelLookUpEditControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Skips everything on read-only editors. The popup opens asynchronously, while the default
        // and first items are assigned synchronously in that order, so SetFirstValue runs after
        // SetDefaultValue when both are set.
        var lookup = (NorrorelLookUpEditControl)sender;
        if (!lookup.IsReadOnly && lookup.AutoOpenPopupOnLoad)
        {
            // Schedule opening the popup after the control has completed its layout
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Runs at Loaded dispatcher priority, so the popup is positioned against the
                // finished layout.
                lookup.IsPopupOpen = true;
            }), DispatcherPriority.Loaded);
        }
        if (!lookup.IsReadOnly && lookup.SetDefaultValue)
        {
            SetDefaultItem();
        }
        if (!lookup.IsReadOnly && lookup.SetFirstValue)
        {
            SetFirstItem();
        }
    }


    private void SetDefaultItem()
    {
        // Picks a value only when the source is an IList with exactly one item. Three items leave
        // EditValue unchanged, and a source that is not an IList is ignored.
        if (ItemsSource is IList list && list.Count == 1)
        {
            EditValue = list[0];
        }
    }
    private void SetFirstItem()
    {
        // Unlike SetDefaultItem, any IList with at least one item works. With three items, index 0
        // is chosen. An empty list or a source that is not an IList leaves EditValue untouched.
        if (ItemsSource is IList list && list.Count>=1)
        {
            EditValue = list[0];
        }
    }

    protected override void OnIsReadOnlyChanged()
    {
        base.OnIsReadOnlyChanged();
        // A null brush clears the local background, so the style's background returns when the
        // editor becomes editable again. BackgroundColorReadOnly is read only at this moment.
        Background = IsReadOnly ? BackgroundColorReadOnly.ToSolidColorBrush() : null;
    }

    protected override async void OnSelectedItemChanged(object oldValue, object newValue)
    {
        // Notifies the grid context with EditValue rather than newValue, and awaits its callback
        // without blocking the UI thread.
        base.OnSelectedItemChanged(oldValue, newValue);
        if (GridContext?.SelectedItemChanged != null)
        {
            await GridContext.SelectedItemChanged(EditValue);
        }
    }
    
    /// <summary>
    /// Both the permission branch and the NullObject branch read the value straight from the
    /// binding source. If both match, the NullObject branch runs second and its null text wins.
    /// Every exit path resets the guard flag.
    /// </summary>
    private void OnCustomDisplayText(object sender, CustomDisplayTextEventArgs e)
    {
        // prevent recalculation
        if (_calculatingCustomDisplayText)
        {
            return;
        }
        _calculatingCustomDisplayText = true;

        // A null binding expression is allowed outside a grid. editValue then stays null and
        // neither branch applies.
        var bindingExpression = GetBindingExpression(EditValueProperty);
        // when lookupedit is used in grid and not bound to object then databinding is not done yet
        if (GridField != null && DataContext is EditGridCellData && bindingExpression == null)
        {
            // Resets the guard before the early return, so the next call can compute the text once
            // binding is complete.
            _calculatingCustomDisplayText = false;
            return;
        }

        // Resolves the bound property on its source object, so the check sees the source value
        // even when EditValue has not been updated yet.
        var editValue = bindingExpression?.ResolvedSource?.GetNestedPropValue(bindingExpression.ResolvedSourcePropertyName);

        // Permission from editValue
        if (!KeepDisplayValue && editValue is ISecurityItem securityItem && securityItem.Permission == EntityPermission.None)
        {
            // when the value of a grid cell is changed by columns command then the value must be updated first, otherwise it remains not refreshed
            if (EditValue is null && bindingExpression != null)
            {
                // Pulls the source value into EditValue before the display text is overwritten.
                bindingExpression.UpdateTarget();
            }

            // if no permission then don't display text
            e.DisplayText = Text = HideEditValueWhenNoPermission ? string.Empty : editValue?.GetNestedPropValue(DisplayMember)?.ToString();
            // Handled stops the editor from replacing this text with its own formatting.
            // KeepDisplayValue skips the whole branch while OnItemsSourceChanged restores a value.
            e.Handled = true;
            
        }
        // If value is a nullobject then don't display text, nullobject has already ben handled with SelectedItem
        if (NullObject != null && editValue == NullObject)
        {
            // when the value of a grid cell is changed by columns command then the value must be updated first, otherwise it remains not refreshed
            if (EditValue is null && bindingExpression != null)
            {
                // Same refresh as in the permission branch, so the cell matches its source before
                // the text is cleared.
                bindingExpression.UpdateTarget();
            }
            // The text is set to null, so the box shows NullText for the null object.
            e.DisplayText = Text = null;
            e.Handled = true;
        }
        _calculatingCustomDisplayText = false;
    }

    /// <summary>
    /// Set only for the duration of the SetValue call in OnItemsSourceChanged, where it is true
    /// only if a value was there before, and reset to false right after. While true,
    /// OnCustomDisplayText skips the permission check.
    /// </summary>
    public bool KeepDisplayValue { get; set; }

    private void OnNorrorelEditValueChanged(object sender, EditValueChangedEventArgs e)
    {
        // Every edit value change refreshes the editor's data, so the filter and display follow
        // the new value.
        RefreshData();

    }

    protected override void OnItemsSourceChanged(object oldvalue, object itemsSource)
    {
        // Captured before the base call, because changing the source can reset EditValue when the
        // old value is not in the new list.
        var editValue = EditValue;
        // The editvalue is pushed to the target with updatesourcetrigger=explicit, it has to be set after the ItemsSourceChanged
        base.OnItemsSourceChanged(oldvalue, itemsSource);
        // Restores the captured value only for TwoWay bindings. For other binding modes the edit
        // value is left as the base handler set it.
        var bindingExpression = this.GetBindingExpression(EditValueProperty);
        // Required to display the chosen value, because the editvalue is pushed to the target with updatesourcetrigger=explicit
        if (bindingExpression?.ParentBinding?.Mode == BindingMode.TwoWay)
        {
            // For a previous non-null value, the permission branch of OnCustomDisplayText is
            // suppressed while the value is written back.
            KeepDisplayValue = editValue != null;
            this.SetValue(EditValueProperty, editValue);
            KeepDisplayValue = false;
        }
        // Determine the height of the popup
        switch (itemsSource)
        {
            // IList is tested first because it is also an ICollection. A list of 10 items turns
            // auto height on, and 11 items turn it off. A source that is only an IEnumerable
            // leaves the current setting.
            case IList list:
                IsPopupAutoHeight = list.Count <= 10;
                break;
            case ICollection collection:
                IsPopupAutoHeight = collection.Count <= 10;
                break;
        }
        // If the old items source is disposable then dispose it
        (oldvalue as IDisposable)?.Dispose();
    }

    /// <summary>
    /// Removes only the Loaded handler, so a control that is unloaded and loaded again skips
    /// auto-open and default selection. It also drops the grid field, unregisters user settings and
    /// disposes the current items source when that source is disposable.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        var instance = (NorrorelLookUpEditControl)sender;
        instance.Loaded -= NorrorelLookUpEditControl_Loaded;
        instance.GridField = null;
        instance.UserSettings?.Unregister(this, true);
        (ItemsSource as IDisposable)?.Dispose();
    }

    private void OnPopupOpening(object sender, OpenPopupEventArgs e)
    {
        var instance = (NorrorelLookUpEditControl)sender;
        // Read-only editors never open the popup, whichever way the opening is triggered.
        e.Cancel = instance.IsReadOnly;
    }

    private void OnGotFocus(object sender, RoutedEventArgs routedEventArgs)
    {
        var editor = (NorrorelLookUpEditControl)sender;
        // Select all the text asynchronously, so all the standard focus-related activity is finished
        if (!editor.IsReadOnly)
        {
            // Deferred through the dispatcher, so the selection is made after the focus handling
            // that would otherwise reset it.
            editor.Dispatcher.BeginInvoke(() => editor.SelectAll(), []);
        }
    }

    private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs eventArgs)
    {
        var value = eventArgs.NewValue;
        if (value is bool hasFocus && !hasFocus)
        {
            // When focus leaves the editor, the caret returns to the start, so long text shows
            // from its beginning.
            CaretIndex = 0;
        }
    }
    
    protected override void OnLoadedInternal()
    {
        base.OnLoadedInternal();

        // Applies CaretBrush to the inner TextBox only when that editor core is a TextBox.
        if (CaretBrush != null && EditCore is TextBox textBox)
        {
            textBox.CaretBrush = CaretBrush;
        }

        // adding custom defaultbutton asynchronously because the buttons must be added after the layout is relculated because otherwise the textbox would be to big for the textalignment=right
        if (DefaultButtonImage != NorrorelImage.NotSet && !Buttons.Contains(_defaultButton))
        {
            // The built-in default button is switched off and replaced by _defaultButton, which
            // shows DefaultButtonImage in place of a glyph.
            AllowDefaultButton = false;
            _defaultButton.GlyphKind = GlyphKind.None;
            _defaultButton.IsDefaultButton = true;
            var dummyImage = new Image { Source = DefaultButtonImage.ToImageSource(NorrorelImageSize.px16), Width = 10, Height = 10 };
            _defaultButton.Content = dummyImage;
            Buttons.Add(_defaultButton);
        }

        // Buttons appear in this order: default button, select-from-list, clear, spinner. Each is
        // skipped if it is already in Buttons.
        AddSelectFromListButtonIfNeeded();
        AddClearButtonIfNeeded();

        if (!this.Buttons.Contains(_spinnerbutton))
        {
            Buttons.Add(_spinnerbutton);
        }
    }

    private void AddSelectFromListButtonIfNeeded()
    {
        // creating custom button for select from list icon asynchronously because the buttons must be added after the layout is relculated because otherwise the textbox would be to big for the textalignment=right
        if (SelectFromListCommand != null && !Buttons.Contains(_selectFromListButton))
        {
            // Needs a non-null SelectFromListCommand at load time. A command set later adds no
            // button until the next load.
            ApplySelectFromListButtonContent();

            // The button's command stays bound to SelectFromListCommand, so later changes reach
            // the button.
            _selectFromListButton.BindTo(CommandButtonInfo.CommandProperty, () => SelectFromListCommand);
            // The parameter source is chosen once, when the button is first added. If
            // CommandParameter is null then, the button is bound to RowDataRow from that point on.
            if (CommandParameter != null)
            {
                _selectFromListButton.BindTo(CommandButtonInfo.CommandParameterProperty, () => CommandParameter);
            }
            else
            {
                _selectFromListButton.BindTo(CommandButtonInfo.CommandParameterProperty, () => RowDataRow);
            }
            Buttons.Add(_selectFromListButton);
        }
    }

    private void AddClearButtonIfNeeded()
    {
        // Requires ShowClearButton to be true at load time. The Click subscription below sits
        // inside this guard, so it is attached only once.
        if (ShowClearButton && !Buttons.Contains(_clearButton))
        {
            // Without a custom image, the built-in Apply glyph is used.
            if (ClearButtonImage == NorrorelImage.NotSet)
            {
                _clearButton.GlyphKind = GlyphKind.Apply;
            }
            else
            {
                _clearButton.GlyphKind = GlyphKind.None;
            
                var image = new Image { Source = ClearButtonImage.ToImageSource(NorrorelImageSize.px16), Width = 10, Height = 10 };
                _clearButton.Content = image;
            }
            // The click always clears the editor. ClearCommand, when present, is bound as the
            // button's command in addition to that.
            _clearButton.Click += ((s, e) => Clear());
            if (ClearCommand != null)
            {
                _clearButton.BindTo(CommandButtonInfo.CommandProperty, () => ClearCommand);
            }

            Buttons.Add(_clearButton);
        }
    }
    
    /// <summary>
    /// Any value other than NorrorelImage.NotSet makes OnLoadedInternal replace the built-in
    /// default button with a custom one showing this image.
    /// </summary>
    public NorrorelImage DefaultButtonImage
    {
        get => (NorrorelImage)GetValue(DefaultButtonImageProperty);
        set => SetValue(DefaultButtonImageProperty, value);
    }

    public static readonly DependencyProperty DefaultButtonImageProperty =
        DependencyProperty.Register("DefaultButtonImage", typeof(NorrorelImage), typeof(NorrorelLookUpEditControl), new PropertyMetadata(NorrorelImage.NotSet));
    
    /// <summary>
    /// NorrorelImage.NotSet keeps the Apply glyph on the clear button.
    /// </summary>
    public NorrorelImage ClearButtonImage
    {
        get => (NorrorelImage)GetValue(ClearButtonImageProperty);
        set => SetValue(ClearButtonImageProperty, value);
    }

    public static readonly DependencyProperty ClearButtonImageProperty =
        DependencyProperty.Register("ClearButtonImage", typeof(NorrorelImage), typeof(NorrorelLookUpEditControl), new PropertyMetadata(NorrorelImage.NotSet));

    
    /// <summary>
    /// The select-from-list image is drawn at 16 pixels, while the default and clear images use 10.
    /// </summary>
    protected void ApplySelectFromListButtonContent()
    {
        var image = new Image { Source = ListSelectionImage.ToImageSource(NorrorelImageSize.px16), Width = 16, Height = 16 };
        _selectFromListButton.Content = image;
        _selectFromListButton.GlyphKind = GlyphKind.None;
        
    }

    /// <summary>
    /// Public entry point that rebuilds the select-from-list button content from the current
    /// ListSelectionImage.
    /// </summary>
    public void ApplyListSelectionImage()
    {
        ApplySelectFromListButtonContent();
    }
    
    private static void ListSelectionImageChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var instance = (NorrorelLookUpEditControl)d;
        // The check passes for any boxed NorrorelImage, so every change rebuilds the button
        // content, even before the button is added to Buttons.
        if (e.NewValue is NorrorelImage)
        {
            instance.ApplyListSelectionImage();
        }
    }
    public NorrorelImage ListSelectionImage
    {
        get => (NorrorelImage)GetValue(ListSelectionImageProperty);
        set => SetValue(ListSelectionImageProperty, value);
    }

    /// <summary>
    /// Defaults to NorrorelImage.SelectFromList.
    /// </summary>
    public static readonly DependencyProperty ListSelectionImageProperty =
        DependencyProperty.Register("ListSelectionImage", typeof(NorrorelImage), typeof(NorrorelLookUpEditControl), new PropertyMetadata(NorrorelImage.SelectFromList, new PropertyChangedCallback(ListSelectionImageChangedCallback)));

    // The height of the popup adutomatically adjusts to it's content
    
    private static void PopupAutoHeightChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // When auto height is turned on, the popup sizes to its content up to 300 pixels. Setting
        // it back to false leaves those values unchanged.
        var instance = (NorrorelLookUpEditControl)d;
        if (e.NewValue is bool norrorelColor && norrorelColor)
        {
            instance.PopupMinHeight = Double.NaN;
            instance.PopupMaxHeight = 300;
        }
    }

    /// <summary>
    /// OnItemsSourceChanged sets this automatically from the item count of each new source.
    /// </summary>
    public bool IsPopupAutoHeight
    {
        get => (bool)GetValue(IsPopupAutoHeightProperty);
        set => SetValue(IsPopupAutoHeightProperty, value);
    }

    public static readonly DependencyProperty IsPopupAutoHeightProperty =
        DependencyProperty.Register("IsPopupAutoHeight", typeof(bool), typeof(NorrorelLookUpEditControl), new PropertyMetadata(false, new PropertyChangedCallback(PopupAutoHeightChangedCallback)));


    public static readonly DependencyProperty RowDataRowProperty =
        DependencyProperty.Register("RowDataRow", typeof(object), typeof(NorrorelLookUpEditControl), new PropertyMetadata());
    /// <summary>
    /// Used as the select-from-list command parameter when CommandParameter is null at the time
    /// that button is added.
    /// </summary>
    public object RowDataRow
    {
        get
        {
            return GetValue(RowDataRowProperty);
        }
        set
        {
            SetValue(RowDataRowProperty, value);
        }
    }

    
    protected ControlTemplate CreateTemplate()
    {
        // The popup grid is named PART_GridControl. GridContext is copied as a value at this
        // moment, which is why OnGridContextChanged rebuilds the template on every change of
        // context.
        var host = new FrameworkElementFactory(typeof(NorrorelLookUpGridControl));

        host.SetValue(NameProperty, "PART_GridControl");
        // binding the contct, preferrably without giving the possibility to change it
        host.SetValue(NorrorelGridControlBase.GridContextProperty, GridContext);
        // setting the selecteditem for the grid
        host.AddHandler(LoadedEvent, new RoutedEventHandler((d, openPopupEventArgs) =>
        {
            if (d is NorrorelLookUpGridControl grid)
            {
                // Preselects the editor's current item in the popup grid once the grid has loaded.
                grid.SelectedItem = SelectedItem;
            }
        }));
        
        return new ControlTemplate { VisualTree = host };
    }
    
    public static readonly DependencyProperty SelectFromListCommandProperty =
        DependencyProperty.Register("SelectFromListCommand", typeof(ICommand), typeof(NorrorelLookUpEditControl), new PropertyMetadata());
    /// <summary>
    /// Read by AddSelectFromListButtonIfNeeded and bound from the grid context in
    /// OnGridContextChanged.
    /// </summary>
    public ICommand SelectFromListCommand
    {
        get
        {
            return (ICommand)GetValue(SelectFromListCommandProperty);
        }
        set
        {
            SetValue(SelectFromListCommandProperty, value);
        }
    }
    
    public static readonly DependencyProperty ClearCommandProperty =
        DependencyProperty.Register("ClearCommand", typeof(ICommand), typeof(NorrorelLookUpEditControl), new PropertyMetadata());
    public ICommand ClearCommand
    {
        get
        {
            return (ICommand)GetValue(ClearCommandProperty);
        }
        set
        {
            SetValue(ClearCommandProperty, value);
        }
    }

    public static readonly DependencyProperty ShowClearButtonProperty =
        DependencyProperty.Register("ShowClearButton", typeof(bool), typeof(NorrorelLookUpEditControl), new PropertyMetadata(false));
    /// <summary>
    /// Read only in OnLoadedInternal. Changing it after load does not add or remove the button.
    /// </summary>
    public bool ShowClearButton 
    {
        get
        {
            return (bool)GetValue(ShowClearButtonProperty);
        }
        set
        {
            SetValue(ShowClearButtonProperty, value);
        }
    }
    
    public static readonly DependencyProperty SetDefaultValueProperty =
        DependencyProperty.Register("SetDefaultValue", typeof(bool), typeof(NorrorelLookUpEditControl), new PropertyMetadata(false));
    /// <summary>
    /// Selects the only item when the source holds exactly one. Applied only on Loaded and only
    /// when the editor is not read-only.
    /// </summary>
    public bool SetDefaultValue
    {
        get
        {
            return (bool)GetValue(SetDefaultValueProperty);
        }
        set
        {
            SetValue(SetDefaultValueProperty, value);
        }
    }
    
    public static readonly DependencyProperty SetFirstValueProperty =
        DependencyProperty.Register("SetFirstValue", typeof(bool), typeof(NorrorelLookUpEditControl), new PropertyMetadata(false));
    /// <summary>
    /// Selects the first item of any non-empty list. Applied only on Loaded and only when the
    /// editor is not read-only.
    /// </summary>
    public bool SetFirstValue
    {
        get
        {
            return (bool)GetValue(SetFirstValueProperty);
        }
        set
        {
            SetValue(SetFirstValueProperty, value);
        }
    }

    public static readonly DependencyProperty GridFieldProperty =
        DependencyProperty.Register("GridField", typeof(NorrorelGridField), typeof(NorrorelLookUpEditControl), new PropertyMetadata());

    /// <summary>
    /// Used to read ListValuesBindingPath, IsEditable and IsReadOnlyBindingPath. OnUnloaded sets it
    /// back to null.
    /// </summary>
    public NorrorelGridField GridField
    {
        get => (NorrorelGridField)GetValue(GridFieldProperty);
        set => SetValue(GridFieldProperty, value);
    }

    public static readonly DependencyProperty ShowLoadingSpinnerProperty =
        DependencyProperty.Register("ShowLoadingSpinner", typeof(bool), typeof(NorrorelLookUpEditControl), new PropertyMetadata(false, new PropertyChangedCallback(ShowSpinnerChanged)));
        
    /// <summary>
    /// Private and normally driven by the grid context's busy status.
    /// </summary>
    private bool ShowLoadingSpinner
    {
        get => (bool)GetValue(ShowLoadingSpinnerProperty);
        set => SetValue(ShowLoadingSpinnerProperty, value);
    }

    private static void ShowSpinnerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {

        // While busy, the spinner turns and the select-from-list and clear buttons are disabled.
        // When busy ends, both are enabled again.
        var lookupEdit = (d as NorrorelLookUpEditControl);
        var showSpinner = (bool)e.NewValue;
        lookupEdit._spinnerbutton.IsSpinning = showSpinner;
        lookupEdit._selectFromListButton.IsEnabled = !showSpinner;
        lookupEdit._clearButton.IsEnabled = !showSpinner;
    }
    public static readonly DependencyProperty WatermarkTokenProperty =
        DependencyProperty.Register("WatermarkToken", typeof(NorrorelTranslateToken), typeof(NorrorelLookUpEditControl), new PropertyMetadata(NorrorelTranslateToken.NullToken, new PropertyChangedCallback(WatermarkTokenChanged)));

    /// <summary>
    /// Copies the translated token text into NullText. A grid context later binds NullText itself,
    /// so its watermark takes over.
    /// </summary>
    private static void WatermarkTokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is NorrorelTranslateToken tst)
        {
            ((NorrorelLookUpEditControl)d).NullText = tst.TokenTranslatedValue;
        }
    }

    public NorrorelTranslateToken WatermarkToken
    {
        get
        {
            return (NorrorelTranslateToken)GetValue(WatermarkTokenProperty);
        }
        set
        {
            SetValue(WatermarkTokenProperty, value);
        }
    }
    
    // When lookupeditcontrol is used inside grid (grid editor) and loosely bound to a gridfield then the grid context may be set before the griduserssettings are read. After the user setting
    // are read the selected item may have been set already. therefore reset the ExecuteGridContextChangeActionProperty to false and rebind the grid context when user settings have been read.
    
    public static readonly DependencyProperty ExecuteGridContextChangeActionProperty =
        DependencyProperty.Register("ExecuteGridContextChangeAction", typeof(bool), typeof(NorrorelLookUpEditControl), new PropertyMetadata(true));

    /// <summary>
    /// Defaults to true. When false, OnGridContextChanged ignores new contexts completely, leaving
    /// bindings, popup template and user settings as they are.
    /// </summary>
    public bool ExecuteGridContextChangeAction
    {
        get => (bool)GetValue(ExecuteGridContextChangeActionProperty);
        set => SetValue(ExecuteGridContextChangeActionProperty, value);
    }

    public static readonly DependencyProperty GridContextProperty =
        DependencyProperty.Register(
            nameof(GridContext),
            typeof(INorrorelGridContext),
            typeof(NorrorelLookUpEditControl),
            new PropertyMetadata(null, OnGridContextChanged));

    /// <summary>
    /// Setting this starts the rebinding in OnGridContextChanged.
    /// </summary>
    public INorrorelGridContext GridContext
    {
        get => (INorrorelGridContext)GetValue(GridContextProperty);
        set => SetValue(GridContextProperty, value);
    }

    private static void OnGridContextChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {

         if (d is NorrorelLookUpEditControl control && control.ExecuteGridContextChangeAction)
        {
            // !IMPORTANT! Reset the dependency properties of the control in order to rebind them to the new grid context
            control.UnBindFrom(SelectedItemProperty);
            // Unbinding also drops any value these bindings had set, so stale items or selection
            // from the previous context are not kept.
            control.UnBindFrom(DynamicItemsProperty);
            control.UnBindFrom(ItemsSourceProperty);
            control.UnBindFrom(HideEditValueWhenNoPermissionProperty);
            
            // Remove subscription from the old grid context to the Action SaveUserSettings of INorrorelGridContext
            if (e.OldValue is INorrorelGridContext oldContext)
            {
                // The old context's save callback is replaced with a no-op, so it no longer
                // reaches this control.
                oldContext.SaveUserSettings = () => { };
            }

            if (e.NewValue is not INorrorelGridContext gridContext)
            {
                // A null or non-context value stops after unbinding, leaving the control without
                // items bindings.
                return;
            }

            // Cleared before rebinding, so OnItemsSourceChanged disposes the previous source if it
            // is disposable.
            control.ItemsSource = null;
            // Lookups and top grid don't share the same binding
            if (gridContext.IsUsedInLookupEditGridField && !string.IsNullOrEmpty(control.GridField.ListValuesBindingPath))
            {
                // In a lookup grid field the items come from the row's own list property. For a
                // ListValuesBindingPath of "Countries" the path becomes "RowData.Row.Countries",
                // resolved against the current DataContext. GridField must be non-null here
                // whenever IsUsedInLookupEditGridField is true.
                control.SetBinding(ItemsSourceProperty, new Binding("RowData.Row." + control.GridField.ListValuesBindingPath));
            }
            else
            {
                // Otherwise items come from the context's expression, which OnDynamicItemsChanged
                // turns into the ItemsSource binding.
                control.BindTo(DynamicItemsProperty, () => gridContext.DynamicItems);
            }
            control.BindTo(DisplayMemberProperty, () => gridContext.LookupDisplayMember);
            control.BindTo(ValueMemberProperty, () => gridContext.LookupValueMember);
            // Binds to the context's fixed filter. Each change runs ApplyFilter through the
            // FilterProperty callback.
            control.BindTo(FilterProperty, gridContext.DynamicFixedFilter);
            control.BindTo(SelectFromListCommandProperty, () => gridContext.SelectFromListCommand);
            control.BindTo(ShowLoadingSpinnerProperty, () => gridContext.BusyStatus.IsBusy);
            control.BindTo(NullTextProperty, () => gridContext.WatermarkToken.TokenTranslatedValue);
            control.BindTo(NullTextForegroundProperty, () => gridContext.WatermarkTokenForeground);
            control.BindTo(HideEditValueWhenNoPermissionProperty, () => gridContext.HideLookupEditValueWhenNoPermission);
            // Only a top-level grid links SelectedItem with the context. Synchronised contexts
            // bind TwoWay, and others only push the editor's selection to the context.
            if (!gridContext.IsUsedInLookupEditGridField && !gridContext.IsUsedInStandaloneLookupEdit)
            {
                if (gridContext.SynchronizeSingleSelectFromListWithLookupSelectedItem)
                {
                    control.BindTo(SelectedItemProperty, () => gridContext.SelectedItem, BindingMode.TwoWay);
                }
                else
                {
                    control.BindTo(SelectedItemProperty, () => gridContext.SelectedItem, BindingMode.OneWayToSource);
                }
            }
            // Rebuilt here because CreateTemplate captures the context as a fixed value.
            control.PopupContentTemplate = control.CreateTemplate();
            
            // Binding for UserSettings set property rebinds the user settings and attaches the given grid
            control.BindTo(UserSettingsProperty, () => gridContext.UserSettingsForLookupEdit, BindingMode.TwoWay);
        }
    }

    #region Filter
    protected INorrorelFilter Filter
    {
        get => (INorrorelFilter)GetValue(FilterProperty);
        set => SetValue(FilterProperty, value);
    }
    
    public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter", typeof(INorrorelFilter), typeof(NorrorelLookUpEditControl), new PropertyMetadata(null, (s, e) =>
            {
                ((NorrorelLookUpEditControl)s).ApplyFilter();
            }));
    
    public static readonly DependencyProperty DynamicFilterValuesProperty =
        DependencyProperty.Register("DynamicFilterValues", typeof(List<object>), typeof(NorrorelLookUpEditControl), new PropertyMetadata(null, (s, e) =>
            {
                ((NorrorelLookUpEditControl)s).ApplyFilter();
            })
        );
    
    public List<object> DynamicFilterValues
    {
        get => (List<object>)GetValue(DynamicFilterValuesProperty);
        set => SetValue(DynamicFilterValuesProperty, value);
    }

  
    /// <summary>
    /// Waits while the filter requires dynamic values and none have arrived yet. Once
    /// DynamicFilterValues is set, the next callback maps the filter and refreshes. A null Filter
    /// is still mapped, together with the current values.
    /// </summary>
    private void ApplyFilter()
    {
        if (Filter != null && Filter.AreDynamicFilterValuesRequired && DynamicFilterValues == null)
        {
            return;
        }
        // The mapping uses the grid context, the filter and the values to produce the criteria
        // applied to the lookup items.
        FilterCriteria = DynamicFilterHelper.MapToCriteriaOperator(GridContext, Filter, DynamicFilterValues);
        RefreshData();
    }
    #endregion
    
    #region DynamicItems
    protected Expression DynamicItems
    {
        get => (Expression)GetValue(DynamicItemsProperty);
        set => SetValue(DynamicItemsProperty, value);
    }
        
    /// <summary>
    /// Set from the grid context in OnGridContextChanged. Each new value rebinds ItemsSource.
    /// </summary>
    protected static readonly DependencyProperty DynamicItemsProperty =
        DependencyProperty.Register("DynamicItems", typeof(Expression), typeof(NorrorelLookUpEditControl), new PropertyMetadata(null, (o, args) => (o as NorrorelLookUpEditControl)?.OnDynamicItemsChanged(args)));

    protected virtual void OnDynamicItemsChanged(DependencyPropertyChangedEventArgs args)
    {
        // The lambda is rebuilt as Func<IEnumerable> from its body and parameters. It must take no
        // parameters and return a type assignable to IEnumerable, or Expression.Lambda throws
        // ArgumentException.
        if (args.NewValue is LambdaExpression lambda)
        {
            var expression = Expression.Lambda<Func<IEnumerable>>(lambda.Body, lambda.Parameters);
            this.BindTo(ItemsSourceProperty, expression);
        }
        else
        {
            // Any value that is not a lambda, including null, empties the lookup.
            this.ItemsSource = null;
        }
    }
    #endregion
    public static readonly DependencyProperty NumberOfDecimalsProperty =
        DependencyProperty.Register("NumberOfDecimals", typeof(int?), typeof(NorrorelLookUpEditControl), new PropertyMetadata(null, NumberOfDecimalsChanged));

    public int? NumberOfDecimals
    {
        get
        {
            return (int?)GetValue(NumberOfDecimalsProperty);
        }
        set
        {
            SetValue(NumberOfDecimalsProperty, value);
        }
    }

    private static void NumberOfDecimalsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The value must be zero or more, because new string with a negative count throws
        // ArgumentOutOfRangeException.
        var ctrl = d as NorrorelLookUpEditControl;
        var numberOfDecimals = e.NewValue as int?;
        // Format-String für Darstellung festlegen
        string maskString = "#,##0" + (numberOfDecimals.HasValue ? "." + new string('0', numberOfDecimals.Value) : "");
        // For 2 decimals the format is "#,##0.00". For null it is "#,##0", with thousands
        // separators and no decimals.
        ctrl.DisplayFormatString = maskString;

    }
    /// <summary>
    /// Defaults to true. A click on the editor outside any button toggles the popup.
    /// </summary>
    public bool AutoOpenPopupOnMouseClick
    {
        get => (bool)GetValue(AutoOpenPopupOnMouseClickProperty);
        set => SetValue(AutoOpenPopupOnMouseClickProperty, value);
    }

    /// <summary>
    /// Defaults to false. When true, the popup opens once after Loaded unless the editor is
    /// read-only.
    /// </summary>
    public bool AutoOpenPopupOnLoad
    {
        get => (bool)GetValue(AutoOpenPopupOnLoadProperty);
        set => SetValue(AutoOpenPopupOnLoadProperty, value);
    }

    public static readonly DependencyProperty AutoOpenPopupOnMouseClickProperty =
        DependencyProperty.Register("AutoOpenPopupOnMouseClick", typeof(bool), typeof(NorrorelLookUpEditControl), new PropertyMetadata(true));
    
    public static readonly DependencyProperty AutoOpenPopupOnLoadProperty =
        DependencyProperty.Register("AutoOpenPopupOnLoad", typeof(bool), typeof(NorrorelLookUpEditControl), new PropertyMetadata(false));

    
    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        // In an editable grid field without an IsReadOnlyBindingPath, a click first lifts a
        // read-only state set by the grid behaviour. This also resets the background through
        // OnIsReadOnlyChanged.
        base.OnPreviewMouseLeftButtonDown(e);
        if (IsReadOnly)
        {
            // lookupediditbehaviour sets isreadonly to true in gridcontrols, some lookups will then never have readonly!!! browser-lookup is for example!!!!
            if (GridField?.IsEditable ?? false)
            {
                // if isreadonlybindingpath is null then we set it to false
                if (GridField?.IsReadOnlyBindingPath == null)
                {
                    // Setting IsReadOnly here is permanent for this control, not just for this
                    // click.
                    IsReadOnly = false;
                }
            }
        }
        if (IsReadOnly)
        {
            // Read-only editors close the popup and swallow the click.
            IsPopupOpen = false;
            e.Handled = true;
            
            return;
        }
        // if the orginalsource of the mouseevent is not the button (select from list) then we can open the popup
        var current = e.OriginalSource as DependencyObject;
        
        // Walks the visual parents from the clicked element up to this control. If a Button lies
        // in between, the popup closes and the click is left unhandled, so the button receives it.
        while (current != null && !Equals(current, this))
        {
            if (current is Button)
            {
                IsPopupOpen = false;
                e.Handled = false;
                return;
            }
            current = System.Windows.Media.VisualTreeHelper.GetParent(current);
        }
        if (AutoOpenPopupOnMouseClick)
        {
            // Toggles instead of opening, so a second click on the text closes the popup. Handled
            // stops the base editor from reacting to the same click.
            IsPopupOpen = !IsPopupOpen;
            e.Handled = true;
        }
    }

    // Show at least 5 rows, even when height of row is adj. because of SelectFromListButton
    protected override void OnPopupOpened()
    {
        // Syncs the popup grid with the editor's current item each time the popup opens, not only
        // on first load.
        base.OnPopupOpened();
        if (PopupElement is NorrorelGridControl gridControl)
        {
            gridControl.SelectedItem = SelectedItem;
        }

        // NaN means automatic height and is left alone. A fixed height of 50 is raised to 80.
        if (!PopupHeight.Equals(Double.NaN) && PopupHeight < 80)
        {
            PopupHeight = 80;
        }
    }

    protected override void OnPopupClosed()
    {
        base.OnPopupClosed();
        // After each close, the user settings first read the control's current state and then
        // raise their change notification.
        UserSettings?.RefreshUserSetting(this);
        UserSettings?.OnUserSettingChanged();
    }
    
    protected override EditStrategyBase CreateEditStrategy()
    {
        // Editing logic is delegated to NorrorelLookUpEditStrategy.
        return new NorrorelLookUpEditStrategy(this);
    }

     
    /// <summary>
    /// Applied as the background when IsReadOnly becomes true. A later change to this color takes
    /// effect at the next read-only switch.
    /// </summary>
    public NorrorelColor BackgroundColorReadOnly
    {
        get => (NorrorelColor)GetValue(BackgroundColorReadOnlyProperty);
        set => SetValue(BackgroundColorReadOnlyProperty, value);
    }

    public static readonly DependencyProperty BackgroundColorReadOnlyProperty =
        DependencyProperty.Register("BackgroundColorReadOnly", typeof(NorrorelColor), typeof(NorrorelLookUpEditControl), new PropertyMetadata(NorrorelColor.None));
    
    public bool IsRequired
    {
        get => (bool)GetValue(IsRequiredProperty);
        set => SetValue(IsRequiredProperty, value);
    }

    public static readonly DependencyProperty IsRequiredProperty =
        DependencyProperty.Register("IsRequired", typeof(bool), typeof(NorrorelLookUpEditControl), new PropertyMetadata(false));
    
    public string FailureReason
    {
        get => (string)GetValue(FailureReasonProperty);
        set => SetValue(FailureReasonProperty, value);
    }

    public static readonly DependencyProperty FailureReasonProperty =
        DependencyProperty.Register("FailureReason", typeof(string), typeof(NorrorelLookUpEditControl), new PropertyMetadata(null, FailureReasonChanged));
    
    private static void FailureReasonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var instance = d as NorrorelLookUpEditControl;
        if (instance != null)
        {
            // A non-blank reason on an editable control gives the error border. A blank reason, or
            // a read-only control, removes it. The rule is evaluated only when FailureReason
            // changes.
            instance.BorderBrush = string.IsNullOrWhiteSpace(instance.FailureReason) || instance.IsReadOnly ? null : NorrorelColor.Error.ToSolidColorBrush();
        }
    }

    public static readonly DependencyProperty CommandParameterProperty =
        DependencyProperty.Register("CommandParameter", typeof(object), typeof(NorrorelLookUpEditControl), new PropertyMetadata());
        
    /// <summary>
    /// When set before the select-from-list button is added, this becomes its command parameter in
    /// place of RowDataRow.
    /// </summary>
    public object CommandParameter
    {
        get
        {
            return GetValue(CommandParameterProperty);
        }
        set
        {
            SetValue(CommandParameterProperty, value);
        }
    }
    
    public static readonly DependencyProperty UserSettingsProperty =
        DependencyProperty.Register("UserSettings", typeof(IControlUserSetting), typeof(NorrorelLookUpEditControl), new PropertyMetadata(null, OnUserSettingsChanged));
    public IControlUserSetting UserSettings
    {
        get => (IControlUserSetting)GetValue(UserSettingsProperty);
        set => SetValue(UserSettingsProperty, value);
    }
    /// <summary>
    /// Unregisters the old settings before registering the new ones, so this control is never
    /// registered with two settings objects at once.
    /// </summary>
    private static void OnUserSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (NorrorelLookUpEditControl)d;
        // Cleanup old subscription
        (e.OldValue as IControlUserSetting)?.Unregister(control, true);
        // Setup new subscription
        (e.NewValue as IControlUserSetting)?.Register(control);
    }
    public string ReadUserSettingsFromControl()
    {
        // Captures the control's state in a NorrorelLookUpEditControlSettings instance and returns
        // it as JSON.
        return new NorrorelLookUpEditControlSettings(this).ToJson();
    }

    public void ApplyUserSettingsToControl(string settings)
    {
        // Null, empty or whitespace settings leave the control unchanged. Any other string is
        // deserialised and applied to this control.
        if (!string.IsNullOrWhiteSpace(settings))
        {
            settings.FromJson<NorrorelLookUpEditControlSettings>().ApplySettings(this);
        }
    }

    public static readonly DependencyProperty NullObjectProperty =
        DependencyProperty.Register("NullObject", typeof(IHasId), typeof(NorrorelLookUpEditControl), new PropertyMetadata());
        
    /// <summary>
    /// OnCustomDisplayText compares this with the bound value by reference and shows empty text
    /// when they are the same object.
    /// </summary>
    public IHasId NullObject
    {
        get => GetValue(NullObjectProperty) as IHasId;
        set => SetValue(NullObjectProperty, value);
    }
}
