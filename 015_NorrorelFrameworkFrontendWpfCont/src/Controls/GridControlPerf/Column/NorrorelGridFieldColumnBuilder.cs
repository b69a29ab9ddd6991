/*
 * Turns a collection of grid field descriptions into DevExpress grid columns, optionally grouped
 * into bands, and installs them on a NorrorelGridControlBase. CreateColumns tears down the current
 * columns and bands inside one init/update batch, then builds a column per field through
 * BuildColumn, or a band per GridBand through BuildBand, which calls BuildColumn in turn.
 * BuildColumn copies the field's static values, binds its dynamic ones and chooses header
 * templates. It hands the field type to ApplyCellEditor, which picks the display, edit or cell
 * templates, the editor settings and the value binding. One name set is shared by every column
 * built in a single CreateColumns call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Controls.Menu;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Templates;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.XtraGrid;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column;

/// <summary>
/// Holds no state of its own, so one instance can build columns for any number of grids; all
/// per-call state travels through the parameters.
/// </summary>
public class NorrorelGridFieldColumnBuilder
{
    /// <summary>
    /// Rebuilds the grid's column layout from scratch. With a null gridFields the grid ends up with
    /// no columns and no bands. Whether bands are used depends on gridControl.GridContext, while
    /// the gridContext argument is only handed on to each built column for sorting and template
    /// selection.
    /// </summary>
    public void CreateColumns(NorrorelGridControlBase gridControl, INorrorelGridContext? gridContext, NorrorelGridFieldCollection? gridFields)
    {
        var existingNames = new HashSet<string>();

        // The snapshot is taken before Clear, because the collection is empty afterwards and the
        // old columns could no longer be reached for disposal. ToList materialises it so that
        // clearing does not change the list being iterated.
        var existingColumns = gridControl.Columns.OfType<NorrorelGridColumn>().ToList();

        // BeginInit and BeginUpdate are matched by EndUpdate and EndInit at the end of the method,
        // in reverse order, so the grid handles the whole clear-and-rebuild as one change rather
        // than one change per column.
        gridControl.View.BeginInit();
        gridControl.Columns.BeginUpdate();
        gridControl.Columns.Clear();
        gridControl.Bands.Clear();
        // Disposal happens only after the columns are detached from the grid, and only the
        // NorrorelGridColumn instances captured above are disposed.
        existingColumns.ForEach(x => x.Dispose());

        if (gridFields is not null)
        {
            // The band layout is used only when the grid has a context with at least one GridBand.
            // Otherwise every field becomes a top-level column.
            if (gridControl.GridContext is null || gridControl.GridContext.GridBands.IsNullOrEmpty())
            {
                // Select is lazy, so the columns are actually built while AddRange enumerates
                // them, still inside the update batch.
                var columns = gridFields.Select(x => BuildColumn(x, existingNames, gridContext));
                gridControl.Columns.AddRange(columns);
            }

            else
            {
                // Each band collects the fields whose Band matches it. A field that matches none
                // of the context's bands is not added to the grid at all in this branch.
                var bands = gridControl.GridContext.GridBands.Select(x => BuildBand(x, gridFields, existingNames, gridContext));
                gridControl.Bands.AddRange(bands);
            }
        }
        gridControl.Columns.EndUpdate();
        gridControl.View.EndInit();
    }

    /// <summary>
    /// Builds one fully configured column for a field. The existingNames set must be the same
    /// instance for every column in one grid, so that generated names can be made unique across the
    /// set.
    /// </summary>
    public GridColumn BuildColumn(NorrorelGridField field, HashSet<string> existingNames, INorrorelGridContext? parentGridContext)
    {
        // Falls back to FieldBindingPath when the field has no Name. Either value is passed
        // through ConvertToUniqueSafeName together with the shared set.
        var gridColumn = new NorrorelGridColumn { Name = (field.Name ?? field.FieldBindingPath).ConvertToUniqueSafeName(existingNames) };
        // ApplyCellEditor and the Apply*Template helpers later read column.NorrorelGridField, so
        // the field is attached here before any of them run.
        gridColumn.SetNorrorelGridField(field);

        gridColumn.SetValue(NorrorelGridColumn.IsFixedProperty, field.IsFixed);

        gridColumn.SetValue(NorrorelGridColumn.IsDynamicProperty, field.IsDynamic);
        // Dynamic values are bound rather than copied, so later changes on the field reach the
        // column without the grid being rebuilt.
        gridColumn.BindTo(NorrorelGridColumn.VisibleOverrideProperty, field.DynamicIsVisible);
        gridColumn.BindTo(NorrorelGridColumn.ShowInColumnChooserOverrideProperty, field.DynamicShowInColumnChooser);

        // The header image is converted once at build time through ConvertValue, not bound.
        gridColumn.SetValue(BaseColumn.ImageProperty, ConvertValue(field.HeaderImage, new ConvertNorrorelImageToImageSource()));

        // A header either gets a checkbox followed by the header buttons, or only the header
        // buttons. Both templates take their buttons from the same field.
        if (field.ShowHeaderCheckBox)
        {
            gridColumn.HeaderCustomizationAreaTemplate = CreateHeaderCheckboxTemplate(field);
            // IsHeaderChecked is written only when the default is true. Otherwise the property
            // keeps its own default value.
            if (field.HeaderCheckboxDefaultChecked)
                gridColumn.SetValue(NorrorelGridColumn.IsHeaderCheckedProperty, field.HeaderCheckboxDefaultChecked);
        }
        else
        {
            gridColumn.HeaderCustomizationAreaTemplate = CreateColumnHeaderCustomAreaTemplate(field);
        }

        // Must run after SetNorrorelGridField. It sets templates, EditSettings and column.Binding
        // according to FieldType, and throws for an unsupported type.
        ApplyCellEditor(gridColumn, parentGridContext);

        // A null path leaves CellToolTipBinding unset. Any tooltip text passes through the
        // converter that drops custom tags.
        var toolTipPath = GetToolTipBindingPath(field);

        if (toolTipPath is not null)
        {
            var toolTipBinding = new Binding(toolTipPath)
            {
                Converter = new RichTextDisplayWithoutCustomTagsConverter(),
            };
            gridColumn.CellToolTipBinding = toolTipBinding;
        }

        // Pixel width takes precedence. For example, WidthInPixels = 120 with WidthInStars = 2
        // gives a 120-pixel column. When both are null the grid's default width applies.
        if (field.WidthInPixels is not null)
            gridColumn.Width = new GridColumnWidth(field.WidthInPixels.Value, GridColumnUnitType.Pixel);
        else if (field.WidthInStars is not null)
            gridColumn.Width = new GridColumnWidth(field.WidthInStars.Value, GridColumnUnitType.Star);

        // Sorting and editing follow the field's dynamic values one way only. The converter maps
        // bool to DefaultBoolean.
        gridColumn.BindTo(ColumnBase.AllowSortingProperty, field.DynamicIsSortable, BindingMode.OneWay, new ConvertBoolToDefaultBoolean());
        gridColumn.BindTo(ColumnBase.AllowEditingProperty, field.DynamicIsEditable, BindingMode.OneWay, new ConvertBoolToDefaultBoolean());

        // Resizing and moving are fixed at build time, converted once with the same
        // bool-to-DefaultBoolean converter.
        gridColumn.SetValue(BaseColumn.AllowResizingProperty, ConvertValue(field.IsResizable, new ConvertBoolToDefaultBoolean()));
        gridColumn.SetValue(BaseColumn.AllowMovingProperty, ConvertValue(field.AllowMoving, new ConvertBoolToDefaultBoolean()));
        gridColumn.BindTo(NorrorelGridColumn.TranslateTokenProperty, field.DynamicToken);

        gridColumn.SetValue(NorrorelGridColumn.HeaderBackgroundColorProperty, field.HeaderBackgroundColor);

        // Custom sort mode is switched on when either the grid context or the field supplies a
        // sort handler. MultiGridContext columns always get custom sort mode, whether or not a
        // handler is present.
        if (parentGridContext?.CustomSortHandler is not null || field.CustomSortHandler is not null || field.FieldType == NorrorelGridFieldType.MultiGridContext)
            gridColumn.SetValue(ColumnBase.SortModeProperty, ColumnSortMode.Custom);

        // Both styles are shared static instances from GridCellTemplateFactory, not created per
        // column.
        gridColumn.AutoFilterRowCellStyle = GridCellTemplateFactory.AutoFilteRowCellStyle;
        gridColumn.ColumnHeaderContentStyle = GridCellTemplateFactory.ColumnHeaderContentStyle;

        // A hidden column is kept out of view and out of the column chooser. If it is sortable, it
        // is also given ascending sort order, so its values still order the rows while it stays
        // invisible.
        if (field.IsHiddenColumn)
        {
            if (field.IsSortable)
            {
                gridColumn.AllowSorting = DefaultBoolean.True;
                gridColumn.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
            }

            gridColumn.ShowInColumnChooser = false;
            gridColumn.Visible = false;
        }

        // A context menu is built only when items are supplied. A null list leaves the column's
        // ContextMenu untouched.
        if (field.ContextMenuItems is not null)
        {
            gridColumn.ContextMenu = new NorrorelMenuControlBuilder().CreateContextMenu(field.ContextMenuItems);
        }

        return gridColumn;
    }

    /// <summary>
    /// Creates a header area with a checkbox and a mini bar of header buttons laid out side by
    /// side. Sealing the template prevents further changes once it is assigned to the column.
    /// </summary>
    internal static DataTemplate CreateHeaderCheckboxTemplate(NorrorelGridField field)
    {
        var dataTemplate = new DataTemplate { DataType = typeof(GridCellData) };

        var stackPanel = new FrameworkElementFactory(typeof(StackPanel));
        stackPanel.SetValue(StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);

        var norrorelCheckBox = new FrameworkElementFactory(typeof(NorrorelCheckBox));
        // The negative top and bottom margins of 5 pull the checkbox into the surrounding header
        // space, so it adds less height to the header row.
        norrorelCheckBox.SetValue(FrameworkElement.MarginProperty, new Thickness(0,-5,0, -5));
        // The path is resolved against the template's GridCellData DataContext. TwoWay lets a
        // click on the checkbox write back to the column's IsHeaderChecked.
        var isCheckedBinding = new Binding("Column.IsHeaderChecked") { Mode = System.Windows.Data.BindingMode.TwoWay };
        norrorelCheckBox.SetBinding(CheckEdit.IsCheckedProperty, isCheckedBinding);

        var miniBar = new FrameworkElementFactory(typeof(NorrorelMiniBar));
        miniBar.SetValue(NorrorelMiniBar.ButtonSizeProperty, Constants.DEFAULTBUTTONSIZE_COLUMNHEADERBUTTON);
        miniBar.SetValue(NorrorelMiniBar.ImageSizeProperty, NorrorelImageSize.Size16);
        // Source = field makes the buttons come from the field object directly, independent of the
        // header's DataContext.
        miniBar.SetBinding(NorrorelMiniBar.ButtonsProperty, new Binding(nameof(NorrorelGridField.HeaderButtons)) { Source = field });

        stackPanel.AppendChild(norrorelCheckBox);
        stackPanel.AppendChild(miniBar);

        dataTemplate.VisualTree = stackPanel;
        dataTemplate.Seal();

        return dataTemplate;
    }

    /// <summary>
    /// Same mini bar as the checkbox header, without the checkbox, and with a 5-pixel right margin
    /// on each button.
    /// </summary>
    internal static DataTemplate CreateColumnHeaderCustomAreaTemplate(NorrorelGridField field)
    {
        var dataTemplate = new DataTemplate { DataType = typeof(GridCellData) };

        var miniBar = new FrameworkElementFactory(typeof(NorrorelMiniBar));
        miniBar.SetValue(NorrorelMiniBar.ButtonSizeProperty, Constants.DEFAULTBUTTONSIZE_COLUMNHEADERBUTTON);
        miniBar.SetValue(NorrorelMiniBar.ButtonMarginProperty, new Thickness(0, 0, 5, 0));
        miniBar.SetValue(NorrorelMiniBar.ImageSizeProperty, NorrorelImageSize.Size16);
        miniBar.SetBinding(NorrorelMiniBar.ButtonsProperty, new Binding(nameof(NorrorelGridField.HeaderButtons)) { Source = field });

        dataTemplate.VisualTree = miniBar;
        dataTemplate.Seal();

        return dataTemplate;
    }

    /// <summary>
    /// Decides the tooltip path in priority order. An explicit TooltipBindingPath wins. A String
    /// field shows its own value. A Number field shows its value only when it has non-zero decimals
    /// or a decimals binding path, so NumberOfDecimals = 2 gives FieldBindingPath, while null or 0
    /// with no path gives null. All other types get no tooltip.
    /// </summary>
    private static string? GetToolTipBindingPath(NorrorelGridField gridField)
    {
        if (string.IsNullOrWhiteSpace(gridField.TooltipBindingPath) == false)
            return gridField.TooltipBindingPath;

        if (gridField.FieldType == NorrorelGridFieldType.String)
            return gridField.FieldBindingPath;

        if (gridField.FieldType == NorrorelGridFieldType.Number && gridField.NumberOfDecimals != null && gridField.NumberOfDecimals != 0)
            return gridField.FieldBindingPath;

        if (gridField.FieldType == NorrorelGridFieldType.Number && string.IsNullOrWhiteSpace(gridField.NumberOfDecimalsBindingPath) == false)
            return gridField.FieldBindingPath;

        return null;
    }

    /// <summary>
    /// With a decorator, two display templates are built, one plain and one decorated, and a
    /// selector chooses between them per cell. createVisualTree runs once per template, so each
    /// template gets its own factory tree. Without a decorator, one plain CellDisplayTemplate is
    /// set and no selector is used.
    /// </summary>
    private static void ApplyDisplayTemplate(NorrorelGridColumn column, Func<NorrorelGridField, FrameworkElementFactory> createVisualTree)
    {
        var gridField = column.NorrorelGridField;

        if (gridField.GridCellDecorator is not null)
        {
            var displayTemplate = GridCellTemplateFactory.CreateDataTemplate(createVisualTree(gridField));
            var displayTemplateWithDecorations = GridCellTemplateFactory.CreateDataTemplateWithDecorations(gridField, createVisualTree(gridField));

            column.CellDisplayTemplateSelector = new DecoratedDisplayTemplateSelector(gridField, displayTemplate, displayTemplateWithDecorations);
            return;
        }

        column.CellDisplayTemplate = GridCellTemplateFactory.CreateDataTemplate(createVisualTree(gridField));
    }

    /// <summary>
    /// Edit mode uses a single template. It is decorated whenever the field has a decorator,
    /// without going through a selector.
    /// </summary>
    private static void ApplyEditTemplate(NorrorelGridColumn column, Func<NorrorelGridField, FrameworkElementFactory> createVisualTree)
    {
        var gridField = column.NorrorelGridField;

        column.CellEditTemplate = gridField.GridCellDecorator is not null
            ? GridCellTemplateFactory.CreateDataTemplateWithDecorations(gridField, createVisualTree(gridField))
            : GridCellTemplateFactory.CreateDataTemplate(createVisualTree(gridField));
    }

    /// <summary>
    /// Sets CellTemplate rather than separate display and edit templates, so one visual tree serves
    /// the cell in both modes.
    /// </summary>
    private static void ApplyCellTemplate(NorrorelGridColumn column, Func<NorrorelGridField, FrameworkElementFactory> createVisualTree)
    {
        var gridField = column.NorrorelGridField;

        column.CellTemplate = gridField.GridCellDecorator is not null
            ? GridCellTemplateFactory.CreateDataTemplateWithDecorations(gridField, createVisualTree(gridField))
            : GridCellTemplateFactory.CreateDataTemplate(createVisualTree(gridField));
    }

    /// <summary>
    /// Builds the date cell template directly instead of going through GridCellTemplateFactory, and
    /// it is never decorated.
    /// </summary>
    private static void ApplyDateCellTemplate(NorrorelGridColumn column)
    {
        var gridField = column.NorrorelGridField;

        var dataTemplate = new DataTemplate { DataType = typeof(GridCellData) };

        // The editor inside a DevExpress cell template is named PART_Editor so that the grid
        // recognises it as the cell editor.
        var factory = new FrameworkElementFactory(typeof(DateEdit)) { Name = "PART_Editor" };

        // Standard .NET format strings: "G" shows the general date with the long time, and "d"
        // shows only the short date.
        factory.SetValue(BaseEdit.DisplayFormatStringProperty, gridField.ShowFullDateTime ? "G" : "d");

        var style = new Style(typeof(DateEdit));
        // The style adds a navigator with a time picker to the dropdown, so the time part can be
        // edited as well as the date.
        style.Setters.Add(new Setter(BaseEdit.StyleSettingsProperty, new DateEditNavigatorWithTimePickerStyleSettings()));

        factory.SetValue(FrameworkElement.StyleProperty, style);

        factory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);

        dataTemplate.VisualTree = factory;
        dataTemplate.Seal();

        column.CellTemplate = dataTemplate;
    }

    /// <summary>
    /// An editable field keeps the default checkbox. A read-only field swaps in the field's true
    /// and false images as glyphs.
    /// </summary>
    private static BaseEditSettings CreateCheckEditSettings(NorrorelGridField field)
    {
        var editSettings = new CheckEditSettings();

        if (!field.IsEditable)
        {
            editSettings.CheckedGlyph = field.CheckboxImageTrue.ToImageSource();
            editSettings.UncheckedGlyph = field.CheckboxImageFalse.ToImageSource();

            editSettings.StyleSettings = new ImageCheckEditStyleSettings();
        }

        return editSettings;
    }

    /// <summary>
    /// Builds a text editor that never spins its value on the mouse wheel and aligns content as the
    /// field specifies. MaxLength, the regex mask and the display format are applied only when set.
    /// </summary>
    private static TextEditSettings CreateTextEditSettings(NorrorelGridField field)
    {
        var editSettings = new TextEditSettings { AllowSpinOnMouseWheel = false, HorizontalContentAlignment = field.HorizontalAlignment.ConvertToEditSettings() };

        if (field.MaxLength is not null)
        {
            editSettings.MaxLength = field.MaxLength.Value;
        }

        // With a regex mask, input auto-completion is turned off, so the user types every
        // character that the mask requires.
        if (string.IsNullOrWhiteSpace(field.RegexMask) == false)
        {
            editSettings.Mask = field.RegexMask;
            editSettings.MaskType = MaskType.RegEx;
            editSettings.MaskAutoComplete = AutoCompleteType.None;
        }

        // Uses IsNullOrEmpty, so a format made only of whitespace is still applied as the display
        // format.
        if (string.IsNullOrEmpty(field.FormatSpecifier) == false)
        {
            editSettings.DisplayFormat = field.FormatSpecifier;
        }

        editSettings.ShowTooltipForTrimmedText = false;
        return editSettings;
    }

    /// <summary>
    /// The edit settings always use the short-date "d" display format.
    /// </summary>
    private static DateEditSettings CreateDateEditSettings(NorrorelGridField field)
    {
        var editSettings = new DateEditSettings();
        editSettings.DisplayFormat = "d";
        editSettings.ShowTooltipForTrimmedText = false;
        return editSettings;
    }

    /// <summary>
    /// Integer editing uses a numeric mask that also serves as the display format. Null input is
    /// allowed, content is right-aligned and mouse-wheel spinning is off.
    /// </summary>
    private static TextEditSettings CreateNumericIntEditSettings(NorrorelGridField field)
    {
        var editSettings = new TextEditSettings { MaskType = MaskType.Numeric, Mask = "D", MaskUseAsDisplayFormat = true };
        editSettings.AllowNullInput = true;
        editSettings.HorizontalContentAlignment = EditSettingsHorizontalAlignment.Right;
        editSettings.AllowSpinOnMouseWheel = false;

        editSettings.ShowTooltipForTrimmedText = false;
        return editSettings;
    }

    private static TextEditSettings CreateNumericEditSettings(NorrorelGridField field)
    {
        // For example, NumberOfDecimals = 3 gives display format "N3", while null or 0 falls back
        // to "N0" with no decimals shown.
        var displayFormatting = field.NumberOfDecimals != null && field.NumberOfDecimals != 0;

        var editSettings = new TextEditSettings { MaskType = MaskType.Numeric, Mask = "####################################,##0.##########################################################", DisplayFormat = displayFormatting ? $"N{field.NumberOfDecimals}" : "N0" };
        editSettings.AllowNullInput = true;
        editSettings.HorizontalContentAlignment = EditSettingsHorizontalAlignment.Right;
        editSettings.AllowSpinOnMouseWheel = false;

        editSettings.ShowTooltipForTrimmedText = false;
        return editSettings;
    }

    /// <summary>
    /// Same mask as CreateNumericEditSettings but with no DisplayFormat, and the decimal separator
    /// is not forced to show. This variant is used when the decimals come from
    /// NumberOfDecimalsBindingPath.
    /// </summary>
    private static TextEditSettings CreateNumericNoDisplayFormatEditSettings(NorrorelGridField field)
    {
        var editSettings = new TextEditSettings { MaskType = MaskType.Numeric, Mask = "####################################,##0.##########################################################" };
        editSettings.AllowNullInput = true;
        editSettings.HorizontalContentAlignment = EditSettingsHorizontalAlignment.Right;
        editSettings.AllowSpinOnMouseWheel = false;

        editSettings.ShowTooltipForTrimmedText = false;
        editSettings.SetValue(NumericMaskOptions.AlwaysShowDecimalSeparatorProperty, false);

        return editSettings;
    }

    /// <summary>
    /// Requires field.GridContext to be non-null, because its lookup members are read with a
    /// null-forgiving access.
    /// </summary>
    private static LookUpEditSettings CreateLookUpEditSettings(NorrorelGridField field)
    {
        var editSettings = new LookUpEditSettings();

        editSettings.DisplayMember = field.GridContext!.LookupDisplayMember;
        editSettings.ValueMember = field.GridContext.LookupValueMember;

        // A row-level list wins. For example, ListValuesBindingPath "Options" binds to
        // "RowData.Row.Options" for each cell. Without such a path, every cell shares the
        // context's DynamicItems.
        var binding = !string.IsNullOrWhiteSpace(field.ListValuesBindingPath)
            ? new Binding("RowData.Row." + field.ListValuesBindingPath) { Mode = System.Windows.Data.BindingMode.OneWay }
            : new NorrorelBinding<System.Collections.IEnumerable>(field.GridContext.DynamicItems!) { Mode = System.Windows.Data.BindingMode.OneWay };
        editSettings.SetBinding(LookUpEditSettingsBase.ItemsSourceProperty, binding);

        editSettings.ShowTooltipForTrimmedText = false;
        return editSettings;
    }

    /// <summary>
    /// IsFloatValue is the inverse of IsInteger. AllowRoundOutOfRangeValue clamps entries outside
    /// MinimumSpinValue and MaximumSpinValue to the nearest bound instead of rejecting them.
    /// </summary>
    private static SpinEditSettings CreateNumericSpinEditSettings(NorrorelGridField field)
    {
        var editSettings = new SpinEditSettings()
        {
            AllowNullInput = field.AllowNullInput,
            HorizontalContentAlignment = field.HorizontalAlignment.ConvertToEditSettings(),
            IsFloatValue = !field.IsInteger,
            MinValue = field.MinimumSpinValue,
            MaxValue = field.MaximumSpinValue,
            AllowRoundOutOfRangeValue = true,
            ShowTooltipForTrimmedText = false,
        };

        return editSettings;

    }

    /// <summary>
    /// Configures rendering, editing and the value binding according to FieldType. The binding
    /// built here is assigned at the end, except for HiddenBinding, and a case may change its
    /// converter or drop it first.
    /// </summary>
    private static void ApplyCellEditor(NorrorelGridColumn column, INorrorelGridContext? gridContext)
    {
        var gridField = column.NorrorelGridField;

        // The binding is TwoWay only when the field is editable and not marked one-way. For
        // example, IsEditable = true with IsOneWayBinding = true gives OneWay.
        var binding = new Binding(gridField.FieldBindingPath) { Mode = !gridField.IsOneWayBinding && gridField.IsEditable ? BindingMode.TwoWay : BindingMode.OneWay };


        switch (gridField.FieldType)
        {
            case NorrorelGridFieldType.String:
                // Custom-formatted text is shown through a rich-text label. Otherwise the plain
                // editor is used, and the binding strips custom tags from the value.
                if (gridField.AllowTextCustomFormatting)
                    ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateRichTextLabelVisualTree);
                else
                {
                    ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateInplaceBaseEditVisualTree);
                    binding.Converter = new RichTextDisplayWithoutCustomTagsConverter();
                }

                column.EditSettings = CreateTextEditSettings(gridField);
                break;
            case NorrorelGridFieldType.Image:
                ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateImageVisualTree);
                break;
            case NorrorelGridFieldType.Imagelabel:
                ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateImageLabelVisualTree);
                break;
            // With a read-only binding path, one checkbox cell template serves both modes and no
            // EditSettings are set. Otherwise the display, edit template and CheckEditSettings are
            // configured separately.
            case NorrorelGridFieldType.Bool:

                if (!string.IsNullOrWhiteSpace(gridField.IsReadOnlyBindingPath))
                {
                    ApplyCellTemplate(column, GridCellTemplateFactory.CreateCheckEditVisualTree);
                }

                else
                {
                    ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateInplaceBaseEditVisualTree);
                    ApplyEditTemplate(column, GridCellTemplateFactory.CreateCheckEditVisualTree);
                    column.EditSettings = CreateCheckEditSettings(gridField);
                }
                break;
            case NorrorelGridFieldType.RichText:
                ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateInplaceBaseEditVisualTree);
                ApplyEditTemplate(column, f => GridCellTemplateFactory.CreateTextEditVisualTree(f, true));
                column.EditSettings = CreateTextEditSettings(gridField);

                // Rich-text formatting takes precedence. Tag stripping applies only to one-way
                // fields that do not allow rich formatting.
                if (gridField.AllowRichTextFormat)
                    binding.Converter = new RichTextEditConverter();
                else if (gridField.IsOneWayBinding)
                    binding.Converter = new RichTextDisplayWithoutCustomTagsConverter();
                break;
            case NorrorelGridFieldType.DateTime:
                column.UnboundType = UnboundColumnType.DateTime;
                ApplyDateCellTemplate(column);
                column.EditSettings = CreateDateEditSettings(gridField);
                break;

            // Three number modes are handled in order: decimals taken from a binding path,
            // non-integer numbers with fixed decimals, and integers. A bound decimals path wins
            // even if IsInteger is true.
            case NorrorelGridFieldType.Number:
                column.UnboundType = UnboundColumnType.Object;

                if (!string.IsNullOrWhiteSpace(gridField.NumberOfDecimalsBindingPath))
                {
                    ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateNumericEditVisualTree);
                    ApplyEditTemplate(column, GridCellTemplateFactory.CreateNumericEditVisualTree);
                    column.EditSettings = CreateNumericNoDisplayFormatEditSettings(gridField);
                }
                else if (!gridField.IsInteger)
                {
                    ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateNumericEditVisualTree);
                    ApplyEditTemplate(column, GridCellTemplateFactory.CreateNumericEditVisualTree);
                    column.EditSettings = CreateNumericEditSettings(gridField);
                }
                else
                {
                    ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateInplaceBaseEditVisualTree);
                    ApplyEditTemplate(column, GridCellTemplateFactory.CreateNumericIntEditVisualTree);
                    column.EditSettings = CreateNumericIntEditSettings(gridField);
                }

                break;
            case NorrorelGridFieldType.ModelChoices:
                // The lookup editor is also used for display when a clear button is wanted or the
                // items come from the row. Otherwise the lighter in-place editor displays the
                // value.
                if (gridField.ShowClearButton || string.IsNullOrWhiteSpace(gridField.ListValuesBindingPath) == false)
                    ApplyDisplayTemplate(column, x => GridCellTemplateFactory.CreateLookUpEditVisualTree(x, x.GridContext!, false));

                else
                    ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateInplaceBaseEditVisualTree);

                ApplyEditTemplate(column, x => GridCellTemplateFactory.CreateLookUpEditVisualTree(x, x.GridContext!, false));
                column.EditSettings = CreateLookUpEditSettings(gridField);

                // A one-way lookup becomes an unbound column named "unbound_" plus the column
                // name. The binding is set to null, so column.Binding ends up null below.
                if (gridField.IsOneWayBinding)
                {
                    column.FieldName = $"unbound_{column.Name}";
                    column.UnboundType = UnboundColumnType.Object;
                    binding = null;
                }

                break;
            // Display and edit templates are chosen per cell by selectors. The last argument says
            // whether the selector serves edit mode. No EditSettings are set for this type.
            case NorrorelGridFieldType.Variable:
            {
                column.UnboundType = UnboundColumnType.Object;

                column.CellDisplayTemplateSelector = new VariableCellTemplateSelector(gridField, gridContext, false);
                column.CellEditTemplateSelector = new VariableCellTemplateSelector(gridField, gridContext, true);

                break;
            }

            // With a text label, display and edit both show the label. Otherwise the edit template
            // is a text box created with true, and display uses either the label or a text box
            // created with false.
            case NorrorelGridFieldType.MultiLanguageString:
                if (gridField.UseMultiLanguageTextLabel)
                {
                    ApplyEditTemplate(column, GridCellTemplateFactory.CreateNorrorelMultiLanguageLabelVisualTree);
                    ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateNorrorelMultiLanguageLabelVisualTree);
                }
                else
                {
                    ApplyEditTemplate(column, f => GridCellTemplateFactory.CreateNorrorelMultiLanguageTextBoxVisualTree(f, true));

                    if (gridField.AllowTextCustomFormatting)
                        ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateNorrorelMultiLanguageLabelVisualTree);
                    else
                        ApplyDisplayTemplate(column, f => GridCellTemplateFactory.CreateNorrorelMultiLanguageTextBoxVisualTree(f, false));

                    if (gridField.AllowRichTextFormat)
                        binding.Converter = new RichMultiLanguageTextEditConverter();
                }

                break;
            case NorrorelGridFieldType.NumericUpDown:
                ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateInplaceBaseEditVisualTree);
                ApplyEditTemplate(column, GridCellTemplateFactory.CreateInplaceBaseEditVisualTree);
                column.EditSettings = CreateNumericSpinEditSettings(gridField);
                break;
            // The field's own GridCellValueConverter is wrapped, so every displayed value passes
            // through it.
            case NorrorelGridFieldType.Custom:
                ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateInplaceBaseEditVisualTree);
                binding.Converter = new GridCellValueConverter(gridField.GridCellValueConverter);
                break;
            case NorrorelGridFieldType.Table:
                ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateTableEditVisualTree);
                ApplyEditTemplate(column, GridCellTemplateFactory.CreateTableEditVisualTree);
                break;
            case NorrorelGridFieldType.Command:
                ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateCommandEditVisualTree);
                ApplyEditTemplate(column, GridCellTemplateFactory.CreateCommandEditVisualTree);
                break;
            case NorrorelGridFieldType.MultiSelect:
                ApplyCellTemplate(column, GridCellTemplateFactory.CreateMultiSelectVisualTree);

                if (gridField.IsOneWayBinding)
                    binding.Converter = new RichTextDisplayWithoutCustomTagsConverter();
                break;
            // Together with the check in BuildColumn, this type always gets custom sort mode, and
            // its cell template is picked per cell by the selector.
            case NorrorelGridFieldType.MultiGridContext:
            {
                column.UnboundType = UnboundColumnType.Object;
                column.CellTemplateSelector = new MultiGridContextCellTemplateSelector(gridField, gridContext);
                break;
            }
            case NorrorelGridFieldType.File:
                ApplyCellTemplate(column, GridCellTemplateFactory.CreateFileEditVisualTree);
                break;
            case NorrorelGridFieldType.HyperLink:
                ApplyDisplayTemplate(column, GridCellTemplateFactory.CreateHyperLinkVisualTree);
                ApplyEditTemplate(column, GridCellTemplateFactory.CreateHyperLinkVisualTree);
                break;
            // The value is read through FieldName instead of a binding. The column is kept out of
            // view and out of the chooser, and sorted ascending at sort index MAXGRIDSORTINDEX.
            case NorrorelGridFieldType.HiddenBinding:
            {
                column.FieldName = gridField.FieldBindingPath;
                column.Visible = false;
                column.ShowInColumnChooser = false;
                column.SortIndex = Constants.MAXGRIDSORTINDEX;
                column.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
                break;
            }
            // Any FieldType not handled above stops the whole column build with this exception.
            default:
                throw new ArgumentOutOfRangeException($"No support yet for type {gridField.FieldType}");
        }

        // HiddenBinding is excluded because it reads its value through FieldName.
        if (gridField.FieldType != NorrorelGridFieldType.HiddenBinding)
            column.Binding = binding;
    }

    /// <summary>
    /// Builds a band containing the columns of the fields assigned to it, in the order of the field
    /// collection. The columns are built before the band itself, using the shared name set, and a
    /// band with no fields is still returned, just empty.
    /// </summary>
    public NorrorelGridControlBand BuildBand(NorrorelGridBand band, NorrorelGridFieldCollection gridFields, HashSet<string> existingNames, INorrorelGridContext? gridContext)
    {
        var columns = gridFields.Where(x => x.Band == band).Select(x => BuildColumn(x, existingNames, gridContext)).ToList();

        var gridBand = new NorrorelGridControlBand(band);

        gridBand.SetValue(NorrorelGridControlBand.IsDynamicProperty, band.IsDynamic);
        gridBand.BindTo(NorrorelGridControlBand.VisibleOverrideProperty, band.DynamicIsVisible);
        gridBand.SetValue(NorrorelGridControlBand.IsFixedProperty, band.IsFixed);

        // The band's column collection is touched only when there is something to add, inside its
        // own update batch.
        if (columns.IsNotNullOrEmpty())
        {
            gridBand.Columns.BeginUpdate();
            gridBand.Columns.Clear();
            gridBand.Columns.AddRange(columns);
            gridBand.Columns.EndUpdate();
        }

        // Band moving is set from a plain bool, so it is always an explicit True or False, never
        // Default.
        gridBand.AllowMoving = band.AllowMoving ? DefaultBoolean.True : DefaultBoolean.False;

        return gridBand;
    }


    /// <summary>
    /// Runs a converter outside any binding, with no target type or parameter and the invariant
    /// culture. The null-forgiving operator passes the converter's result on as is.
    /// </summary>
    private static object ConvertValue(object value, IValueConverter converter)
    {
        return converter.Convert(value, null, null, System.Globalization.CultureInfo.InvariantCulture)!;
    }
}
