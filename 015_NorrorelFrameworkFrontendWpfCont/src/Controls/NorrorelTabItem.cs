/*
 * Builds a DevExpress tab header whose look comes entirely from templates and a text style
 * generated in code from a NorrorelTabStyle. SetStyle stores the given style and a derived error
 * style, then ApplyStyle builds background templates for the selected, normal, hover and focused
 * states, a header template and an automation-id binding. After that, each change of
 * HasValidationError rebuilds everything from whichever style now applies. IsPinned maps onto the
 * DevExpress pin mode. Header content binds partly to the tab item itself (translated text,
 * tooltip and image) and partly to its DataContext (errors, busy state and context menu).
 */
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
/// Tab header whose background and header templates are built in code from a NorrorelTabStyle.
/// Nothing is styled until SetStyle runs.
/// </summary>
public class NorrorelTabItem : DXTabItem {
  /// <summary>
  /// Changing IsPinned runs IsPinnedChanged, which moves the tab into or out of the left pin area.
  /// </summary>
  public static readonly DependencyProperty IsPinnedProperty = DependencyProperty.Register(
    "IsPinned", typeof(bool), typeof(NorrorelTabItem), new PropertyMetadata(false, IsPinnedChanged));

  /// <summary>
  /// Header text and tooltip bind to this token through paths on the tab item itself, so a new
  /// token object updates both.
  /// </summary>
  public static readonly DependencyProperty TranslateTokenProperty = DependencyProperty.Register(
    "TranslateToken", typeof(NorrorelTranslateToken), typeof(NorrorelTabItem),
    new PropertyMetadata(NorrorelTranslateToken.Empty));

  /// <summary>
  /// Bound as the tab icon only when the style's AllowImage is set; otherwise the value is stored
  /// but not shown.
  /// </summary>
  public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image",
    typeof(NorrorelImage), typeof(NorrorelTabItem), new PropertyMetadata(NorrorelImage.None));

  /// <summary>
  /// Toggles between the default and error styles through HasValidationErrorChanged once SetStyle
  /// has run.
  /// </summary>
  public static readonly DependencyProperty HasValidationErrorProperty = DependencyProperty.Register(
    "HasValidationError", typeof(bool), typeof(NorrorelTabItem), new PropertyMetadata(false, HasValidationErrorChanged));

  /// <summary>
  /// Both stay null until SetStyle runs. HasValidationErrorChanged passes one of them to
  /// ApplyStyle, which reads its members, only once SetStyle has run.
  /// </summary>
  private NorrorelTabStyle DefaultTabStyle { get; set; }
  private NorrorelTabStyle ErrorTabStyle { get; set; }

  /// <summary>
  /// Derives the error style once from the given style and then applies the look that
  /// HasValidationError currently calls for.
  /// </summary>
  public void SetStyle(NorrorelTabStyle style) {
    DefaultTabStyle = style;
    ErrorTabStyle = CreateErrorStyle(style);
    ApplyStyle(HasValidationError ? ErrorTabStyle : DefaultTabStyle);
  }

  private NorrorelTabStyle CreateErrorStyle(NorrorelTabStyle basedOn) {
    // Starts from a new style filled from the given one, so the default style object is left
    // untouched and only the colours set below differ.
    var errorStyle = new NorrorelTabStyle().OverwriteFrom(basedOn, true) as NorrorelTabStyle;
    // Every background state gets the same fixed colour and every text state and the border get
    // another, so hover and selection no longer change colour while in error.
    errorStyle.BackgroundColorSelected = NorrorelColor.FromHexValueOrName("#FFFFECF1");
    errorStyle.BackgroundColorNormal = NorrorelColor.FromHexValueOrName("#FFFFECF1");
    errorStyle.BackgroundColorHover = NorrorelColor.FromHexValueOrName("#FFFFECF1");
    errorStyle.TextColorNormal = NorrorelColor.FromHexValueOrName("#FFD7003C");
    errorStyle.TextColorHover = NorrorelColor.FromHexValueOrName("#FFD7003C");
    errorStyle.TextColorSelected = NorrorelColor.FromHexValueOrName("#FFD7003C");
    errorStyle.BorderColor = NorrorelColor.FromHexValueOrName("#FFD7003C");
    return errorStyle;
  }

  private void ApplyStyle(NorrorelTabStyle style) {
    // The item's own border is set to zero thickness; the visible outline is drawn by the
    // TabBorder in each background template.
    BorderThickness = new Thickness(0);
    BorderBrush = NorrorelColor.Error.ToSolidColorBrush();
    // Only the selected state gets a bottom margin of -2, so its border reaches two units lower
    // than the others; with BorderMarginRightSize 4 this gives Thickness(0, 0, 4, -2).
    SelectedBackgroundTemplate = CreateBackgroundTemplate(style, style.BackgroundColorSelected, true);
    NormalBackgroundTemplate = CreateBackgroundTemplate(style, style.BackgroundColorNormal);
    HoverBackgroundTemplate = CreateBackgroundTemplate(style, style.BackgroundColorHover);
    // Focused reuses the selected colour but without the -2 bottom margin.
    FocusedBackgroundTemplate = CreateBackgroundTemplate(style, style.BackgroundColorSelected);
    // Each ApplyStyle call builds new template objects and replaces the previous ones instead of
    // changing them.
    HeaderTemplate = CreateHeaderTemplate(style);
    ApplyAutomationIdBinding(style);
  }

  private void ApplyAutomationIdBinding(NorrorelTabStyle style) {
    // Erzeugung Binding mit MultiBinding für Automation Id
    var automationIdBinding = new MultiBinding {
      Converter = new ConvertTabItemContextToAutomationId(),
      ConverterParameter = style.TabLevel,
      Bindings = {
        new Binding { RelativeSource = RelativeSource.Self },
        new Binding("TabAutomationId")
      },
      Mode = BindingMode.OneWay
    };

    SetBinding(AutomationProperties.AutomationIdProperty, automationIdBinding);
  }

  private DataTemplate CreateBackgroundTemplate(NorrorelTabStyle style, NorrorelColor backgroundColor,
    bool isSelected = false) {
    var template = new DataTemplate { DataType = typeof(NorrorelTabItem) };

    var factory = new FrameworkElementFactory(typeof(TabBorder));
    factory.SetValue(TabBorder.BorderMarginProperty,
      new Thickness(0, 0, style.BorderMarginRightSize, isSelected ? -2 : 0));
    factory.SetValue(TabBorder.BorderBackgroundProperty,
      backgroundColor.ToSolidColorBrush());
    factory.SetValue(TabBorder.BorderBrushProperty, style.BorderColor.ToSolidColorBrush());
    factory.SetValue(TabBorder.BackgroundModeProperty, TabBackgroundMode.Normal);
    factory.SetValue(TabBorder.BorderModeProperty, TabBorderMode.Around);
    // Only the two top corners are rounded and the bottom thickness is zero, so the tab outline
    // stays open towards the content below.
    factory.SetValue(TabBorder.BorderCornerRadiusProperty,
      new CornerRadius(style.BorderCornerRadius, style.BorderCornerRadius, 0, 0));
    factory.SetValue(TabBorder.BorderThicknessProperty,
      new Thickness(style.BorderThickness, style.BorderThickness, style.BorderThickness, 0));
    factory.SetValue(TabBorder.HoldBorderThicknessProperty, new Thickness(0));
    factory.SetValue(TabBorder.HoldBorderMarginProperty, new Thickness(0));

    template.VisualTree = factory;
    // Sealing makes the template read-only; any change to the factory has to happen before this
    // line.
    template.Seal();
    return template;
  }

  private DataTemplate CreateHeaderTemplate(NorrorelTabStyle style) {
    var template = new DataTemplate { DataType = typeof(NorrorelTabItem) };

    // The outer grid has one Auto row holding the inner grid; the style's top and bottom margins
    // set the vertical padding around the header.
    var grid = new FrameworkElementFactory(typeof(NorrorelGrid));
    grid.SetValue(NorrorelGrid.RowsProperty, "Auto");
    grid.SetValue(MarginProperty, new Thickness(1, style.MarginTopSize, 1, style.MarginBottomSize));
    grid.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
    grid.SetValue(BackgroundProperty, NorrorelColor.Transparent.ToSolidColorBrush());

    {
      // INNER GRID
      var innerGrid = new FrameworkElementFactory(typeof(NorrorelGrid));
      innerGrid.SetValue(Grid.RowProperty, 0);
      // Each block below appends exactly one child: the error icon, the tab icon, the spinner and
      // the text. When a feature is off, an empty TextBlock is added in its place, so the inner
      // grid always receives four children in the same order.
      innerGrid.SetValue(NorrorelGrid.ColumnsProperty, "Auto,Auto,Auto,*");
      innerGrid.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
      innerGrid.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
      // Source = this resolves the path on the tab item, not on its DataContext.
      innerGrid.SetBinding(ToolTipProperty,
        new Binding(nameof(TranslateToken) + "." + nameof(TranslateToken.TokenTranslatedTooltip))
          { Source = this });
      innerGrid.SetValue(HeightProperty, style.TabItemHeight);

      // The context menu binds to the DataContext's TabContextMenuItems and is only attached for
      // closable tabs.
      if (style.AllowClose) {
        var contextMenu = new Binding("TabContextMenuItems")
          { Converter = new ConvertNorrorelMenuItemsToContextMenu() };
        innerGrid.SetBinding(FrameworkElement.ContextMenuProperty, contextMenu);
      }

      {
        // ERROR ICON
        var ericon = new FrameworkElementFactory(typeof(TextBlock));
        if (style.AllowErrors) {
          ericon = new FrameworkElementFactory(typeof(NorrorelImageControl));
          ericon.SetValue(NorrorelImageControl.ImageProperty, NorrorelImage.Cancel);
          ericon.SetValue(NorrorelImageControl.ImageSizeProperty, NorrorelImageSize.Size16);
          ericon.SetValue(MarginProperty, new Thickness(0, 0, 5, 0));
          // Reads HasValidationErrors from the DataContext, not this item's HasValidationError
          // property; the inverse converter hides the icon while there are no errors.
          var bindingError = new Binding("HasValidationErrors") {
            Mode = BindingMode.OneWay,
            Converter = new ConvertBoolToInverse()
          };
          ericon.SetBinding(NorrorelImageControl.IsHiddenProperty, bindingError);

          // The tooltip lists the DataContext's ValidationErrors, with the names in
          // ValidationFieldNamesToExclude passed to the converter alongside them.
          var mb = new MultiBinding {
            Mode = BindingMode.OneWay,
            Converter = new ConvertNorrorelFieldErrorsToString()
          };
          mb.Bindings.Add(new Binding("ValidationErrors"));
          mb.Bindings.Add(new Binding("ValidationFieldNamesToExclude"));
          ericon.SetBinding(TextBlock.ToolTipProperty, mb);
        }

        innerGrid.AppendChild(ericon);
      }

      {
        // TAB ICON
        var icon = new FrameworkElementFactory(typeof(TextBlock));
        if (style.AllowImage) {
          icon = new FrameworkElementFactory(typeof(NorrorelImageControl));
          icon.SetBinding(NorrorelImageControl.ImageProperty,
            new Binding(nameof(Image)) { Source = this });
          icon.SetValue(NorrorelImageControl.ImageSizeProperty, NorrorelImageSize.Size16);
          icon.SetValue(MarginProperty, new Thickness(0, 0, 5, 0));
          icon.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
          // With spinners enabled, the icon is hidden while BusyStatus.IsBusy is true, and the
          // spinner below is shown in its place.
          if (style.AllowSpinner) {
            var bindingImage = new Binding("BusyStatus.IsBusy") {
              Mode = BindingMode.OneWay
            };
            icon.SetBinding(NorrorelImageControl.IsHiddenProperty, bindingImage);
          }
        }

        innerGrid.AppendChild(icon);
      }

      {
        // SPINNING ICON
        var spinner = new FrameworkElementFactory(typeof(TextBlock));
        if (style.AllowSpinner) {
          spinner = new FrameworkElementFactory(typeof(NorrorelSpinnerControl));
          spinner.SetValue(NorrorelSpinnerControl.SpinProperty, true);
          spinner.SetValue(WidthProperty, 14.0);
          spinner.SetValue(HeightProperty, 14.0);
          spinner.SetValue(MarginProperty, new Thickness(0, 0, 5, 0));
          // BooleanToVisibilityConverter turns false into Collapsed, so the spinner takes no space
          // while the DataContext is not busy.
          var binding = new Binding("BusyStatus.IsBusy") {
            Mode = BindingMode.OneWay, Converter = new BooleanToVisibilityConverter()
          };
          spinner.SetBinding(VisibilityProperty, binding);
        }

        innerGrid.AppendChild(spinner);
      }

      {
        // FIELD PART : NAME
        var translatedText = new FrameworkElementFactory(typeof(TextBlock));

        translatedText.SetBinding(TextBlock.TextProperty,
          new Binding(nameof(TranslateToken) + "." + nameof(TranslateToken.TokenTranslatedValue))
            { Source = this });
        // Centred text gets a fixed width equal to TabItemWidth and shifts 5 units left. The cast
        // is needed because Width only accepts a double.
        if (style.IsTextCenter) {
          translatedText.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
          translatedText.SetValue(WidthProperty, (double)style.TabItemWidth);
          translatedText.SetValue(MarginProperty, new Thickness(-5, 2, 0, 0));
        }

        translatedText.SetValue(TextBlock.BackgroundProperty, NorrorelColor.Transparent.ToSolidColorBrush());
        translatedText.SetValue(TextBlock.FontSizeProperty, style.TextSize);
        // Colour, underline and weight for each state come from a style, not from fixed values on
        // the TextBlock.
        translatedText.SetValue(StyleProperty, CreateDynamicForegroundStyle(style));

        innerGrid.AppendChild(translatedText);
      }
      {
        grid.AppendChild(innerGrid);
      }
    }

    template.VisualTree = grid;
    template.Seal();
    return template;
  }

  private Style CreateDynamicForegroundStyle(NorrorelTabStyle tabStyle) {
    // Brushes are created once here and shared by the normal and hover setters and by the
    // underline pens.
    var normalBrush = tabStyle.TextColorNormal.ToSolidColorBrush();
    var hoverBrush = tabStyle.TextColorHover.ToSolidColorBrush();
    var selectedBrush = tabStyle.TextColorSelected.ToSolidColorBrush();

    var style = new Style(typeof(TextBlock));

    // Standard
    style.Setters.Add(new Setter { Property = TextBlock.ForegroundProperty, Value = normalBrush });
    style.Setters.Add(new Setter {
      Property = TextBlock.TextDecorationsProperty,
      Value = tabStyle.IsTextUnderlinedNormal ? CreateUnderline(tabStyle, normalBrush) : null
    });
    style.Setters.Add(new Setter {
      Property = TextBlock.FontWeightProperty,
      Value = tabStyle.IsTextBoldNormal ? FontWeights.Bold : FontWeights.Normal
    });

    // Hover
    style.Triggers.Add(new Trigger {
      Property = IsMouseOverProperty,
      Value = true,
      Setters = {
        new Setter { Property = TextBlock.ForegroundProperty, Value = hoverBrush },
        new Setter {
          Property = TextBlock.TextDecorationsProperty,
          Value = tabStyle.IsTextUnderlinedHover ? CreateUnderline(tabStyle, hoverBrush) : null
        },
        new Setter {
          Property = TextBlock.FontWeightProperty,
          Value = tabStyle.IsTextBoldHover ? FontWeights.Bold : FontWeights.Normal
        }
      }
    });

    // Selected
    style.Triggers.Add(new DataTrigger {
      Binding = new Binding { Path = new PropertyPath(IsSelectedProperty), RelativeSource =
        new RelativeSource { Mode = RelativeSourceMode.FindAncestor, AncestorType = typeof(NorrorelTabItem) } },
      Value = true,
      Setters = {
        new Setter {
          // Control.ForegroundProperty and TextBlock.ForegroundProperty are the same underlying
          // property, so this overrides the normal and hover foreground.
          Property = ForegroundProperty, Value = tabStyle.TextColorSelected.ToSolidColorBrush()
        },
        new Setter {
          Property = TextBlock.TextDecorationsProperty,
          Value = tabStyle.IsTextUnderlinedSelected ? CreateUnderline(tabStyle, selectedBrush) : null
        },
        new Setter {
          Property = TextBlock.FontWeightProperty,
          Value = tabStyle.IsTextBoldSelected ? FontWeights.Bold : FontWeights.Normal
        }
      }
    });

    return style;
  }

  private TextDecorationCollection CreateUnderline(NorrorelTabStyle style, Brush brush) {
    // TextDecorations.Underline is a shared frozen collection, so it is cloned before its single
    // decoration gets a new offset and pen.
    var decorations = TextDecorations.Underline.Clone();
    decorations.First().PenOffset = style.TextUnderlineOffset;
    var pen = new Pen(brush, style.TextUnderlineThickness);
    decorations.First().Pen = pen;
    return decorations;
  }

  public bool IsPinned {
    get => (bool)GetValue(IsPinnedProperty);
    set => SetValue(IsPinnedProperty, value);
  }

  private static void IsPinnedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
    var tabItem = (NorrorelTabItem)d;
    var isPinned = (bool)e.NewValue;
    // true maps to TabPinMode.Left and false to TabPinMode.None through the DevExpress attached
    // property.
    TabControlStretchView.SetPinMode(tabItem,
      isPinned ? TabPinMode.Left : TabPinMode.None);
  }

  public NorrorelTranslateToken TranslateToken {
    get => (NorrorelTranslateToken)GetValue(TranslateTokenProperty);
    set => SetValue(TranslateTokenProperty, value);
  }

  public NorrorelImage Image {
    get => (NorrorelImage)GetValue(ImageProperty);
    set => SetValue(ImageProperty, value);
  }

  public bool HasValidationError {
    get => (bool)GetValue(HasValidationErrorProperty);
    set => SetValue(HasValidationErrorProperty, value);
  }

  private static void HasValidationErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
    var tabItem = (NorrorelTabItem)d;
    var newValue = (bool)e.NewValue;
    // Before SetStyle both styles are null, so the new value is only stored; SetStyle applies it
    // later.
    if (tabItem.DefaultTabStyle == null) return;
    tabItem.ApplyStyle(newValue ? tabItem.ErrorTabStyle : tabItem.DefaultTabStyle);
  }
}
