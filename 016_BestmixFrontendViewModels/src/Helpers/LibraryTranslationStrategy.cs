/*
 * Exports and imports translation CSV rows for library list objects, with extra handling for their
 * text content. For the text-content field, GetExtraMetadataKeys adds Field and ListItemCode
 * columns, and ShouldCreateFile asks for a file only when a Text or TextTypeFieldList library is
 * exported. WriteCsvLines writes one row per library, or one row per list value plus an optional
 * description row for field-list libraries, and formatted libraries write none. On import,
 * AddEntity reads those rows back and groups rows that carry a list item code under one entity's
 * FieldListTranslations, keyed by that code.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.Translations;
using CsvHelper;
using TranslateTokens = Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Helpers;
internal class LibraryTranslationStrategy : BaseTranslationStrategy
{

    /// <summary>
    /// Column names written after the base metadata for text-content rows. They are in the same
    /// order WriteTextContentMetaData writes them: field name first, then list item code.
    /// </summary>
    private List<string> ExtraMetadataKeys => [
        TranslationsExportImportType.Field.Name,
                TranslationsExportImportType.ListItemCode.Name,
        ];

    /// <summary>
    /// Only the text-content field gets the two extra columns; every other field keeps the base
    /// set.
    /// </summary>
    public override List<string> GetExtraMetadataKeys(string fieldName)
    {
        if (fieldName == TranslateTokens.BestmixToken.Field_TextContent.Name)
            return ExtraMetadataKeys;
        return base.GetExtraMetadataKeys(fieldName);
    }

    protected override bool ShouldCreateFile(string field, List<ListObject> exportEntities)
    {
        if (field == Domain.TranslateTokens.BestmixToken.Field_TextContent.Name)
        {
            // The cast assumes every export entity is a ListLibrary, since any other type throws
            // here. The result is true when at least one Text or TextTypeFieldList library is
            // present.
            return exportEntities.Where(e => ((ListLibrary)e).DomainSubTypeName == BestmixLibraryType.Text.Name
                || ((ListLibrary)e).DomainSubTypeName == BestmixLibraryType.TextTypeFieldList.Name).Count() != 0;
        }
        return base.ShouldCreateFile(field, exportEntities);
    }

    /// <summary>
    /// Writes the rows for one field across all export entities; pair.Value supplies the getter for
    /// that field's multi-language text.
    /// </summary>
    protected override void WriteCsvLines(CsvWriter csv, ExportTranslationSettings settings, KeyValuePair<NorrorelTranslateToken, BestmixTranslationType.Prop> pair)
    {
        foreach (var entity in settings.ExportEntities)
        {
            var listLibrary = entity as ListLibrary;
            // Formatted libraries are recognised by subtype name; an entity that is not a
            // ListLibrary is never treated as formatted.
            var isFormatted = listLibrary is not null && BestmixLibraryType.IsFormattedType(listLibrary.DomainSubTypeName);
            var isTextContent = pair.Key.Name == Domain.TranslateTokens.BestmixToken.Field_TextContent.Name;


            // There are three cases: unformatted text content goes to the list-aware writer,
            // formatted text content writes nothing, and any other field writes one plain row.
            if (listLibrary is not null && isTextContent && !isFormatted)
            {
                WriteLibraryTextContentCsvLine(listLibrary, csv, settings);
            }
            else if (listLibrary is not null && isTextContent && isFormatted)
            {
                // formatted libraries move their textContent to equations
                // instead exporter will export the references equations
            }
            else
                WriteLibraryCsvLine(listLibrary, csv, settings, pair);
        }
    }

    /// <summary>
    /// The row layout is the base metadata followed by one cell per selected language, in settings
    /// order. A missing multi-language value gives empty cells.
    /// </summary>
    private void WriteLibraryCsvLine(ListLibrary listLibrary, CsvWriter csv, ExportTranslationSettings settings, KeyValuePair<NorrorelTranslateToken, BestmixTranslationType.Prop> pair)
    {
        WriteMetaData(csv, listLibrary);
        foreach (var language in settings.Languages)
        {
            csv.WriteField(pair.Value.ListObjectGet(listLibrary)?.GetText(language.Id) ?? "");
        }
        csv.NextRecord();
    }

    /// <summary>
    /// A field-list library gives one TextContent row per list value, followed directly by a
    /// Description row when that value has a description text. Other Text or TextTypeFieldList
    /// libraries give a single row. For example, with languages en and de and values A (with a
    /// description) and B, the rows are TextContent A, Description A, TextContent B, each with two
    /// language cells.
    /// </summary>
    private void WriteLibraryTextContentCsvLine(ListLibrary? listLibrary, CsvWriter csv, ExportTranslationSettings settings)
    {
        if (listLibrary is not null && BestmixLibraryType.IsFieldListType(listLibrary.DomainSubTypeName))
        {
            foreach (var listValue in listLibrary.ListValues)
            {
                WriteTextContentMetaData(csv, listLibrary, TranslateTokens.BestmixToken.Field_TextContent.Name, listValue.Code);
                foreach (var language in settings.Languages)
                {                    
                    csv.WriteField(listValue.TextContent.GetText(language.Id));
                }
                csv.NextRecord();
                // The Description row is written only when its base text is non-null, and always
                // after the TextContent row for the same code, which is the order AddEntity relies
                // on.
                if (listValue.Description.Text is not null)
                {
                    WriteTextContentMetaData(csv, listLibrary, NorrorelTranslateToken.Field_Description.Name, listValue.Code);
                    foreach (var language in settings.Languages)
                    {                        
                        csv.WriteField(listValue.Description.GetText(language.Id));
                    }
                    csv.NextRecord();
                }
            }
        }
        else if (new List<BestmixLibraryType> { BestmixLibraryType.Text, BestmixLibraryType.TextTypeFieldList }.Contains(listLibrary.DomainSubType))
        {
            WriteTextContentMetaData(csv, listLibrary, TranslateTokens.BestmixToken.Field_TextContent.Name);
            foreach (var language in settings.Languages)
            {                
                csv.WriteField(listLibrary.TextContent.GetText(language.Id));
            }
            csv.NextRecord();
        }
    }

    /// <summary>Writes the direct info for textContent entities which has a list format for each language to the CSV.</summary>    
    private void WriteTextContentMetaData(CsvWriter csv, ListLibrary listLibrary, string field, string subCode = "")
    {
        // Appends the field name and the list item code after the base metadata, matching
        // ExtraMetadataKeys. The default empty code marks a row that is not a list item.
        WriteMetaData(csv, listLibrary);
        csv.WriteField(field);
        csv.WriteField(subCode);
    }

    /// <summary>
    /// Rebuilds one entity's translations from a CSV row. A row with a non-empty ListItemCode is
    /// merged into the entity's per-code dictionary, and any other row becomes the entity's plain
    /// translations.
    /// </summary>
    protected override void AddEntity(ImportExportTranslationField root, int id, CsvReader csv, TranslationMetaFileInfo file)
    {
        if (csv.TryGetField<string>(Domain.NorrorelEnums.TranslationsExportImportType.ListItemCode.Name, out var listItemCode) && listItemCode != "")
        {
            // Reuses the dictionary of an entity seen earlier in the file, creating one if that
            // entity had none, so rows for several codes of one library accumulate.
            var listItemsDict = root.Entities.TryGetValue(id, out var listEnvelope)
                ? listEnvelope.FieldListTranslations ??= new()
                : new();
            // A Description row sets Descriptions on an existing entry, so the TextContent row for
            // the same code must come first; otherwise the indexer throws KeyNotFoundException.
            if (csv.GetField(TranslationsExportImportType.Field.Name) == NorrorelTranslateToken.Field_Description.Name)
                listItemsDict[listItemCode].Descriptions = TranslationsFromCsvLine(csv, file);
            else if (csv.GetField(TranslationsExportImportType.Field.Name) == Domain.TranslateTokens.BestmixToken.Field_TextContent.Name)
                listItemsDict[listItemCode] = new() { Translations = TranslationsFromCsvLine(csv, file) };
            // The stored envelope is replaced with a new one that holds only the merged
            // dictionary.
            root.Entities[id] = new ImportExportTranslationListWithId { Id = id, FieldListTranslations = listItemsDict };
        }
        else
        {
            var translationEnvelope = new ImportExportTranslationListWithId { Id = id, Translations = TranslationsFromCsvLine(csv, file) };
            // Add throws if the id is already present, so each plain entity id may appear only
            // once per file.
            root.Entities.Add(id, translationEnvelope);
        }
    }
}
