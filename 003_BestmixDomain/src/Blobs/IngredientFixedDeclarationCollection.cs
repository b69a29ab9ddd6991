namespace Bestmix.Domain.Blobs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.Blobs.Common;
    using Bestmix.Domain.ListObjects;
    using Newtonsoft.Json;

    /// <summary>
    /// Klasse für die Kollektion der festen Deklarationstexte eines Futtermittels
    /// </summary>
    public class IngredientFixedDeclarationCollection : BlobValueCollection<LocaleValue>
    {
        /// <summary>
        /// <see cref="CurrentLanguage"/>
        /// </summary>
        private ListDataLanguage currentLanguage;

        /// <summary>
        /// Gets or sets the current language.
        /// </summary>
        /// <value>
        /// The current language.
        /// </value>
        [JsonIgnore]
        public ListDataLanguage CurrentLanguage
        {
            get
            {
                return this.currentLanguage;
            }

            set
            {
                if (object.Equals(this.currentLanguage, value))
                {
                    return;
                }

                this.currentLanguage = value;
                // Text is read through the current language, so switching language changes what
                // Text returns even though no entry changed.
                this.OnPropertyChanged(nameof(this.Text));
                this.OnPropertyChanged(nameof(this.CurrentLanguage));
            }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        [JsonIgnore]
        public string Text
        {
            get
            {
                return this.GetText();
            }

            set
            {
                // Ordinal comparison: texts that differ only in case or culture still count as a
                // change.
                if (string.Equals(this.Text, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.SetText(value);
                this.OnPropertyChanged(nameof(this.Text));
            }
        }

        /// <summary>
        /// Sets the text.
        /// </summary>
        /// <param name="text">The text.</param>
        public void SetText(string text)
        {
            // SingleOrDefault throws if two entries share the current language, so at most one
            // entry per language is expected; CurrentLanguage must be set, or this dereferences
            // null.
            LocaleValue entry = this.SingleOrDefault(x => x.LanguageId == this.CurrentLanguage.Id);

            if (entry != null)
            {
                // An existing entry is updated in place, so no new entry is added and the count
                // stays the same.
                entry.Text = text;
                return;
            }

            LocaleValue newEntry = new LocaleValue(this.CurrentLanguage.Id, text);

            this.Add(newEntry);
        }

        /// <summary>
        /// Liefert den Text in der definierten Sprache
        /// </summary>
        /// <returns>Inhalt der Kollektion in der aktuellen Sprache</returns>
        public string GetText()
        {
            // FirstOrDefault tolerates duplicate languages here, unlike SetText; no entry for the
            // language yields null.
            return this.FirstOrDefault(x => x.LanguageId == this.CurrentLanguage.Id)?.Text;
        }

        /// <summary>
        /// Erzeugt eine neue Kollektion von einem mehrsprachigen Text und einer Liste von Sprach-Ids.
        /// </summary>
        /// <param name="multi">Mehrsprachiger Inhalt</param>
        /// <param name="languageIds">Liste von Sprach-Ids.</param>
        /// <returns>Ergebnis-Kollektion</returns>
        public static IngredientFixedDeclarationCollection CreateFromMultiLanguageText(IMultiLanguageTextRead multi, IEnumerable<int> languageIds)
        {
            IngredientFixedDeclarationCollection result = new IngredientFixedDeclarationCollection();

            // A null source yields an empty collection rather than one entry per language with
            // empty text.
            if (multi == null)
            {
                return result;
            }

            foreach (int languageId in languageIds)
            {
                // One entry is added per requested ID even if the source holds no text for it, so
                // duplicate IDs in languageIds produce duplicate entries.
                string text = multi.GetText(languageId);
                result.Add(new LocaleValue(languageId, text));
            }

            return result;
        }
    }
}
