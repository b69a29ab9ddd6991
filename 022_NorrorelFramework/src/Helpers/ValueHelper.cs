/*
 * Turns a value into display text for a language. Multi-language texts and Description holders
 * resolve by languageId, and typed values use report formatting. Doubles use textFormatString when
 * one is given; anything else falls back to ToString, and null gives null.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Helpers
{
    public static class ValueHelper
    {
        public static string GetVisualValue(this object value, int languageId, string textFormatString = null)
        {
            if (value is IMultiLanguageTextRead item)
            {
                return item.GetText(languageId);
            }
            
            // The checks run in order, so a value that implements several of these interfaces
            // takes the first matching branch.
            if (value is IHasDescription itemWithDescription)
            {
                return itemWithDescription.Description?.GetText(languageId);
            }
            
            if (value is IHasMultiLanguageDescriptions itemWithMarkdown)
            {
                return itemWithMarkdown.Description?.GetText(languageId);
            }
            
            if (value is ITypedValue typedValue)
            {
                return typedValue.FormatForReport(languageId);
            }

            if (value is double val)
            {
                if (textFormatString.IsNotNullOrEmpty())
                {
                    return string.Format(textFormatString, val);
                }
            }

            return value?.ToString();
        }
    }
}
