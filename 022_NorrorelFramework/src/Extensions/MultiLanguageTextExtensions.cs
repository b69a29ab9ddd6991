/*
 * Helpers for multilingual text: reading the text for the current data language, blanking or
 * detecting empty entries, toggling <pre> wrappers and body or paragraph tags in each locale's
 * text, and reflectively walking an object graph so that every writable MultiLanguageText property
 * holds an instance.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrorel.Framework.Extensions
{
    public static class MultiLanguageTextExtensions
    {
        /// <summary>
        /// Replaceable delegate that supplies the current data language id; until something assigns
        /// it, every lookup uses id 0.
        /// </summary>
        public static Func<int> GetCurrentDataLanguageId = () => 0;

        public static string GetCurrentDataLanguageText(this IMultiLanguageTextRead multiLanguageTextRead)
        {
            // A null source gives null instead of throwing.
            return multiLanguageTextRead?.GetText(GetCurrentDataLanguageId());
        }

        public static void CleanupEmptyMultiLanguage(this MultiLanguageText multiLanguageText)
        {
            if (multiLanguageText == null)
                return;

            foreach (var item in multiLanguageText)
            {
                // Entries that HtmlHelper.IsEmptyText judges empty are set to null, so
                // empty-looking text does not remain.
                if (HtmlHelper.IsEmptyText(item.Text))
                {
                    item.Text = null;
                }
            }
        }

        public static void RecurseCheckMultiLanguageFields(this object entity)
        {
            if (entity == null)
                return;

            // check initialization of multilanguage properties
            foreach (var property in entity.GetType().GetProperties().Where(x => x.PropertyType.Is<MultiLanguageText>() && x.CanWrite))
            {
                // Missing values are replaced with a new, empty MultiLanguageText.
                if (property.GetValue(entity) as MultiLanguageText == null)
                {
                    property.SetValue(entity, new MultiLanguageText());
                }
            }

            // recurse check multilanguage properties
            foreach (var property in entity.GetType().GetProperties().Where(x => x.PropertyType.Is<IBlob>() && x.CanWrite))
            {
                // Nested blobs are visited with the same rules; a null value stops at the guard
                // above.
                RecurseCheckMultiLanguageFields(property.GetValue(entity));
            }

            // recurse check multilanguage properties in blob collections
            var collection = entity as System.Collections.ICollection;
            // Elements of a collection entity, such as a list of blob rows, are each checked as
            // well.
            if (collection != null)
            {
                foreach (var row in collection)
                {
                    RecurseCheckMultiLanguageFields(row);
                }
            }
        }

        public static void SurroundWithPreTags(this MultiLanguageText multiLanguageText)
        {
            if (multiLanguageText == null)
                return;

            foreach (var item in multiLanguageText)
            {
                // Text already containing <pre> is skipped, so calling this twice does not nest
                // the wrapper.
                if (!HtmlHelper.IsEmptyText(item.Text) && !item.Text.Contains("<pre>"))
                {
                    // Example: "<p class=x>a</p>" becomes "<pre><p class=x>a</p></pre>"; matching
                    // "<p" keeps any attributes.
                    item.Text = item.Text.Replace("<p", "<pre><p"); // no closing > needed
                    item.Text = item.Text.Replace("</p>", "</p></pre>");
                }
            }
        }

        public static void RemovePreTags(this LabelLocaleValues multiLanguageText)
        {
            if (multiLanguageText == null)
                return;

            foreach (var item in multiLanguageText)
            {
                if (!HtmlHelper.IsEmptyText(item.Text) && item.Text.Contains("<pre>"))
                {
                    // Every <pre> and </pre> is removed, undoing SurroundWithPreTags on the label
                    // values.
                    item.Text = item.Text.Replace("<pre>", "");
                    item.Text = item.Text.Replace("</pre>", "");
                }
            }
        }

        public static void RemoveBodyAndParagraphTags(this LabelLocaleValues multiLanguageText)
        {
            if (multiLanguageText == null)
                return;

            foreach (var item in multiLanguageText)
            {
                if (!HtmlHelper.IsEmptyText(item.Text))
                {
                    // Remove body tags and replace paragraph tags with spans.
                    item.Text = item.Text.Replace("<body>", "").Replace("</body>", "");
                    // Example: "<body><p>Hi</p></body>" becomes "<span>Hi</span>".
                    item.Text = item.Text.Replace("<p", "<span").Replace("</p>", "</span>");
                }
            }
        }

        public static bool HasActualContent(this MultiLanguageText multilanguageText)
        {
            if (multilanguageText == null)
                return false;

            bool hasActualContent = false;

            // The result is true when at least one locale has text that HtmlHelper.IsEmptyText
            // does not consider empty; the loop does not stop early.
            foreach (LocaleValue localeValue in multilanguageText)
            {
                if (!HtmlHelper.IsEmptyText(localeValue.Text))
                    hasActualContent = true;
            }

            return hasActualContent;
        }
    }
}
