/*
 * Builds three elements for each item of a bound observable collection: a label, a value with its
 * unit and an optional difference, and a reference value. It then lays these rows out top to
 * bottom in columns, starting a new column to the right when the available height runs out. Any
 * change to the collection, its contents, ShowReferenceValues or ShowDifferences throws away and
 * rebuilds every child through CreateControls. The lists _labels, _values and _referenceValues
 * keep each row's three elements at the same index. Measure and arrange both run the single Layout
 * routine, which in arrange mode places each finished column through ArrangeControls.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.Views.Converters;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Bestmix.Frontend.Views.Main.HasExtraInformation;

/// <summary>
/// Panel that lays out labels, values and reference values into columns of a given height.
/// </summary>
public class ExtraInformationControl : Panel
{
    /// <summary>
    /// Horizontal gap between columns, default 10; a change triggers a new measure and arrange
    /// pass.
    /// </summary>
    public static readonly DependencyProperty ColumnSpacingProperty =
        DependencyProperty.Register("ColumnSpacing", typeof(double), typeof(ExtraInformationControl),
            new FrameworkPropertyMetadata(10d,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

    public double ColumnSpacing
    {
        get => (double)GetValue(ColumnSpacingProperty);
        set => SetValue(ColumnSpacingProperty, value);
    }

    /// <summary>
    /// Vertical spacing added before each row when Layout tests whether the row fits, default 0.
    /// </summary>
    public static readonly DependencyProperty RowSpacingProperty =
        DependencyProperty.Register("RowSpacing", typeof(double), typeof(ExtraInformationControl),
            new FrameworkPropertyMetadata(0d,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

    public double RowSpacing
    {
        get => (double)GetValue(RowSpacingProperty);
        set => SetValue(RowSpacingProperty, value);
    }

    /// <summary>
    /// Default false; the change callback rebuilds all children, and each reference panel also
    /// binds its visibility to this property.
    /// </summary>
    public static readonly DependencyProperty ShowReferenceValuesProperty =
        DependencyProperty.Register("ShowReferenceValues", typeof(bool), typeof(ExtraInformationControl),
            new FrameworkPropertyMetadata(false, ShowReferenceValuesChanged));

    public bool ShowReferenceValues
    {
        get => (bool)GetValue(ShowReferenceValuesProperty);
        set => SetValue(ShowReferenceValuesProperty, value);
    }

    private static void ShowReferenceValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ExtraInformationControl)d).CreateControls();
    }

    /// <summary>
    /// Default true; the value is read only while value controls are built, so the callback must
    /// rebuild them for a change to show.
    /// </summary>
    public static readonly DependencyProperty ShowDifferencesProperty =
        DependencyProperty.Register("ShowDifferences", typeof(bool), typeof(ExtraInformationControl),
            new FrameworkPropertyMetadata(true, ShowDifferencesChanged));

    public bool ShowDifferences
    {
        get => (bool)GetValue(ShowDifferencesProperty);
        set => SetValue(ShowDifferencesProperty, value);
    }

    private static void ShowDifferencesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ExtraInformationControl)d).CreateControls();
    }

    public static readonly DependencyProperty ExtraInformationProperty =
        DependencyProperty.Register("ExtraInformation", typeof(NorrorelObservableCollection<ExtraInformationTypedValue>),
            typeof(ExtraInformationControl), new FrameworkPropertyMetadata(null, ExtraInformationPropertyChanged));

    public NorrorelObservableCollection<ExtraInformationTypedValue> ExtraInformation
    {
        get => (NorrorelObservableCollection<ExtraInformationTypedValue>)GetValue(ExtraInformationProperty);
        set => SetValue(ExtraInformationProperty, value);
    }

    /// <summary>
    /// Moves the CollectionChanged handler from the old collection to the new one, so edits to a
    /// collection no longer shown cause no rebuilds, then rebuilds the children. A null value, or a
    /// value of another type, subscribes nothing and leaves the panel empty.
    /// </summary>
    private static void ExtraInformationPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        var control = (ExtraInformationControl)d;

        if (e.OldValue != null)
        {
            var oldCollection = e.OldValue as NorrorelObservableCollection<ExtraInformationTypedValue>;

            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= control.ExtraInformationCollectionChanged;
            }
        }

        if (e.NewValue != null)
        {
            var newCollection = e.NewValue as NorrorelObservableCollection<ExtraInformationTypedValue>;

            if (newCollection != null)
            {
                newCollection.CollectionChanged += control.ExtraInformationCollectionChanged;
            }
        }

        control.CreateControls();
    }

    /// <summary>
    /// Any add, remove, move, replace or reset rebuilds every row, not only the rows affected.
    /// </summary>
    private void ExtraInformationCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        CreateControls();
    }

    /// <summary>
    /// Fixed height, in device-independent pixels, of every label, value and unit element.
    /// </summary>
    private readonly double _rowHeight = 19;
    private readonly Thickness _labelMargin = new(0, 0, 0, 0);
    private readonly Thickness _valueMargin = new(0, 0, 5, 0);
    /// <summary>
    /// The negative left margin pulls the unit back over the value's 5 px right margin, for a net
    /// overlap of 5 px (5 + (-10) = -5).
    /// </summary>
    private readonly Thickness _unitMargin = new(-10, 0, 0, 0);
    private readonly Thickness _differenceMargin = new(0, 0, 0, 0);

    private readonly IValueConverter _boolToVisibilityConverter = new ConvertBoolToVisibility();
    private readonly IValueConverter _boolToFontWeightConverter = new BoolToFontWeightBoldConverter();
    /// <summary>
    /// Turns the bound description into the label text through FormatLabel.
    /// </summary>
    private readonly IValueConverter _formatLabelConverter = new DelegateConverter(FormatLabel);
    private readonly TypedValueReadOnlyTemplateSelector _readonlyValueTemplateSelector = new();

    /// <summary>
    /// Same selector type as for read-only values, but with ValueBindingPath set to
    /// ReferenceVisualValue for the reference column.
    /// </summary>
    private readonly TypedValueReadOnlyTemplateSelector _referenceValueTemplateSelector = new()
    {
        ValueBindingPath = "ReferenceVisualValue"
    };

    private readonly EditableExtraInformationTemplateSelector _editableValueTemplateSelector = new();

    /// <summary>
    /// Parallel lists: entry i of each belongs to the same item, and Layout and ArrangeControls
    /// index all three with one counter.
    /// </summary>
    private readonly List<UIElement> _labels = new();
    private readonly List<UIElement> _values = new();
    private readonly List<UIElement> _referenceValues = new();

    /// <summary>
    /// Clears Children and all three lists before adding anything, so no element from an earlier
    /// build survives. For each item it adds the label, value and reference element in that order.
    /// Property callbacks can call it before any collection is set; a null collection then leaves
    /// the panel empty.
    /// </summary>
    private void CreateControls()
    {
        Children.Clear();

        _labels.Clear();
        _values.Clear();
        _referenceValues.Clear();

        if (ExtraInformation != null)
        {
            foreach (var extraInformation in ExtraInformation)
            {
                FrameworkElement labelElement = CreateLabelControl(extraInformation);
                Children.Add(labelElement);
                _labels.Add(labelElement);

                FrameworkElement valueElement = CreateValueControl(extraInformation);
                Children.Add(valueElement);
                _values.Add(valueElement);

                FrameworkElement referenceValueElement = CreateReferenceValueControl(extraInformation);
                Children.Add(referenceValueElement);
                _referenceValues.Add(referenceValueElement);
            }
        }
    }

    /// <summary>
    /// Builds a read-only, borderless, bold text box that shows the item's description through
    /// FormatLabel.
    /// </summary>
    private FrameworkElement CreateLabelControl(ExtraInformationTypedValue extraInformation)
    {
        NorrorelTextBox textBoxLabel = new()
        {
            IsReadOnly = true,
            Margin = _labelMargin,
            ShowBorder = false,
            Height = _rowHeight,
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeights.Bold
        };

        textBoxLabel.SetBinding(NorrorelTextBox.EditValueProperty, new Binding(nameof(ExtraInformationTypedValue.DescriptionOrNoDescription))
        {
            Source = extraInformation,
            Converter = _formatLabelConverter,
            Mode = BindingMode.OneWay
        });
        // The automation id is computed once from the description at creation time, so a later
        // change to the description does not update it.
        textBoxLabel.SetValue(System.Windows.Automation.AutomationProperties.AutomationIdProperty, AutomationIdHelper.GetAutomationIdForInformationOnTopLabel(extraInformation.DescriptionOrNoDescription));

        return textBoxLabel;
    }

    /// <summary>
    /// The editable template selector is used only when the item is editable and has an
    /// EditableExtraInformation; otherwise the read-only selector is used.
    /// </summary>
    private FrameworkElement CreateValueControl(ExtraInformationTypedValue extraInformation)
    {
        StackPanel stackPanel = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };

        // Value
        ContentControl valueContent = new()
        {
            Margin = _valueMargin,
            Height = _rowHeight,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            ContentTemplateSelector = (!extraInformation.IsEditable || extraInformation.EditableExtraInformation == null)
                ? _readonlyValueTemplateSelector
                : _editableValueTemplateSelector
        };

        // A binding without a path makes the whole item the content, which the template selector
        // then receives.
        valueContent.SetBinding(ContentControl.ContentProperty, new Binding
        {
            Source = extraInformation,
            Mode = BindingMode.OneWay
        });

        valueContent.SetBinding(Control.FontWeightProperty, new Binding(nameof(IExtraInformationAdditionalReference.DisplayAsBold))
        {
            Source = extraInformation,
            Converter = _boolToFontWeightConverter,
            Mode = BindingMode.OneWay
        });

        // Only read-only values follow HasValue; editable values stay visible even when they have
        // no value.
        if (!extraInformation.IsEditable)
        {
            valueContent.SetBinding(VisibilityProperty, new Binding(nameof(ExtraInformationTypedValue.HasValue))
            {
                Source = extraInformation,
                Converter = _boolToVisibilityConverter,
                Mode = BindingMode.OneWay
            });
        }

        stackPanel.Children.Add(valueContent);

        // Unit
        NorrorelTextBox unitTextBlock = new()
		{
            IsReadOnly = true,
            Margin = _unitMargin,
            ShowBorder = false,
			Height = _rowHeight,
			HorizontalAlignment = HorizontalAlignment.Left,
			HorizontalContentAlignment = HorizontalAlignment.Left,
			VerticalAlignment = VerticalAlignment.Center,
			VerticalContentAlignment = VerticalAlignment.Center,
        };

        unitTextBlock.SetBinding(NorrorelTextBox.EditValueProperty, new Binding(nameof(ExtraInformationTypedValue.UnitDescriptionOrNoDescription))
        {
            Source = extraInformation,
            Mode = BindingMode.OneWay
        });

        unitTextBlock.SetBinding(Control.FontWeightProperty, new Binding(nameof(IExtraInformationAdditionalReference.DisplayAsBold))
        {
            Source = extraInformation,
            Converter = _boolToFontWeightConverter,
            Mode = BindingMode.OneWay
        });

        if (!extraInformation.IsEditable)
        {
            unitTextBlock.SetBinding(VisibilityProperty, new Binding(nameof(ExtraInformationTypedValue.HasValue))
            {
                Source = extraInformation,
                Converter = _boolToVisibilityConverter,
                Mode = BindingMode.OneWay
            });
        }

        // The unit's automation id comes from the item's description, not from its unit text.
        unitTextBlock.SetValue(System.Windows.Automation.AutomationProperties.AutomationIdProperty, AutomationIdHelper.GetAutomationIdForInformationOnTopUnit(extraInformation.DescriptionOrNoDescription));

        stackPanel.Children.Add(unitTextBlock);

        // Difference
        if (ShowDifferences)
        {
			// Created only when ShowDifferences was true at build time; a bold text bound to
			// ValueDifference.
			NorrorelTextBox differenceTextBlock = new()
			{
                IsReadOnly = true,
                Margin = _differenceMargin,
                ShowBorder = false,
				Height = _rowHeight,
				HorizontalAlignment = HorizontalAlignment.Left,
				HorizontalContentAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Center,
				VerticalContentAlignment = VerticalAlignment.Center,
				FontWeight = FontWeights.Bold
			};

            differenceTextBlock.SetBinding(NorrorelTextBox.EditValueProperty, new Binding(nameof(ExtraInformationTypedValue.ValueDifference))
            {
                Source = extraInformation,
                Mode = BindingMode.OneWay
            });

            stackPanel.Children.Add(differenceTextBlock);
        }

        return stackPanel;
    }

    /// <summary>
    /// Builds the reference column. The whole panel follows this control's ShowReferenceValues, and
    /// the value and unit, both shown in a muted colour, each follow the item's HasReferenceValue.
    /// </summary>
    private FrameworkElement CreateReferenceValueControl(ExtraInformationTypedValue extraInformation)
    {
        StackPanel stackPanel = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };

        // The binding source is this control itself, so the reference panel's visibility follows
        // ShowReferenceValues.
        stackPanel.SetBinding(VisibilityProperty, new Binding(nameof(ShowReferenceValues))
        {
            Source = this,
            Converter = _boolToVisibilityConverter
        });

        // Value
        ContentControl valueContent = new ()
        {
            Margin = _valueMargin,
            Height = _rowHeight,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            ContentTemplateSelector = _referenceValueTemplateSelector,
            Foreground = BestmixColor.TextMutedDisabled.ToSolidColorBrush()
        };

        valueContent.SetBinding(ContentControl.ContentProperty, new Binding
        {
            Source = extraInformation,
            Mode = BindingMode.OneWay
        });

        valueContent.SetBinding(VisibilityProperty, new Binding(nameof(ExtraInformationTypedValue.HasReferenceValue))
        {
            Source = extraInformation,
            Converter = _boolToVisibilityConverter,
            Mode = BindingMode.OneWay
        });

        valueContent.SetBinding(Control.FontWeightProperty, new Binding(nameof(IExtraInformationAdditionalReference.DisplayAsBold))
        {
            Source = extraInformation,
            Converter = _boolToFontWeightConverter,
            Mode = BindingMode.OneWay
        });

        stackPanel.Children.Add(valueContent);

        // Unit
        NorrorelTextBox unitTextBlock = new()
        {
	        IsReadOnly = true,
	        Margin = _unitMargin,
	        ShowBorder = false,
			Height = _rowHeight,
			HorizontalAlignment = HorizontalAlignment.Left,
			HorizontalContentAlignment = HorizontalAlignment.Left,
			VerticalAlignment = VerticalAlignment.Center,
			VerticalContentAlignment = VerticalAlignment.Center,
			Foreground = BestmixColor.TextMutedDisabled.ToSolidColorBrush()
        };

        unitTextBlock.SetBinding(NorrorelTextBox.EditValueProperty, new Binding(nameof(ExtraInformationTypedValue.UnitDescriptionOrNoDescription))
        {
            Source = extraInformation,
            Mode = BindingMode.OneWay
        });

        unitTextBlock.SetBinding(VisibilityProperty, new Binding(nameof(ExtraInformationTypedValue.HasReferenceValue))
        {
            Source = extraInformation,
            Converter = _boolToVisibilityConverter,
            Mode = BindingMode.OneWay
        });

        unitTextBlock.SetBinding(Control.FontWeightProperty, new Binding(nameof(IExtraInformationAdditionalReference.DisplayAsBold))
        {
            Source = extraInformation,
            Converter = _boolToFontWeightConverter,
            Mode = BindingMode.OneWay
        });

        stackPanel.Children.Add(unitTextBlock);

        return stackPanel;
    }

    /// <summary>
    /// For example, "Density" becomes "Density :"; null, a non-string value, or a blank string
    /// gives an empty string.
    /// </summary>
    private static string FormatLabel(object value)
    {
        // Add a colon after the label
        if (value is string label && !string.IsNullOrWhiteSpace(label))
        {
            return label + " :";
        }

        return string.Empty;
    }

    /// <summary>
    /// Measuring and arranging share one routine, so both passes compute the same column breaks.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        return Layout(LayoutType.Measure, constraint);
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        return Layout(LayoutType.Arrange, arrangeBounds);
    }

    /// <summary>
    /// Walks the rows, keeping a running height and the widest label, value and reference value in
    /// the current column. A row goes to a new column when RowSpacing plus its height would pass
    /// constraint.Height. Example with height 50, rows 19 high and RowSpacing 0: rows 1 and 2 reach
    /// 19 and 38, and row 3 would reach 57, so it starts column two. If the height is infinite, the
    /// test never passes and all rows stay in one column.
    /// </summary>
    private Size Layout(LayoutType layoutType, Size constraint)
    {
        double distanceFromTopForNewElement = 0;
        double totalHeight = 0;

        // Keep track of the horizontal positions and column widths in pixels
        double xOffset = 0;
        double labelWidth = 0;
        double valueWidth = 0;
        double referenceValueWidth = 0;
        double totalWidth;

        int startIndexCurrentColumnElements = 0;

        for (int i = 0; i < _labels.Count; i++)
        {
            var label = _labels[i];
            var value = _values[i];
            var referenceValue = _referenceValues[i];

            // Only the measure pass measures children; the arrange pass reuses the DesiredSize
            // values from the last measure.
            if (layoutType == LayoutType.Measure)
            {
                label.Measure(constraint);
                value.Measure(constraint);
                referenceValue.Measure(constraint);
            }

            // Calculate height for this row: maximum of the three elements
            var maxHeight = new[] { label.DesiredSize.Height, value.DesiredSize.Height, referenceValue.DesiredSize.Height }.Max();

            // Check if the element fits in the current column
            if (distanceFromTopForNewElement + RowSpacing + maxHeight > constraint.Height)
            {
                // Current column full; move to next column on the right
                if (layoutType == LayoutType.Arrange)
                {
                    // Arranges the finished column before its widths are reset, because
                    // ArrangeControls needs that column's widths.
                    ArrangeControls(startIndexCurrentColumnElements, i, xOffset, labelWidth, valueWidth, referenceValueWidth);
                }

                // The total height is the height of the tallest column seen so far.
                totalHeight = Math.Max(distanceFromTopForNewElement, totalHeight);
                distanceFromTopForNewElement = 0;
                // Moves to the next column: the current column's total width plus ColumnSpacing.
                // For example, widths 80, 60 and 40 with spacing 10 give an offset of 190.
                xOffset += labelWidth + valueWidth + referenceValueWidth + ColumnSpacing;
                labelWidth = 0;
                valueWidth = 0;
                referenceValueWidth = 0;
                // The row that overflowed becomes the first row of the new column.
                startIndexCurrentColumnElements = i;
            }

            // Place element in current column
            distanceFromTopForNewElement += RowSpacing + maxHeight;

            labelWidth = Math.Max(label.DesiredSize.Width, labelWidth);
            valueWidth = Math.Max(value.DesiredSize.Width, valueWidth);
            referenceValueWidth = Math.Max(referenceValue.DesiredSize.Width, referenceValueWidth);
        }

        // Arrange last column
        if (layoutType == LayoutType.Arrange)
        {
            // The last column is never arranged inside the loop, so it is arranged here. With no
            // rows, nothing is arranged and the size is 0 by 0.
            ArrangeControls(startIndexCurrentColumnElements, _labels.Count, xOffset, labelWidth, valueWidth, referenceValueWidth);
        }

        // The total width is the offset of the last column plus that column's own widths, without
        // a trailing ColumnSpacing.
        totalWidth = xOffset + labelWidth + valueWidth + referenceValueWidth;
        totalHeight = Math.Max(distanceFromTopForNewElement, totalHeight);
        return new Size(totalWidth, totalHeight);
    }

    /// <summary>
    /// Places rows from startIndex up to, but not including, endIndexExclusive. The label starts at
    /// xOffset, the value after labelWidth, and the reference after both widths. Every element in a
    /// row gets the height of the tallest of the three.
    /// </summary>
    private void ArrangeControls(int startIndex, int endIndexExclusive, double xOffset, double labelWidth,
        double valueWidth, double referenceValueWidth)
    {
        double distanceFromTopForNewElement = 0;

        for (int i = startIndex; i < endIndexExclusive; i++)
        {
            var label = _labels[i];
            var value = _values[i];
            var referenceValue = _referenceValues[i];

            double maxHeight = new[] { label.DesiredSize.Height, value.DesiredSize.Height, referenceValue.DesiredSize.Height }.Max();

            label.Arrange(new Rect(xOffset, distanceFromTopForNewElement, labelWidth, maxHeight));
            value.Arrange(new Rect(xOffset + labelWidth, distanceFromTopForNewElement, valueWidth, maxHeight));
            referenceValue.Arrange(new Rect(xOffset + labelWidth + valueWidth, distanceFromTopForNewElement, referenceValueWidth, maxHeight));

            // Adds RowSpacing after each row, whereas Layout adds it before each row when testing
            // whether the row fits.
            distanceFromTopForNewElement += maxHeight + RowSpacing;
        }
    }

    /// <summary>
    /// Tells Layout whether to measure the children or to arrange them.
    /// </summary>
    private enum LayoutType
    {
        Measure,
        Arrange
    }
}
