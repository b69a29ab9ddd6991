/*
 * Answers every language id with the single text given at construction. ToString hands this reader
 * to the GetCurrentDataLanguageText extension.
 */
namespace Norrorel.Framework.Blobs
{
    using Norrorel.Framework.Extensions;
    public class LanguageIndependentMultiLanguageTextRead : IMultiLanguageTextRead
    {
        private string _languageIndependentText;

        public LanguageIndependentMultiLanguageTextRead(string languageIndependentText)
        {
            this._languageIndependentText = languageIndependentText;
        }

        public string GetText(int dataLanguage)
        {
            return this._languageIndependentText;
        }

        public override string ToString()
        {
            return this.GetCurrentDataLanguageText();
        }
    }
}
