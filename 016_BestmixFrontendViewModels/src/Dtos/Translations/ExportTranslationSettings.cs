/*
 * Gathers the choices made in an import/export wizard into one object used for translation export:
 * the selected entities, target folder, chosen languages, translation entity type, the fields to
 * export and the list-object type for that entity. All values are read once in the constructor
 * from the wizard's configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Norrorel.Framework.ListObjects;

namespace Bestmix.Frontend.ViewModels.Dtos.Translations
{
    public class ExportTranslationSettings
    {
        public IEnumerable<ListDataLanguage> Languages;
        public string ExportFolder;
        public IEnumerable<KeyValuePair<NorrorelTranslateToken, BestmixTranslationType.Prop>> Fields;
        public BestmixTranslationType Entity;

        public List<ListObject> ExportEntities;
        public Type Type;

        public ExportTranslationSettings(ISharedImportExport settings)
        {
            ExportEntities = settings.ExportSelections;

            ExportFolder = settings.Configuration.Settings.ExportFolder;

            // Cast is deferred, so a selected object that is not a ListDataLanguage throws only
            // when Languages is enumerated.
            Languages = settings.Configuration.Selections.ObjectCollection1.ListObjects.Cast<ListDataLanguage>();

            Entity = BestmixTranslationType.GetByName(settings.Configuration.Settings.ExportItem);

            // Keeps only mapped fields whose token name appears in ExportFields; the filter is
            // lazy and reads ExportFields each time Fields is enumerated.
            Fields = BestmixTranslationType.FieldsMapping[Entity]
                                           .Where(entry => settings.Configuration.Settings.ExportFields.Contains(entry.Key.TokenName));

            Type = BestmixTranslationType.TranslationTypeToListObjectMap[Entity];
        }
    }
}
