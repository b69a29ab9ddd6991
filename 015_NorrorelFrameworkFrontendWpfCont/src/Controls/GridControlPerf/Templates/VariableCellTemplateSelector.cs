/*
 * Picks a DevExpress grid cell template for each row, so one column can show different editors:
 * the row's own type property, read through the field's TypeBindingPath, decides the editor. The
 * constructor builds every template once, each in a plain and a decorated variant, so
 * SelectTemplate only reads properties and looks templates up. Selection first checks two list
 * cases by inspecting the first item of the row's list values: numeric or price lists whose items
 * carry decimal counts, and text lists of enum or translatable items. It then falls back to
 * dictionaries keyed by data type. Rows with no object, no readable type or no matching template
 * get an empty template.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Templates;

/// <summary>
/// Template selector that returns different cell templates at rendering time based on cell content.
/// </summary>
public class VariableCellTemplateSelector : ColumnTemplateSelector
{
    private readonly NorrorelGridField? _field;
    private readonly INorrorelGridContext _gridContext;
    private readonly bool _isEditMode;
    /// <summary>
    /// Templates keyed by data type without the decorator wrapper, used when the field's decorator
    /// yields nothing for the cell.
    /// </summary>
    private readonly Dictionary<NorrorelDataType, DataTemplate?> _optimizedTemplates;
    /// <summary>
    /// Same keys as _optimizedTemplates, but each editor is wrapped in the field's cell
    /// decorations.
    /// </summary>
    private readonly Dictionary<NorrorelDataType, DataTemplate?> _decoratedTemplates;
    /// <summary>
    /// Lookup template whose value column takes its decimal count from each item's
    /// NumberOfDecimals.
    /// </summary>
    private readonly DataTemplate _optimizedNumericFieldListWithDecimalsTemplate;
    private readonly DataTemplate _decoratedNumericFieldListWithDecimalsTemplate;
    /// <summary>
    /// Used for TextFieldList rows whose list holds NorrorelEnum items.
    /// </summary>
    private readonly DataTemplate _optimizedEnumFieldListTemplate;
    private readonly DataTemplate _decoratedEnumFieldListTemplate;
    private readonly DataTemplate _optimizedHasTranslateTokenFieldListTemplate;
    private readonly DataTemplate _decoratedHasTranslateTokenFieldListTemplate;
    /// <summary>
    /// Fallback for rows with no object, no data type or no matching template.
    /// </summary>
    private readonly DataTemplate _emptyTemplate;

    /// <summary>
    /// All templates are built here rather than per cell, so SelectTemplate, which runs for every
    /// rendered cell, only picks among ready-made instances.
    /// </summary>
    public VariableCellTemplateSelector(NorrorelGridField? field, INorrorelGridContext gridContext, bool isEditMode)
    {
        _field = field;
        _gridContext = gridContext;
        _isEditMode = isEditMode;

        // Create both optimized and decorated templates for each data type
        _optimizedTemplates = CreateVisualTrees(_field)
            .ToDictionary(x => x.Key, x => GridCellTemplateFactory.CreateDataTemplate(x.Value));

        // CreateVisualTrees runs a second time, so the decorated templates get element factories
        // separate from the optimized ones.
        _decoratedTemplates = CreateVisualTrees(_field)
            .ToDictionary(x => x.Key, x => GridCellTemplateFactory.CreateDataTemplateWithDecorations(_field, x.Value));

        // Special case for NumericFieldList with NumberOfDecimals
        var numericListWithDecimalsContext = CreateTypedListValueContext(field, NorrorelDataType.NumericFieldList, nameof(IHasDecimals.NumberOfDecimals));
        // Built from the NumericFieldList context, yet GetDecimalTemplateIfApplicable also returns
        // it for PriceFieldList rows.
        _optimizedNumericFieldListWithDecimalsTemplate = GridCellTemplateFactory.CreateDataTemplate(GridCellTemplateFactory.CreateLookUpEditVisualTree(_field, numericListWithDecimalsContext, isNumeric: true));
        _decoratedNumericFieldListWithDecimalsTemplate = GridCellTemplateFactory.CreateDataTemplateWithDecorations(_field, GridCellTemplateFactory.CreateLookUpEditVisualTree(_field, numericListWithDecimalsContext, isNumeric: true));

        // Special case for Enum Lists
        var enumContext = CreateEnumListValuesContext(field);
        // Used for TextFieldList rows whose list holds NorrorelEnum items. The lookup shows
        // DisplayValue and filters through the field's LookupListFilter.
        _optimizedEnumFieldListTemplate = GridCellTemplateFactory.CreateDataTemplate(GridCellTemplateFactory.CreateLookUpEditVisualTree(_field, enumContext, isNumeric: false));
        _decoratedEnumFieldListTemplate = GridCellTemplateFactory.CreateDataTemplateWithDecorations(_field, GridCellTemplateFactory.CreateLookUpEditVisualTree(_field, enumContext, isNumeric: false));

        // Lookup for TextFieldList rows whose items implement IHasTranslateToken; each item shows
        // its translated token text.
        var iHasTranslateTokenContext = CreateIHasTranslateTokenListValuesContext(field);
        _optimizedHasTranslateTokenFieldListTemplate = GridCellTemplateFactory.CreateDataTemplate(GridCellTemplateFactory.CreateLookUpEditVisualTree(_field, iHasTranslateTokenContext, isNumeric: false));
        _decoratedHasTranslateTokenFieldListTemplate = GridCellTemplateFactory.CreateDataTemplateWithDecorations(_field, GridCellTemplateFactory.CreateLookUpEditVisualTree(_field, iHasTranslateTokenContext, isNumeric: false));

        // Shared by every empty case in SelectTemplate, so no cell ever gets a template built on
        // the fly.
        _emptyTemplate = GridCellTemplateFactory.CreateDataTemplate(GridCellTemplateFactory.CreateEmptyVisualTree());
    }

    /// <summary>
    /// Builds one visual tree for each supported data type and returns new factories on each call.
    /// A type missing from this map gets no standard template.
    /// </summary>
    private Dictionary<NorrorelDataType, FrameworkElementFactory> CreateVisualTrees(NorrorelGridField? field)
    {
        var templates = new Dictionary<NorrorelDataType, FrameworkElementFactory>
        {
            { NorrorelDataType.Text, GridCellTemplateFactory.CreateTextEditVisualTree(field, _isEditMode) },
            { NorrorelDataType.Bool, GridCellTemplateFactory.CreateCheckEditVisualTree(field) },
            { NorrorelDataType.Price, GridCellTemplateFactory.CreateNumericEditVisualTree(field) },
            { NorrorelDataType.Numeric, GridCellTemplateFactory.CreateNumericEditVisualTree(field) },
            { NorrorelDataType.NumericInt, GridCellTemplateFactory.CreateNumericIntEditVisualTree(field) }
        };

        // From here on the field is dereferenced without a check, so it must not be null.
        // UseMultiLanguageTextLabel chooses between a label tree and a text box tree that receives
        // _isEditMode.
        templates.Add(NorrorelDataType.MultiLanguageText, field.UseMultiLanguageTextLabel
            ? GridCellTemplateFactory.CreateNorrorelMultiLanguageLabelVisualTree(field)
            : GridCellTemplateFactory.CreateNorrorelMultiLanguageTextBoxVisualTree(field, _isEditMode));

        templates.Add(NorrorelDataType.Date, GridCellTemplateFactory.CreateDateEditVisualTree(field));
        templates.Add(NorrorelDataType.Icon, GridCellTemplateFactory.CreateImageVisualTree(field));
        templates.Add(NorrorelDataType.Table, GridCellTemplateFactory.CreateTableEditVisualTree(field));

        // Each list type gets its own context because the display member and the value column
        // differ by type.
        var textListContext = CreateTypedListValueContext(field, NorrorelDataType.TextFieldList);
        templates.Add(NorrorelDataType.TextFieldList, GridCellTemplateFactory.CreateLookUpEditVisualTree(field, textListContext, isNumeric: false));

        var numericListContext = CreateTypedListValueContext(field, NorrorelDataType.NumericFieldList);
        templates.Add(NorrorelDataType.NumericFieldList, GridCellTemplateFactory.CreateLookUpEditVisualTree(field, numericListContext, isNumeric: true));

        var priceListContext = CreateTypedListValueContext(field, NorrorelDataType.PriceFieldList);
        templates.Add(NorrorelDataType.PriceFieldList, GridCellTemplateFactory.CreateLookUpEditVisualTree(field, priceListContext, isNumeric: true));

        var multiLanguageTextListContext = CreateTypedListValueContext(field, NorrorelDataType.MultiLanguageTextFieldList);
        templates.Add(NorrorelDataType.MultiLanguageTextFieldList, GridCellTemplateFactory.CreateLookUpEditVisualTree(field, multiLanguageTextListContext, isNumeric: false));

        return templates;
    }

    /// <summary>
    /// Describes the lookup grid for ITypedListValue items. A simple lookup shows one star-width
    /// Value column. Otherwise, parameter types show one column without a header, and other types
    /// show Code plus a Value column shaped by dataType.
    /// </summary>
    private INorrorelGridContext CreateTypedListValueContext(NorrorelGridField field, NorrorelDataType dataType, string? numberOfDecimalsBindingPath = null)
    {
        var context = new NorrorelGridContext<ITypedListValue>()
        {
            LookupValueMember = null,
        };

        // For multi-language lists the display goes one level deeper, to
        // VisualValue.TextOrNoDescription, instead of VisualValue itself.
        if (dataType == NorrorelDataType.MultiLanguageTextFieldList)
        {
            context.LookupDisplayMember = $"{nameof(ITypedListValue.VisualValue)}.{nameof(MultiLanguageText.TextOrNoDescription)}";
        }
        else
        {
            context.LookupDisplayMember = nameof(ITypedListValue.VisualValue);
        }

        // Defaults are applied before any column is added, and the simple-lookup column below
        // reuses the LookupDisplayMember set just above.
        context.ApplyDefaultsForLookUp(field.SimpleLookUp);

        if (field.SimpleLookUp)
        {
            context.AddFieldLabel(NorrorelTranslateToken.Value, context.LookupDisplayMember).WithWidthInStars();
        }
        else
        {
            if (dataType.IsParameterDataType)
            {
                // One-way binding keeps the combined code and value text display-only, so edits
                // are not written back through it.
                context.AddFieldLabel(NorrorelTranslateToken.Empty, x => x.CodeValueDisplayValue).WithWidthInStars().WithIsOneWayBinding(true);
                context.ShowColumnHeaders = false;
            }
            else
            {
                context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);

                if (dataType == NorrorelDataType.NumericFieldList || dataType == NorrorelDataType.PriceFieldList)
                {
                    // numberOfDecimalsBindingPath is null for the standard list templates and is
                    // set to NumberOfDecimals only for the decimals template built in the
                    // constructor.
                    context.AddFieldNumeric(NorrorelTranslateToken.Field_Value, nameof(ITypedListValue.VisualValue), false, numberOfDecimalsBindingPath);
                }
                else if (dataType == NorrorelDataType.MultiLanguageTextFieldList)
                {
                    context.AddFieldLabel(NorrorelTranslateToken.Field_Value, $"{nameof(ITypedListValue.VisualValue)}.{nameof(MultiLanguageText.TextOrNoDescription)}");
                }
                else
                {
                    context.AddFieldLabel(NorrorelTranslateToken.Field_Value, nameof(ITypedListValue.VisualValue));
                }
            }
        }

        // Saved layouts for both the list grid and the lookup editor come from the field, so every
        // context built for one field shares them.
        context.UserSettings = field.SettingForListValuesGrid;
        context.UserSettingsForLookupEdit = field.SettingForListValuesLookup;

        return context;
    }

    /// <summary>
    /// Lookup context for lists of NorrorelEnum, showing each item's DisplayValue in a single
    /// column.
    /// </summary>
    private INorrorelGridContext CreateEnumListValuesContext(NorrorelGridField field)
    {
        var context = new NorrorelGridContext<NorrorelEnum>()
        {
            LookupValueMember = null,
            LookupDisplayMember = nameof(NorrorelEnum.DisplayValue)
        };

        context.ApplyDefaultsForLookUp(field.SimpleLookUp);
        context.AddFieldLabel(NorrorelTranslateToken.Value, context.LookupDisplayMember).WithWidthInStars();

        // The filter is a delegate, so field.LookupListFilter is read each time the filter is
        // evaluated, not captured once here.
        context.DynamicFixedFilter = () => field.LookupListFilter;
        return context;
    }

    /// <summary>
    /// Same shape as the enum context, but it displays TranslateToken.TokenTranslatedValue of each
    /// IHasTranslateToken item and filters by the field's LookupListFilter.
    /// </summary>
    private INorrorelGridContext CreateIHasTranslateTokenListValuesContext(NorrorelGridField field)
    {
        var context = new NorrorelGridContext<IHasTranslateToken>()
        {
            LookupValueMember = null,
            LookupDisplayMember = $"{nameof(IHasTranslateToken.TranslateToken)}.{nameof(NorrorelTranslateToken.TokenTranslatedValue)}"
        };

        context.ApplyDefaultsForLookUp(field.SimpleLookUp);
        context.AddFieldLabel(NorrorelTranslateToken.Value, context.LookupDisplayMember).WithWidthInStars();

        context.DynamicFixedFilter = () =>  field.LookupListFilter;
        return context;
    }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        // The direct cast requires the grid to pass GridCellData; any other item type throws.
        var gridCellData = (GridCellData)item;
        var row = gridCellData.RowData.Row;

        if (row == null)
        {
            return _emptyTemplate;
        }

        // Evaluate the type binding path on the row object
        var dataType = row.GetNestedPropValue(_field.TypeBindingPath) as NorrorelDataType;

        // The `as` cast also yields null when the property holds something other than a
        // NorrorelDataType, and that case gets the empty template too.
        if (dataType == null)
        {
            return _emptyTemplate;
        }

        // Check if cell decorator needs decoration
        bool needsDecoration = _field.GridCellDecorator != null &&
                             _field.GridCellDecorator.Decorator(new RowCellValue(row, gridCellData.Value)) != null;

        // Check for special cases that need special templates
        DataTemplate? specialTemplate = GetDecimalTemplateIfApplicable(row, dataType, needsDecoration);
        // needsDecoration is computed once and passed to both helpers, so the decorator runs once
        // per selection even when a special template wins.
        if (specialTemplate != null)
        {
            return specialTemplate;
        }

        // The enum check cannot clash with the decimals check: that one needs numeric or price
        // lists, this one text lists.
        specialTemplate = GetEnumTextFieldTemplateIfApplicable(row, dataType, needsDecoration);
        if (specialTemplate != null)
        {
            return specialTemplate;
        }

        // Use standard template selection based on decoration needs
        var selectedTemplate = needsDecoration
            ? _decoratedTemplates.GetValueForKey(dataType)
            : _optimizedTemplates.GetValueForKey(dataType);

        // A null result from the dictionary lookup falls back to the empty template.
        return selectedTemplate ?? _emptyTemplate;
    }

    /// <summary>
    /// Returns the decimals template only when the type is a numeric or price list, a list-values
    /// path is set, the path yields a non-empty IList, and its first item is IHasDecimals.
    /// Otherwise it returns null and SelectTemplate moves on. Example: a PriceFieldList row whose
    /// list holds two IHasDecimals items gets the decimals template, while the same row with an
    /// empty list gets null.
    /// </summary>
    private DataTemplate? GetDecimalTemplateIfApplicable(object rowItem, NorrorelDataType dataType, bool needsToBeDecorated)
    {
        if (dataType != NorrorelDataType.NumericFieldList && dataType != NorrorelDataType.PriceFieldList)
        {
            return null;
        }

        // Without a list-values path there is no list to inspect, so the standard template
        // applies.
        if (String.IsNullOrWhiteSpace(_field.ListValuesBindingPath))
        {
            return null;
        }

        // Evaluate the list values binding path
        var listValuesCollection = rowItem.GetNestedPropValue(_field.ListValuesBindingPath);

        if (listValuesCollection == null)
        {
            return null;
        }

        // Check if it's a collection (IList)
        if (listValuesCollection is not IList listValues || listValues.Count == 0)
        {
            return null;
        }

        // Check type of first item to determine if it supports decimals
        if (listValues[0].GetType().Is<IHasDecimals>())
        {
            // Only the first item is checked, so the whole list is taken to share its type; a null
            // first item makes GetType throw.
            return needsToBeDecorated
                ? _decoratedNumericFieldListWithDecimalsTemplate
                : _optimizedNumericFieldListWithDecimalsTemplate;
        }

        return null;
    }

    /// <summary>
    /// Same checks as the decimals helper, but for TextFieldList rows. It picks the enum template
    /// or the translate-token template from the first list item, or returns null.
    /// </summary>
    private DataTemplate? GetEnumTextFieldTemplateIfApplicable(object rowItem, NorrorelDataType dataType, bool needsToBeDecorated)
    {
        if (dataType != NorrorelDataType.TextFieldList)
        {
            return null;
        }

        if (String.IsNullOrWhiteSpace(_field.ListValuesBindingPath))
        {
            return null;
        }

        // Evaluate the list values binding path
        var listValuesCollection = rowItem.GetNestedPropValue(_field.ListValuesBindingPath);

        if (listValuesCollection == null)
        {
            return null;
        }

        // Check if it's a collection (IList)
        if (listValuesCollection is not IList listValues || listValues.Count == 0)
        {
            return null;
        }

        // Check type of first item to determine if it is an enum or a translatable item
        if (listValues[0].GetType().Is<NorrorelEnum>())
        {
            return needsToBeDecorated
                ? _decoratedEnumFieldListTemplate
                : _optimizedEnumFieldListTemplate;
        }

        // Tested after NorrorelEnum, so an item that is both a NorrorelEnum and IHasTranslateToken
        // gets the enum template.
        if (listValues[0] is IHasTranslateToken)
        {
            return needsToBeDecorated
                ? _decoratedHasTranslateTokenFieldListTemplate
                : _optimizedHasTranslateTokenFieldListTemplate;
        }

        // Any other item type falls through to the standard TextFieldList lookup template.
        return null;
    }
}
