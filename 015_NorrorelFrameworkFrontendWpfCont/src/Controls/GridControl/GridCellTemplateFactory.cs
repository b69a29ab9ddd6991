/*
 * Builds the WPF element factories, templates and styles that render each kind of Norrorel grid
 * field, along with the grid's filter-row and header looks. Each editor builder turns one
 * NorrorelGridField into a FrameworkElementFactory whose properties are either fixed from the
 * field or bound to row paths, and most of these factories are named PART_Editor. A caller can
 * wrap the result with DecorateVisualTreeIfNecessary and then seal it into a DataTemplate through
 * CreateDataTemplate. Lookup cells also get a sealed popup template that hosts a lookup grid, and
 * that grid preselects the cell value when it loads. Filter-row templates and header styles are
 * built once into static properties when the class is initialized, and AddUnderlineToTemplate
 * wraps templates in a bottom-lined Border.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Converters;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl
{

    /// <summary>
    /// Static factory that builds the WPF visual trees, templates and styles used for the cells,
    /// header and filter row of the Norrorel grid. Every cell binding path is rooted at
    /// "RowData.Row.", so field paths are resolved against the row object of the cell data context.
    /// </summary>
    public static class GridCellTemplateFactory
    {

        /// <summary>
        /// Wraps a finished visual tree in a DataTemplate typed for GridCellData and seals it, so
        /// the template can no longer be changed afterwards. Any factory passed in must therefore
        /// be fully configured before this call.
        /// </summary>
        public static DataTemplate CreateDataTemplate(FrameworkElementFactory visualTree)
        {
            var dataTemplate = new DataTemplate
            {
                DataType = typeof(GridCellData),
                VisualTree = visualTree
            };

            dataTemplate.Seal();
            return dataTemplate;
        }

        /// <summary>
        /// Decorates first and seals second. When the field has a decorator, the
        /// NorrorelGridCellControl container, not the base tree, becomes the root of the sealed
        /// template.
        /// </summary>
        public static DataTemplate CreateDataTemplateWithDecorations(NorrorelGridField gridField, FrameworkElementFactory visualTree)
        {
            return GridCellTemplateFactory.CreateDataTemplate(DecorateVisualTreeIfNecessary(gridField, visualTree));
        }

        /// <summary>
        /// Returns the base tree unchanged when the field has no decorator. Otherwise it returns a
        /// NorrorelGridCellControl that hosts the base tree and receives a decoration computed from
        /// the row values.
        /// </summary>
        public static FrameworkElementFactory DecorateVisualTreeIfNecessary(NorrorelGridField gridField, FrameworkElementFactory baseVisualTree)
        {
            if (gridField.GridCellDecorator == null)
            {
                return baseVisualTree;
            }

            // The container becomes the new root of the tree, and its CellDecoration property
            // receives whatever the decoration converter returns.
            var decorationContainer = new FrameworkElementFactory(typeof(NorrorelGridCellControl));

            // The order in which bindings are added fixes the order of the values the converter
            // receives. Index 0 is the whole row object, index 1 is the field's own value, and the
            // remaining entries follow OtherBoundFields in enumeration order. For example, a
            // decorator with two other bound fields makes the converter receive four values.
            var bindings = new MultiBinding();

            bindings.Bindings.Add(new Binding("RowData.Row") { Mode = BindingMode.OneWay});
            bindings.Bindings.Add(
                new Binding("RowData.Row." + gridField.FieldBindingPath) { Mode = BindingMode.OneWay });

            // Every path in OtherBoundFields is rooted at the row in the same way as the field
            // path. If OtherBoundFields is empty, the converter gets only the row and the field
            // value.
            foreach (var otherBoundField in gridField.GridCellDecorator.OtherBoundFields)
            {
                bindings.Bindings.Add(new Binding("RowData.Row." + otherBoundField) { Mode = BindingMode.OneWay });
            }

            // The decorator instance is handed to the converter, so the converter can compute the
            // decoration from the values collected above.
            bindings.Converter =
                new NorrorelGridCellDecorationConverter(gridField.GridCellDecorator);

            decorationContainer.SetBinding(NorrorelGridCellControl.CellDecorationProperty, bindings);

            // The base tree is the only child that this method appends to the container.
            decorationContainer.AppendChild(baseVisualTree);

            // Sets the attached Grid.Column to index 1 on the base tree. This only has an effect
            // if the container lays out its content in a Grid.
            baseVisualTree.SetValue(Grid.ColumnProperty, 1);

            return decorationContainer;
        }

        /// <summary>
        /// Binds BaseEdit.IsReadOnly to a row property when the field names one. A null, empty or
        /// whitespace path sets nothing, and the editor keeps its default. The check edit builder
        /// uses its own variant of this, which also disables the control.
        /// </summary>
        private static void ApplyIsReadOnlyBinding(NorrorelGridField gridField, FrameworkElementFactory visualTree)
        {
            if (!string.IsNullOrWhiteSpace(gridField.IsReadOnlyBindingPath))
            {
                var binding = new Binding("RowData.Row." + gridField.IsReadOnlyBindingPath)
                {
                    Mode = BindingMode.OneWay
                };
                visualTree.SetBinding(BaseEdit.IsReadOnlyProperty, binding);
            }
        }

        /// <summary>
        /// Builds the lookup editor cell. The display and value members come from the grid context.
        /// The items come either from the context's shared dynamic items or from a list on each
        /// row. Null handling, filtering, the clear button and the select-from-list command come
        /// from the field. When isNumeric is true, the shown value is right aligned and formatted
        /// with the field's decimal count.
        /// </summary>
        public static FrameworkElementFactory CreateLookUpEditVisualTree(NorrorelGridField gridField, INorrorelGridContext gridContext, bool isNumeric = false)
        {
            var lookUpEdit = new FrameworkElementFactory(typeof(NorrorelLookUpEditControl))
            {
                Name = "PART_Editor"
            };

            // The editor stretches across the full cell width.
            lookUpEdit.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);

            ApplyIsReadOnlyBinding(gridField, lookUpEdit);

            lookUpEdit.SetValue(NorrorelLookUpEditControl.ExecuteGridContextChangeActionProperty, false);

            // The display and value members are taken from the grid context and not from the
            // field, so every lookup built with the same context uses the same member names.
            lookUpEdit.SetValue(LookUpEditBase.DisplayMemberProperty, gridContext.LookupDisplayMember);
            lookUpEdit.SetValue(LookUpEditBase.ValueMemberProperty, gridContext.LookupValueMember);
            lookUpEdit.SetValue(NorrorelLookUpEditControl.GridFieldProperty, gridField);
            lookUpEdit.SetValue(NorrorelLookUpEditControl.GridContextProperty, gridContext);

            // Incremental filtering is always turned on for lookup cells built here.
            lookUpEdit.SetValue(LookUpEditBase.IncrementalFilteringProperty, true);

            if (isNumeric)
            {
                lookUpEdit.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Right);
                // The fixed format is "N" followed by the decimal count, and a missing count
                // counts as 0. For example, NumberOfDecimals 2 gives "N2", and null gives "N0".
                lookUpEdit.SetValue(BaseEdit.DisplayFormatStringProperty,
                    "N" + gridField.NumberOfDecimals.GetValueOrDefault());

                // A decimals path on each row overrides the fixed format, because the binding set
                // afterwards replaces the DisplayFormatString value. The converter is also given
                // the fixed count.
                if (!string.IsNullOrWhiteSpace(gridField.NumberOfDecimalsBindingPath))
                {
                    var binding = new Binding("RowData.Row." + gridField.NumberOfDecimalsBindingPath)
                    {
                        Converter = new NumberOfDecimalsToDisplayFormatConverter(gridField.NumberOfDecimals)
                    };

                    lookUpEdit.SetBinding(BaseEdit.DisplayFormatStringProperty, binding);
                }
            }

            // With no list path, every row shares the context's DynamicItems through a
            // NorrorelBinding. With a list path, each row supplies its own list, so two rows can
            // offer different choices.
            if (string.IsNullOrWhiteSpace(gridField.ListValuesBindingPath))
            {
                lookUpEdit.SetBinding(LookUpEditBase.ItemsSourceProperty,
                    new NorrorelBinding<System.Collections.IEnumerable>(gridContext.DynamicItems) { Mode = BindingMode.OneWay });
            }
            else
            {
                lookUpEdit.SetBinding(LookUpEditBase.ItemsSourceProperty, new Binding("RowData.Row." + gridField.ListValuesBindingPath)
                { Mode = BindingMode.OneWay });
            }

            // Every call builds a fresh, sealed popup template from the same field and context.
            lookUpEdit.SetValue(PopupBaseEdit.PopupContentTemplateProperty,
                            CreatePopupContentTemplate(gridField, gridContext));

            // Columns are not generated automatically. The popup grid takes its columns from the
            // NorrorelLookUpGridControl set up in CreatePopupContentTemplate.
            lookUpEdit.SetValue(LookUpEdit.AutoPopulateColumnsProperty, false);
            // ClearAssignNullValueOnClearingEditText is set to true in every case. The
            // AssignNullValueOnClearingEditText value that follows depends on the field or the
            // row.
            lookUpEdit.SetValue(NorrorelLookUpEditControl.ClearAssignNullValueOnClearingEditTextProperty, true);

            // Without a binding path, both AllowNullInput and AssignNullValueOnClearingEditText
            // take the fixed field value. With a path, both follow the same row property, so a row
            // can allow or forbid clearing on its own.
            if (gridField.AllowNullInputBindingPath.IsNullOrEmpty())
            {
                lookUpEdit.SetValue(BaseEdit.AllowNullInputProperty, gridField.AllowNullInput);
                lookUpEdit.SetValue(LookUpEditBase.AssignNullValueOnClearingEditTextProperty, gridField.AllowNullInput);
            }
            else
            {
                var binding = new Binding("RowData.Row." + gridField.AllowNullInputBindingPath)
                {
                    Mode = BindingMode.OneWay
                };

                // A second Binding with the same path is built for the second target property, so
                // each property gets its own binding instance.
                var bindingClearValue = new Binding("RowData.Row." + gridField.AllowNullInputBindingPath)
                {
                    Mode = BindingMode.OneWay
                };

                lookUpEdit.SetBinding(BaseEdit.AllowNullInputProperty, binding);
                lookUpEdit.SetBinding(LookUpEditBase.AssignNullValueOnClearingEditTextProperty, bindingClearValue);
            }

            // The user settings come from the grid context, so every lookup built from that
            // context receives the same object.
            lookUpEdit.SetValue(NorrorelLookUpEditControl.UserSettingsProperty, gridContext.UserSettingsForLookupEdit);

            // The filter starts as the context's fixed filter and is overwritten when the field
            // sets LookupListFilter. The two filters are not combined, and the field's filter
            // wins.
            lookUpEdit.SetValue(NorrorelLookUpEditControl.FilterProperty, gridContext.FixedFilter);

            if (gridField != null && gridField.LookupListFilter != null)
            {
                lookUpEdit.SetValue(NorrorelLookUpEditControl.FilterProperty, gridField.LookupListFilter);
            }

            // When dynamic filter paths are given, the control's DynamicFilterValues is bound
            // through a binding that DynamicFilterHelper builds from those paths.
            if (gridField!.DynamicFilterValueBindingPaths != null)
            {
                lookUpEdit.SetBinding(NorrorelLookUpEditControl.DynamicFilterValuesProperty, DynamicFilterHelper.CreateDynamicFilterValuesBinding(gridField.DynamicFilterValueBindingPaths));
            }

            // The clear button visibility is copied from the field, not bound, so it is the same
            // for every row.
            lookUpEdit.SetValue(NorrorelLookUpEditControl.ShowClearButtonProperty, gridField.ShowClearButton);

            // For select-from-list, the context's command is attached and the whole row object is
            // bound as its parameter. The command is therefore invoked with the row that the cell
            // belongs to.
            if (gridField.ShowSelectFromList)
            {
                lookUpEdit.SetValue(NorrorelLookUpEditControl.SelectFromListCommandProperty, gridContext.SelectFromListCommand);
                lookUpEdit.SetBinding(NorrorelLookUpEditControl.CommandParameterProperty, new Binding("RowData.Row") { Mode = BindingMode.OneWay });
            }

            // Replaces the display and non-editable templates with a NorrorelLabel that renders
            // custom-formatted text. The text is taken from DisplayFieldBindingPath and not from
            // the lookup value.
            if (gridField.AllowTextCustomFormatting)
            {
                var template = new ControlTemplate();

                var textBlockFactory = new FrameworkElementFactory(typeof(NorrorelLabel));

                textBlockFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(4,3,4,2));
                // This binding runs against the templated parent, which is the lookup editor. Its
                // path therefore starts with DataContext to reach the same cell data that the
                // other bindings use directly.
                textBlockFactory.SetBinding(NorrorelLabel.LabelTextProperty,
                    new Binding("DataContext.RowData.Row." + gridField.DisplayFieldBindingPath)
                    {
                        RelativeSource = RelativeSource.TemplatedParent
                    });

                // The label applies custom formatting with the field's RichTextStyle. This is the
                // same style the label cell builders pass to NorrorelLabel.
                textBlockFactory.SetValue(NorrorelLabel.AllowCustomFormattingProperty, gridField.AllowTextCustomFormatting);
                textBlockFactory.SetValue(NorrorelLabel.TextStyleForCustomFormatProperty, gridField.RichTextStyle);

                // Highlighting is bound only when a highlight path is set, and it reads from the
                // row through the templated parent like the text does.
                if (gridField.IsHighlightedBindingPath != null)
                {
                    textBlockFactory.SetBinding(NorrorelLabel.IsHighlightedProperty,
                                            new Binding("DataContext.RowData.Row." + gridField.IsHighlightedBindingPath)
                                            {
                                                RelativeSource = RelativeSource.TemplatedParent
                                            });
                }

                template.VisualTree = textBlockFactory;

                // One template instance serves as both the non-editable template and the display
                // template, so the cell looks the same whether or not it is in edit state.
                lookUpEdit.SetValue(TextEditBase.EditNonEditableTemplateProperty, template);
                lookUpEdit.SetValue(BaseEdit.DisplayTemplateProperty, template);
            }

            return lookUpEdit;
        }

        /// <summary>
        /// Builds the popup content as a NorrorelLookUpGridControl named PART_GridControl that
        /// shares the field and context with the editor. The template is sealed before it is
        /// returned, so each lookup cell's popup uses an unchangeable template.
        /// </summary>
        private static ControlTemplate CreatePopupContentTemplate(NorrorelGridField gridField, INorrorelGridContext gridContext)
        {
            var gridControlFactory = new FrameworkElementFactory(typeof(NorrorelLookUpGridControl));

            gridControlFactory.SetValue(FrameworkElement.NameProperty, "PART_GridControl");
            gridControlFactory.SetValue(NorrorelGridControlBase.GridContextProperty, gridContext);
            gridControlFactory.SetValue(NorrorelLookUpGridControl.GridFieldProperty, gridField);

            // The handler is attached through the factory, so every grid created from this
            // template gets it and runs OpenPopupEvent once it is loaded.
            gridControlFactory.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(OpenPopupEvent));

            ControlTemplate gridControl = new ControlTemplate { VisualTree = gridControlFactory };
            gridControl.Seal();

            return gridControl;

        }

        /// <summary>
        /// Selects the edited cell's current value in the popup grid. It does nothing when the
        /// sender is not a NorrorelLookUpGridControl, or when its DataContext is not
        /// EditGridCellData, for example when no cell data has been set.
        /// </summary>
        private static void OpenPopupEvent(object d, RoutedEventArgs openPopupEventArgs)
        {
            if (d is NorrorelLookUpGridControl control)
            {
                if (control.DataContext is EditGridCellData cellData)
                {
                    control.SelectedItem = cellData.Value;
                }
            }
        }

        /// <summary>
        /// Builds a multi-language label cell. Unlike most builders here, its text binding is
        /// TwoWay, so changes in the label can reach the row, and highlighting is TwoWay too. The
        /// factory gets no PART_Editor name. The field's token, footer text and formatting flags
        /// are copied once, not bound.
        /// </summary>
        public static FrameworkElementFactory CreateNorrorelMultiLanguageLabelVisualTree(NorrorelGridField gridField)
        {
            var multiLanguageLabelElement = new FrameworkElementFactory(typeof(NorrorelMultiLanguageLabel));

            multiLanguageLabelElement.SetBinding(NorrorelMultiLanguageLabel.MultiLanguageTextProperty, new Binding("RowData.Row." + gridField.FieldBindingPath) { Mode = BindingMode.TwoWay });
            multiLanguageLabelElement.SetValue(NorrorelMultiLanguageLabel.FieldTokenProperty, gridField.Token);
            multiLanguageLabelElement.SetValue(NorrorelMultiLanguageLabel.FooterTextProperty, gridField.FooterText);
            // IsUsedInGridControl is always true here, because this builder only serves grid
            // cells.
            multiLanguageLabelElement.SetValue(NorrorelMultiLanguageLabel.IsUsedInGridControlProperty, true);
            multiLanguageLabelElement.SetValue(NorrorelMultiLanguageLabel.AllowCustomFormattingProperty, gridField.AllowTextCustomFormatting);
            multiLanguageLabelElement.SetValue(NorrorelMultiLanguageLabel.TextStyleForCustomFormatProperty, gridField.RichTextStyle);
            multiLanguageLabelElement.SetValue(NorrorelMultiLanguageLabel.AllowRichTextFormatProperty, gridField.AllowRichTextFormat);
            multiLanguageLabelElement.SetValue(NorrorelMultiLanguageLabel.IsEditableProperty, gridField.IsEditable);
            if (gridField.IsHighlightedBindingPath != null)
            {
                multiLanguageLabelElement.SetBinding(NorrorelMultiLanguageLabel.IsHighlightedProperty,
                          new Binding("RowData.Row." + gridField.IsHighlightedBindingPath)
                          {
                              Mode = BindingMode.TwoWay
                          });
            }

            // MaxLength is only set when the field defines one. Otherwise the control keeps its
            // own default.
            if (gridField.MaxLength.HasValue)
            {
                multiLanguageLabelElement.SetValue(NorrorelMultiLanguageLabel.MaxLengthProperty, gridField.MaxLength);
            }

            return multiLanguageLabelElement;
        }

        /// <summary>
        /// Builds a multi-language text box for display or editing. editMode controls both
        /// multi-line wrapping, capped at a height of 200, and whether the text is editable through
        /// IsTextEditable. The typed value is bound OneWay, so changes are not written back to the
        /// row through this binding.
        /// </summary>
        public static FrameworkElementFactory CreateNorrorelMultiLanguageTextBoxVisualTree(NorrorelGridField gridField,
                                                                                        bool editMode)
        {
            var multiLanguageTextBoxElement = new FrameworkElementFactory(typeof(NorrorelMultiLanguageTextBox))
            {
                Name = "PART_Editor"
            };

            // The text box stretches across the cell, and its content stays left aligned whether
            // or not it is in edit mode.
            multiLanguageTextBoxElement.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            multiLanguageTextBoxElement.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
            ApplyIsReadOnlyBinding(gridField, multiLanguageTextBoxElement);

            if (editMode)
            {
                // This enables multi line editing
                multiLanguageTextBoxElement.SetValue(TextEditBase.TextWrappingProperty, TextWrapping.Wrap);
                // MaxHeight caps the wrapped editor at 200 device-independent units, so a long
                // text cannot make the row grow without limit.
                multiLanguageTextBoxElement.SetValue(FrameworkElement.MaxHeightProperty, 200D);
            }

            if (gridField.MaxLength.HasValue)
            {
                multiLanguageTextBoxElement.SetValue(TextEditBase.MaxLengthProperty, gridField.MaxLength);
            }

            multiLanguageTextBoxElement.SetValue(NorrorelMultiLanguageTextBox.FieldTokenProperty, gridField.Token);
            multiLanguageTextBoxElement.SetValue(NorrorelMultiLanguageTextBox.FooterTextProperty, gridField.FooterText);
            multiLanguageTextBoxElement.SetValue(NorrorelCommandEdit.IsUsedInGridControlProperty, true);
            multiLanguageTextBoxElement.SetValue(NorrorelCommandEdit.IsRequiredProperty, gridField.IsRequired);
            // IsTextEditable follows editMode directly, so the same builder gives a display-only
            // box when it is called with false.
            multiLanguageTextBoxElement.SetValue(ButtonEdit.IsTextEditableProperty, editMode);
            multiLanguageTextBoxElement.SetValue(NorrorelMultiLanguageTextBox.AllowRichTextFormatProperty, gridField.AllowRichTextFormat);
            multiLanguageTextBoxElement.SetValue(NorrorelMultiLanguageTextBox.IsEditableProperty, gridField.IsEditable);
            // The row value is bound to TypedValue and not to a text property, so the control
            // decides how the stored value is shown.
            multiLanguageTextBoxElement.SetBinding(NorrorelMultiLanguageTextBox.TypedValueProperty, new Binding("RowData.Row." + gridField.FieldBindingPath) { Mode = BindingMode.OneWay });

            return multiLanguageTextBoxElement;
        }

        /// <summary>
        /// Builds a plain TextEdit cell. The field adds a read-only binding, a maximum length,
        /// delayed posting of edit values, and a regex mask that is either bound to each row or
        /// fixed. No EditValue binding is set in this method.
        /// </summary>
        public static FrameworkElementFactory CreateTextEditVisualTree(NorrorelGridField gridField, bool editMode = false)
        {
            var textEdit = new FrameworkElementFactory(typeof(TextEdit))
            {
                Name = "PART_Editor"
            };

            textEdit.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            textEdit.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
            // Turning the mouse-wheel spin off means that scrolling over a cell does not change
            // its value.
            textEdit.SetValue(TextEdit.AllowSpinOnMouseWheelProperty, false);

            if (editMode)
            {
                // This enables multi line editing
                textEdit.SetValue(TextEditBase.TextWrappingProperty, TextWrapping.Wrap);
                textEdit.SetValue(FrameworkElement.MaxHeightProperty, 200D);
            }

            ApplyIsReadOnlyBinding(gridField, textEdit);

            if (gridField.MaxLength.HasValue)
            {
                textEdit.SetValue(TextEditBase.MaxLengthProperty, gridField.MaxLength);
            }

            // With a delay, the edit value is posted after a wait instead of immediately. For
            // example, a delay of 500 gives a 500 ms wait before the value is posted.
            if (gridField.BindingDelayInMilliseconds.HasValue)
            {
                textEdit.SetValue(BaseEdit.EditValuePostModeProperty, PostMode.Delayed);
                textEdit.SetValue(BaseEdit.EditValuePostDelayProperty, gridField.BindingDelayInMilliseconds.Value);
            }

            // A mask path on each row takes precedence over the fixed RegexMask. When both are
            // blank, no mask is applied. Auto-complete is turned off in both mask branches.
            if (!string.IsNullOrWhiteSpace(gridField.RegexMaskBindingPath))
            {
                var binding = new Binding("RowData.Row." + gridField.RegexMaskBindingPath)
                {
                    Mode = BindingMode.OneWay
                };

                textEdit.SetBinding(TextEdit.MaskProperty, binding);
                textEdit.SetValue(TextEdit.MaskTypeProperty, MaskType.RegEx);
                textEdit.SetValue(TextEdit.MaskAutoCompleteProperty, AutoCompleteType.None);
            }
            else if (!string.IsNullOrWhiteSpace(gridField.RegexMask))
            {
                textEdit.SetValue(TextEdit.MaskProperty, gridField.RegexMask);
                textEdit.SetValue(TextEdit.MaskTypeProperty, MaskType.RegEx);
                textEdit.SetValue(TextEdit.MaskAutoCompleteProperty, AutoCompleteType.None);
            }



            return textEdit;
        }

        /// <summary>
        /// Builds a check box cell. A read-only path binds IsReadOnly directly and binds IsEnabled
        /// through BoolInverseConverter, so a row whose flag is true shows a box that is both
        /// read-only and disabled. When the field is not editable, the box shows the field's two
        /// 16-pixel images instead of the usual check mark.
        /// </summary>
        public static FrameworkElementFactory CreateCheckEditVisualTree(NorrorelGridField gridField)
        {
            var checkEdit = new FrameworkElementFactory(typeof(CheckEdit))
            {
                Name = "PART_Editor"
            };

            checkEdit.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);

            if (!string.IsNullOrWhiteSpace(gridField.IsReadOnlyBindingPath))
            {
                var binding = new Binding("RowData.Row." + gridField.IsReadOnlyBindingPath)
                {
                    Mode = BindingMode.OneWay
                };

                var invertbinding = new Binding("RowData.Row." + gridField.IsReadOnlyBindingPath)
                {
                    Mode = BindingMode.OneWay,
                    Converter = new BoolInverseConverter()
                };

                checkEdit.SetBinding(BaseEdit.IsReadOnlyProperty, binding);
                checkEdit.SetBinding(UIElement.IsEnabledProperty, invertbinding);
            }
            if (!gridField.IsEditable)
            {
                // Both glyphs are converted from the field's image values at the X16 size when the
                // tree is built, so every row shares the same pair of images.
                checkEdit.SetValue(CheckEdit.CheckedGlyphProperty, gridField.CheckboxImageTrue.ToImageSource(NorrorelImageSize.X16));

                checkEdit.SetValue(CheckEdit.UncheckedGlyphProperty,
                    gridField.CheckboxImageFalse.ToImageSource(NorrorelImageSize.X16));

                // A new style is built on each call and set locally on the element. A local Style
                // replaces any implicit CheckEdit style for this element, and
                // ImageCheckEditStyleSettings makes the box draw the glyphs.
                var style = new Style(typeof(CheckEdit));

                style.Setters.Add(new Setter(BaseEdit.StyleSettingsProperty, new ImageCheckEditStyleSettings()));

                checkEdit.SetValue(FrameworkElement.StyleProperty, style);
            }

            return checkEdit;
        }

        /// <summary>
        /// Builds a decimal editor on NorrorelTextBox, with three cases. A fixed NumberOfDecimals
        /// binds EditValue TwoWay to Value through a rounding converter. Otherwise, a decimals path
        /// on each row feeds a MultiBinding of Value and the row's decimal count. With neither, no
        /// EditValue binding is added.
        /// </summary>
        public static FrameworkElementFactory CreateNumericEditVisualTree(NorrorelGridField gridField)
        {
            var numericEdit = new FrameworkElementFactory(typeof(NorrorelTextBox))
            {
                Name = "PART_Editor"
            };

            numericEdit.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            numericEdit.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Right);
            numericEdit.SetValue(TextEdit.AllowSpinOnMouseWheelProperty, false);
            // IsNumeric switches NorrorelTextBox into its numeric behaviour, in addition to the
            // right alignment set above.
            numericEdit.SetValue(NorrorelTextBox.IsNumericProperty, true);

            ApplyIsReadOnlyBinding(gridField, numericEdit);

            if (gridField.NumberOfDecimals.HasValue)
            {
                // This binding uses the cell data's Value and not a RowData.Row path, so it reads
                // and writes the value the grid holds for the column. With LostFocus, the source
                // is only updated when the editor loses focus, and NotifyOnSourceUpdated raises
                // SourceUpdated after each write.
                numericEdit.SetBinding(BaseEdit.EditValueProperty,
                    new NorrorelBinding("Value")
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                        NotifyOnSourceUpdated = true,
                        Converter =
                        new WpfControls.Converters.ConvertDoubleRoundedWithNumDecimals(
                            gridField.NumberOfDecimals)
                    });
                
                // The tooltip binds Value directly and bypasses the converter, so it shows the
                // stored number as the converter received it.
                numericEdit.SetBinding(FrameworkElement.ToolTipProperty, new Binding("Value")
                {
                    Mode = BindingMode.OneWay
                });

                numericEdit.SetValue(NorrorelTextBox.NumberOfDecimalsProperty, gridField.NumberOfDecimals);
            }
            else if (!string.IsNullOrWhiteSpace(gridField.NumberOfDecimalsBindingPath))
            {
                // Editable fields get a TwoWay MultiBinding, so the converter's ConvertBack
                // produces the values written back. The inner decimals binding is OneWay, so only
                // the Value part can reach the source. Non-editable fields use OneWay and never
                // write back.
                var mode = gridField.IsEditable ? BindingMode.TwoWay : BindingMode.OneWay;
                var binding = new NorrorelMultiBinding
                {
                    Mode = mode,
                    UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                    NotifyOnSourceUpdated = true
                };

                binding.Bindings.Add(new NorrorelBinding("Value") { Mode = mode });
                binding.Bindings.Add(new NorrorelBinding("RowData.Row." + gridField.NumberOfDecimalsBindingPath) { Mode = BindingMode.OneWay });
                binding.Converter = new WpfControls.Converters.ConvertMultiDoubleRoundedWithNumDecimals();

                numericEdit.SetBinding(BaseEdit.EditValueProperty, binding);

                numericEdit.SetBinding(FrameworkElement.ToolTipProperty, new Binding("Value")
                {
                    Mode = BindingMode.OneWay
                });

                // The decimal count from the row is also bound onto the text box's own
                // NumberOfDecimals, matching what the fixed case sets as a value.
                var bindingDecimals = new Binding("RowData.Row." + gridField.NumberOfDecimalsBindingPath)
                {
                    Mode = BindingMode.OneWay
                };

                numericEdit.SetBinding(NorrorelTextBox.NumberOfDecimalsProperty, bindingDecimals);
            }

            // Null input is allowed for every numeric cell, whichever branch above ran.
            numericEdit.SetValue(BaseEdit.AllowNullInputProperty, true);

            return numericEdit;
        }

        /// <summary>
        /// Builds an integer cell on a plain TextEdit. It uses the numeric mask "D", the .NET
        /// integer format, and that mask also serves as the display format, so the shown and edited
        /// forms match. Null input is allowed, and no EditValue binding is set here.
        /// </summary>
        public static FrameworkElementFactory CreateNumericIntEditVisualTree(NorrorelGridField gridField)
        {
            var numericEdit = new FrameworkElementFactory(typeof(TextEdit))
            {
                Name = "PART_Editor"
            };

            numericEdit.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            numericEdit.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Right);
            numericEdit.SetValue(TextEdit.AllowSpinOnMouseWheelProperty, false);

            ApplyIsReadOnlyBinding(gridField, numericEdit);

            numericEdit.SetValue(TextEdit.MaskUseAsDisplayFormatProperty, true);
            numericEdit.SetValue(TextEdit.MaskTypeProperty, MaskType.Numeric);
            numericEdit.SetValue(TextEdit.MaskProperty, "D");
            numericEdit.SetValue(BaseEdit.AllowNullInputProperty, true);

            return numericEdit;
        }

        /// <summary>
        /// Builds a date cell. ShowFullDateTime chooses the standard "G" format, a general date
        /// with long time, over "d", a short date. Both formats depend on the culture. The popup
        /// calendar does not open while the editor is read-only.
        /// </summary>
        public static FrameworkElementFactory CreateDateEditVisualTree(NorrorelGridField gridField)
        {
            var dateEdit = new FrameworkElementFactory(typeof(DateEdit))
            {
                Name = "PART_Editor"
            };

            dateEdit.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            dateEdit.SetValue(BaseEdit.DisplayFormatStringProperty, gridField.ShowFullDateTime ? "G" : "d");
            dateEdit.SetValue(PopupBaseEdit.ShowPopupIfReadOnlyProperty, false);

            ApplyIsReadOnlyBinding(gridField, dateEdit);

            return dateEdit;
        }

        /// <summary>
        /// Builds an image cell. A custom converter replaces the default mapping from NorrorelImage
        /// to a 16-pixel image source.
        /// </summary>
        public static FrameworkElementFactory CreateImageVisualTree(NorrorelGridField gridField)
        {
            // The image source comes from the field value. A custom converter on the field takes
            // precedence over the default one, and the default uses the field's ImageMapper.
            // Stretch None keeps the image at its native size instead of scaling it to the cell.
            var imageEdit = new FrameworkElementFactory(typeof(Image))
            {
                Name = "PART_Editor"
            };

            imageEdit.SetValue(Image.StretchProperty, Stretch.None);
            imageEdit.SetBinding(Image.SourceProperty, new Binding("RowData.Row." + gridField.FieldBindingPath)
            {
                Converter = gridField.CustomImageConverter ?? new ConvertNorrorelImageToImageSource(NorrorelImageSize.X16, gridField.ImageMapper),
                Mode = BindingMode.OneWay
            });
            // With a TooltipMapper, the value at TooltipBindingPath is converted by
            // ConvertObjectToTooltip. Without a mapper but with a path, the raw value is used.
            // With neither, the cell gets no tooltip.
            if (gridField.TooltipMapper != null)
            {
                imageEdit.SetBinding(FrameworkElement.ToolTipProperty,
                    new Binding("RowData.Row." + gridField.TooltipBindingPath)
                    {
                        Converter = new ConvertObjectToTooltip(gridField.TooltipMapper!),
                        Mode = BindingMode.OneWay
                    });
            }
            else if (!string.IsNullOrWhiteSpace(gridField.TooltipBindingPath))
            {
                imageEdit.SetBinding(FrameworkElement.ToolTipProperty,
                    new Binding("RowData.Row." + gridField.TooltipBindingPath)
                    {
                        Mode = BindingMode.OneWay
                    });
            }

            return imageEdit;
        }

        /// <summary>
        /// Builds a placeholder cell: an empty TextBlock named PART_Editor with no binding, for
        /// fields that show nothing.
        /// </summary>
        public static FrameworkElementFactory CreateEmptyVisualTree()
        {
            var imageEdit = new FrameworkElementFactory(typeof(TextBlock))
            {
                Name = "PART_Editor"
            };

            imageEdit.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);

            return imageEdit;
        }

        /// <summary>
        /// Builds a generic in-place editor cell. Only rich-text fields get extra setup: a tooltip
        /// whose path comes from GetToolTipBindingPath and whose text passes through
        /// RichTextDisplayWithoutCustomTagsConverter. When that helper returns null, no tooltip is
        /// set.
        /// </summary>
        public static FrameworkElementFactory CreateInplaceBaseEditVisualTree(NorrorelGridField gridField)
        {
            FrameworkElementFactory textEdit = new FrameworkElementFactory(typeof(InplaceBaseEdit))
            {
                Name = "PART_Editor"
            };

            textEdit.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);

            if (gridField.FieldType == NorrorelGridFieldType.RichText)
            {
                var toolTipBindingPath = GetToolTipBindingPath(gridField);

                if (toolTipBindingPath != null)
                {
                    var binding = new Binding("RowData.Row." + toolTipBindingPath)
                    {
                        Converter = new RichTextDisplayWithoutCustomTagsConverter()
                    };

                    textEdit.SetBinding(FrameworkElement.ToolTipProperty, binding);
                }
            }

            return textEdit;
        }

        /// <summary>
        /// Chooses the path the tooltip reads from. An explicit TooltipBindingPath wins. Otherwise,
        /// Text fields use their own value, and RichText fields use their own value only when they
        /// have a non-zero fixed decimal count or a decimals path on each row. Any other case
        /// returns null, meaning no tooltip. For example, a RichText field with NumberOfDecimals 0
        /// and no decimals path gets null.
        /// </summary>
        private static string GetToolTipBindingPath(NorrorelGridField gridField)
        {
            if (!string.IsNullOrWhiteSpace(gridField.TooltipBindingPath))
            {
                return gridField.TooltipBindingPath;
            }

            if (gridField.FieldType == NorrorelGridFieldType.Text)
            {
                return gridField.FieldBindingPath;
            }

            // A null decimal count and a count of zero both fail this check and fall through to
            // the path check.
            if (gridField.FieldType == NorrorelGridFieldType.RichText && gridField.NumberOfDecimals != null &&
                gridField.NumberOfDecimals != 0)
            {
                return gridField.FieldBindingPath;
            }

            if (gridField.FieldType == NorrorelGridFieldType.RichText &&
                !string.IsNullOrWhiteSpace(gridField.NumberOfDecimalsBindingPath))
            {
                return gridField.FieldBindingPath;
            }

            return null;
        }


        /// <summary>
        /// Builds a rich-text label cell. Custom formatting is always on here, whereas the lookup
        /// label follows the field's setting. A highlight binding is added only when a highlight
        /// path is set.
        /// </summary>
        public static FrameworkElementFactory CreateRichTextLabelVisualTree(NorrorelGridField gridField)
        {
            var richTextElement = new FrameworkElementFactory(typeof(NorrorelLabel));

            richTextElement.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);

            // IsLabelTextBound decides how the row value is used: as literal text through
            // LabelText, or as a token to translate through TranslateToken.
            if (gridField.IsLabelTextBound)
            {
                richTextElement.SetBinding(NorrorelLabel.LabelTextProperty, new Binding("RowData.Row." + gridField.FieldBindingPath));

            }
            else
            {
                richTextElement.SetBinding(NorrorelLabel.TranslateTokenProperty, new Binding("RowData.Row." + gridField.FieldBindingPath));
            }

            richTextElement.SetValue(NorrorelLabel.AllowCustomFormattingProperty, true);
            richTextElement.SetValue(NorrorelLabel.TextStyleForCustomFormatProperty, gridField.RichTextStyle);
            // The margin insets the label from the top-left of the cell. The lookup variant uses a
            // different margin.
            richTextElement.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 4, 0, 0));
            if (gridField.IsHighlightedBindingPath != null)
            {
                richTextElement.SetBinding(NorrorelLabel.IsHighlightedProperty,
                                          new Binding("RowData.Row." + gridField.IsHighlightedBindingPath));
            }

            return richTextElement;
        }

        /// <summary>
        /// Builds a horizontal stack with an optional 16-pixel image from ImageBindingPath,
        /// followed by an InplaceBaseEdit named PART_Editor for the text. Without an image path
        /// only the text element is added, and it still keeps its 6-unit left margin.
        /// </summary>
        public static FrameworkElementFactory CreateImageLabelVisualTree(NorrorelGridField gridField)
        {
            var imageLabelContainer = new FrameworkElementFactory(typeof(StackPanel));

            imageLabelContainer.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            if (!string.IsNullOrEmpty(gridField.ImageBindingPath))
            {
                var imageElement = new FrameworkElementFactory(typeof(Image));

                imageElement.SetValue(Image.StretchProperty, Stretch.None);
                // The converter gets no image mapper, so the row value is converted with the
                // default mapping only.
                imageElement.SetBinding(Image.SourceProperty, new Binding("RowData.Row." + gridField.ImageBindingPath)
                {
                    Converter = new ConvertNorrorelImageToImageSource(NorrorelImageSize.X16, null),
                    Mode = BindingMode.OneWay
                });

                imageLabelContainer.AppendChild(imageElement);
            }

            var textElement = new FrameworkElementFactory(typeof(InplaceBaseEdit))
            {
                Name = "PART_Editor"
            };

            textElement.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 0, 0));

            imageLabelContainer.AppendChild(textElement);

            return imageLabelContainer;
        }

        /// <summary>
        /// Builds a table cell: a NorrorelGrid holding an optional table icon and a "..."
        /// NorrorelCommandEdit. The icon appears for editable fields or when
        /// AlwaysShowTableImageAndEditButton is set. The button's command is only set for editable
        /// fields, so a non-editable field with the always-show flag shows a button with no
        /// command.
        /// </summary>
        public static FrameworkElementFactory CreateTableEditVisualTree(NorrorelGridField gridField)
        {
            var container = new FrameworkElementFactory(typeof(NorrorelGrid));

            if (gridField.IsEditable || gridField.AlwaysShowTableImageAndEditButton)
            {
                var image = new FrameworkElementFactory(typeof(Image));
                
                image.SetValue(Image.StretchProperty, Stretch.None);
                image.SetValue(Image.SourceProperty, NorrorelImage.LookupTable.ToImageSource(NorrorelImageSize.X16));
                image.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);

                // The icon's visibility follows the inverse of the row's read-only flag, unless
                // the always-show flag keeps it visible. For example, a read-only row with the
                // flag off hides the icon.
                if (!string.IsNullOrWhiteSpace(gridField.IsReadOnlyBindingPath) && !gridField.AlwaysShowTableImageAndEditButton)
                {
                    image.SetValue(UIElement.VisibilityProperty,
                        new Binding("RowData.Row." + gridField.IsReadOnlyBindingPath)
                        {
                            Converter = new BoolToVisibilityInverseConverter()
                        });
                }

                container.AppendChild(image);
            }

            // The ButtonEdit element's Name is dependent on if it is also seen as a image or not
            var button = new FrameworkElementFactory(typeof(NorrorelCommandEdit));

            // The button caption is the literal "..." turned into a token, and it does not depend
            // on the field.
            button.SetValue(NorrorelCommandEdit.CommandButtonTextProperty, "...".AsToken());

            if (gridField.IsEditable)
            {
                button.SetValue(NorrorelCommandEdit.CommandProperty, gridField.Command);
            }
    
            // The whole row object is bound as the command parameter, and
            // ApplyEditValueAsCommandParameter is switched off next to it.
            button.SetBinding(NorrorelCommandEdit.CommandParameterProperty, new Binding("RowData.Row") { Mode = BindingMode.OneWay });
            button.SetValue(NorrorelCommandEdit.ApplyEditValueAsCommandParameterProperty, false);
            button.SetValue(NorrorelCommandEdit.IsUsedInGridControlProperty, true);
            // The tooltip text is translated when the tree is built, through the token's
            // TokenTranslatedValue, and is then stored as a fixed value.
            button.SetValue(NorrorelCommandEdit.ToolTipProperty, NorrorelTranslateToken.UILabel_Tooltip_EditTableValues.TokenTranslatedValue);
            button.SetValue(NorrorelCommandEdit.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            button.SetValue(ButtonEdit.IsTextEditableProperty, false);

            container.AppendChild(button);

            // With the always-show flag, the button takes the ButtonEditInPlaceTemplate resource
            // from the application and is not named PART_Editor. Otherwise it gets that name.
            // Application.Current must exist. A missing key gives a null template, and a value of
            // another type makes the cast throw.
            if (gridField.AlwaysShowTableImageAndEditButton)
            {
                var style = (ControlTemplate)Application.Current.Resources["ButtonEditInPlaceTemplate"];

                button.SetValue(NorrorelCommandEdit.TemplateProperty, style);
            }
            else
            {
                // This seems to be needed in order to work for cell editing
                button.Name = "PART_Editor";
            }

            return container;
        }

        /// <summary>
        /// Sets up what the command-style editors share; callers pass NorrorelCommandEdit or
        /// NorrorelMultiSelect and set their commands afterwards. When the text is not editable, a
        /// NorrorelLabel with custom formatting serves as both the non-editable and the display
        /// template. Without custom formatting, a TextBlock replaces only the non-editable
        /// template.
        /// </summary>
        private static FrameworkElementFactory CreateBaseCommandEditVisualTree(Type type, NorrorelGridField gridField)
        {
            var textEdit = new FrameworkElementFactory(type)
            {
                Name = "PART_Editor"
            };

            // The same flag decides both whether text can be typed and whether the replacement
            // templates are built.
            textEdit.SetValue(ButtonEdit.IsTextEditableProperty, gridField.IsCommandEditTextEditable);

            if (!gridField.IsCommandEditTextEditable)
            {
                var template = new ControlTemplate();

                if (gridField.AllowTextCustomFormatting)
                {
                    var textBlockFactory = new FrameworkElementFactory(typeof(NorrorelLabel));
                    textBlockFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 3, 4, 2));
                    // As in the lookup label, the path starts with DataContext because the source
                    // is the templated parent and not the cell data.
                    textBlockFactory.SetBinding(NorrorelLabel.LabelTextProperty,
                        new Binding("DataContext.RowData.Row." + gridField.FieldBindingPath)
                        {
                            RelativeSource = RelativeSource.TemplatedParent
                        });

                    textBlockFactory.SetValue(NorrorelLabel.AllowCustomFormattingProperty, gridField.AllowTextCustomFormatting);
                    textBlockFactory.SetValue(NorrorelLabel.TextStyleForCustomFormatProperty, gridField.RichTextStyle);

                    template.VisualTree = textBlockFactory;

                    textEdit.SetValue(TextEditBase.EditNonEditableTemplateProperty, template);
                    textEdit.SetValue(BaseEdit.DisplayTemplateProperty, template);
                }
                else
                {
                    var textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
                    textBlockFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 3, 4, 2));
                    // The TextBlock shows the row value as plain text, without the label's custom
                    // formatting.
                    textBlockFactory.SetBinding(TextBlock.TextProperty,
                        new Binding("DataContext.RowData.Row." + gridField.FieldBindingPath)
                        {
                            RelativeSource = RelativeSource.TemplatedParent
                        });

                    template.VisualTree = textBlockFactory;

                    textEdit.SetValue(TextEditBase.EditNonEditableTemplateProperty, template);
                }
            }

            ApplyIsReadOnlyBinding(gridField, textEdit);

            textEdit.SetValue(NorrorelCommandEdit.CommandButtonTextProperty, gridField.CommandButtonText);

            // The command receives the whole row object, and ApplyEditValueAsCommandParameter is
            // switched off so that the edit value does not replace it.
            textEdit.SetBinding(NorrorelCommandEdit.CommandParameterProperty, new Binding("RowData.Row") { Mode = BindingMode.OneWay });
            textEdit.SetValue(NorrorelCommandEdit.ApplyEditValueAsCommandParameterProperty, false);
            textEdit.SetValue(NorrorelCommandEdit.IsUsedInGridControlProperty, true);
            textEdit.SetValue(NorrorelCommandEdit.CommandButtonToolTipProperty, gridField.CommandButtonTooltip);

            // When an image path is set, the command button's image is bound to each row, so
            // different rows can show different button images.
            if (!string.IsNullOrWhiteSpace(gridField.CommandButtonImageBindingPath))
            {
                var binding = new Binding("RowData.Row." + gridField.CommandButtonImageBindingPath)
                {
                    Mode = BindingMode.OneWay
                };
                textEdit.SetBinding(NorrorelCommandEdit.CommandButtonImageProperty, binding);
            }

            return textEdit;
        }

        /// <summary>
        /// Builds a command edit cell: the shared command-edit setup plus the field's Command,
        /// which is set as a fixed value for every row.
        /// </summary>
        public static FrameworkElementFactory CreateCommandEditVisualTree(NorrorelGridField gridField)
        {
            var textEdit = CreateBaseCommandEditVisualTree(typeof(NorrorelCommandEdit), gridField);

            textEdit.SetValue(NorrorelCommandEdit.CommandProperty, gridField.Command);
    
            return textEdit;
        }

        /// <summary>
        /// Builds a hyperlink cell. The row value is bound OneWay, so the link control never writes
        /// back to the row through this binding.
        /// </summary>
        public static FrameworkElementFactory CreateHyperLinkVisualTree(NorrorelGridField gridField)
        {
            var linkEdit = new FrameworkElementFactory(typeof(NorrorelGridHyperlinkEdit))
            {
                Name = "PART_Editor"
            };

            linkEdit.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            linkEdit.SetBinding(BaseEdit.EditValueProperty, new Binding("RowData.Row." + gridField.FieldBindingPath) { Mode = BindingMode.OneWay });

            return linkEdit;
        }

        /// <summary>
        /// Builds a file cell bound TwoWay with PropertyChanged. Each change the control makes is
        /// written to the row at once rather than on lost focus, and SourceUpdated is raised for
        /// each write.
        /// </summary>
        public static FrameworkElementFactory CreateFileEditVisualTree(NorrorelGridField gridField)
        {
            var textEdit = new FrameworkElementFactory(typeof(NorrorelFileEdit))
            {
                Name = "PART_Editor"
            };

            ApplyIsReadOnlyBinding(gridField, textEdit);

            textEdit.SetBinding(BaseEdit.EditValueProperty,
            new NorrorelBinding("RowData.Row." + gridField.FieldBindingPath)
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                NotifyOnSourceUpdated = true
            });
            
            return textEdit;
        }

        /// <summary>
        /// Builds a multi-select cell on the shared command-edit setup. The field's Command becomes
        /// the select-from-list command and AdditionalCommand becomes the clear command.
        /// CommandButtonTooltip is set again here, with the same value the shared setup used.
        /// </summary>
        public static FrameworkElementFactory CreateMultiSelectVisualTree(NorrorelGridField gridField)
        {
            var multiSelect = CreateBaseCommandEditVisualTree(typeof(NorrorelMultiSelect), gridField);

            multiSelect.SetValue(NorrorelMultiSelect.SelectFromListCommandProperty, gridField.Command);
            multiSelect.SetValue(NorrorelMultiSelect.ClearCommandProperty, gridField.AdditionalCommand);
            multiSelect.SetValue(NorrorelCommandEdit.CommandButtonToolTipProperty, gridField.CommandButtonTooltip);

            // A required-path binding makes IsRequired follow each row. Without a path, the
            // property keeps the value it would otherwise have.
            if (!string.IsNullOrWhiteSpace(gridField.IsRequiredBindingPath))
            {
                var binding = new Binding("RowData.Row." + gridField.IsRequiredBindingPath)
                {
                    Mode = BindingMode.OneWay
                };

                multiSelect.SetBinding(NorrorelCommandEdit.IsRequiredProperty, binding);
            }

            return multiSelect;
        }

        /// <summary>
        /// Builds an untyped style that only sets Background to the given brush. A new style is
        /// created on every call, unlike the static styles below.
        /// </summary>
        public static Style BorderlessColoredHeaderStyle(SolidColorBrush color)
        {
            Style style = new Style();
            style.Setters.Add(new Setter(Control.BackgroundProperty, color));
            return style;
        }

        /// <summary>
        /// The style draws only a right and a bottom border, each one unit thick, with a fixed RGB
        /// brush.
        /// </summary>
        private static Style CreateBorderedHeaderStyle()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 1, 1)));
            style.Setters.Add(new Setter(Control.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(225, 225, 225))));
            return style;
        }

        /// <summary>
        /// A transparent border brush keeps any border thickness but makes the lines invisible.
        /// </summary>
        private static Style CreateBorderlessHeaderStyle()
        {
            var style = new Style();

            style.Setters.Add(new Setter(Control.BorderBrushProperty, NorrorelColor.Transparent.ToSolidColorBrush()));

            return style;
        }

        /// <summary>
        /// Builds a style for FitRowContentPresenter whose template comes from
        /// AddUnderlineToTemplate(null). That template holds only the underline border and no
        /// content.
        /// </summary>
        private static Style CreateFitColumnHeaderUnderlineStyle()
        {
            Style style = new Style(typeof(FitRowContentPresenter));
            style.Setters.Add(new Setter(Control.TemplateProperty, AddUnderlineToTemplate(null)));
            return style;
        }

        /// <summary>
        /// A one-unit left padding is the only setting for filter-row cells.
        /// </summary>
        private static Style AutoFilterRowStyle()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(1,0,0,0)));
            return style;
        }

        private static Style CreateColumnHeaderContentStyle()
        {
            Style style = new Style();
            style.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
            return style;
        }

        /// <summary>
        /// Builds the filter-row lookup for enum-backed columns. Each name in FilterOptions is
        /// resolved with NorrorelEnum.GetByName against FilterOptionsType, in list order, and the
        /// results are offered through a new options context on every call. EditValue is bound
        /// TwoWay with PropertyChanged, so each pick updates the column's AutoFilterValue
        /// immediately, and null input lets the filter be cleared.
        /// </summary>
        public static ControlTemplate CreateAutoFilterRowImageTemplate(NorrorelGridField field)
        {
            FrameworkElementFactory lookUpEdit = new FrameworkElementFactory(typeof(NorrorelLookUpEditControl));
            // Hiding the border and making its brush transparent lets the editor blend into the
            // filter row.
            lookUpEdit.SetValue(BaseEdit.ShowBorderProperty, false);
            lookUpEdit.SetValue(Control.BorderBrushProperty, Brushes.Transparent);
            var fixedContext = AutoRowFilterNorrorelEnumOptions.CreateOptionsGridContext(field.FilterOptions.Select(x => NorrorelEnum.GetByName(field.FilterOptionsType, x)).ToList());
            lookUpEdit.SetValue(BaseEdit.AllowNullInputProperty, true);
            lookUpEdit.SetValue(NorrorelLookUpEditControl.GridContextProperty, fixedContext);

            var binding = new Binding("Column.AutoFilterValue")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            lookUpEdit.SetBinding(BaseEdit.EditValueProperty, binding);
            lookUpEdit.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            lookUpEdit.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

            return new ControlTemplate(typeof(BaseEdit))
            {
                VisualTree = lookUpEdit
            };
        }

        /// <summary>
        /// Builds the text filter editor for the filter row. It is bound TwoWay to the column's
        /// AutoFilterValue with PropertyChanged, so each keystroke updates the filter value.
        /// "Search" is shown while the value is null, and contentAlignment lets text and numeric
        /// columns line up differently.
        /// </summary>
        private static ControlTemplate CreateAutoFilterRowTemplate(HorizontalAlignment contentAlignment)
        {
            FrameworkElementFactory textEdit = new FrameworkElementFactory(typeof(TextEdit));

            var binding = new Binding("Column.AutoFilterValue")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            textEdit.SetBinding(BaseEdit.EditValueProperty, binding);
            textEdit.SetValue(BaseEdit.NullTextProperty, "Search");
            textEdit.SetValue(FrameworkElement.MarginProperty, new Thickness(3));
            textEdit.SetValue(Control.HorizontalContentAlignmentProperty, contentAlignment);

            return new ControlTemplate(typeof(TextEdit))
            {
                VisualTree = textEdit
            };
        }

        /// <summary>
        /// Static properties are initialized once, in declaration order, when the class is first
        /// used, so every grid shares these style and template instances.
        /// </summary>
        public static Style BorderlessHeaderStyle { get; } = CreateBorderlessHeaderStyle();
        public static Style BorderedHeaderStyle { get; } = CreateBorderedHeaderStyle();
        public static Style AutoFilteRowCellStyle { get; } = AutoFilterRowStyle();
        public static Style ColumnHeaderContentStyle { get; } = CreateColumnHeaderContentStyle();

        /// <summary>
        /// This template has no visual tree, for columns whose filter cell shows nothing.
        /// </summary>
        public static ControlTemplate EmptyAutoFilterRowTemplate { get; } = new ControlTemplate();

        /// <summary>
        /// The text and numeric filter templates differ only in content alignment, left versus
        /// right. Both are wrapped in the underline border, which takes over their TargetType.
        /// </summary>
        public static ControlTemplate TextAutoFilterRowTemplate { get; } =
            AddUnderlineToTemplate(CreateAutoFilterRowTemplate(HorizontalAlignment.Left));
        
        public static ControlTemplate NumericAutoFilterRowTemplate { get; } =
            AddUnderlineToTemplate(CreateAutoFilterRowTemplate(HorizontalAlignment.Right));

        /// <summary>
        /// The check box filter template is built once and shared, unlike the enum variant, which
        /// is built on every call.
        /// </summary>
        public static ControlTemplate CheckBoxAutoFilterRowTemplate { get; } = CreateCheckBoxFilterRowTemplate();

        /// <summary>
        /// Builds the boolean counterpart of CreateAutoFilterRowImageTemplate. Its options come
        /// from AutoRowFilterBooleanOptions, its EditValue binding to AutoFilterValue is the same,
        /// and no underline is added.
        /// </summary>
        private static ControlTemplate CreateCheckBoxFilterRowTemplate()
        {
            FrameworkElementFactory lookUpEdit = new FrameworkElementFactory(typeof(NorrorelLookUpEditControl));
            lookUpEdit.SetValue(BaseEdit.ShowBorderProperty, false);
            lookUpEdit.SetValue(Control.BorderBrushProperty, Brushes.Transparent);

            var fixedContext = AutoRowFilterBooleanOptions.CreateOptionsGridContext();

            lookUpEdit.SetValue(BaseEdit.AllowNullInputProperty, true);
            lookUpEdit.SetValue(NorrorelLookUpEditControl.GridContextProperty, fixedContext);

            var binding = new Binding("Column.AutoFilterValue")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            lookUpEdit.SetBinding(BaseEdit.EditValueProperty, binding);

            lookUpEdit.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            lookUpEdit.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

            return new ControlTemplate(typeof(BaseEdit))
            {
                VisualTree = lookUpEdit
            };
        }

        /// <summary>
        /// Builds a border that draws only a one-unit bottom line, with a one-unit bottom margin.
        /// Its background is transparent rather than null, so the whole area of the border stays
        /// hit-testable.
        /// </summary>
        private static FrameworkElementFactory CreateUnderlineBorder()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, BrushHelper.ToSolidColorBrush(ColorConverter.ConvertFromString("#FFD6D6D6")));
            border.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1));
            border.SetValue(Border.MarginProperty, new Thickness(0, 0, 0, 1));
            border.SetValue(Border.BackgroundProperty, BrushHelper.ToSolidColorBrush(Colors.Transparent));
            
            return border;
        }

        /// <summary>
        /// Returns a new template whose root is the underline border. When the base template has a
        /// visual tree, that tree becomes the border's child and the base TargetType is copied.
        /// With a null base, or a base without a tree, the result holds only the border and has no
        /// TargetType.
        /// </summary>
        private static ControlTemplate AddUnderlineToTemplate(ControlTemplate baseTemplate)
        {
            var newTemplate = new ControlTemplate();
            var border = CreateUnderlineBorder();
            // The null-conditional access is what lets callers pass null to get an underline-only
            // template.
            var originalVisualTree = baseTemplate?.VisualTree;
                        
            if (originalVisualTree != null)
            {
                newTemplate.TargetType = baseTemplate.TargetType;
                border.AppendChild(originalVisualTree);
            }
            
            newTemplate.VisualTree = border;

            // Sealing makes the result unchangeable, so it can be stored in the static properties
            // and shared between grids.
            newTemplate.Seal();

            return newTemplate;
        }
    }
}
