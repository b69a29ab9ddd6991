/*
 * Renders a composition (categories and ingredients) as an HTML label string, either as one
 * continuous sentence or as a table of rows and columns. BuildLabelString picks the mode from the
 * layout settings, merges categories and ingredients into one list sorted by two configured
 * levels, and passes it to CreateContinuousMixed or CreateColumnsMixed. Both paths end in
 * CreateCategory and CreateIngredient, which recurse into split sublists. Rendering an ingredient
 * description also registers its non-inline addenda as footnotes in FootnoteInfoByLibraryId, so
 * footnote text must be built only after every item has been rendered. Multi-language text is made
 * by rendering each language on its own, dropping blank and repeated results, and joining the rest
 * with the print settings' language separator.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Helpers;
using static Bestmix.Domain.NorrorelEnums.LayoutComponentFieldOrder;
using static Bestmix.Domain.NorrorelEnums.LayoutComponentDeclarationIngredientsAndCategoriesFormat;
using static Bestmix.Domain.NorrorelEnums.LayoutComponentFormat;
using static Bestmix.Domain.NorrorelEnums.LayoutComponentDeclareAs;
using static Bestmix.Domain.NorrorelEnums.LayoutComponentUseFontFrom;
using static Bestmix.Domain.DomainTypes.BestmixDomainType;

namespace Bestmix.Reporting.Labeling.Builders.Html;

/// <summary>
/// Footnote state lives on the instance: FootnoteCounter and FootnoteInfoByLibraryId are filled
/// during rendering, and BuildLabelString clears only Builder, not these two.
/// </summary>
public class LabelHtmlBuilderComposition : LabelHtmlBuilderBase
{
    private readonly LayoutComponentCompositionData _layoutComponentCompositionData;
    /// <summary>
    /// Drives nearly every choice below: continuous or table mode, sort levels, delimiters, value
    /// rounding, field order and column layout.
    /// </summary>
    private readonly LayoutSettingsComposition _layoutSettingsComposition;

    /// <summary>
    /// True for the Continuous format. Besides picking sentence mode in BuildLabelString, it makes
    /// CreateCategory and CreateIngredient print a value inline whenever the item's PrintValue is
    /// set, even outside a sublist.
    /// </summary>
    private bool _isContinuous => _layoutSettingsComposition.Format == Continuous.Name;
    /// <summary>
    /// When true, descriptions pass through RichTextParser.ReplaceAllergenStyling, and the allergen
    /// bold, italic and underline helpers receive it as their extra argument.
    /// </summary>
    public bool ParseForTotalXml { get; set; }

    /// <summary>
    /// Count of distinct footnotes registered so far. The n-th new footnote gets a symbol of n
    /// asterisks, so the third one is "***".
    /// </summary>
    private int FootnoteCounter { get; set; } = 0;
    /// <summary>
    /// Keyed by the addenda library id, so one addendum referenced by several ingredients produces
    /// a single footnote with one shared symbol.
    /// </summary>
    public Dictionary<int, FootnoteHtmlInfo> FootnoteInfoByLibraryId { get; set; } = new();

    /// <summary>
    /// Print settings and the optional override style go to the base class. The override style is
    /// later used for font and alignment in BuildLabelString.
    /// </summary>
    public LabelHtmlBuilderComposition(LayoutComponentCompositionData layoutComponentCompositionData, LayoutSettingsComposition layoutSettingsComposition, LabelStyle overrideStyle = null) : base(layoutComponentCompositionData.PrintSettings, overrideStyle)
    {
        _layoutComponentCompositionData = layoutComponentCompositionData;
        _layoutSettingsComposition = layoutSettingsComposition;
    }

    /// <summary>
    /// Returns the finished HTML for the whole composition. soloComponent decides whether alignment
    /// from the override style is applied to the result.
    /// </summary>
    public override string BuildLabelString(bool soloComponent = true)
    {
        Builder.Clear();

        // Continuous mode writes start text, the items joined by delimiters, the end character and
        // the footnotes as one flowing text.
        if (_isContinuous)
        {
            // Categories and ingredients are merged into one object sequence so that the Level1
            // and Level2 ordering can interleave both kinds.
            var mixed = _layoutComponentCompositionData.Categories.Cast<object>().Union(_layoutComponentCompositionData.Ingredients);
            mixed = mixed.OrderBy(_layoutSettingsComposition.Level1, _layoutSettingsComposition.Level1Ascending)
                .ThenBy(_layoutSettingsComposition.Level2, _layoutSettingsComposition.Level2Ascending);
            
            // The start text is rendered in every site language and written even when there are no
            // items.
            Builder.AddHtml(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsComposition.StartText, AllLanguageIds, false));
            Builder.AddHtml(CreateContinuousMixed(mixed, AllLanguageIds));
            // The end character is added only when the composition has data, so an empty
            // composition does not print a stray terminator.
            if (_layoutComponentCompositionData.HasData)
                Builder.AddHtml(_layoutSettingsComposition.EndCharacter);

            // The footnote text must be built after CreateContinuousMixed. Rendering the
            // ingredients is what fills FootnoteInfoByLibraryId, so calling it earlier would
            // return nothing.
            var footnoteText = CreateFootNodeText();
            if (!string.IsNullOrWhiteSpace(footnoteText))
            {
                Builder.AddNewLine();
                Builder.AddHtml(footnoteText);
            }
        }
        else
        {
            // A hierarchical table is used only when both settings match: declaring as ingredients
            // and categories, and using the hierarchical table format.
            var isHierarchicalTable = _layoutSettingsComposition.DeclareAs == DeclarationIngredientsAndCategories.Name
                && _layoutSettingsComposition.DeclarationIngredientsAndCategoriesFormat == HierarchicalTable.Name;

            if (isHierarchicalTable)
            {
                // The tree is flattened into a list in depth-first order. Each item carries its
                // IndentationLevel, so the table can indent child rows.
                var hierarchicalRows = new LinkedList<object>();
                CreateHierarchicalRowsRecursive(hierarchicalRows, null, 0, _layoutComponentCompositionData.Ingredients, _layoutComponentCompositionData.Categories);
                Builder.AddHtml(CreateColumnsMixed(hierarchicalRows.ToList(), true));
            }
            else
            {
                // For a flat table, sublists of split items are rendered inside the description
                // cell by CreateCategory and CreateIngredient instead of getting rows of their
                // own.
                var mixed = _layoutComponentCompositionData.Categories.Cast<object>().Union(_layoutComponentCompositionData.Ingredients);
                mixed = mixed.OrderBy(_layoutSettingsComposition.Level1, _layoutSettingsComposition.Level1Ascending)
                    .ThenBy(_layoutSettingsComposition.Level2, _layoutSettingsComposition.Level2Ascending);
                Builder.AddHtml(CreateColumnsMixed(mixed.ToList(), false));
            }
        }

        var result = Builder.ToString();

        // The label definition's font is used only when the settings ask for it and an override
        // style was given. In every other case the composition's own LabelStyle applies.
        if (_layoutSettingsComposition.UseFontFrom == Bestmix.Domain.NorrorelEnums.LayoutComponentUseFontFrom.LabelDefinition.Name && OverrideStyle != null)
            result = result.ApplyStyle(OverrideStyle);
        else
            result = result.ApplyStyle(_layoutSettingsComposition.LabelStyle);

        // OverrideStyle?.Alignment passes null when no override style exists.
        if (soloComponent)
            result = result.ApplyAlignment(OverrideStyle?.Alignment);

        return result;
    }

    /// <summary>
    /// Appends items and their descendants to hierarchicalRows in depth-first order and sets each
    /// item's IndentationLevel. For example, ingredient A with child ingredients B (which has child
    /// C) and D becomes A(0), B(1), C(2), D(1).
    /// </summary>
    private void CreateHierarchicalRowsRecursive(LinkedList<object> hierarchicalRows, LinkedListNode<object> previouslyAddedItemIndex, int indentationLevel, List<LayoutComponentCompositionData.Ingredient> ingredients, List<LayoutComponentCompositionData.Category> categories = null)
    {
        // Stops the recursion at leaf items. The categories argument may be null, since category
        // children are called without it, and IsNullOrEmpty covers that case.
        if (ingredients.Count == 0 && categories.IsNullOrEmpty())
            return;

        // Without a categories list only ingredients are sorted. Otherwise both kinds are merged
        // so the configured sort levels can interleave them.
        var items = categories == null
            ? ingredients.Cast<object>()
            : ingredients.Cast<object>().Union(categories);
        items = items.OrderBy(_layoutSettingsComposition.Level1, _layoutSettingsComposition.Level1Ascending)
            .ThenBy(_layoutSettingsComposition.Level2, _layoutSettingsComposition.Level2Ascending);

        foreach (LayoutComponentCompositionData.IDeclarationInformation item in items)
        {
            // This writes into the shared data object itself, so the level stays on the item after
            // this build.
            item.IndentationLevel = indentationLevel;

            // The node passed in is always the current tail: either the parent that was just
            // added, or null after a sibling's subtree. So AddAfter and AddLast both append, and
            // the list grows in pre-order.
            previouslyAddedItemIndex = previouslyAddedItemIndex != null
                ? hierarchicalRows.AddAfter(previouslyAddedItemIndex, item)
                : hierarchicalRows.AddLast(item);
            
            switch (item)
            {
                case LayoutComponentCompositionData.Ingredient ingredient:
                    // Children of an ingredient include both its ingredients and its categories.
                    // After the subtree returns, the marker is reset so the next sibling goes
                    // after that whole subtree.
                    CreateHierarchicalRowsRecursive(hierarchicalRows, previouslyAddedItemIndex, indentationLevel + 1, ingredient.Ingredients, ingredient.Categories);
                    previouslyAddedItemIndex = null;
                    break;
                case LayoutComponentCompositionData.Category category:
                    // Categories pass only their ingredients, so the categories argument becomes
                    // null in the recursive call.
                    CreateHierarchicalRowsRecursive(hierarchicalRows, previouslyAddedItemIndex, indentationLevel + 1, category.Ingredients);
                    previouslyAddedItemIndex = null;
                    break;
            }
        }
    }

    /// <summary>
    /// Joins ingredients as a sentence fragment. Every item except the last two is followed by the
    /// normal delimiter, and the second-to-last is followed by the multi-language end delimiter.
    /// For items A, B and C this gives "A{Delimiter}B{EndDelimiter}C". With asCategorySublist set,
    /// the sublist delimiters are used instead.
    /// </summary>
    private string CreateContinuousIngredients(List<LayoutComponentCompositionData.Ingredient> ingredients, IEnumerable<int> languageIds, bool asCategorySublist)
    {
        var result = new System.Text.StringBuilder();

        var count = ingredients.Count();
        for (var index = 0; index < count; index++)
        {
            result.Append(CreateIngredient(ingredients[index], languageIds, asCategorySublist, false));

            // Nothing is appended after the last item. A single item gets no delimiter at all,
            // because count - 2 is then negative.
            if (index < count - 2)
            {
                result.Append(asCategorySublist ? _layoutSettingsComposition.SublistDelimiter : _layoutSettingsComposition.Delimiter);
            }

            if (index == count - 2)
            {
                result.Append(CreateConcatMultiLanguageFromMultiLanguageText(asCategorySublist ? _layoutSettingsComposition.SublistEndDelimiter : _layoutSettingsComposition.EndDelimiter, languageIds, false));
            }
        }

        return result.ToString();
    }

    /// <summary>
    /// Same joining rule as CreateContinuousIngredients, but for the top-level mixed list, always
    /// with the main Delimiter and EndDelimiter and without sublist flags.
    /// </summary>
    private string CreateContinuousMixed(IEnumerable<object> mixedCategoriesAndIngredients, IEnumerable<int> languageIds)
    {
        var items = mixedCategoriesAndIngredients.ToArray();
        var result = new System.Text.StringBuilder();
        
        for (int i = 0; i < items.Length; i++)
        {
            var item = items[i];
            if (item is LayoutComponentCompositionData.Category category)
                result.Append(CreateCategory(category, languageIds, false, false));
            else if (item is LayoutComponentCompositionData.Ingredient ingredient)
                result.Append(CreateIngredient(ingredient, languageIds, false, false));

            // Delimiters depend only on the position, so an object that is neither a category nor
            // an ingredient would add nothing itself but would still be followed by a delimiter.
            if (i < items.Length - 2)
                result.Append(_layoutSettingsComposition.Delimiter);

            if (i == items.Length - 2)
                result.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsComposition.EndDelimiter, languageIds, false));
        }
        
        return result.ToString();
    }
    
    /// <summary>
    /// Adapts the mixed list to CreateColumnsTable, which works by row index. Each getter maps an
    /// index back to the item and switches on its type, and any other type throws
    /// ArgumentException.
    /// </summary>
    private string CreateColumnsMixed(List<object> mixedCategoriesAndIngredients, bool isHierarchical)
    {
        // In hierarchical mode, child rows already show the structure, so categories print only
        // their description, and ingredients print their description with addenda but without
        // value or sublist text. In flat mode the full category or ingredient rendering is used,
        // including split sublists.
        Func<int, IEnumerable<int>, string> descriptionGetter = (index, languages) =>
        {
            switch (mixedCategoriesAndIngredients[index])
            {
                case LayoutComponentCompositionData.Category category:
                    if (isHierarchical)
                        return CreateConcatMultiLanguageFromTextArray(category.ActualDescriptions, languages);

                    return CreateCategory(category, languages, false, false);
                case LayoutComponentCompositionData.Ingredient ingredient:
                    if (isHierarchical)
                        return CreateConcatMultiLanguageFromTextArrayWithAddenda(ingredient, languages);

                    return CreateIngredient(ingredient, languages, false, false);
                default:
                    throw new ArgumentException("CreateColumnsMixed argument can only contains categories & ingredients");
            }
        };

        // Values are converted to double for CreateValue. Whether a value is shown is decided
        // separately by printValueGetter.
        Func<int, double> valueGetter = (i) =>
        {
            switch (mixedCategoriesAndIngredients[i])
            {
                case LayoutComponentCompositionData.Category category:
                    return (double)category.Value;
                case LayoutComponentCompositionData.Ingredient ingredient:
                    return (double)ingredient.Value;
                default:
                    throw new ArgumentException("CreateColumnsMixed argument can only contains categories & ingredients");
            }
        };

        Func<int, bool> printValueGetter = (i) =>
        {
            switch (mixedCategoriesAndIngredients[i])
            {
                case LayoutComponentCompositionData.Category category:
                    return category.PrintValue;
                case LayoutComponentCompositionData.Ingredient ingredient:
                    return ingredient.PrintValue;
                default:
                    throw new ArgumentException("CreateColumnsMixed argument can only contains categories & ingredients");
            }
        };

        // Every item must implement IDeclarationInformation. In the flat table, the level is
        // whatever the item already holds, since only the hierarchical path sets it.
        Func<int, int> indentationLevelGetter = (i) =>
        {
            return ((LayoutComponentCompositionData.IDeclarationInformation)mixedCategoriesAndIngredients[i]).IndentationLevel;
        };

        // Categories leave allergen and origin cells empty. For ingredients, typeName picks the
        // allergen or origin renderer, and any other name throws.
        Func<int, IEnumerable<int>, string, string> allergenOrOriginInfoGetter = (index, languages, typeName) =>
        {
            switch (mixedCategoriesAndIngredients[index])
            {
                case LayoutComponentCompositionData.Category:
                    return string.Empty;
                case LayoutComponentCompositionData.Ingredient ingredient:
                {
                    if (typeName == Allergen.Name)
                        return CreateAllergenCellContent(ingredient, languages);

                    if (typeName == Origin.Name)
                        return CreateOriginCellContent(ingredient, languages);

                    throw new ArgumentException("TypeName argument can only be Allergen or Origin");
                }
                default:
                    throw new ArgumentException("CreateColumnsMixed argument can only contains categories & ingredients");
            }
        };

        // Parameter cells are empty for categories. For ingredients, parameterCode selects which
        // parameter info is shown.
        Func<int, IEnumerable<int>, string, string> parameterInfoGetter = (index, languages, parameterCode) =>
        {
            switch (mixedCategoriesAndIngredients[index])
            {
                case LayoutComponentCompositionData.Category:
                    return string.Empty;
                case LayoutComponentCompositionData.Ingredient ingredient:
                    return CreateParameterCellContent(ingredient, languages, parameterCode);
                default:
                    throw new ArgumentException("CreateColumnsMixed argument can only contains categories & ingredients");
            }
        };

        // The list count is the number of data rows the position matrix has to place.
        return CreateColumnsTable(mixedCategoriesAndIngredients.Count, descriptionGetter, valueGetter, printValueGetter, indentationLevelGetter, allergenOrOriginInfoGetter, parameterInfoGetter);
    }

    /// <summary>
    /// Builds the HTML table. The position matrix places data rows side by side in NumberOfColumns
    /// groups, and each filled cell of the matrix becomes one group of table cells built by
    /// CreateTableRowCells.
    /// </summary>
    private string CreateColumnsTable(
        int numberOfDataRows,
        Func<int, IEnumerable<int>, string> descriptionGetter,
        Func<int, double> valueGetter,
        Func<int, bool> printValueGetter,
        Func<int, int> indentationLevelGetter,
        Func<int, IEnumerable<int>, string, string> allergenOrOriginInfoGetter,
        Func<int, IEnumerable<int>, string, string> parameterInfoGetter
        )
    {
        var lb = new LabelHtmlTableBuilder();
        // Matrix entries are data-row indexes or null. Null marks an empty slot, for example when
        // the row count does not divide evenly by the number of column groups.
        var layoutMatrix = CreatePositionMatrixForColumns(numberOfDataRows, _layoutSettingsComposition.NumberOfColumns);

        var tableWidth = CalculateTableWidth();
        lb.AddTableStart(tableWidth);

        for (var rowIndex = 0; rowIndex < layoutMatrix.GetLength(0); rowIndex++)
        {
            lb.AddTableRowStart();

            for (var columnIndex = 0; columnIndex < layoutMatrix.GetLength(1); columnIndex++)
            {
                var valuePositionIndex = layoutMatrix[rowIndex, columnIndex];
                // Empty slots emit no cells at all, so the last table row can end up shorter than
                // the others.
                if (!valuePositionIndex.HasValue)
                    continue;

                // Descriptions and the allergen, origin and parameter cells are passed as lambdas
                // so CreateTableRowCells can ask for them with one language or with all of them.
                // valuePositionIndex is declared inside the loop, so each lambda keeps its own
                // index.
                CreateTableRowCells(lb
                    , languages => descriptionGetter(valuePositionIndex.Value, languages)
                    , valueGetter(valuePositionIndex.Value)
                    , printValueGetter(valuePositionIndex.Value)
                    , indentationLevelGetter(valuePositionIndex.Value)
                    , (languages, typeName) => allergenOrOriginInfoGetter(valuePositionIndex.Value, languages, typeName)
                    , (languages, parameterCode) => parameterInfoGetter(valuePositionIndex.Value, languages, parameterCode));
            }

            lb.AddTableRowEnd();
        }

        // This runs after all rows, because rendering the descriptions above is what registers the
        // footnotes.
        var footnoteText = CreateFootNodeText();
        if (!string.IsNullOrWhiteSpace(footnoteText))
        {
            lb.AddTableRowStart();
            // The footnote gets its own row whose single cell spans the table through a large
            // colspan.
            lb.AddHtml("<td colspan=100>" + CreateFootNodeText() + "</td>");
            lb.AddTableRowEnd();
        }
        lb.AddTableEnd();

        var result = lb.ToString();
        return result;

    }
    
    /// <summary>
    /// Emits one data row's cells in the order given by each shown column's Sequence. Standard
    /// columns and shown parameter columns are mixed into one sorted list.
    /// </summary>
    private void CreateTableRowCells(LabelHtmlTableBuilder lb, Func<IEnumerable<int>, string> descriptionGetter, double value, bool shouldPrintValue, int indentationLevel, Func<IEnumerable<int>, string, string> allergenOrOriginInfoGetter, Func<IEnumerable<int>, string, string> parameterInfoGetter)
    {
        // Only the standard columns marked Show take part. Whether the allergen and origin columns
        // actually print is checked again in the switch.
        var columns = new List<LayoutComponentColumnOrder>
        {
            _layoutSettingsComposition.DescriptionColumnOrder, _layoutSettingsComposition.ValueColumnOrder, _layoutSettingsComposition.UnitColumnOrder, _layoutSettingsComposition.AllergensColumnOrder, _layoutSettingsComposition.OriginsColumnOrder
        }.Where(x => x.Show).ToList();

        _layoutSettingsComposition.ParameterColumnOrders.Where(x => x.Show).ForEach(x => columns.Add(x));

        columns = columns.OrderBy(x => x.Sequence).ToList();

        foreach (var column in columns)
        {
            switch (column)
            {
                // Cases compare column objects against the settings' own column instances, so the
                // first matching case wins. A column that matches no case, such as allergens while
                // PrintAllergenAsColumn is off, emits no cell at all.
                case var _ when column == _layoutSettingsComposition.UnitColumnOrder:
                    // The unit column always shows "%" when the value is printed. It stays empty,
                    // but still present, when the value is hidden.
                    lb.AddTableCell(
                        shouldPrintValue ? "%" : null,
                        column.Width,
                        column.AlignmentEnum);
                    break;
                case var _ when column == _layoutSettingsComposition.ValueColumnOrder:
                    // showUnit is false here because the unit has its own column.
                    lb.AddTableCell(
                        shouldPrintValue ? CreateValue(value, false, AllLanguageIds) : null,
                        column.Width,
                        column.AlignmentEnum);
                    break;
                case var _ when column == _layoutSettingsComposition.DescriptionColumnOrder:
                    // With separate language columns the description is rendered once per site
                    // language, one cell each. Otherwise all languages are joined into a single
                    // cell.
                    if (_layoutSettingsComposition.SeparateLanguageColumns)
                    {
                        foreach (var siteLanguageId in AllLanguageIds.ToArray())
                        {
                            lb.AddTableCell(
                                descriptionGetter(new[] {siteLanguageId}),
                                column.Width,
                                column.AlignmentEnum,
                                false,
                                indentationLevel);
                        }
                    }
                    else
                    {
                        lb.AddTableCell(
                            descriptionGetter(AllLanguageIds),
                            column.Width,
                            column.AlignmentEnum,
                            false,
                            indentationLevel);
                    }
                    break;
                case var _ when column == _layoutSettingsComposition.AllergensColumnOrder && _layoutSettingsComposition.PrintAllergenAsColumn:
                    lb.AddTableCell(
                        allergenOrOriginInfoGetter(AllLanguageIds, Allergen.Name),
                        column.Width,
                        column.AlignmentEnum);
                    break;
                case var _ when column == _layoutSettingsComposition.OriginsColumnOrder && _layoutSettingsComposition.PrintOriginAsColumn:
                    lb.AddTableCell(
                        allergenOrOriginInfoGetter(AllLanguageIds, Origin.Name),
                        column.Width,
                        column.AlignmentEnum);
                    break;
                // ParameterPosition is 1-based in the settings. ElementAtOrDefault returns null
                // for a position past SequencedParameterCodes, and that null is then passed on as
                // the parameter code.
                case ParameterLayoutComponentColumnOrder parameterColumnOrder when parameterColumnOrder.Show && _layoutSettingsComposition.PrintParametersAsColumn:
                    var parameterCode = _layoutComponentCompositionData.SequencedParameterCodes.ElementAtOrDefault((int)parameterColumnOrder.ParameterPosition! - 1);
                    lb.AddTableCell(
                        parameterInfoGetter(AllLanguageIds, parameterCode),
                        column.Width,
                        column.AlignmentEnum);
                    break;
            }
        }
    }

    /// <summary>
    /// Sums the widths of the printed columns for one group and multiplies by NumberOfColumns.
    /// Example: description 40, value 10, unit 5, allergens printed at 20, 3 languages in separate
    /// columns gives 40 + 10 + 5 + (3 - 1) * 40 + 20 = 155, and with 2 groups 310.
    /// </summary>
    private int CalculateTableWidth()
    {
        var descriptionWidth = _layoutSettingsComposition.DescriptionColumnOrder.Show ? _layoutSettingsComposition.DescriptionColumnOrder.Width : 0;
        var valueWidth = _layoutSettingsComposition.ValueColumnOrder.Show ? _layoutSettingsComposition.ValueColumnOrder.Width : 0;
        var unitWidth = _layoutSettingsComposition.UnitColumnOrder.Show ? _layoutSettingsComposition.UnitColumnOrder.Width : 0;
        // Allergen and origin widths count only when they are printed as columns, regardless of
        // their Show flag. Parameter widths count shown columns only, and only when parameters are
        // printed as columns.
        var allergenWidth = _layoutSettingsComposition.PrintAllergenAsColumn ? _layoutSettingsComposition.AllergensColumnOrder.Width : 0;
        var originWidth = _layoutSettingsComposition.PrintOriginAsColumn ? _layoutSettingsComposition.OriginsColumnOrder.Width : 0;
        var parameterWidth = _layoutSettingsComposition.PrintParametersAsColumn ? _layoutSettingsComposition.ParameterColumnOrders.Where(x => x.Show).Sum(x => x.Width) : 0;
        // Despite its name, this holds a width: the extra description columns beyond the first
        // when each language has its own column.
        var languageCount = _layoutSettingsComposition.SeparateLanguageColumns ? (AllLanguageIds.Count() - 1) * descriptionWidth : 0;

        var singleTableWidth = descriptionWidth + valueWidth + unitWidth + languageCount + allergenWidth + originWidth + parameterWidth;
        return singleTableWidth * _layoutSettingsComposition.NumberOfColumns;
    }

    #region Create strings

    /// <summary>
    /// Renders a category's description, optionally with its value, and if the category is split,
    /// its ingredients as a sublist. declaredAsProduct selects the product field order that a
    /// product parent passes down.
    /// </summary>
    private string CreateCategory(LayoutComponentCompositionData.Category category, IEnumerable<int> languageIds, bool asSubList, bool declaredAsProduct)
    { 
        var description = CreateConcatMultiLanguageFromTextArray(category.ActualDescriptions, languageIds);

        if (ParseForTotalXml)
            description = RichTextParser.ReplaceAllergenStyling(description);
        
        var stringBuilder = new System.Text.StringBuilder();
        // The sublist field order is used even for top-level categories in continuous mode. The
        // main FieldOrder is never read for categories unless asSubList is true.
        var fieldOrder = declaredAsProduct ? _layoutSettingsComposition.SublistProductFieldOrder : _layoutSettingsComposition.SublistFieldOrder;

        #region Category Description & Value
        // In continuous mode the value is printed whenever PrintValue is set, before or after the
        // description depending on fieldOrder.
        if (_isContinuous && category.PrintValue)
        {
            var valueString = CreateValue(category.Value, true, languageIds);
            if (fieldOrder == DescriptionValue.Name)
                stringBuilder.Append($"{description} {valueString}");
            else
                stringBuilder.Append($"{valueString} {description}");
        }
        else
        {
            // In table mode a top-level category prints only its description, because the value
            // has its own column.
            if (!asSubList)
                stringBuilder.Append(description);
            else
            {
                if(!category.PrintValue) 
                    stringBuilder.Append($"{description}");
                else
                {
                    var valueString = CreateValue(category.Value, true, languageIds);
                    // asSubList is always true inside this branch, so only the fieldOrder half of
                    // the condition can apply.
                    if ((!asSubList && _layoutSettingsComposition.FieldOrder == DescriptionValue.Name)
                        || (asSubList && fieldOrder == DescriptionValue.Name))
                        stringBuilder.Append($"{description} {valueString}");
                    else 
                        stringBuilder.Append($"{valueString} {description}");
                }
            }
        }

        #endregion
        
        // A split category's ingredients are sorted by the same two levels and joined with the
        // sublist delimiters. Category sublists always use the plain sublist characters, never the
        // product ones.
        if (category.Split && category.Ingredients.Any())
        {
            stringBuilder.Append(_layoutSettingsComposition.SublistStartCharacter);
            var orderedBy = category.Ingredients.OrderBy(_layoutSettingsComposition.Level1, _layoutSettingsComposition.Level1Ascending)
                .ThenBy(_layoutSettingsComposition.Level2, _layoutSettingsComposition.Level2Ascending);
            stringBuilder.Append(CreateContinuousIngredients(orderedBy.ToList(), languageIds, true));
            stringBuilder.Append(_layoutSettingsComposition.SublistEndCharacter);
        }
        
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Renders an ingredient's description with addenda, its value in continuous mode, and if
    /// split, its child ingredients and categories as a sublist. Child items are rendered
    /// recursively through CreateIngredient and CreateCategory.
    /// </summary>
    private string CreateIngredient(LayoutComponentCompositionData.Ingredient ingredient, IEnumerable<int> languageIds, bool asSubList, bool declaredAsProduct)
    {
        // This call also registers footnotes as a side effect. See CreateFootnoteAddendaSymbol.
        var description = CreateConcatMultiLanguageFromTextArrayWithAddenda(ingredient, languageIds);

        var stringBuilder = new System.Text.StringBuilder();
        var fieldOrder = declaredAsProduct ? _layoutSettingsComposition.SublistProductFieldOrder : _layoutSettingsComposition.SublistFieldOrder;

        #region Ingredient Description (& Value)

        if (_isContinuous && ingredient.PrintValue)
        {
            var valueString = CreateValue(ingredient.Value, true, languageIds);
            // At top level the main FieldOrder decides whether the value comes before or after the
            // description. Inside a sublist the sublist or product field order decides.
            if ((!asSubList && _layoutSettingsComposition.FieldOrder == DescriptionValue.Name)
                || (asSubList && fieldOrder == DescriptionValue.Name))
                stringBuilder.Append($"{description} {valueString}");
            else
                stringBuilder.Append($"{valueString} {description}");
        }
        else
        {
            // Top-level ingredients outside continuous mode show only the description, because
            // tables print the value in its own column.
            if (!asSubList)
                stringBuilder.Append(description);
            else
            {
                if (!ingredient.PrintValue)
                    stringBuilder.Append($"{description}");
                else
                {
                    var valueString = CreateValue(ingredient.Value, true, languageIds);
                    if ((!asSubList && _layoutSettingsComposition.FieldOrder == DescriptionValue.Name)
                        || (asSubList && fieldOrder == DescriptionValue.Name))
                        stringBuilder.Append($"{description} {valueString}");
                    else 
                        stringBuilder.Append($"{valueString} {description}");
                }
            }
        }
        #endregion
        
        #region SubList
        // Categories is read with Any, so it must be non-null here. Ingredient children get the
        // full recursive rendering rather than the category-only ingredient joiner.
        if (ingredient.Split && (ingredient.Ingredients.Any() || ingredient.Categories.Any()))
        {
            // The product variants of the sublist characters are chosen by this ingredient's own
            // DeclaredAsProduct. The same flag is passed to the children so that their field order
            // follows it.
            var openSublistCharacter = ingredient.DeclaredAsProduct ? _layoutSettingsComposition.SublistProductStartCharacter : _layoutSettingsComposition.SublistStartCharacter;
            var sublistDelimiter = ingredient.DeclaredAsProduct ? _layoutSettingsComposition.SublistProductDelimiter : _layoutSettingsComposition.SublistDelimiter;
            var sublistEndDelimiter = ingredient.DeclaredAsProduct ? _layoutSettingsComposition.SublistProductEndDelimiter : _layoutSettingsComposition.SublistEndDelimiter;
            var sublistEndCharacter = ingredient.DeclaredAsProduct ? _layoutSettingsComposition.SublistProductEndCharacter : _layoutSettingsComposition.SublistEndCharacter;
            stringBuilder.Append(openSublistCharacter);
            // Children are merged and sorted the same way as the top level, then joined with the
            // chosen sublist delimiter and end delimiter using the usual rule for the last two
            // items.
            var mixedList = ingredient.Ingredients.Cast<object>().Union(ingredient.Categories);
            var ordered = mixedList.OrderBy(_layoutSettingsComposition.Level1, _layoutSettingsComposition.Level1Ascending)
                .ThenBy(_layoutSettingsComposition.Level2, _layoutSettingsComposition.Level2Ascending).ToList();
            var count = ordered.Count;
            for (int index = 0; index < count; index++)
            {
                if(ordered[index] is LayoutComponentCompositionData.Ingredient subIngredient)
                    stringBuilder.Append(CreateIngredient(subIngredient, languageIds, true, ingredient.DeclaredAsProduct));
                else if(ordered[index] is LayoutComponentCompositionData.Category subCategory)
                    stringBuilder.Append(CreateCategory(subCategory, languageIds, true, ingredient.DeclaredAsProduct));
                
                if (index < count - 2)
                    stringBuilder.Append(sublistDelimiter);

                if (index == count - 2)
                    stringBuilder.Append(CreateConcatMultiLanguageFromMultiLanguageText(sublistEndDelimiter, languageIds, false));
            }

            stringBuilder.Append(sublistEndCharacter);
        }

        #endregion

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Formats a value using the first matching rounding factor. Factors are sorted by Value
    /// ascending, and the first IsSmallerThan factor whose Value is above the value wins. With
    /// bounds 1 and 10: 0.4 uses the bound-1 factor, 5 uses the bound-10 factor, and 25 falls back
    /// to the single factor without IsSmallerThan.
    /// </summary>
    private string CreateValue(double value, bool showUnit, IEnumerable<int> languageIds)
    {
        // The space before "%" is optional, and no unit is added when showUnit is false, as in the
        // table value column.
        var spaceChar = _layoutSettingsComposition.SpaceBetweenValueAndUnit ? " " : "";
        var unit = showUnit ? $"{spaceChar}%" : "";

        var orderedRoundingFactors = _layoutSettingsComposition.RoundingFactors.OrderBy(x => x.Value); 
        
        foreach (var rf in orderedRoundingFactors)
        {
            if (rf.IsSmallerThan && value < rf.Value)
                return CreateValueWithRoundingFactor(value, rf, unit, languageIds);
        }
        
        // Single throws unless exactly one factor is not IsSmallerThan, so the settings need
        // exactly one such fallback factor.
        return CreateValueWithRoundingFactor(value
                                           , orderedRoundingFactors.Single(x => !x.IsSmallerThan)
                                           , unit
                                           ,languageIds);
    }

    /// <summary>
    /// A factor's text, when present for the first requested language, replaces the number
    /// completely and is rendered in all requested languages. Otherwise the value is rounded,
    /// formatted with the factor's decimal bounds and given the unit.
    /// </summary>
    private string CreateValueWithRoundingFactor(double value, CompositionLayoutRoundingFactor rf, string unit, IEnumerable<int> languageIds)
    {
        if (!rf.Text.IsNullOrEmpty() && !rf.Text.GetText(languageIds.First()).IsNullOrEmpty())
           return CreateConcatMultiLanguageFromMultiLanguageText(rf.Text, languageIds, false);

        // Rounding happens before formatting, so MinDecimals and MaxDecimals only control how the
        // rounded number is printed.
        var roundedValue = NumberFormatter.Round(value, rf.RoundingFactor, rf.RoundingMethodEnum);
        var valueAsString = NumberFormatter.ConvertDoubleToString(roundedValue, rf.MinDecimals, rf.MaxDecimals);
        return (valueAsString + unit).SurroundWithZws();
    }

    /// <summary>
    /// Builds an ingredient's description per language, with footnote symbols, inline allergens,
    /// origins, parameters and addenda, and joins the distinct results.
    /// </summary>
    private string CreateConcatMultiLanguageFromTextArrayWithAddenda(LayoutComponentCompositionData.Ingredient ingredient,
        IEnumerable<int> languageIds)
    {
        var uniqueTextForLanguageList = new Collection<string>();
        var allLanguagesList = AllLanguageIds.ToArray();
        var languageList = languageIds.ToArray();
        // Descriptions are indexed by position in AllLanguageIds. When only some languages are
        // requested, each requested id is looked up to find its position. Example: AllLanguageIds
        // 3, 7, 9 and a request for 7 read Descriptions[1].
        var isNotSiteLanguages = languageList.Length != allLanguagesList.Length;
        
        for (var languageIndex = 0; languageIndex < languageList.Length; languageIndex++)
        {
            var languageId = isNotSiteLanguages ? Array.IndexOf(allLanguagesList, languageList[languageIndex]) : languageIndex;
            
            var description = GetIngredientDescription(ingredient, languageId);
            // Called once per language. The first call registers new footnotes and later calls
            // find them in FootnoteInfoByLibraryId, so the counter does not grow per language.
            var footnotesText = CreateFootnoteAddendaSymbol(ingredient);

            
            var allergenText = string.Empty;
            // Allergens, origins and parameters are attached to the description only when their
            // format is Continuous. Otherwise they belong in their own table columns.
            if (_layoutSettingsComposition.FormatAllergensName == Continuous.Name)
                allergenText = CreateInLineAllergens(ingredient, languageList[languageIndex], true);

            var originText = string.Empty;
            if (_layoutSettingsComposition.FormatOriginsName == Continuous.Name)
                originText = CreateInLineOrigins(ingredient, languageList[languageIndex], true);
            
            var addendaText = CreateInLineAddenda(ingredient, languageList[languageIndex]);

            var parameterText = string.Empty;
            if (_layoutSettingsComposition.FormatParametersName == Continuous.Name)
                parameterText = CreateInLineParameters(ingredient, languageList[languageIndex]);
            
            // Fixed order: description, footnote symbols, allergens, origins, parameters, then
            // inline addenda.
            description = $"{description}{footnotesText}{allergenText}{originText}{parameterText}{addendaText}";
            // && binds tighter than ||: blank and repeated texts are dropped, but the literal
            // string of # characters is kept every time it occurs. Example: "Sugar", "Sugar",
            // "Zucker" keeps "Sugar" and "Zucker".
            if (!string.IsNullOrWhiteSpace(description) && !uniqueTextForLanguageList.Contains(description) || description == "###############")
                uniqueTextForLanguageList.Add(description);
        }
        
        // The separator is wrapped with SurroundWithZws before joining the distinct per-language
        // texts.
        var concatDescription = string.Join(PrintSettings.LanguageSeparator.SurroundWithZws(), uniqueTextForLanguageList);
        return concatDescription ?? string.Empty;
    }

    /// <summary>
    /// index is a position in the description array, not a language id. The ENumber option falls
    /// back to the description when the ingredient has no Enumber, and any other setting throws.
    /// </summary>
    private string GetIngredientDescription(LayoutComponentCompositionData.Ingredient ingredient, int index)
    {
        string description = string.Empty;
        
        switch (_layoutSettingsComposition.IngredientDescriptionName)
        {
            case "Description":
                description = ingredient.Descriptions[index];
                break;
            case "ENumber":
                description = ingredient.Enumber ?? ingredient.Descriptions[index];
                break;
            default:
                throw new NotImplementedException("IngredientDescriptionName: " + _layoutSettingsComposition.IngredientDescriptionName + " not implemented. Did you forget to add it in the LabelHtmlBuilderComposition.");
        }
        
        if (ParseForTotalXml)
            description = RichTextParser.ReplaceAllergenStyling(description);
        
        return description;
    }

    /// <summary>
    /// Returns asterisk symbols for the ingredient's non-inline addenda and registers new ones. The
    /// first new library id gets "*" and the second "**", so an ingredient that uses both returns
    /// "* **".
    /// </summary>
    private string CreateFootnoteAddendaSymbol(LayoutComponentCompositionData.Ingredient ingredient)
    {
        var seperatedFootnoteSymbols = new List<string>();
        foreach (var addendaInfo in ingredient.AddendaInfoByLibrary.Where(x => !x.Value.InLineAddenda))
        {
            // A library id that is already known reuses its symbol, whichever ingredient
            // registered it first.
            if (FootnoteInfoByLibraryId.TryGetValue(addendaInfo.Key, out var existingFootnote))
            {
                var existingSymbol = string.Concat(Enumerable.Repeat("*", existingFootnote.FootnoteCount));
                seperatedFootnoteSymbols.Add(existingSymbol);
            }
            else
            {
                // The counter is increased before use, so numbering starts at one asterisk.
                this.FootnoteCounter++;
                var symbol = CreateConcatMultiLanguageFromTextArray(
                    addendaInfo.Value.Addenda,
                    AllLanguageIds
                );

                // {REHYDRATION} is matched case-insensitively as literal text. The footnote keeps
                // the rehydrated value of the first ingredient that registered it.
                if (ingredient.RehydratedValue.HasValue)
                {
                    symbol = Regex.Replace(symbol, "{REHYDRATION}", ingredient.RehydratedVisualValue, RegexOptions.IgnoreCase);
                }
                var newFooterInfo = new FootnoteHtmlInfo { FootnoteCount = this.FootnoteCounter, FootnoteText = symbol };
                FootnoteInfoByLibraryId.Add(addendaInfo.Key, newFooterInfo);

                var footnoteSymbol = string.Concat(Enumerable.Repeat("*", this.FootnoteCounter));
                seperatedFootnoteSymbols.Add(footnoteSymbol);
            }
        }

        // Sorting by length lists symbols from fewest to most asterisks.
        var footnoteSymbols = string.Join(" ", seperatedFootnoteSymbols.OrderBy(x => x.Count()).ToArray());
        return footnoteSymbols;
    }
    
    /// <summary>
    /// Table cell version of the allergens: one rendering per language without start and end
    /// characters, with the same dedupe rule, joined by the language separator.
    /// </summary>
    private string CreateAllergenCellContent(LayoutComponentCompositionData.Ingredient ingredient, IEnumerable<int> languageIds)
    {
        var uniqueTextForLanguageList = new Collection<string>();
        foreach (var languageId in languageIds)
        {
            var allergenText = CreateInLineAllergens(ingredient, languageId, false);

            if (!string.IsNullOrWhiteSpace(allergenText) && !uniqueTextForLanguageList.Contains(allergenText) || allergenText == "###############")
                uniqueTextForLanguageList.Add(allergenText);
        }

        // All is true on an empty collection, so an ingredient without allergens gives an empty
        // cell.
        if (uniqueTextForLanguageList.All(x => string.IsNullOrWhiteSpace(x)))
            return string.Empty;

        var concatDescription = string.Join(PrintSettings.LanguageSeparator.SurroundWithZws(), uniqueTextForLanguageList);
        return concatDescription;
    }

    /// <summary>
    /// Builds the allergen list for one language. It returns empty when allergens are switched off
    /// or there are none. showStartAndEndCharacter is true for inline text and false for table
    /// cells.
    /// </summary>
    private string CreateInLineAllergens(LayoutComponentCompositionData.Ingredient ingredient, int languageId, bool showStartAndEndCharacter)
    {
        if (!_layoutSettingsComposition.PrintAllergens || ingredient.AllergenInfos.Count == 0)
            return string.Empty;

        var stringBuilder = new System.Text.StringBuilder();

        if (showStartAndEndCharacter)
            stringBuilder.Append(_layoutSettingsComposition.AllergenStartCharacter);

        stringBuilder.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsComposition.AllergenStartText, new List<int>{languageId}, false));
        
        var count = ingredient.AllergenInfos.Count();
        for (var index = 0; index < count; index++)
        {
            var value = CreateConcatMultiLanguageFromTextArray(ingredient.AllergenInfos[index].AllergenDisplayValues, new List<int>{languageId});
            // Each allergen is upper-cased first and then wrapped in bold, italics and underline
            // per setting. ParseForTotalXml is passed to each wrapper.
            if (_layoutSettingsComposition.AllergensCapitalized)
                value = value.ToUpper();
            
            value = value.SurroundWithBoldIfNecessary(_layoutSettingsComposition.AllergensInBold, ParseForTotalXml);
            value = value.SurroundWithItalicsIfNecessary(_layoutSettingsComposition.AllergensInItalic, ParseForTotalXml);
            value = value.SurroundWithUnderlineIfNecessary(_layoutSettingsComposition.AllergensUnderlined, ParseForTotalXml);
            
            stringBuilder.Append(value);

            // The usual rule for the last two items: plain delimiter between earlier items,
            // multi-language end delimiter before the last one.
            if (index < count - 2)
                stringBuilder.Append(_layoutSettingsComposition.AllergenDelimiter);

            if (index == count - 2)
                stringBuilder.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsComposition.AllergenEndDelimiter, new List<int>{languageId}, false));
        }
        
        if (showStartAndEndCharacter)
            stringBuilder.Append(_layoutSettingsComposition.AllergenEndCharacter);
        
        return stringBuilder.ToString();
    }
    
    /// <summary>
    /// Origin counterpart of CreateAllergenCellContent, with the same per-language dedupe and empty
    /// result when every text is blank.
    /// </summary>
    private string CreateOriginCellContent(LayoutComponentCompositionData.Ingredient ingredient, IEnumerable<int> languageIds)
    {
        var uniqueTextForLanguageList = new Collection<string>();
        foreach (var languageId in languageIds)
        {
            var originText = CreateInLineOrigins(ingredient, languageId, false);

            if (!string.IsNullOrWhiteSpace(originText) && !uniqueTextForLanguageList.Contains(originText) || originText == "###############")
                uniqueTextForLanguageList.Add(originText);
        }

        if (uniqueTextForLanguageList.All(x => string.IsNullOrWhiteSpace(x)))
            return string.Empty;

        var concatDescription = string.Join(PrintSettings.LanguageSeparator.SurroundWithZws(), uniqueTextForLanguageList);
        return concatDescription;
    }
    
    /// <summary>
    /// Origin counterpart of CreateInLineAllergens, without capitalization or text styling.
    /// </summary>
    private string CreateInLineOrigins(LayoutComponentCompositionData.Ingredient ingredient, int languageId, bool showStartAndEndCharacter)
    {
        if (!_layoutSettingsComposition.PrintOrigins || ingredient.OriginInfos.Count == 0)
            return string.Empty;

        var stringBuilder = new System.Text.StringBuilder();

        if (showStartAndEndCharacter)
            stringBuilder.Append(_layoutSettingsComposition.OriginStartCharacter);

        stringBuilder.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsComposition.OriginStartText, new List<int>{languageId}, false));

        var count = ingredient.OriginInfos.Count();
        for (var index = 0; index < count; index++)
        {
            stringBuilder.Append(CreateConcatMultiLanguageFromTextArray(ingredient.OriginInfos[index].OriginDisplayValues, new List<int>{languageId}));

            if (index < count - 2)
                stringBuilder.Append(_layoutSettingsComposition.OriginDelimiter);

            if (index == count - 2)
                stringBuilder.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsComposition.OriginEndDelimiter, new List<int>{languageId}, false));
        }
        
        if (showStartAndEndCharacter)
            stringBuilder.Append(_layoutSettingsComposition.OriginEndCharacter);

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Builds inline addenda for one language, one segment per display option group, concatenated
    /// in group order. Example: a Parentheses group with "dried" and "organic" gives " (dried,
    /// organic)".
    /// </summary>
    private string CreateInLineAddenda(LayoutComponentCompositionData.Ingredient ingredient, int langId)
    {
        var addendaText = string.Empty;
        
        foreach (var group in ingredient.AddendaInfoByLibrary.Where(x => x.Value.InLineAddenda).GroupBy(x => x.Value.AddendaDisplayOptionName))
        {
            var uniqueAddenda = new List<string>();
            foreach (var keyValuePair in group)
            {
                uniqueAddenda.Add(CreateConcatMultiLanguageFromTextArray(keyValuePair.Value.Addenda, new List<int>{langId}));
            }

            var value = string.Join(", ", uniqueAddenda);

            // Only the two known display options are handled. Any other option name throws
            // ArgumentException.
            switch (group.Key)
            {
                case "NoParentheses":
                    value = value.SurroundWithCharacters(" ", "");
                    break;
                case "Parentheses":
                    value = value.SurroundWithCharacters(" (", ")");
                    break;
                default:
                    throw new ArgumentException("CreateInLineAddenda: AddendaDisplayOption " + group.Key + " is not known, did you forget to add it?");
            }
            
            addendaText += value;
        }

        // The rehydration placeholder is replaced once across the combined text of all groups.
        if (ingredient.RehydratedValue.HasValue)
        {
            addendaText = Regex.Replace(addendaText, "{REHYDRATION}", ingredient.RehydratedVisualValue, RegexOptions.IgnoreCase);
        }
        return addendaText;
    }

    /// <summary>
    /// Table cell content for one parameter code. It returns empty when parameters are off, the
    /// ingredient has none, or no parameter info matches the code case-insensitively.
    /// </summary>
    private string CreateParameterCellContent(LayoutComponentCompositionData.Ingredient ingredient, IEnumerable<int> languageIds, string parameterCode)
    {
        if (!_layoutSettingsComposition.PrintParameters || ingredient.ParameterInfos.Count == 0)
            return string.Empty;

        var parameterInfo = ingredient.ParameterInfos.FirstOrDefault(x => x.ParameterCode.Equals(parameterCode, StringComparison.InvariantCultureIgnoreCase));
        if (parameterInfo == null)
            return string.Empty;

        // Multi-language parameters keep each field's per-language values. Other parameters keep
        // only the distinct values of each field.
        var flattenedList = parameterInfo.IsActualMultiLanguage ? parameterInfo.ParameterFieldListValues.Select(x => x.Item2).ToList() : parameterInfo.ParameterFieldListValues.Select(x => x.Item2.Distinct().ToList()).ToList();

        // Renders the start text and each field's values for one language, joined with the
        // parameter delimiters using the usual rule for the last two items.
        string CreateBase(List<List<string>> flattenedList, int firstLanguageId)
        {
            var stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsComposition.ParameterStartText, new List<int>{firstLanguageId}, false));

            var count = flattenedList.Count();
            for (var i = 0; i < count; i++)
            {
                stringBuilder.Append(CreateConcatMultiLanguageFromTextArray(flattenedList[i].ToArray(), new List<int>{firstLanguageId}));

                if (i < count - 2)
                    stringBuilder.Append(_layoutSettingsComposition.ParameterDelimiter);

                if (i == count - 2)
                    stringBuilder.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsComposition.ParameterEndDelimiter, new List<int>{firstLanguageId}, false));
            }

            var result = stringBuilder.ToString();
            return result;
        }

        // Multi-language parameters are rendered per language and deduplicated like descriptions.
        // Other parameters are rendered once, with the first requested language.
        if (parameterInfo.IsActualMultiLanguage)
        {
            var uniqueTextForLanguageList = new Collection<string>();
            foreach (var languageId in languageIds)
            {
                var parameterText = CreateBase(flattenedList, languageId);

                if (!string.IsNullOrWhiteSpace(parameterText) && !uniqueTextForLanguageList.Contains(parameterText) || parameterText == "###############")
                    uniqueTextForLanguageList.Add(parameterText);
            }

            if (uniqueTextForLanguageList.All(x => string.IsNullOrWhiteSpace(x)))
                return string.Empty;

            var concatDescription = string.Join(PrintSettings.LanguageSeparator.SurroundWithZws(), uniqueTextForLanguageList);
            return concatDescription;
        }
        
        var firstLanguageId = languageIds.First();
        return CreateBase(flattenedList, firstLanguageId);
    }
    
    /// <summary>
    /// Inline parameter text for one language. It covers every parameter info of the ingredient,
    /// not one code, and its start and end characters are always added.
    /// </summary>
    private string CreateInLineParameters(LayoutComponentCompositionData.Ingredient ingredient, int languageId)
    {
        if (!_layoutSettingsComposition.PrintParameters || ingredient.ParameterInfos.Count == 0)
            return string.Empty;

        var stringBuilder = new System.Text.StringBuilder();

        stringBuilder.Append(_layoutSettingsComposition.ParameterStartCharacter);
        stringBuilder.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsComposition.ParameterStartText, new List<int>{languageId}, false));

        // Values of all parameters are flattened into one list without removing duplicates.
        var flattenedList = ingredient.ParameterInfos
            .SelectMany(parameterInfo => parameterInfo.ParameterFieldListValues.Select(x => x.Item2)).ToList();

        var count = flattenedList.Count();
        for (var index = 0; index < count; index++)
        {
            stringBuilder.Append(CreateConcatMultiLanguageFromTextArray(flattenedList[index].ToArray(), new List<int>{languageId}));

            if (index < count - 2)
                stringBuilder.Append(_layoutSettingsComposition.ParameterDelimiter);

            if (index == count - 2)
                stringBuilder.Append(CreateConcatMultiLanguageFromMultiLanguageText(_layoutSettingsComposition.ParameterEndDelimiter, new List<int>{languageId}, false));
        }
        
        stringBuilder.Append(_layoutSettingsComposition.ParameterEndCharacter);
        
        return stringBuilder.ToString();
    }
    
    /// <summary>
    /// Returns each footnote as its asterisk symbol followed by its text and a space, in the
    /// dictionary's enumeration order. It returns empty when there is no data or no footnote was
    /// registered.
    /// </summary>
    private string CreateFootNodeText()
    {
        if (_layoutComponentCompositionData.HasData && FootnoteInfoByLibraryId.Any())
        {
            string result = string.Empty;
            foreach (var footnoteHtmlInfo in FootnoteInfoByLibraryId.Values)
            {
                string footnoteSymbol = string.Concat(Enumerable.Repeat("*", footnoteHtmlInfo.FootnoteCount));
                result = result + footnoteSymbol + footnoteHtmlInfo.FootnoteText + " ";
            }
            return result;
        }
        return string.Empty;
    }
    #endregion
}
