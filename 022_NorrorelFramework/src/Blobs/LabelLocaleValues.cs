/*
 * Stores label texts as one value per language id and reads them back by id. It can also be built
 * from any multi-language text reader for a list of language ids.
 */
namespace Norrorel.Framework.Blobs
{
    using System.Collections.Generic;
    using System.Linq;

    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Blobs.Common;

    public class LabelLocaleValues : BlobValueCollection<LocaleValue>, IMultiLanguageTextRead
    {
        public LabelLocaleValues()
        {

        }

        public LabelLocaleValues(IEnumerable<LocaleValue> values)
        {
            this.AddRange(values);
        }

        public string GetText(int languageId)
        {
            // Null when no entry has this language; two entries with the same id make
            // SingleOrDefault throw.
            return this.SingleOrDefault(x => x.LanguageId == languageId)?.Text;
        }

        public static LabelLocaleValues CreateFromMultiLanguageText(IMultiLanguageTextRead multi,
            IEnumerable<int> languageIds)
        {
            var res = new LabelLocaleValues();
            if (multi == null)
            {
                return res;
            }

            foreach (var id in languageIds)
            {
                // Adds one entry per requested id, in order, even when the text is null.
                res.Add(new LocaleValue(id, multi.GetText(id)));
            }

            return res;
        }
    }
}
