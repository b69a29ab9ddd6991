/*
 * Exports and imports translation CSV rows for parameter list objects, with special handling for
 * their Value field. For Value, only multi-language text parameters produce rows. Field-list
 * parameters give one row per list value tagged with its code, and other parameters give a single
 * row. GetExtraMetadataKeys adds the ListItemCode column that these rows carry, while other fields
 * write one row per parameter through the field's getter. AddEntity reads the rows back and
 * collects coded rows into a per-code dictionary on the entity.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using Bestmix.Frontend.ViewModels.Dtos.Translations;
using CsvHelper;

namespace Bestmix.Frontend.ViewModels.Helpers;
internal class ParameterTranslationStrategy : BaseTranslationStrategy
{

    /// <summary>
    /// The one extra column for Value rows, filled by WriteMetaDataValue after the base metadata.
    /// </summary>
    private List<string> ExtraMetadataKeys => [
        TranslationsExportImportType.ListItemCode.Name,
        ];

    public override List<string> GetExtraMetadataKeys(string fieldName)
    {
        if (fieldName == NorrorelTranslateToken.Field_Value.Name)
            return ExtraMetadataKeys;
        return base.GetExtraMetadataKeys(fieldName);
    }

    protected override bool ShouldCreateFile(string field, List<ListObject> exportEntities)
    {
        // For Value, a file is needed only when a multi-language text or field-list parameter is
        // exported. The cast assumes every entity is a ListParameter.
        return field == NorrorelTranslateToken.Field_Value.Name
            ? exportEntities.Where(e => ((ListParameter)e).DomainSubTypeName == BestmixParameterType.MultiLanguageTextParameter.Name || ((ListParameter)e).DomainSubTypeName == BestmixParameterType.MultiLanguageTextFieldListParameter.Name).Count() != 0
            : base.ShouldCreateFile(field, exportEntities);
    }

    protected override void WriteCsvLines(CsvWriter csv, ExportTranslationSettings settings, KeyValuePair<NorrorelTranslateToken, BestmixTranslationType.Prop> pair)
    {
        foreach (var entity in settings.ExportEntities)
        {
            var listParameter = entity as ListParameter;
            var isValue = pair.Key.Name == NorrorelTranslateToken.Field_Value.Name;
            // Value rows are written only for these two data types; the values of other parameters
            // are skipped without any row.
            var isMultiLanguageType = new List<NorrorelDataType> { NorrorelDataType.MultiLanguageText, NorrorelDataType.MultiLanguageTextFieldList }.Contains(listParameter!.DataType);
            // Field-list parameters go to the per-item writer, and single-value ones go to the
            // one-row writer.
            if (listParameter is not null && listParameter.IsFieldList && isValue)
            {
                if (isMultiLanguageType)
                    WriteParameterFieldListCsvLine(listParameter, csv, settings);
            }
            else if (isValue)
            {
                if (isMultiLanguageType)
                    WriteParameterValueCsvLine(listParameter, csv, settings);
            }
            else
            {
                // Handles any field other than Value, whatever the parameter's data type.
                WriteParameterCsvLine(listParameter, csv, settings, pair);
            }
        }
    }

    private void WriteParameterCsvLine(ListParameter? listParameter, CsvWriter csv, ExportTranslationSettings settings, KeyValuePair<NorrorelTranslateToken, BestmixTranslationType.Prop> pair)
    {
        WriteMetaData(csv, listParameter);
        foreach (var language in settings.Languages)
        {            
            csv.WriteField(pair.Value.ListObjectGet(listParameter)?.GetText(language.Id) ?? "");
        }
        csv.NextRecord();
    }

    /// <summary>
    /// Writes one row per list value: the metadata, the value's code, then one cell per selected
    /// language.
    /// </summary>
    private void WriteParameterFieldListCsvLine(ListParameter? listParameter, CsvWriter csv, ExportTranslationSettings settings)
    {
        foreach (var listValue in listParameter!.ListValues)
        {
            WriteMetaDataValue(csv, listParameter, listValue.Code);
            // The cast to a locale-value sequence relies on only multi-language types reaching
            // this method.
            var localeValues = (IEnumerable<LocaleValue>)listValue.Value;
            foreach (var language in settings.Languages)
            {
                // A missing locale value or a null text for a selected language becomes an
                // empty cell.
                csv.WriteField(localeValues.FirstOrDefault(l => l.Language == language)?.Text ?? "");
            }
            csv.NextRecord();
        }
    }

    private void WriteParameterValueCsvLine(ListParameter? listParameter, CsvWriter csv, ExportTranslationSettings settings)
    {
        WriteMetaDataValue(csv, listParameter);
        // A language with no matching locale value gives an empty cell; if several values match,
        // the first one wins.
        var localeValues = (IEnumerable<LocaleValue>)listParameter.Value;
        foreach (var language in settings.Languages)
        {
            csv.WriteField(localeValues.FirstOrDefault(l => l.Language == language)?.Text ?? "");
        }
        csv.NextRecord();
    }

    /// <summary>Writes the direct info for listValue parameter entities which has a list format for each language to the CSV.</summary>    
    private void WriteMetaDataValue(CsvWriter csv, ListParameter? parameter, string listItemCode = "")
    {
        // An empty list item code marks a single-value row, which AddEntity reads back as plain
        // translations.
        WriteMetaData(csv, parameter);
        csv.WriteField(listItemCode);
    }

    /// <summary>
    /// Follows the same import path as the library strategy but has no Description case, so every
    /// coded row becomes the translations for its code.
    /// </summary>
    protected override void AddEntity(ImportExportTranslationField root, int id, CsvReader csv, TranslationMetaFileInfo file)
    {
        if (csv.TryGetField<string>(TranslationsExportImportType.ListItemCode.Name, out var listItemCode) && listItemCode != "")
        {
            // Reuses the dictionary of an entity seen earlier in the file, so rows for different
            // codes of one parameter accumulate.
            var listItemsDict = root.Entities.TryGetValue(id, out var listEnvelope) 
                ? listEnvelope.FieldListTranslations ??= new() 
                : new();
            // A later row with the same code overwrites the earlier entry.
            listItemsDict[listItemCode] = new() { Translations = TranslationsFromCsvLine(csv, file) };
            root.Entities[id] = new ImportExportTranslationListWithId { Id = id, FieldListTranslations = listItemsDict };
        }
        else
        {
            var translationEnvelope = new ImportExportTranslationListWithId { Id = id, Translations = TranslationsFromCsvLine(csv, file) };
            // Add throws on a repeated id, so a row without a code may appear only once per
            // entity.
            root.Entities.Add(id, translationEnvelope);
        }
    }
}
