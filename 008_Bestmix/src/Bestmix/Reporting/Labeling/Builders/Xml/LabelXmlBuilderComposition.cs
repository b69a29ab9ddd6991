/*
 * Builds the XML for a composition label component. Categories and ingredients are merged, sorted
 * by the two configured levels and written as numbered nodes, recursing into split ingredients and
 * categories. Ingredient descriptions get footnote markers and in-line addenda appended per
 * language. Footnote markers are allocated while the ingredient nodes are built, recorded in
 * FootnoteInfoByLibraryId with a running FootnoteCounter, and only afterwards written out as a
 * footnote section by CreateFootnoteText. Because of that shared state the footnote section must
 * be built last, and since BuildXmlNode never clears it, a second call on the same instance
 * continues the numbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Utilities;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Reporting.Labeling.Builders.Html;

namespace Bestmix.Reporting.Labeling.Builders.Xml;

public class LabelXmlBuilderComposition : LabelXmlBuilderBase, ILabelBuilder
{
    private readonly LayoutComponentCompositionData _layoutComponentCompositionData;
    private readonly LayoutSettingsComposition      _settings;
    /// <summary>
    /// Column visibility flags are fixed at construction, and nested lists override them (see
    /// asSubList in BuildIngredientNode).
    /// </summary>
    private readonly bool                           _showDescription;
    private readonly bool                           _showValue;
    private readonly bool                           _showUnit;

    /// <summary>
    /// Highest footnote number handed out so far; each new footnote gets one more asterisk than the
    /// previous one. The setter raises a change notification only when the value actually changes.
    /// </summary>
    private int FootnoteCounter
    {
        get => _footnoteCounter;

        set
        {
            if (_footnoteCounter == value) return;

            _footnoteCounter = value;

            NotifyOfPropertyChange(nameof(FootnoteCounter));
        }
    }

    /// <summary>
    /// Footnotes already allocated, keyed by addenda code, so an addenda shared by several
    /// ingredients, or repeated across languages, reuses one number. Assigning a different
    /// dictionary raises a change notification; assigning the same instance does not.
    /// </summary>
    public Dictionary<string, FootnoteXmlInfo> FootnoteInfoByLibraryId
    {
        get => _footnoteInfoByLibraryId;

        set
        {
            if (Equals(_footnoteInfoByLibraryId, value)) return;

            _footnoteInfoByLibraryId = value;

            NotifyOfPropertyChange(nameof(FootnoteInfoByLibraryId));
        }
    }

    private int                                _footnoteCounter       = 0;
    private Dictionary<string, FootnoteXmlInfo> _footnoteInfoByLibraryId = new Dictionary<string, FootnoteXmlInfo>();

    public LabelXmlBuilderComposition(
        LayoutComponentCompositionData layoutComponentCompositionData,
        LayoutComponent                component
    )
        : base(layoutComponentCompositionData.PrintSettings, component)
    {
        _layoutComponentCompositionData = layoutComponentCompositionData;
        _settings                       = component.LayoutSettingsComposition;

        // In continuous format all three columns are forced on; otherwise each follows its
        // column's Show flag.
        var isContinuous = _settings.Format == LayoutComponentFormat.Continuous.Name;
        _showDescription = isContinuous || _settings.DescriptionColumnOrder.Show;
        _showValue       = isContinuous || _settings.ValueColumnOrder.Show;
        _showUnit        = isContinuous || _settings.UnitColumnOrder.Show;
    }

    public string BuildLabelString(bool soloComponent = true)
    {
        return BuildXmlNode().ToSafeXmlString();
    }

    public override XElement BuildXmlNode(int? sequence = null)
    {
        var structureElement = new XElement(CompositionNodeName);

        // The cast to object lets categories and ingredients share one sequence, and Union also
        // drops items that compare equal. The OrderBy/ThenBy overloads take the level settings and
        // their sort directions.
        var data = _layoutComponentCompositionData.Categories.Cast<object>()
            .Union(_layoutComponentCompositionData.Ingredients)
            .OrderBy(_settings.Level1, _settings.Level1Ascending)
            .ThenBy(_settings.Level2, _settings.Level2Ascending);

        // With no column visible the element stays empty: no items, no sequence and no footnote
        // section.
        if (_showDescription || _showValue || _showUnit)
        {
            // Order numbers are 1-based positions in the sorted sequence, counted across
            // categories and ingredients alike. For example, category, ingredient, ingredient get
            // 1, 2, 3.
            var counter = 1;
            foreach (var item in data)
            {
                if (item is LayoutComponentCompositionData.Category category)
                    structureElement.Add(BuildCategoryNode(category, false, counter));

                if (item is LayoutComponentCompositionData.Ingredient ingredient)
                    structureElement.Add(BuildIngredientNode(ingredient, false, counter));

                counter++;
            }

            AddSequenceToNode(structureElement, sequence);

            // This must come after the loop, because footnotes are registered while the ingredient
            // descriptions are built.
            structureElement.Add(CreateFootnoteText());
        }

        return structureElement;
    }

    /// <summary>
    /// Writes one ingredient node and, for a split ingredient, its children recursively. asSubList
    /// is true on every nested level and forces description, value and unit to be written even when
    /// their columns are hidden; the top level follows the column flags.
    /// </summary>
    private XElement BuildIngredientNode(
        LayoutComponentCompositionData.Ingredient ingredient,
        bool                                      asSubList,
        int                                       order
    )
    {
        var ingredientElement = new XElement(IngredientNodeName);

        ingredientElement.AddNodeWithValue(OrderNodeName, order.ToString());
        ingredientElement.AddNodeWithValue(Code, ingredient.Code);

        // Only ingredients get addenda. Their description goes through
        // BuildLanguageTagsWithAddenda, which also registers footnotes.
        if (_showDescription | asSubList)
            ingredientElement.Add(
                BuildLanguageTagsWithAddenda(
                    ingredient,
                    "Description",
                    ingredient.Descriptions
                )
            );

        // Value and unit are written only when PrintValue is set, and the unit is always the
        // literal percent sign.
        if (ingredient.PrintValue)
        {
            if (_showValue | asSubList)
                ingredientElement.AddNodeWithValue("Value", ingredient.VisualValue);
            if (_showUnit | asSubList)
                ingredientElement.AddNodeWithValue("Unit", "%");
        }

        ingredientElement.AddNodeWithValue("Enumber", ingredient.Enumber);
        // The ToString result of ProcessingAid is lower-cased before it is written.
        ingredientElement.AddNodeWithValue("ProcessingAid", ingredient.ProcessingAid.ToString().ToLower());

        // Each of the three detail blocks needs its print setting on and at least one entry;
        // otherwise the element is left out rather than written empty.
        if (_settings.PrintAllergens && ingredient.AllergenInfos.Count != 0)
            ingredientElement.Add(
                BuildAllergenNode(
                    ingredient
                )
            );

        if (_settings.PrintOrigins && ingredient.OriginInfos.Count != 0)
            ingredientElement.Add(BuildOriginNode(ingredient));

        if (_settings.PrintParameters && ingredient.ParameterInfos.Count != 0)
            ingredientElement.Add(BuildParameterNode(ingredient));

        // Children are sorted with the same level settings as the top list and numbered from 1
        // again at this level. Each child node is wrapped in an extra element of the same name,
        // whereas a category's children share one Ingredients wrapper.
        if (ingredient.Split && (ingredient.Ingredients.Any() || ingredient.Categories.Any()))
        {
            var data = ingredient.Categories.Cast<object>()
                .Union(ingredient.Ingredients)
                .OrderBy(_settings.Level1, _settings.Level1Ascending)
                .ThenBy(_settings.Level2, _settings.Level2Ascending);

            var counter = 1;

            foreach (var item in data)
            {
                if (item is LayoutComponentCompositionData.Category category)
                {
                    var categoryElement = new XElement(CategoryNodeName);
                    categoryElement.Add(BuildCategoryNode(category, true, counter));
                    ingredientElement.Add(categoryElement);
                }

                if (item is LayoutComponentCompositionData.Ingredient ingr)
                {
                    var ingredientSubElement = new XElement(IngredientNodeName);
                    ingredientSubElement.Add(BuildIngredientNode(ingr, true, counter));
                    ingredientElement.Add(ingredientSubElement);
                }

                counter++;
            }
        }

        return ingredientElement;
    }

    /// <summary>
    /// Categories carry no addenda and use ActualDescriptions. A split category lists only its
    /// ingredients, numbered from 1 under one Ingredients element, and IsNullOrEmpty treats a null
    /// list like an empty one.
    /// </summary>
    private XElement BuildCategoryNode(
        LayoutComponentCompositionData.Category category,
        bool                                   asSubList,
        int                                    order
    )
    {
        var categoryElement = new XElement(CategoryNodeName);

        categoryElement.AddNodeWithValue(OrderNodeName, order.ToString());
        categoryElement.AddNodeWithValue(Code, category.Code);

        if (_showDescription | asSubList)
            categoryElement.Add(
                BuildLanguageTags(
                    "Description",
                    category.ActualDescriptions,
                    null
                )
            );

        if (category.PrintValue)
        {
            if (_showValue | asSubList)
                categoryElement.AddNodeWithValue("Value", category.VisualValue);
            if (_showUnit | asSubList)
                categoryElement.AddNodeWithValue("Unit", "%");
        }

        if (category.Split && !category.Ingredients.IsNullOrEmpty())
        {

            var ingredientsElement = new XElement(IngredientsNodeName);
            var counter            = 1;
            foreach (var ingredient in category.Ingredients.OrderBy(_settings.Level1, _settings.Level1Ascending)
                         .ThenBy(_settings.Level2, _settings.Level2Ascending))
            {
                ingredientsElement.Add(BuildIngredientNode(ingredient, true, counter));
                counter++;
            }

            categoryElement.Add(ingredientsElement);
        }

        return categoryElement;
    }

    /// <summary>
    /// Writes one Translation per entry of AllLanguages, taking the description at the same index
    /// from values, so values must follow the order of AllLanguages and be at least that long. The
    /// footnote symbol is computed again for each language: the first pass allocates new footnotes,
    /// and later passes find them in FootnoteInfoByLibraryId and return the same asterisks. For
    /// example, two new footnote addenda give "* **" in every language.
    /// </summary>
    protected XElement BuildLanguageTagsWithAddenda(
        LayoutComponentCompositionData.Ingredient ingredient,
        string                                    fieldNodeName,
        string[]                                  values
    )
    {
        var fieldElement = new XElement(fieldNodeName);

        var allLanguages = AllLanguages.ToList();
        for (var valueId = 0; valueId < AllLanguages.Count; valueId += 1)
        {
            var languageElement = new XElement(Translation);
            languageElement.Add(
                new XElement(LanguageCode) { Value = allLanguages[valueId].Code }
            );

            var value = GetIngredientDescription(ingredient, values, valueId);
            
            var footnoteAddendaSymbol = CreateFootnoteAddendaSymbol(ingredient);
            var inLineAddenda = CreateInLineAddenda(ingredient, allLanguages[valueId].Id);
            
            // The pieces are joined with no separator, so "Sugar" + "*" + "(x)" gives "Sugar*(x)".
            value = value + footnoteAddendaSymbol + inLineAddenda;

            languageElement.Add(new XElement("Description") { Value = value });
            fieldElement.Add(languageElement);
        }

        return fieldElement;
    }

    /// <summary>
    /// ENumber mode shows the E number and falls back to the description only when Enumber is null;
    /// any other setting throws.
    /// </summary>
    private string GetIngredientDescription(LayoutComponentCompositionData.Ingredient ingredient, string[] values, int index)
    {
        switch (_settings.IngredientDescriptionName)
        {
            case "Description":
                return ProcessIngredientDescription(values, index);
            
            case "ENumber":
                return ingredient.Enumber ?? ProcessIngredientDescription(values, index);
            
            default:
                throw new NotImplementedException(
                    $"IngredientDescriptionName: {_settings.IngredientDescriptionName} not implemented. Did you forget to add it in the LabelHtmlBuilderComposition.");
        }
    }

    /// <summary>
    /// A null entry becomes empty text. The allergen styling is replaced before the HTML text is
    /// extracted and trimmed, then re-applied, so the two RichTextParser calls must stay on either
    /// side of the extraction.
    /// </summary>
    private static string ProcessIngredientDescription(string[] values, int index)
    {
        var value = RichTextParser.ReplaceAllergenStyling(values[index] ?? string.Empty);
        var stripped = HtmlHelper.GetTextFromHtml(value).Trim();

        stripped = RichTextParser.ReApplyAllergenStyling(stripped);

        return stripped;
    }

    /// <summary>
    /// Allergens are numbered from 1 in list order. Each one's formatted display values are passed
    /// as a single language-tag group.
    /// </summary>
    protected XElement BuildAllergenNode(LayoutComponentCompositionData.Ingredient ingredient)
    {
        var allergensElement = new XElement(Allergens);
        var order            = 0;
        foreach (var allergenInfo in ingredient.AllergenInfos)
        {
            order++;
            var indivitualAllergenElement = new XElement(Allergen);
            indivitualAllergenElement.AddNodeWithValue(OrderNodeName, order.ToString());
            indivitualAllergenElement.AddNodeWithValue(Code, allergenInfo.AllergenCode);

            var formattedValues = new List<string>();
            foreach (var allergenDisplayValue in allergenInfo.AllergenDisplayValues)
            {
                var formattedValue = allergenDisplayValue;

                // Upper-casing runs before the bold, italics and underline wrappers are added, in
                // that order, so whatever the wrappers add is never upper-cased.
                if (_settings.AllergensCapitalized)
                    formattedValue = formattedValue.ToUpper();

                formattedValue =
                    formattedValue.SurroundWithBoldIfNecessary(_settings.AllergensInBold, false);
                formattedValue =
                    formattedValue.SurroundWithItalicsIfNecessary(_settings
                        .AllergensInItalic, false);
                formattedValue =
                    formattedValue.SurroundWithUnderlineIfNecessary(_settings
                        .AllergensUnderlined, false);
                formattedValues.Add(formattedValue);
            }

            indivitualAllergenElement.Add(
                BuildLanguageTags(
                    "Description",
                    formattedValues.ToArray(),
                    null
                )
            );

            allergensElement.Add(indivitualAllergenElement);
        }

        return allergensElement;
    }

    /// <summary>
    /// Uses the same numbering as allergens, with the origin display values passed unchanged.
    /// </summary>
    protected XElement BuildOriginNode(LayoutComponentCompositionData.Ingredient ingredient)
    {
        var origins = new XElement(Origins);
        var order   = 0;
        foreach (var originInfo in ingredient.OriginInfos)
        {
            order++;
            var indivitualOriginElement = new XElement(Origin);
            indivitualOriginElement.AddNodeWithValue(OrderNodeName, order.ToString());
            indivitualOriginElement.AddNodeWithValue(Code, originInfo.OriginCode);
            indivitualOriginElement.Add(
                BuildLanguageTags("Description", originInfo.OriginDisplayValues, null)
            );

            origins.Add(indivitualOriginElement);
        }

        return origins;
    }

    protected XElement BuildParameterNode(
        LayoutComponentCompositionData.Ingredient ingredient
    )
    {
        var parameters = new XElement(Parameters);
        var order      = 0;
        foreach (var parameterInfo in ingredient.ParameterInfos)
        {
            order++;
            var xmlParameter = new XElement(Parameter);
            xmlParameter.AddNodeWithValue(OrderNodeName, order.ToString());
            xmlParameter.AddNodeWithValue(Code, parameterInfo.ParameterCode);

            var xmlValues = new XElement(Values);
            // A multi-language parameter gets one language-tag group per field list entry.
            // Otherwise only the first string of each entry is written as a plain Value, so each
            // entry needs at least one string.
            if (parameterInfo.IsActualMultiLanguage)
                foreach (var tuple in parameterInfo.ParameterFieldListValues)
                    xmlValues.Add(
                        BuildLanguageTags(
                            "Description",
                            tuple.Item2.ToArray(),
                            null
                        )
                    );
            else
                foreach (var tuple in parameterInfo.ParameterFieldListValues)
                    xmlValues.AddNodeWithValue(
                        "Value",
                        tuple.Item2.First()
                    );

            xmlParameter.Add(xmlValues);
            parameters.Add(xmlParameter);
        }

        return parameters;
    }

    /// <summary>
    /// Handles only addenda not marked in-line. A known addenda code reuses its asterisk count. A
    /// new one increments FootnoteCounter, takes that many asterisks and is recorded together with
    /// its texts.
    /// </summary>
    private string CreateFootnoteAddendaSymbol(
        LayoutComponentCompositionData.Ingredient ingredient
    )
    {
        var addendaAddedToFootnote = new List<string>();

        foreach (var addendaInfo in ingredient.AddendaInfoByLibrary.Where(x => !x.Value.InLineAddenda))
        {
            if (FootnoteInfoByLibraryId.TryGetValue(addendaInfo.Value.AddendaCode, out var x))
            {
                var addendaString = string.Concat(Enumerable.Repeat("*", x.FootnoteCount));
                addendaAddedToFootnote.Add(addendaString);
            }
            else
            {
                FootnoteCounter++;

                // Rehydration text is substituted only when the footnote is first registered. The
                // new array replaces Addenda on the shared addenda info, so the footnote section
                // prints the substituted text.
                if (ingredient.RehydratedValue is not null)
                {
                    var rehydratedValues = new List<string>();
                    foreach (var value in addendaInfo.Value.Addenda)
                        rehydratedValues.Add(
                            Regex.Replace(
                                value,
                                "{REHYDRATION}",
                                ingredient.RehydratedVisualValue,
                                RegexOptions.IgnoreCase
                            )
                        );

                    addendaInfo.Value.Addenda = rehydratedValues.ToArray();
                }

                var footnoteinfo =
                    new FootnoteXmlInfo()
                    {
                        FootnoteCount = FootnoteCounter,
                        FootnoteTexts = addendaInfo.Value.Addenda,
                    };

                FootnoteInfoByLibraryId.Add(addendaInfo.Value.AddendaCode, footnoteinfo);

                var addendaString = string.Concat(Enumerable.Repeat("*", FootnoteCounter));
                addendaAddedToFootnote.Add(addendaString);
            }
        }

        // Markers are sorted by asterisk count so they read in ascending footnote order; footnotes
        // 3 and 1 give "* ***".
        var orderedFootnoteAddenda = addendaAddedToFootnote.OrderBy(x => x.Count());
        var addendaAddedString     = string.Join(" ", orderedFootnoteAddenda.ToArray());

        return addendaAddedString;
    }

    /// <summary>
    /// Collects in-line addenda grouped by display option, with each addenda translated for the
    /// single language langId. Within a group the texts are joined with a comma and a space.
    /// Parentheses wraps the group in brackets, NoParentheses leaves it bare, and an unknown option
    /// throws. Groups are appended with no separator, so two Parentheses addenda a and b give "(a,
    /// b)".
    /// </summary>
    private string CreateInLineAddenda(
        LayoutComponentCompositionData.Ingredient ingredient,
        int                                       langId
    )
    {
        var inLineAddenda = string.Empty;

        foreach (var group in ingredient.AddendaInfoByLibrary
                     .Where(x => x.Value.InLineAddenda)
                     .GroupBy(x => x.Value.AddendaDisplayOptionName))
        {
            var inLineAddendaValues = new List<string>();
            
            foreach (var inLineInfo in group)
            {
                inLineAddendaValues.Add(
                    GetMultilanguageTranslation(
                        inLineInfo.Value.Addenda,
                        new List<int>() { langId }
                    )
                );
            }

            var inLineAddendaString = string.Join(", ", inLineAddendaValues);

            switch (group.Key)
            {
                case "NoParentheses":
                    break;

                case "Parentheses":
                    
                    inLineAddendaString = inLineAddendaString.SurroundWithCharacters("(", ")");
                    break;

                default:
                    throw new ArgumentException(
                        $"CreateInLineAddenda: AddendaDisplayOption {group.Key} is not known, did you forget to add it?"
                    );
            }

            inLineAddenda = inLineAddenda + inLineAddendaString;
        }

        // The {REHYDRATION} placeholder is replaced case-insensitively across the whole in-line
        // text, and only for ingredients with a rehydrated value.
        if (ingredient.RehydratedValue is not null)
            inLineAddenda = Regex.Replace(
                inLineAddenda,
                "{REHYDRATION}",
                ingredient.RehydratedVisualValue,
                RegexOptions.IgnoreCase
            );

        return inLineAddenda;
    }

    /// <summary>
    /// Writes one Footnote per registered addenda code, numbered from 1 in the dictionary's
    /// enumeration order. The asterisk marker is rebuilt from FootnoteCount and passed, with the
    /// stored texts, as the third argument to BuildLanguageTags.
    /// </summary>
    private XElement CreateFootnoteText()
    {
        var xmlCompositionElement = new XElement(AddendaName);

        var order = 0;
        foreach (var kvp in FootnoteInfoByLibraryId)
        {
            order++;
            var xmlVariableElement = new XElement("Footnote");

            xmlVariableElement.AddNodeWithValue(OrderNodeName, order.ToString());
            xmlVariableElement.AddNodeWithValue(Code, kvp.Key);

            var addendaString = string.Concat(Enumerable.Repeat("*", kvp.Value.FootnoteCount));

            xmlVariableElement.Add(
                BuildLanguageTags(
                    "Description",
                    kvp.Value.FootnoteTexts,
                    addendaString
                )
            );
            xmlCompositionElement.Add(xmlVariableElement);
        }

        return xmlCompositionElement;
    }
}
