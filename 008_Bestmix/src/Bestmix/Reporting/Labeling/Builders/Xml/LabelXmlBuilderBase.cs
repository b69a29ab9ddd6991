/*
 * Serves as the shared base for the XML label builders. It holds the print settings, the label
 * languages, the layout component, and a number formatter built from the print settings' decimal
 * sign and thousand separator, along with the element name constants the builders write.
 * Subclasses implement BuildXmlNode. They use BuildLanguageTags to write one Translation element
 * per language, AddSequenceToNode to tag a node with its sequence, and GetMultilanguageTranslation
 * to join translations into one string.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Bestmix.Reporting.Labeling.Builders.Xml
{
    public abstract class LabelXmlBuilderBase : OverwritableObjectWithListObjects
    {
        protected readonly LabelPrintSettings PrintSettings;
        /// <summary>
        /// Language order comes from enumerating this set, and every per-language string array
        /// passed to the helpers is read by the same positions.
        /// </summary>
        protected readonly HashSet<ListDataLanguage> AllLanguages;
        protected readonly LayoutComponent Component;
        protected readonly LabelNumberFormatter NumberFormatter;

        public const string Translation = "Translation";
        public const string Code = "Code";
        public const string LanguageCode = "LanguageCode";
        public const string TextNodeName = "Text";
        public const string IngredientsNodeName = "Ingredients";
        public const string IngredientNodeName = "Ingredient";
        public const string CategoryNodeName = "Category";
        public const string AnalysisNodeName = "Analysis";
        public const string ServingsNodeName = "Servings";
        public const string CompositionNodeName = "Composition";
        public const string CombinationNodeName = "Combination";
        public const string AllergensNodeName = "AllergenInformation";
        public const string ClaimNodeName = "ClaimInformation";
        public const string StatementName = "Statement";
        public const string StatementCodeName = "StatementCode";
        public const string HeaderName = "Header";
        public const string ValueNodeName = "Value";
        public const string SequenceNodeName = "Sequence";
        public const string OrderNodeName = "Order";
        public const string Percentage = "%";
        public const string AddendaName = "Addenda";
        public const string CompendiumNodeName = "Compendium";
        public const string CompendiumStatementNodeName = "CompendiumStatement";
        public const string Content = "Content";
        public const string Nutrients = "Nutrients";
        public const string Allergens = "Allergens";
        public const string Claims = "Claims";
        public const string AllergenStatus = "AllergenStatus";
        public const string Allergen = "Allergen";
        public const string Origins = "Origins";
        public const string Origin = "Origin";
        public const string DeclarationValue = "DeclarationValue";
        public const string CalculatedValue = "CalculatedValue";
        public const string Parameters = "Parameters";
        public const string Parameter = "Parameter";
        public const string Value = "Value";
        public const string Values = "Values";
        public const string Ri = "RI";
        public const string PackagingInformation = "PackagingInformation";
        public const string Packaging = "Packaging";
        public const string ProductWeight = "ProductWeight";

        public abstract XElement BuildXmlNode(int? sequence = null);
        protected LabelXmlBuilderBase(LabelPrintSettings printSettings, LayoutComponent component)
        {
            PrintSettings = printSettings;
            AllLanguages = printSettings.GetListLanguages();

            Component = component;
            // When GetByName yields null, the null-conditional passes null as that sign instead of
            // throwing.
            NumberFormatter = new LabelNumberFormatter(BestmixDecimalSign.GetByName(PrintSettings.DecimalSign)?.GetSign(),
                BestmixDecimalSign.GetByName(PrintSettings.ThousandSeparator)?.GetSign());
        }

        /// <summary>
        /// Writes one Translation element per language, holding its LanguageCode and a Description
        /// taken from values at the same index, so values needs at least one entry per language. A
        /// null entry becomes an empty description, and a null prefix adds nothing.
        /// </summary>
        internal XElement BuildLanguageTags(string fieldNodeName, string[] values, string prefix = null)
        {
            XElement result = new XElement(fieldNodeName);
            List<ListDataLanguage> allLanguages = AllLanguages.ToList();
            for (int i = 0; i < AllLanguages.Count; i++)
            {
                XElement language = new XElement(Translation);
                language.Add(new XElement(LanguageCode) {Value = allLanguages[i].Code});

                var creator = values[i] ?? string.Empty;
                // Bold, italic and underline tags are swapped for placeholders before
                // GetTextFromHtml and swapped back after trimming, so those tags reach the
                // description whatever that call does to other markup. Setting XElement.Value
                // stores them as escaped text, not as child elements.
                creator = creator.Replace("<b>", "[#B#]").Replace("</b>", "[/#B#]")
                                                        .Replace("<i>", "[#I#]").Replace("</i>", "[/#I#]")
                                                        .Replace("<u>", "[#U#]").Replace("</u>", "[/#U#]");
                var textFromHtml = HtmlHelper.GetTextFromHtml(creator);
                textFromHtml = textFromHtml.Trim();

                textFromHtml = textFromHtml.Replace("[#B#]", "<b>").Replace("[/#B#]", "</b>")
                                           .Replace("[#I#]", "<i>").Replace("[/#I#]", "</i>")
                                           .Replace("[#U#]", "<u>").Replace("[/#U#]", "</u>");

                language.Add(new XElement("Description") {Value = prefix + textFromHtml});
                result.Add(language);
            }

            return result;
        }

        /// <summary>
        /// Joins the non-blank translations of the requested languages with the language separator,
        /// skipping repeats. When the number of requested ids equals the number of label languages,
        /// text is read by position; otherwise each id is looked up among the label language ids.
        /// For example, texts Salt, Salt, Sel for three requested languages give Salt and Sel
        /// joined by the separator.
        /// </summary>
        protected string GetMultilanguageTranslation(string[] text, IEnumerable<int> languageIds)
        {
            // skip duplicities
            var result = new Collection<string>();

            var languageIndices = AllLanguages.Select(x => x.Id).ToArray();
            int[] requestedLanguageIds = languageIds.ToArray();
            bool mapByLanguageId = requestedLanguageIds.Length != languageIndices.Count();

            for (var i = 0; i < requestedLanguageIds.Length; i++)
            {
                var cacheIdIndex = mapByLanguageId ? Array.IndexOf(languageIndices, requestedLanguageIds[i]) : i;
                var translation = text[cacheIdIndex];
                var strIn = translation;

                // The literal made of hash signs is always added, even when it repeats. Any other
                // string is added only if it is non-blank and not yet present.
                if ((!string.IsNullOrWhiteSpace(strIn) && !result.Contains(strIn)) || strIn == "###############")
                {
                    result.Add(strIn);
                }
            }

            var multilanguageTranslation = string.Join(PrintSettings.LanguageSeparator.SurroundWithZws(), result);
            return multilanguageTranslation;
        }

        /// <summary>
        /// Does nothing for a null sequence; otherwise appends a Sequence child holding the number.
        /// </summary>
        public void AddSequenceToNode(XElement node, int? sequence = null)
        {
            if (!sequence.HasValue) return;

            var sequenceNode = new XElement(SequenceNodeName);
            sequenceNode.Value = sequence.ToString();
            node.Add(sequenceNode);
        }
    }
}
