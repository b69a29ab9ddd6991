/*
 * Configures a DevExpress ComboBoxEdit as a single-selection token editor with incremental
 * filtering, validation on Enter and delayed posting of the edited value. On each Loaded it adds a
 * clear button and builds the token style. SetStyle is also rerun whenever AllowCreateNew changes,
 * so the new-token slot follows that flag. Click handling and the FailureReason border follow the
 * same rules as the checked token editor. The Unloaded handler detaches all of the control's own
 * lifecycle handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Editors;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelTokenComboBoxEditControl : ComboBoxEdit
{
    public static readonly DependencyProperty AutoOpenPopupOnMouseClickProperty =
        DependencyProperty.Register(
            nameof(AutoOpenPopupOnMouseClick),
            typeof(bool),
            typeof(NorrorelTokenComboBoxEditControl),
            new PropertyMetadata(true));
    
    public static readonly DependencyProperty AllowCreateNewProperty =
        DependencyProperty.Register(
            nameof(AllowCreateNew),
            typeof(bool),
            typeof(NorrorelTokenComboBoxEditControl),
            new PropertyMetadata(false, OnAllowCreateNewChanged));
    
    public static readonly DependencyProperty FailureReasonProperty =
        DependencyProperty.Register(
            nameof(FailureReason),
            typeof(string),
            typeof(NorrorelTokenComboBoxEditControl),
            new PropertyMetadata(null, FailureReasonChanged));
    
    /// <summary>
    /// Added to Buttons in OnLoaded and removed in OnUnloaded.
    /// </summary>
    private readonly ButtonInfo _clearButton = new();

    public NorrorelTokenComboBoxEditControl()
    {
        ScrollViewer.SetHorizontalScrollBarVisibility(this, ScrollBarVisibility.Hidden);
        ScrollViewer.SetVerticalScrollBarVisibility(this, ScrollBarVisibility.Hidden);
        ValidateOnTextInput = false;
        // Unlike the checked variant, pressing Enter validates the typed text, and incremental
        // filtering narrows the popup list as the user types.
        ValidateOnEnterKeyPressed = true;
        ImmediatePopup = true;
        AutoComplete = true;
        IncrementalFiltering = true;
        // Delayed posting holds the new edit value back instead of pushing it on every change.
        EditValuePostMode = PostMode.Delayed;
        Margin = new Thickness(0);
        HorizontalAlignment = HorizontalAlignment.Left;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        _clearButton.GlyphKind = GlyphKind.Cancel;
        _clearButton.Click += ClearButton_Clicked;
        Buttons.Add(_clearButton);

        // SetStyle runs here because it reads AllowCreateNew, which is already set when the
        // control loads.
        SetStyle();
    }

    /// <summary>
    /// Each call replaces StyleSettings with a new object and a new border template, so it can run
    /// any number of times. The template uses a light gray fill, a 1-pixel white outline and
    /// 5-pixel rounded corners.
    /// </summary>
    private void SetStyle()
    {
        var template = new ControlTemplate();
        var grid = new FrameworkElementFactory(typeof(Border));
        grid.SetValue(Border.BackgroundProperty, Brushes.LightGray);
        grid.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        grid.SetValue(Border.BorderBrushProperty, Brushes.White);
        grid.SetValue(Border.CornerRadiusProperty, new CornerRadius(5));
        template.VisualTree = grid;
        
        StyleSettings =
            new TokenComboBoxStyleSettings
            {
                NewTokenPosition = AllowCreateNew ? NewTokenPosition.Far : NewTokenPosition.None,
                NewTokenText = string.Empty,
                AllowEditTokens = true,
                TokenBorderTemplate = template,
                ShowTokenButtons = true,
                EnableTokenWrapping = true,
            };
    }

    private void ClearButton_Clicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // Exceptions from Clear are swallowed, so the click handler itself never throws.
            Clear();
        }
        // ReSharper disable once EmptyGeneralCatchClause
        catch
        {
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // After these lines, this instance no longer reacts to Loaded or Unloaded events, so a
        // later load does not call OnLoaded again.
        Loaded -= OnLoaded;
        Unloaded -= OnUnloaded;
        _clearButton.Click -= ClearButton_Clicked;
        Buttons.Remove(_clearButton);
    }

    /// <summary>
    /// Same rules as the checked editor: a read-only control closes and swallows the click, and a
    /// click on any Button inside the control closes the popup but lets the button act.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonDown(e);
        if (IsReadOnly)
        {
            IsPopupOpen = false;
            e.Handled = true;
            return;
        }

        var dependencyObject = e.OriginalSource as DependencyObject;
        while (dependencyObject is not null && !Equals(dependencyObject, this))
        {
            if (dependencyObject is Button)
            {
                IsPopupOpen = false;
                e.Handled = false;
                return;
            }

            dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
        }

        // Otherwise the click toggles the popup and is marked handled. When
        // AutoOpenPopupOnMouseClick is false, the click is left to the base editor.
        if (AutoOpenPopupOnMouseClick)
        {
            IsPopupOpen = !IsPopupOpen;
            e.Handled = true;
        }
    }

    public bool AutoOpenPopupOnMouseClick
    {
        get { return (bool)GetValue(AutoOpenPopupOnMouseClickProperty); }
        set { SetValue(AutoOpenPopupOnMouseClickProperty, value); }
    }
    
    public bool AllowCreateNew
    {
        get { return (bool)GetValue(AllowCreateNewProperty); }
        set { SetValue(AllowCreateNewProperty, value); }
    }

    /// <summary>
    /// Rebuilds the whole StyleSettings so that NewTokenPosition matches the new AllowCreateNew
    /// value. This can run before Loaded, and OnLoaded then builds the style again.
    /// </summary>
    private static void OnAllowCreateNewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not NorrorelTokenComboBoxEditControl norrorelTokenComboBoxEdit)
        {
            return;
        }
        
        norrorelTokenComboBoxEdit.SetStyle();
    }
    
    public string? FailureReason
    {
        get { return (string?)GetValue(FailureReasonProperty); }
        set { SetValue(FailureReasonProperty, value); }
    }

    /// <summary>
    /// The border is null for a null, empty or whitespace reason, or for a read-only control.
    /// Otherwise it uses the error colour. This is evaluated only when FailureReason changes.
    /// </summary>
    private static void FailureReasonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not NorrorelTokenComboBoxEditControl control)
        {
            return;
        }

        control.BorderBrush =
            (string.IsNullOrWhiteSpace(control.FailureReason) || control.IsReadOnly)
                ? null
                : NorrorelColor.Error.ToSolidColorBrush();
    }
}
