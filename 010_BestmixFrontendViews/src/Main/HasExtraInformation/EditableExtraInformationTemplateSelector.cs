/*
 * Picks a WPF editor for one extra-information value at run time and builds a fresh template
 * around it. SelectTemplate turns away anything that is not an ExtraInformationTypedValue or whose
 * DataType is None, then asks CreateEditorVisualTree for a visual tree. That method dispatches on
 * the runtime type of EditableExtraInformation to one of six builders. Each builder fixes size,
 * margin, alignment and font, and binds the editor to that same EditableExtraInformation object as
 * an explicit binding Source. Because those bindings capture the item itself, every accepted call
 * produces a new template. Every builder also attaches the automation-id style.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Frontend.ViewModels.Main.Formulas.ExtraInformation;
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;

namespace Bestmix.Frontend.Views.Main.HasExtraInformation;

public class EditableExtraInformationTemplateSelector : DataTemplateSelector
{
    private readonly BooleanToVisibilityConverter _boolToVisibilityConverter;

    public EditableExtraInformationTemplateSelector()
    {
        _boolToVisibilityConverter = new BooleanToVisibilityConverter();
    }

    /// <summary>
    /// A null result means this selector offers no template. That happens for foreign item types,
    /// and for a typed value whose DataType is None even if it carries an editable value. An
    /// unknown editable type does not give null: the NotSupportedException from
    /// CreateEditorVisualTree propagates out of here.
    /// </summary>
    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        if (item is not ExtraInformationTypedValue extraInformation)
        {
            return null;
        }

        if (extraInformation.DataType == NorrorelDataType.None)
        {
            return null;
        }

        // The template is built per item, because the factory bindings take their Source from this
        // particular extraInformation. Only the NumberOfDecimals binding depends on the
        // DataContext the container supplies.
        var dataTemplate = new DataTemplate(typeof(ExtraInformationTypedValue))
        {
            VisualTree = CreateEditorVisualTree(extraInformation)
        };

        // Sealing makes the template read-only before it is returned, so later changes to its
        // visual tree are rejected.
        dataTemplate.Seal();
        return dataTemplate;
    }

    /// <summary>
    /// The type tests run in order and the first match wins, so if one editable type derived from
    /// another, the earlier branch would take it. For example, an EditableDateExtraInformation gets
    /// a NorrorelDateEdit bound two-way to its Value. Any type not listed here throws
    /// NotSupportedException.
    /// </summary>
    private FrameworkElementFactory CreateEditorVisualTree(ExtraInformationTypedValue extraInformation)
    {
        if (extraInformation.EditableExtraInformation is EditableNumericExtraInformation)
        {
            return CreateNumericTextBox(extraInformation);
        }

        if (extraInformation.EditableExtraInformation is EditableLookupExtraInformation)
        {
            return CreateLookupEdit(extraInformation);
        }

        if (extraInformation.EditableExtraInformation is EditableCheckBoxExtraInformation)
        {
            return CreateCheckBox(extraInformation);
        }

        if (extraInformation.EditableExtraInformation is EditableTextExtraInformation)
        {
            return CreateTextBox(extraInformation);
        }

        if (extraInformation.EditableExtraInformation is EditableDateExtraInformation)
        {
            return CreateDateEdit(extraInformation);
        }

        if (extraInformation.EditableExtraInformation is EditableMultiLanguageTextExtraInformation)
        {
            return CreateMultilanguageTextBox(extraInformation);
        }

        throw new NotSupportedException($"An editor for type '{extraInformation.EditableExtraInformation.GetType()}' is not supported.");
    }

    /// <summary>
    /// The edit value is bound one-way, so a pick made in the lookup is not written back through
    /// this binding. Clearing goes through the command below, which sets Value to null on the
    /// captured object. Filter and GridContext both read GridContext from the same source.
    /// </summary>
    private static FrameworkElementFactory CreateLookupEdit(ExtraInformationTypedValue extraInformation)
    {
        var editorFactory = new FrameworkElementFactory(typeof(NorrorelLookUpEditControl));

        editorFactory.SetValue(NorrorelLookUpEditControl.HeightProperty, (double)18.5);
        editorFactory.SetValue(NorrorelLookUpEditControl.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
        editorFactory.SetValue(NorrorelLookUpEditControl.VerticalAlignmentProperty, VerticalAlignment.Center);
        editorFactory.SetValue(NorrorelLookUpEditControl.MarginProperty, new Thickness(3, 1, 3, 0));
        editorFactory.SetValue(NorrorelLookUpEditControl.MinWidthProperty, 50.0);
        
        editorFactory.SetValue(NorrorelLookUpEditControl.FontSizeProperty, 11.0);
        
        // The lambda captures this extraInformation, so each lookup's clear button resets only its
        // own item's value.
        editorFactory.SetValue(NorrorelLookUpEditControl.ClearCommandProperty, new RelayCommand(x => { extraInformation.EditableExtraInformation.Value = null; }));
        
        editorFactory.SetValue(NorrorelLookUpEditControl.StyleProperty, CreateAutomationIdStyle());

        editorFactory.SetBinding(NorrorelLookUpEditControl.FilterProperty, new Binding("GridContext.FixedFilter") { Source = extraInformation.EditableExtraInformation, Mode = BindingMode.OneWay });
        editorFactory.SetBinding(NorrorelLookUpEditControl.GridContextProperty, new Binding("GridContext") { Source = extraInformation.EditableExtraInformation, Mode = BindingMode.OneWay });
        editorFactory.SetBinding(NorrorelLookUpEditControl.ShowClearButtonProperty, new Binding("ShowClearButton") { Source = extraInformation.EditableExtraInformation, Mode = BindingMode.OneWay });
        editorFactory.SetBinding(NorrorelLookUpEditControl.HorizontalContentAlignmentProperty, new Binding("HorizontalContentAlignment") { Source = extraInformation.EditableExtraInformation, Mode = BindingMode.OneWay });
        editorFactory.SetBinding(NorrorelLookUpEditControl.EditValueProperty, new Binding("Value") { Source = extraInformation.EditableExtraInformation, Mode = BindingMode.OneWay });

        return editorFactory;
    }

    /// <summary>
    /// Shares the text box layout but right-aligns the content and switches the box to numeric
    /// input.
    /// </summary>
    private static FrameworkElementFactory CreateNumericTextBox(ExtraInformationTypedValue extraInformation)
    {
        var editorFactory = new FrameworkElementFactory(typeof(NorrorelTextBox));

        editorFactory.SetValue(NorrorelTextBox.HeightProperty, (double)18.5);
        editorFactory.SetValue(NorrorelTextBox.MinWidthProperty, 50.0);
        editorFactory.SetValue(NorrorelTextBox.MarginProperty, new Thickness(3, 1, 3, 0));
        editorFactory.SetValue(NorrorelTextBox.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
        editorFactory.SetValue(NorrorelTextBox.VerticalAlignmentProperty, VerticalAlignment.Center);
        editorFactory.SetValue(NorrorelTextBox.HorizontalContentAlignmentProperty, HorizontalAlignment.Right);
        
        editorFactory.SetValue(NorrorelTextBox.FontSizeProperty, 11.0);
        
        editorFactory.SetValue(NorrorelTextBox.StyleProperty, CreateAutomationIdStyle());

        editorFactory.SetValue(NorrorelTextBox.IsNumericProperty, true);
        // Two-way: the current value is shown and the user's input is pushed back into it.
        editorFactory.SetBinding(NorrorelTextBox.EditValueProperty, new Binding("Value") { Source = extraInformation.EditableExtraInformation, Mode = BindingMode.TwoWay });
        // This binding has no Source, so it resolves against the editor's inherited DataContext
        // rather than against EditableExtraInformation like the other bindings.
        editorFactory.SetBinding(NorrorelTextBox.NumberOfDecimalsProperty, new Binding("NumberOfDecimals") { Mode = BindingMode.OneWay });

        return editorFactory;
    }

    /// <summary>
    /// Same layout as the numeric box, but left-aligned, non-numeric, and with no decimals binding;
    /// Value is edited two-way.
    /// </summary>
    private static FrameworkElementFactory CreateTextBox(ExtraInformationTypedValue extraInformation)
    {
        var editorFactory = new FrameworkElementFactory(typeof(NorrorelTextBox));

        editorFactory.SetValue(NorrorelTextBox.HeightProperty, (double)18.5);
        editorFactory.SetValue(NorrorelTextBox.MinWidthProperty, 50.0);
        editorFactory.SetValue(NorrorelTextBox.MarginProperty, new Thickness(3, 1, 3, 0));
        editorFactory.SetValue(NorrorelTextBox.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
        editorFactory.SetValue(NorrorelTextBox.VerticalAlignmentProperty, VerticalAlignment.Center);
        editorFactory.SetValue(NorrorelTextBox.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
       
        editorFactory.SetValue(NorrorelTextBox.FontSizeProperty, 11.0);
        
        editorFactory.SetValue(NorrorelTextBox.StyleProperty, CreateAutomationIdStyle());

        editorFactory.SetBinding(NorrorelTextBox.EditValueProperty, new Binding("Value") { Source = extraInformation.EditableExtraInformation, Mode = BindingMode.TwoWay });

        return editorFactory;
    }

    /// <summary>
    /// Reading and writing of Value are split over two bindings. TypedValue receives Value one-way
    /// for display, and EditValue pushes the control's input back into Value one-way-to-source.
    /// FieldToken is read-only from the same source.
    /// </summary>
    private static FrameworkElementFactory CreateMultilanguageTextBox(ExtraInformationTypedValue extraInformation)
    {
        var editorFactory = new FrameworkElementFactory(typeof(NorrorelMultiLanguageTextBox));

        editorFactory.SetValue(NorrorelMultiLanguageTextBox.HeightProperty, (double)18.5);
        editorFactory.SetValue(NorrorelMultiLanguageTextBox.MinWidthProperty, 50.0);
        editorFactory.SetValue(NorrorelMultiLanguageTextBox.MarginProperty, new Thickness(3, 1, 3, 0));
        editorFactory.SetValue(NorrorelMultiLanguageTextBox.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
        editorFactory.SetValue(NorrorelMultiLanguageTextBox.VerticalAlignmentProperty, VerticalAlignment.Center);
        editorFactory.SetValue(NorrorelMultiLanguageTextBox.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
        
        editorFactory.SetValue(NorrorelMultiLanguageTextBox.FontSizeProperty, 11.0);
        
        editorFactory.SetValue(NorrorelMultiLanguageTextBox.StyleProperty, CreateAutomationIdStyle());

        editorFactory.SetBinding(NorrorelMultiLanguageTextBox.FieldTokenProperty, new Binding("FieldToken") { Source = extraInformation.EditableExtraInformation, Mode = BindingMode.OneWay });
        editorFactory.SetBinding(NorrorelMultiLanguageTextBox.EditValueProperty, new Binding("Value") { Source = extraInformation.EditableExtraInformation, Mode = BindingMode.OneWayToSource });
        editorFactory.SetBinding(NorrorelMultiLanguageTextBox.TypedValueProperty, new Binding("Value") { Source = extraInformation.EditableExtraInformation, Mode = BindingMode.OneWay });

        return editorFactory;
    }

    /// <summary>
    /// Unlike the other editors it is 25 high with a 25 minimum width and a bottom margin of 1,
    /// where the others use 18.5, 50 and 0.
    /// </summary>
    private static FrameworkElementFactory CreateCheckBox(ExtraInformationTypedValue extraInformation)
    {
        var editorFactory = new FrameworkElementFactory(typeof(NorrorelCheckBox));

        editorFactory.SetValue(NorrorelCheckBox.HeightProperty, (double)25);
        editorFactory.SetValue(NorrorelCheckBox.MinWidthProperty, 25.0);
        editorFactory.SetValue(NorrorelCheckBox.MarginProperty, new Thickness(3, 1, 3, 1));
        editorFactory.SetValue(NorrorelCheckBox.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
        editorFactory.SetValue(NorrorelCheckBox.VerticalAlignmentProperty, VerticalAlignment.Center);
        editorFactory.SetValue(NorrorelCheckBox.ActAsRadioButtonProperty, false);
        editorFactory.SetValue(NorrorelCheckBox.StyleProperty, CreateAutomationIdStyle());

        // Two-way: a check or uncheck writes straight into Value, and a change to Value updates
        // the box.
        editorFactory.SetBinding(NorrorelCheckBox.IsCheckedProperty, new Binding("Value") { Source = extraInformation.EditableExtraInformation, Mode = BindingMode.TwoWay });

        // Every edit-value change is forwarded with its sender and args to the item's ValueChanged
        // delegate. The null-conditional call makes it a no-op when no delegate is set.
        editorFactory.AddHandler(NorrorelCheckBox.EditValueChangedEvent, new DevExpress.Xpf.Editors.EditValueChangedEventHandler((sender, args) => extraInformation.ValueChanged?.Invoke(sender, args)));

        return editorFactory;
    }
    
    /// <summary>
    /// Date editor laid out like the text box, with its edit value bound two-way to Value.
    /// </summary>
    private static FrameworkElementFactory CreateDateEdit(ExtraInformationTypedValue extraInformation)
    {
        var editorFactory = new FrameworkElementFactory(typeof(NorrorelDateEdit));

        editorFactory.SetValue(NorrorelDateEdit.HeightProperty, (double)18.5);
        editorFactory.SetValue(NorrorelDateEdit.MinWidthProperty, 50.0);
        editorFactory.SetValue(NorrorelDateEdit.MarginProperty, new Thickness(3, 1, 3, 0));
        editorFactory.SetValue(NorrorelDateEdit.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
        editorFactory.SetValue(NorrorelDateEdit.VerticalAlignmentProperty, VerticalAlignment.Center);
        editorFactory.SetValue(NorrorelDateEdit.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
       
        editorFactory.SetValue(NorrorelDateEdit.FontSizeProperty, 11.0);
        
        editorFactory.SetValue(NorrorelDateEdit.StyleProperty, CreateAutomationIdStyle());

        editorFactory.SetBinding(NorrorelDateEdit.EditValueProperty, new Binding("Value") { Source = extraInformation.EditableExtraInformation, Mode = BindingMode.TwoWay });

        return editorFactory;
    }

    
    /// <summary>
    /// Called once per builder call, so each editor gets its own Style instance. The trigger binds
    /// to the editor's DataContext as a whole (path "."), and the converter decides whether that
    /// object qualifies. Only when the converter yields true does the setter bind
    /// AutomationProperties.AutomationId to the DataContext's AutomationId property. Otherwise the
    /// automation id keeps its default.
    /// </summary>
    private static Style CreateAutomationIdStyle()
    {
        const string automationId = "AutomationId";

        var style = new Style(typeof(FrameworkElement));
        var triggerStyle = new DataTrigger
        {
            Binding = new Binding
            {
                Path = new PropertyPath("."),
                Converter = new IsImplementingHasAutomationIdConverter()
            },
            Value = true
        };

        // The inner binding has no Source, so AutomationId is read from the same DataContext the
        // trigger tested.
        triggerStyle.Setters.Add(new Setter(AutomationProperties.AutomationIdProperty, new Binding { Path = new PropertyPath(automationId) }));
            
        style.Triggers.Add(triggerStyle);
        return style;
    }
}
