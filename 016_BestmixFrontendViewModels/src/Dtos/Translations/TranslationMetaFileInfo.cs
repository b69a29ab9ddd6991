/*
 * Holds what is known about one translation metadata file during import: its path and file name,
 * metadata keys, languages, date, entity type, field token and target list-object type, plus an
 * import flag and a log of messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Dtos.Translations
{
    public class TranslationMetaFileInfo
    {
        public string Path;
        public List<string> MetaDataKeys;
        public List<ListDataLanguage> Languages;
        public DateTime Date;
        public Type ListObjectType;
        public bool ImportCompleted;

        public TranslationMetaFileInfo(string file)
        {
            Path = file;
            // Keeps only the name part of the path, e.g. "C:\\x\\a.json" gives "a.json".
            FileName = System.IO.Path.GetFileName(file);
        }

        public NorrorelTranslateToken FieldToken { get; set; }

        public BestmixTranslationType EntityType { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Joins language codes, e.g. codes "de" and "en" give "de, en"; a null Languages list
        /// gives an empty string.
        /// </summary>
        public string Language => string.Join(", ", Languages?.Select(lang => lang.Code) ?? new List<string>());

        public bool CanImport = true;

        public List<string> Logs = new List<string>();
    }
}
