/*
 * Builds, at run time, a read-only display template for each ITypedValue based on its
 * NorrorelDataType. SelectTemplate rejects other items and the None type, then
 * SelectTemplateEditor fills in the template's visual tree. Bool values get a check-box image.
 * Every other type gets a borderless read-only text box, with a date format or decimal handling
 * added depending on the type. Field lists recurse on their element type using a deeper binding
 * path. Every generated element carries a style that copies an AutomationId from the data when the
 * data provides one.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{

    public class TypedValueReadOnlyTemplateSelector : DataTemplateSelector
    {
        #region [fields and properties]

        /// <summary>
        /// Path, relative to the template's data context, of the value to display;
        /// SelectTemplateEditor extends it for field lists.
        /// </summary>
        public string ValueBindingPath { get; set; } = "VisualValue";

        #endregion

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Returning null means this selector supplies no template for the item.
            if (!(item is ITypedValue typedValue))
                return null;

            NorrorelDataType dataType = typedValue.DataType;

            if (dataType == NorrorelDataType.None)
                return null;

            // A new template is built on each call. Seal below freezes it before it is returned,
            // and after that it can no longer be changed.
            DataTemplate result = new DataTemplate(typeof(ITypedValue));

            var valueBinding = new Binding(ValueBindingPath)
            {
                Mode = BindingMode.OneWay
            };

            SelectTemplateEditor(item, dataType, valueBinding, result);

            result.Seal();
            return result;
        }

        private void SelectTemplateEditor(object item, NorrorelDataType dataType, Binding valueBinding, DataTemplate template)
        {
            if(dataType.IsFieldList)
            {
                // For ValueBindingPath "VisualValue", the inner path becomes
                // "VisualValue.VisualValue". A field list nested inside a field list adds one more
                // segment per level. The recursion stops at the first non-list type and fills the
                // same template.
                var sourceBinding = new Binding(ValueBindingPath + ".VisualValue")
                {
                    Mode = BindingMode.OneWay
                };

                SelectTemplateEditor(item, dataType.ValueDataType, sourceBinding, template);
            }
            else if(dataType == NorrorelDataType.Bool)
            {
                var imageEditorElement = new FrameworkElementFactory(typeof(NorrorelCheckBoxImage));
                imageEditorElement.SetValue(FrameworkElement.HeightProperty, 24.0);
                imageEditorElement.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                imageEditorElement.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

                imageEditorElement.SetValue(NorrorelCheckBoxImage.CheckedImageProperty, NorrorelImage.Checked);
                imageEditorElement.SetValue(NorrorelCheckBoxImage.UncheckedImageProperty, NorrorelImage.Unchecked);
                imageEditorElement.SetBinding(NorrorelCheckBoxImage.IsCheckedProperty, valueBinding);
                // Setting Style explicitly means no implicit style for NorrorelCheckBoxImage is
                // applied to this element.
                imageEditorElement.SetValue(FrameworkElement.StyleProperty, CreateAutomationIdStyle());

                template.VisualTree = imageEditorElement;
            }
            else
            {
                var editorElement = new FrameworkElementFactory(typeof(NorrorelTextBox));
                editorElement.SetValue(DevExpress.Xpf.Editors.BaseEdit.ShowBorderProperty, false);
                editorElement.SetValue(FrameworkElement.HeightProperty, 24.0);
                editorElement.SetValue(DevExpress.Xpf.Editors.BaseEdit.IsReadOnlyProperty, true);
                editorElement.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
                editorElement.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                editorElement.SetBinding(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty, valueBinding);
                editorElement.SetValue(FrameworkElement.StyleProperty, CreateAutomationIdStyle());

                if (dataType == NorrorelDataType.Date)
                {
                    // "d" is the .NET standard short date pattern, so the output follows the
                    // current culture.
                    editorElement.SetValue(DevExpress.Xpf.Editors.BaseEdit.DisplayFormatStringProperty, "d");
                }

                if(dataType == NorrorelDataType.Numeric || dataType == NorrorelDataType.Price)
                {

                    // Tests the item given to SelectTemplate, not the nested value, so for a field
                    // list the decimals come from the outer item.
                    if (item is IHasDecimals)
                    {
                        // NumberOfDecimals is bound relative to the data context, so it tracks the
                        // item's current setting.
                        var numberOfDecimalsBinding = new Binding("NumberOfDecimals")
                        {
                            Mode                      = BindingMode.OneWay
                        };

                        editorElement.SetBinding(NorrorelTextBox.NumberOfDecimalsProperty, numberOfDecimalsBinding);

                        // The value and the decimal count feed a single converter, so
                        // BackgroundUpdatedValue is recomputed whenever either one changes.
                        var updatedValueMultiBinding = new NorrorelMultiBinding()
                        {
                            Mode                        = BindingMode.OneWay
                        };
                        updatedValueMultiBinding.Bindings.Add(new Binding(valueBinding.Path.Path)
                        {
                            Mode                      = BindingMode.OneWay
                        });
                        updatedValueMultiBinding.Bindings.Add(new Binding("NumberOfDecimals")
                        {
                            Mode                      = BindingMode.OneWay
                        });
                        updatedValueMultiBinding.Converter = new ConvertMultiDoubleRoundedWithNumDecimals();
                        editorElement.SetBinding(NorrorelTextBox.BackgroundUpdatedValueProperty, updatedValueMultiBinding);
                    }
                    else 
                    {
                        // Without IHasDecimals, the value is passed through
                        // ConvertDoubleRoundedWithNumDecimals with a fixed argument of 2.
                        var updatedValue = new Binding(valueBinding.Path.Path)
                        {
                            Mode = BindingMode.OneWay,
                            Converter = new ConvertDoubleRoundedWithNumDecimals(2)
                        };
                        editorElement.SetBinding(NorrorelTextBox.BackgroundUpdatedValueProperty, updatedValue);

                    }

                }

                template.VisualTree = editorElement;
            }
        }

        private Style CreateAutomationIdStyle()
        {
            // A new style is built for each element. Its one DataTrigger fires when
            // IsImplementingHasAutomationIdConverter returns true for the data context, and then
            // binds AutomationProperties.AutomationId to the data's AutomationId. Data for which
            // the converter returns false leaves AutomationId at its default.
            var automationIdStyle = new Style(typeof(FrameworkElement));
            const string automationIdPath = nameof(IHasAutomationId.AutomationId);

            var dataTrigger = new DataTrigger
            {
                Binding = new Binding { Path = new PropertyPath("."), Converter = new IsImplementingHasAutomationIdConverter() },
                Value = true
            };
            dataTrigger.Setters.Add(new Setter(AutomationProperties.AutomationIdProperty, new Binding() { Path = new PropertyPath(automationIdPath) }));
            automationIdStyle.Triggers.Add(dataTrigger);
            return automationIdStyle;
        }
    }
}
