/*
 * Holds the language, number-format and recognition-number options used when printing labels, and
 * turns multi-language text into the per-language strings a label prints. Each property setter
 * returns early when the value is unchanged and otherwise raises change notifications, including
 * for derived properties such as Language1, ExtraLanguages and Servings. GetLanguageIds defines
 * the language set (the main language plus distinct extras) that FilterAndApplyMarkMissing,
 * CreateConcatMultiLanguage and GetListLanguages walk. CreateOverridePrintSettings and the static
 * CreatePrintSettings derive narrower copies for a chosen language option.
 * DetermineRecognitionNumberByNutrientId picks recognition numbers from a site list, and
 * CreateNutrientDescription appends them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;
using Float = System.Single;

namespace Bestmix.Domain.Blobs.Labels
{
    public class LabelPrintSettings : BlobObject, ILabelPrintSettings, IHasLabelLanguages
    {
        /// <summary>
        /// Printed in place of a text that is blank for a language when MarkMissingTranslations is
        /// on; CreateConcatMultiLanguage keeps it even when it repeats.
        /// </summary>
        [JsonIgnore]
        public const string MissingDescription = "###############";

        private string _languageSeparator = " / ";
        private int _language1Id;
        private EntityIdBlobCollection _extraLanguageIds;
        private BlockingEntityIdBlobCollection _servingIds;
        private int? _language2Id;
        private int? _language3Id;
        private bool _markMissingTranslations;
        /// <summary>
        /// These defaults are stored as option names, not as the characters or patterns themselves;
        /// this class only copies them and never interprets them.
        /// </summary>
        private string _decimalSign = "Period";
        private string _thousandSeparator = "None";
        private string _dateFormat = "DateFormat1";
        private bool _useNewXmlFormat;
        private bool _printRecognitionNumber;
        private string _recognitionNumberStartCharacter;
        private string _recognitionNumberEndCharacter;
        private bool _useDefaultDeclarationSettings = false;

        /// <summary>
        /// Creates both id collections up front, typed to data languages and servings, so that
        /// methods which dereference them directly, such as SetExtraLanguageIds and
        /// GetIndexPerLanguageId, work on a fresh instance.
        /// </summary>
        public LabelPrintSettings()
        {
            ExtraLanguageIds = new EntityIdBlobCollection(BestmixDomainType.DataLanguage);

            ServingIds = new BlockingEntityIdBlobCollection(BestmixDomainType.Serving);
        }

        /// <summary>
        /// Extra ids pass through SetExtraLanguageIds, so null becomes an empty collection and
        /// duplicates are dropped.
        /// </summary>
        public LabelPrintSettings(int languageId, IEnumerable<int> extraLanguageIds = null) : this()
        {
            Language1Id = languageId;
            SetExtraLanguageIds(extraLanguageIds);
        }

        /// <summary>
        /// The first id becomes the main language and the rest become extras; an empty sequence
        /// makes First throw InvalidOperationException. For [3, 8, 8] the main language is 3 and
        /// the extras are [8].
        /// </summary>
        public LabelPrintSettings(IEnumerable<int> languageIds) : this()
        {
            Language1Id = languageIds.First();
            if (languageIds.Count() > 1)
            {
                SetExtraLanguageIds(languageIds.Skip(1));
            }
        }

        /// <summary>
        /// Separator between multiple languages
        /// </summary>
        [DatabaseField]
        [JsonProperty("LanguageSeparator")]
        public string LanguageSeparator
        {
            get { return _languageSeparator; }
            set
            {
                if (string.Equals(_languageSeparator, value)) return;
                _languageSeparator = value;
                NotifyOfPropertyChange("LanguageSeparator");
            }
        }

        /// <summary>
        /// Language Id of the first/main language to print
        /// </summary>
        [DatabaseField]
        [RequiredField]
        [JsonProperty("Language1Id")]
        public int Language1Id
        {
            get { return _language1Id; }
            set
            {
                if (_language1Id == value) return;
                _language1Id = value;
                // Language1 is computed from this id, so it is notified as well.
                NotifyOfPropertyChange("Language1");
                NotifyOfPropertyChange("Language1Id");
            }
        }

        /// <summary>
        /// Looks the id up on every access; nothing is cached here.
        /// </summary>
        [JsonIgnore]
        [RequiredField]
        [FieldToken("Field_MainLanguage")]
        public ListDataLanguage Language1 => GetListObject<ListDataLanguage>(Language1Id, true);

        /// <summary>
        /// Replaces the whole id collection rather than editing it. Null or empty input gives an
        /// empty collection, and Distinct collapses repeats, so [4, 4, 6] becomes [4, 6]. Only
        /// ExtraLanguages is notified, because the ExtraLanguageIds reference itself does not
        /// change.
        /// </summary>
        public void SetExtraLanguageIds(IEnumerable<int> languageIds)
        {
            if (languageIds.IsNullOrEmpty())
            {
                languageIds = new int[0];
            }
     
            ExtraLanguageIds.EntityIds = new NorrorelObservableCollection<int>(languageIds.Distinct());
            NotifyOfPropertyChange("ExtraLanguages");
        }

        [DatabaseField]
        [JsonProperty("ExtraLanguageIds")]
        public EntityIdBlobCollection ExtraLanguageIds
        {
            get { return _extraLanguageIds; }
            set
            {
                if (Equals(_extraLanguageIds, value)) return;
                _extraLanguageIds = value;
                NotifyOfPropertyChange("ExtraLanguages");
                NotifyOfPropertyChange("ExtraLanguageIds");
            }
        }

        /// <summary>
        /// Builds a new list on each access by casting the collection's resolved list objects, so a
        /// caller can modify the list without touching these settings.
        /// </summary>
        [JsonIgnore]
        public List<ListDataLanguage> ExtraLanguages => new List<ListDataLanguage>(ExtraLanguageIds.ListObjects.Cast<ListDataLanguage>());

        /// <summary>
        /// Follows the same replace-and-deduplicate rule as SetExtraLanguageIds, applied to serving
        /// ids; only Servings is notified.
        /// </summary>
        public void SetServingIds(IEnumerable<int> servingIds)
        {
            if (servingIds.IsNullOrEmpty())
            {
                servingIds = new int[0];
            }
            ServingIds.EntityIds = new NorrorelObservableCollection<int>(servingIds.Distinct());
            NotifyOfPropertyChange("Servings");
        }

        [DatabaseField]
        [JsonProperty("ServingIds")]
        public BlockingEntityIdBlobCollection ServingIds
        {
            get { return _servingIds; }
            set
            {
                if (Equals(_servingIds, value)) return;
                _servingIds = value;
                NotifyOfPropertyChange("Servings");
                NotifyOfPropertyChange("ServingIds");
            }
        }

        [JsonIgnore]
        public List<ListServing> Servings => ServingIds.ListObjects.Cast<ListServing>().ToList();
        
        /// <summary>
        /// Language Id of the second language to print
        /// </summary>
        [DatabaseField]
        [JsonProperty("Language2Id")]
        public int? Language2Id
        {
            // Neither this nor Language3Id is read by GetLanguageIds or copied by
            // CreateOverridePrintSettings, so neither one changes the language set that the
            // methods below work with.
            get { return _language2Id; }
            set
            {
                if (_language2Id == value) return;
                _language2Id = value;
                NotifyOfPropertyChange("Language2Id");
            }
        }
        /// <summary>
        /// Language Id of the third language to print
        /// </summary>
        [DatabaseField]
        [JsonProperty("Language3Id")]
        public int? Language3Id
        {
            get { return _language3Id; }
            set
            {
                if (_language3Id == value) return;
                _language3Id = value;
                NotifyOfPropertyChange("Language3Id");
            }
        }
        
        [DatabaseField]
        [JsonProperty("MarkMissingTranslations")]
        public bool MarkMissingTranslations
        {
            get { return _markMissingTranslations; }
            set
            {
                if (_markMissingTranslations == value) return;
                _markMissingTranslations = value;
                NotifyOfPropertyChange("MarkMissingTranslations");
            }
        }
        [DatabaseField]
        [JsonProperty("DecimalSign")]
        [FieldToken("Field_DecimalSign")]
        public string DecimalSign
        {
            get { return _decimalSign; }
            set
            {
                if (string.Equals(_decimalSign, value)) return;
                _decimalSign = value;
                NotifyOfPropertyChange("DecimalSign");
            }
        }

        [DatabaseField]
        [JsonProperty("ThousandSeparator")]
        [FieldToken("Field_ThousandSeparator")]
        public string ThousandSeparator
        {
            get { return _thousandSeparator; }
            set
            {
                if (string.Equals(_thousandSeparator, value)) return;
                _thousandSeparator = value;
                NotifyOfPropertyChange("ThousandSeparator");
            }
        }
        
        /// <summary>
        /// Determine the date format to use for labels
        /// </summary>
        [DatabaseField]
        [JsonProperty("DateFormat")]
        [FieldToken("Field_DateFormat")]
        public string DateFormat
        {
            get { return _dateFormat; }
            set
            {
                if (string.Equals(_dateFormat, value)) return;
                _dateFormat = value;
                NotifyOfPropertyChange("DateFormat");
            }
        }

        [DatabaseField]
        [JsonProperty("XmlFormat")]
        public bool UseNewXmlFormat
        {
            get => _useNewXmlFormat;
            set
            {
                if (_useNewXmlFormat == value) return;
                _useNewXmlFormat = value;
                NotifyOfPropertyChange("UseNewXmlFormat");
            }
        }
        
        [DatabaseField]
        [JsonProperty("PRN")]
        [FieldToken("Field_PrintRecognitionNumber")]
        public bool PrintRecognitionNumber
        {
            get => _printRecognitionNumber;
            set
            {
                if (_printRecognitionNumber == value) return;
                _printRecognitionNumber = value;
                NotifyOfPropertyChange("PrintRecognitionNumber");
            }
        }

        [DatabaseField]
        [JsonProperty("RSC")]
        [FieldToken("Field_StartCharacter")]
        public string RecognitionNumberStartCharacter
        {
            get { return _recognitionNumberStartCharacter; }
            set
            {
                if (string.Equals(_recognitionNumberStartCharacter, value)) return;
                _recognitionNumberStartCharacter = value;
                NotifyOfPropertyChange("RecognitionNumberStartCharacter");
            }
        }
        
        [DatabaseField]
        [JsonProperty("REC")]
        [FieldToken("Field_EndCharacter")]
        public string RecognitionNumberEndCharacter
        {
            get { return _recognitionNumberEndCharacter; }
            set
            {
                if (string.Equals(_recognitionNumberEndCharacter, value)) return;
                _recognitionNumberEndCharacter = value;
                NotifyOfPropertyChange("RecognitionNumberEndCharacter");
            }
        }

        /// <summary>
        /// Unlike the other settings, this one is JsonIgnore, has no DatabaseField and is not
        /// copied by CreateOverridePrintSettings, so an override copy always starts with false.
        /// </summary>
        [JsonIgnore]
        public bool UseDefaultDeclarationSettings
        {
            get { return _useDefaultDeclarationSettings; }
            set
            {
                if (_useDefaultDeclarationSettings == value) return;
                _useDefaultDeclarationSettings = value;
                NotifyOfPropertyChange("UseDefaultDeclarationSettings");
            }
        }
       
        /// <summary>
        /// Resolves each id from GetLanguageIds to its list object; the set drops repeats only if
        /// the resolved objects compare equal.
        /// </summary>
        public HashSet<ListDataLanguage> GetListLanguages()
        {
            var languages = new HashSet<ListDataLanguage>();
            foreach (var languageId in GetLanguageIds())
            {
                languages.Add(GetListObject<ListDataLanguage>(languageId, true));
            }
            return languages;
        }

        /// <summary>
        /// Builds a copy of these settings for another language selection. The main language and
        /// extras come from the arguments, and the formatting and recognition-number options are
        /// copied. Serving ids come from servingIds or, when the IsNotNullOrEmpty check fails, from
        /// this instance's ServingIds.EntityIds. Language2Id, Language3Id and
        /// UseDefaultDeclarationSettings keep their defaults.
        /// </summary>
        public LabelPrintSettings CreateOverridePrintSettings(int overrideLanguageId, IEnumerable<int> extraLanguageIds, IEnumerable<int> servingIds)
        {
            var returnValue = new LabelPrintSettings(overrideLanguageId, extraLanguageIds)
            {
                DateFormat = DateFormat,
                DecimalSign = DecimalSign,
                ThousandSeparator = ThousandSeparator,
                MarkMissingTranslations = MarkMissingTranslations,
                LanguageSeparator = LanguageSeparator,
                UseNewXmlFormat = UseNewXmlFormat,
                PrintRecognitionNumber = PrintRecognitionNumber,
                RecognitionNumberStartCharacter = RecognitionNumberStartCharacter,
                RecognitionNumberEndCharacter = RecognitionNumberEndCharacter
            };
            // The chosen ids go through SetServingIds, which gives the new instance its own
            // deduplicated collection.
            returnValue.SetServingIds(servingIds.IsNotNullOrEmpty() ? servingIds : ServingIds.EntityIds);
            return returnValue;
        }
        
        /// <summary>
        /// Returns Dictionary for all LanguagesIds where text has been filtered based on if empty and if translations should be marked/removed
        /// </summary>
        public Dictionary<int, string> FilterAndApplyMarkMissing(IMultiLanguageTextRead content)
        {
            // Null content gives an empty result rather than one entry per language.
            if (content == null) return new Dictionary<int, string>();
            var returnValue = new Dictionary<int, string>();
            // Loop localized values in labelPrintSettings and set non-available or empty ones to '###############'
            foreach (var languageId in GetLanguageIds())
            {
                var text = content?.GetText(languageId);
                // Image tags are renamed only for the blank test on cleanText and are restored
                // before storing, so the stored text keeps its original <img markup.
                text = text?.Replace("<img", "[#img");
                var cleanText = HtmlHelper.GetTextFromHtml(text);

                // When marking is on, a language whose cleaned text is null, empty or whitespace
                // gets MissingDescription. When marking is off, the raw text is kept, even if it
                // is null.
                if (MarkMissingTranslations && string.IsNullOrWhiteSpace(cleanText))
                {
                    text = MissingDescription;
                }

                text = text?.Replace("[#img", "<img");
                // Add cannot hit a duplicate key here because GetLanguageIds returns a set.
                returnValue.Add(languageId, text);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns null, not an empty collection, for null text; otherwise it holds one LocaleValue
        /// per entry from FilterAndApplyMarkMissing.
        /// </summary>
        public LabelLocaleValues CreateMultiLanguage(IMultiLanguageTextRead text)
        {
            if (text == null) return null;
            return new LabelLocaleValues(FilterAndApplyMarkMissing(text).Select(x => new LocaleValue(x.Key, x.Value)));
        }

        public LabelLocaleValues CreateNutrientDescription(IMultiLanguageTextRead text, string recognitionNumber)
        {
            if (text == null) return null;

            var localeTexts = FilterAndApplyMarkMissing(text);

            IEnumerable<LocaleValue> returnValue;
            // The suffix is added only when printing is enabled and a non-blank number is given,
            // and a null start or end character prints as empty. Example: text "Ascorbic acid",
            // start "(", number "E300" and end ")" give "Ascorbic acid (E300)". Entries replaced
            // by MissingDescription get the suffix too.
            if (PrintRecognitionNumber && recognitionNumber.IsNotNullOrWhiteSpace())
            {
                returnValue =
                    localeTexts.Select(x =>
                        new LocaleValue(x.Key, $"{x.Value} {RecognitionNumberStartCharacter}{recognitionNumber}{RecognitionNumberEndCharacter}"));
            }
            else
            {
                // Interpolation turns a null text into an empty string here.
                returnValue = localeTexts.Select(x => new LocaleValue(x.Key, $"{x.Value}"));
            }

            return new LabelLocaleValues(returnValue);
        }
        
        /// <summary>
        /// Returns the main language plus the stored extra count, or 1 when the collection or its
        /// ids are null. An extra equal to Language1Id is counted again, so the result can exceed
        /// the size of GetLanguageIds; in this class it only serves as a capacity hint there.
        /// </summary>
        public int GetNumberOfLanguages()
        {
            return ExtraLanguageIds?.EntityIds?.Count + 1 ?? 1;
        }

        /// <summary>
        /// Maps each language id to its print position: the main language is 0, and the extras
        /// follow in stored order, skipping the main language if it appears among them. Example:
        /// Language1Id 5 with extras [7, 5, 9] gives {5:0, 7:1, 9:2}.
        /// </summary>
        public Dictionary<int, int> GetIndexPerLanguageId()
        {
            var returnValue = new Dictionary<int, int>();
            returnValue.Add(Language1Id, 0);
            var temporaryCopy = ExtraLanguageIds.EntityIds.ToList();
            temporaryCopy.Remove(Language1Id);

            for (var i = 0; i < temporaryCopy.Count; i++)
            {
                returnValue.Add(temporaryCopy[i], i + 1);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the main language plus all extras as a set, so an extra equal to Language1Id, or
        /// a repeated id, appears once. With null extras only the main language is returned.
        /// </summary>
        public HashSet<int> GetLanguageIds()
        {
            var returnValue = new HashSet<int>(GetNumberOfLanguages());
            returnValue.Add(Language1Id);
            if (ExtraLanguageIds?.EntityIds.IsNotNullOrEmpty() == true)
            {
                returnValue.AddRange(ExtraLanguageIds.EntityIds);
            }
            return returnValue;
        }
        
        /// <summary>
        /// Joins the per-language texts with LanguageSeparator, in the order GetLanguageIds
        /// enumerates. Blank texts and texts already added are skipped, so identical translations
        /// print once, but MissingDescription is added every time. ml must hold at most one entry
        /// per language id, because SingleOrDefault throws otherwise. Example: Salt, Zout, Salt
        /// with " / " give "Salt / Zout".
        /// </summary>
        public string CreateConcatMultiLanguage(IEnumerable<LocaleValue> ml, bool applyFormattingToLanguageSeparator)
        {
            if (ml == null) return string.Empty;

            var parts = new Collection<string>();
            var separator = LanguageSeparator;
            var firstSeparatorRun = true;
            foreach (var langId in GetLanguageIds())
            {
                var value = ml.SingleOrDefault(x => x.LanguageId == langId)?.Text;
                if ((!string.IsNullOrWhiteSpace(value) && !parts.Contains(value)) || value == MissingDescription)//Avoid duplications
                {
                    parts.Add(value);
                    // When formatting is requested, the separator is passed once through
                    // SurroundWithExtractedStyleSpan with the first added text, and that result
                    // then separates all the parts.
                    if (applyFormattingToLanguageSeparator && firstSeparatorRun)
                    {
                        firstSeparatorRun = false;
                        separator = value.SurroundWithExtractedStyleSpan(separator) as string;
                    }
                }
            }
            return string.Join(separator, parts);
        }

        /// <summary>
        /// Chooses settings by language option name. MainAndExtraLanguages returns the given
        /// instance unchanged, and MainLanguage returns a copy with only the main language.
        /// FixedLanguage returns a copy with overrideLanguageId as the only language, or the given
        /// instance when no id is given. Copies are created with null extras and null servings, and
        /// null settings give null for the copy cases. Any other name throws
        /// NotImplementedException.
        /// </summary>
        public static LabelPrintSettings CreatePrintSettings(LabelPrintSettings labelPrintSettings, string labelLanguageOptionName, int? overrideLanguageId)
        {
            switch (labelLanguageOptionName)
            {
                case "MainAndExtraLanguages":
                    return labelPrintSettings;
                case "MainLanguage":
                    return labelPrintSettings?.CreateOverridePrintSettings(labelPrintSettings?.Language1Id ?? 0, null, null);
                case "FixedLanguage":
                    return overrideLanguageId != null ? labelPrintSettings?.CreateOverridePrintSettings(overrideLanguageId ?? 0, null, null) : labelPrintSettings;
                default:
                    throw new NotImplementedException($"BestmixLabelLanguageOption: {labelLanguageOptionName} for PrintSettings not recognized, did you forget to add it?");
            }
        }

        /// <summary>
        /// Picks one recognition number per nutrient. For each site id, the nutrient's first
        /// non-blank number is kept. Sites are then tried in ascending NestedSetRight order, and
        /// the first site whose HierarchicalId has a number wins; nutrients with no match are left
        /// out. Example: HierarchicalId 1 (NestedSetRight 10) and 2 (NestedSetRight 4), both with
        /// numbers, give site 2's number.
        /// </summary>
        public Dictionary<int, string> DetermineRecognitionNumberByNutrientId(List<Nutrient> usedNutrients, IEnumerable<Site> siteBranch)
        {
            var returnValue = new Dictionary<int, string>();
            var orderedSites = siteBranch.OrderBy(x => x.NestedSetRight);

            foreach (var usedNutrient in usedNutrients)
            {
                var recognitionNumberBySiteId = usedNutrient.RecognitionNumbers.Where(r => r.RecognitionNumber.IsNotNullOrWhiteSpace())
                    .GroupBy(r => r.SiteId)
                    .ToDictionary(
                        g => g.Key,
                        g => g.First().RecognitionNumber);
                
                foreach (var site in orderedSites)
                {
                    if (recognitionNumberBySiteId.TryGetValue(site.HierarchicalId, out var recognitionNumber))
                    {
                        // Assignment through the indexer, so if a nutrient id is listed twice, a
                        // later match overwrites an earlier one.
                        returnValue[usedNutrient.Id] = recognitionNumber;
                        break;
                    }
                }
            }

            return returnValue;
        }
    }
}
