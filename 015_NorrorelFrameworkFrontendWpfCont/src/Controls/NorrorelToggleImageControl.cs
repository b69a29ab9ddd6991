/*
 * Shows NorrorelToggleImage items side by side in one row and tracks the chosen one as an Enum
 * value. Selecting an item copies its Enum into SelectedEnum. Each item's IsSelected is computed
 * by comparing its Enum with SelectedEnum, so setting SelectedEnum from outside also updates the
 * highlight. The item template, panel and container style are all built in code in the
 * constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Norrorel.Framework.Frontend.Classes.ToggleImage;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
/// Single-row ListBox of NorrorelToggleImage items. Selecting an item writes its Enum into
/// SelectedEnum.
/// </summary>
public class NorrorelToggleImageControl : ListBox {
  /// <summary>
  /// No default value is given, so SelectedEnum starts as null until an item is selected or a value
  /// is assigned.
  /// </summary>
  public static readonly DependencyProperty SelectedEnumProperty =
    DependencyProperty.Register("SelectedEnum", typeof(Enum), typeof(NorrorelToggleImageControl),
      new PropertyMetadata());

  /// <summary>
  /// Shared by all instances; it is only used through the item template's MultiBinding.
  /// </summary>
  private static readonly ConvertEnumsToBool _enumsToBoolConverter = new();
  private static readonly System.Windows.Media.Brush TransparentBrush = NorrorelEnums.NorrorelColor.Transparent.ToSolidColorBrush();

  public NorrorelToggleImageControl() {
    BorderBrush = TransparentBrush;

    ItemTemplate = CreateItemTemplate();
    ItemsPanel = CreateItemContainerTemplate();
    ItemContainerStyle = CreateItemContainerStyle();
  }

  protected override void OnSelectionChanged(SelectionChangedEventArgs e) {
    base.OnSelectionChanged(e);

    // When the selection is cleared, SelectedItem is null and SelectedEnum keeps its previous
    // value.
    if (SelectedItem is NorrorelToggleImage norrorelToggleImage) {
      SelectedEnum = norrorelToggleImage.Enum;
    }
  }

  private DataTemplate CreateItemTemplate() {
    // Container
    var container = new FrameworkElementFactory(typeof(System.Windows.Controls.Border));
    container.SetValue(BackgroundProperty, TransparentBrush);
    container.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);

    // NorrorelToggleImageItem
    var toggleImageItem = new FrameworkElementFactory(typeof(NorrorelToggleImageItem));
    // A binding without a path passes the whole NorrorelToggleImage item to the control.
    toggleImageItem.SetBinding(NorrorelToggleImageItem.ToggleImageProperty, new Binding());
    // Clicks pass through the inner control to the ListBoxItem, which performs the actual
    // selection.
    toggleImageItem.SetValue(IsHitTestVisibleProperty, false);

    var isSelectedBinding = new MultiBinding {
      Converter = _enumsToBoolConverter,
      Mode = BindingMode.OneWay
    };
    isSelectedBinding.Bindings.Add(new Binding(nameof(NorrorelToggleImage.Enum)) { Mode = BindingMode.OneWay });
    // Source = this makes the second input this control's SelectedEnum rather than a property of
    // the item.
    isSelectedBinding.Bindings.Add(new Binding(nameof(SelectedEnum)) {
      Mode = BindingMode.OneWay, Source = this
    });
    toggleImageItem.SetBinding(NorrorelToggleImageItem.IsSelectedProperty, isSelectedBinding);

    container.AppendChild(toggleImageItem);

    return new DataTemplate {
      DataType = typeof(NorrorelToggleImage), VisualTree = container
    };
  }

  private ItemsPanelTemplate CreateItemContainerTemplate() {
    var factory = new FrameworkElementFactory(typeof(System.Windows.Controls.Primitives.UniformGrid));
    // One row makes all items share the width equally; with three items, each takes a third.
    factory.SetValue(System.Windows.Controls.Primitives.UniformGrid.RowsProperty, 1);
    factory.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Stretch);

    return new ItemsPanelTemplate { VisualTree = factory };
  }

  private static Style CreateItemContainerStyle() {
    var style = new Style(typeof(ListBoxItem));
    // A bare ContentPresenter drops the default ListBoxItem highlight. The selection look comes
    // only from NorrorelToggleImageItem.IsSelected.
    style.Setters.Add(new Setter {
      Property = TemplateProperty,
      Value = new ControlTemplate(typeof(ListBoxItem)) {
        VisualTree = new FrameworkElementFactory(typeof(ContentPresenter))
      }
    });
    // Reads IsEnabled from the container's DataContext, the item, so an item reporting false
    // disables its own container.
    style.Triggers.Add(new DataTrigger {
      Binding = new Binding(nameof(IsEnabled)),
      Value = false,
      Setters = { new Setter { Property = IsEnabledProperty, Value = false } }
    });
    return style;
  }

  public Enum SelectedEnum {
    get => (Enum)GetValue(SelectedEnumProperty);
    set => SetValue(SelectedEnumProperty, value);
  }
}
