/*
 * Moves field translations between CSV files and the backend. On import, GetTranslationFiles
 * parses each file name and header and marks the file importable. ImportTranslations then groups
 * the files by list object type and hands each group to a strategy chosen by that type. The
 * strategy drops rows for missing or unpermitted entities and sends one JSON payload per file. On
 * export, the strategy writes one CSV per field, named so that the same file-name pattern reads it
 * back.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Translations;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.Helpers;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using CsvHelper;
using CsvHelper.Configuration;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static partial class TranslationFileSystemHelper
{
    /// <summary>
    /// Group 1 is the field name without its Field_ prefix, group 2 the translation type name and
    /// group 3 an optional ddMMyyyy date, and trailing _suffix parts are ignored;
    /// Description_Product_15032024_2.csv gives Description, Product and 15032024.
    /// </summary>
    private static readonly Regex _translationFileNameFormatRgx = new("^([^_]+)_([^_]+?)_?(\\d{8})?(?:_+[^_]+?)*_*\\.csv$");

    public static readonly CsvConfiguration AutoCsvConfiguration = new(CultureInfo.InvariantCulture) { DetectDelimiter = true };

    public static async Task<List<string>> ImportTranslations(List<TranslationMetaFileInfo> files, INorrorelApiClient apiClient)
    {
        List<string> logs = [];

        // GroupBy keeps input order inside each group, so the date order from GetTranslationFiles
        // reaches each strategy; every group holds at least one file, so index 0 below always
        // exists.
        List<List<TranslationMetaFileInfo>> importFileSets = files.GroupBy(f => f.ListObjectType).Select(group => group.ToList()).ToList();
        foreach (List<TranslationMetaFileInfo> importFileSet in importFileSets)
        {
            ITranslationsStrategy strategy = GetTranslationStrategy(importFileSet[0].ListObjectType);
            logs.AddRange(await strategy.ImportTranslations(importFileSet, apiClient));
        }

        return logs;
    }

    public static List<string> ExportTranslations(ExportTranslationSettings settings)
    {
        // Use the Factory here because there is a method that is common for all files.
        return GetTranslationStrategy(settings.Type).ExportTranslations(settings);
    }

    /// <summary>
    /// Files go to import oldest first; OrderBy buffers the lazy sequence, so every file is opened
    /// and checked once enumeration starts.
    /// </summary>
    public static IEnumerable<TranslationMetaFileInfo> GetTranslationFiles(string[] files, List<ListDataLanguage> languages)
    {
        return GetTranslationFileInfoInternal(files, languages).OrderBy(dto => dto.Date);
    }

    private static IEnumerable<TranslationMetaFileInfo> GetTranslationFileInfoInternal(string[] files, List<ListDataLanguage> languages)
    {
        foreach (string filePath in files)
        {
            TranslationMetaFileInfo fileInfo = new(filePath);
            Match match = _translationFileNameFormatRgx.Match(fileInfo.FileName);

            fileInfo.CanImport = match.Success && FillTranslationFile(fileInfo, match, languages);
            yield return fileInfo;
        }
    }

    /// <summary>
    /// Fills dto from the name match and the file's header and returns whether the file can be
    /// imported; unknown language codes go into dto.Logs instead of rejecting the file.
    /// </summary>
    private static bool FillTranslationFile(TranslationMetaFileInfo dto, Match match, List<ListDataLanguage> languages)
    {
        dto.EntityType = BestmixTranslationType.GetByName(match.Groups[2].Value)!;
        if (dto.EntityType is null)
        {
            return false;
        }

        // MakeFileName strips the Field_ prefix on export, so it is added back here; an unknown
        // token leaves FieldToken null, which the final check rejects.
        dto.FieldToken = NorrorelEnum.GetByNameWithoutDerivedTypes<NorrorelTranslateToken>("Field_" + match.Groups[1].Value)!;

        try
        {
            // A missing or unparsable date falls back to the file's creation time, as for
            // Name_Type.csv or Name_Type_99999999.csv.
            dto.Date = match.Groups[3].Success
                ? DateTime.TryParseExact(match.Groups[3].Value, "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDate)
                    ? parsedDate
                    : File.GetCreationTime(dto.Path)
                : File.GetCreationTime(dto.Path);

            dto.ListObjectType = BestmixTranslationType.TranslationTypeToListObjectMap.GetValueForKey(dto.EntityType);
            dto.MetaDataKeys = GetMetaDataFieldNamesForType(dto.ListObjectType).ToList();
            dto.MetaDataKeys.AddRange(GetTranslationStrategy(dto.ListObjectType).GetExtraMetadataKeys(dto.FieldToken.TokenName));

            if (!VerifyHeader(dto))
            {
                return false;
            }

            // Everything after ID and the key columns is taken as a language code; with two keys,
            // the header ID,Code,Name,en,de gives {en, de}.
            HashSet<string> langCodes = GetDataLanguages(dto.Path, dto.MetaDataKeys.Count).ToHashSet();

            // Remove takes each matched code out of the set, so only codes with no matching data
            // language are left for the next line, and a language listed twice in languages is
            // kept once.
            dto.Languages = [.. languages.Where(lang => langCodes.Contains(lang.Code) && langCodes.Remove(lang.Code))];
            langCodes.ForEach((code) => dto.Logs.Add(BestmixToken.ErrMsg_EntityWithCodeDoesNotExistOrReadPerm.WithParams(NorrorelTranslateToken.Field_Language, code)));

            return dto is not null && dto.FieldToken is not null && dto.Languages is not null && dto.Languages.Count > 0 && BestmixTranslationType.FieldsMapping[dto.EntityType].ContainsKey(dto.FieldToken);
        }
        catch
        {
            return false; // Invalid file format or content
        }
    }

    /// <summary>
    /// A file is importable only when its header starts with ID followed by the key columns, in
    /// the order WriteCsvHeaders writes them.
    /// </summary>
    private static bool VerifyHeader(TranslationMetaFileInfo dto)
    {
        using StreamReader sr = new(dto.Path, Encoding.Default, true);
        using CsvReader csv = new(sr, AutoCsvConfiguration, leaveOpen: false);
        // CsvHelper needs a Read before ReadHeader can take the first record as the header; column
        // names are compared case-sensitively with the property names.
        csv.Read();
        csv.ReadHeader();

        var header = csv.HeaderRecord;
        // A header length above the key count leaves room for ID plus every key; a header without
        // language columns still passes here and fails later on the language count.
        return header != null
               && header.Length > dto.MetaDataKeys.Count
               && header[0] == "ID"
               && header.Skip(1).Take(dto.MetaDataKeys.Count).SequenceEqual(dto.MetaDataKeys);
    }

    public static IEnumerable<string> GetDataLanguages(string path, int domainKeysCount)
    {
        using StreamReader sr = new(path, Encoding.Default, true);
        using CsvReader csv = new(sr, AutoCsvConfiguration, leaveOpen: false);
        csv.Read();
        csv.ReadHeader();

        return csv.HeaderRecord!.Skip(domainKeysCount + 1);
    }

    public static IList<string> GetMetaDataFieldsFromEntity(ListObject entity)
    {
        return [.. GetMetaDataFieldNamesForType(entity.GetType()).Select(field => entity.GetPropertyValue(field)?.ToString() ?? "")];
    }

    public static IEnumerable<string> GetMetaDataFieldNamesForType<T>() where T : ListObject => GetMetaDataFieldNamesForType(typeof(T));

    /// <summary>
    /// Maps the list object type to its domain type and returns the names of properties marked
    /// DomainKeyFieldAttribute, ordered by Sequence; Single throws when a property carries more
    /// than one such attribute.
    /// </summary>
    public static IEnumerable<string> GetMetaDataFieldNamesForType(Type type)
    {
        return [.. type.GetDomainObjectTypeFromListObjectType()!
            .GetPropertiesWithAttribute<DomainKeyFieldAttribute>()
            .OrderBy(x => x.Value.Single().Sequence)
            .Select(x => x.Key)
        ];
    }

    /// <summary>
    /// Strategies are chosen by the type's simple name and created fresh per call, so a
    /// ConstructorCache lives only as long as one strategy.
    /// </summary>
    private static ITranslationsStrategy GetTranslationStrategy(Type type)
    {
        return type.Name switch
        {
            nameof(ListLibrary) => new LibraryTranslationStrategy(),
            nameof(ListParameter) => new ParameterTranslationStrategy(),
            _ => new DefaultTranslationStrategy()
        };
    }
}

/// <summary>
/// Holds the import and export flow shared by the strategies; subclasses decide how rows are
/// written, how a row becomes an entity entry and which extra key columns a field adds.
/// </summary>
internal abstract class BaseTranslationStrategy : ITranslationsStrategy
{
    protected readonly Dictionary<Type, Func<IDomainObject>> ConstructorCache = [];

    public readonly CsvConfiguration AutoCsvConfiguration = new(CultureInfo.InvariantCulture) { DetectDelimiter = true };

    public virtual List<string> GetExtraMetadataKeys(string fieldName) => [];

    protected abstract void WriteCsvLines(CsvWriter csv, ExportTranslationSettings settings, KeyValuePair<NorrorelTranslateToken, BestmixTranslationType.Prop> pair);

    protected abstract void AddEntity(ImportExportTranslationField root, int id, CsvReader csv, TranslationMetaFileInfo file);

    /// <summary>
    /// Writes one CSV per field in settings.Fields that ShouldCreateFile accepts; when a field
    /// fails, its message and indented stack trace are collected and the loop moves on to the next
    /// field.
    /// </summary>
    public List<string> ExportTranslations(ExportTranslationSettings settings)
    {
        List<string> errorMessages = [];

        foreach (KeyValuePair<NorrorelTranslateToken, BestmixTranslationType.Prop> pair in settings.Fields)
        {
            if (!ShouldCreateFile(pair.Key.Name, settings.ExportEntities))
            {
                continue;
            }

            try
            {
                using StreamWriter sw = new(MakeFileName(settings.Entity, pair.Key, settings.ExportFolder), false, Encoding.UTF8);
                using CsvWriter csv = new(sw, CultureInfo.InvariantCulture, leaveOpen: false);

                WriteCsvHeaders(csv, settings, pair);
                csv.NextRecord();
                WriteCsvLines(csv, settings, pair);
            }
            catch (Exception ex)
            {
                errorMessages.Add(ex.Message);
                errorMessages.Add(ex.StackTrace.AddIndent("    "));
            }
        }

        return errorMessages;
    }

    protected virtual bool ShouldCreateFile(string field, List<ListObject> exportEntities)
    {
        return true;
    }

    protected void WriteCsvHeaders(CsvWriter csv, ExportTranslationSettings settings, KeyValuePair<NorrorelTranslateToken, BestmixTranslationType.Prop> pair)
    {
        csv.WriteField("ID");

        foreach (string field in TranslationFileSystemHelper.GetMetaDataFieldNamesForType(settings.Type))
        {
            csv.WriteField(field);
        }

        foreach (string field in GetExtraMetadataKeys(pair.Key.Name))
        {
            csv.WriteField(field);
        }

        foreach (ListDataLanguage language in settings.Languages)
        {
            csv.WriteField(language.Code);
        }
    }

    protected void WriteMetaData(CsvWriter csv, ListObject entity)
    {
        csv.WriteField(entity.Id);


        foreach (string field in TranslationFileSystemHelper.GetMetaDataFieldsFromEntity(entity))
        {
            csv.WriteField(field);
        }
    }

    /// <summary>
    /// The suffix starts empty and then becomes 1, 2 and so on until the path is free, giving
    /// Name_Type_15032024_.csv and then Name_Type_15032024_1.csv for today's UTC date; the token
    /// name must start with Field_.
    /// </summary>
    private string MakeFileName(BestmixTranslationType entity, NorrorelTranslateToken field, string exportFolder)
    {
        int counter = 0;
        string fileName;

        do
        {
            fileName = $"{field.TokenName["Field_".Length..]}_{entity.Name}_{DateTime.UtcNow:ddMMyyyy}_{(counter == 0 ? "" : counter.ToString())}.csv";
            fileName = $"{exportFolder}{Path.DirectorySeparatorChar}{fileName}";
            counter++;
        } while (File.Exists(fileName));

        return fileName;
    }

    /// <summary>
    /// Imports the importable files in list order; a failing file is logged and tracked while the
    /// loop continues, and ImportCompleted is set only when the API call returned without throwing.
    /// </summary>
    public async Task<List<string>> ImportTranslations(List<TranslationMetaFileInfo> files, INorrorelApiClient apiClient)
    {
        List<string> logs = [];
        StopWatchTimer sw = new("[ImportTranslations] Finished", NorrorelTrackCategory.FrontEnd);

        try
        {
            foreach (TranslationMetaFileInfo importFile in files.Where(file => file.CanImport))
            {
                try
                {
                    Type domainObject = BestmixTranslationType.TranslationTypeToListObjectMap[importFile.EntityType].GetDomainObjectTypeFromListObjectType()!;
                    ImportExportTranslationField importDto = await CreateImportStructure(importFile);

                    // The dummy object of the entity's domain type addresses the API function, and
                    // all translations travel as one JSON string built with the entity settings.
                    await apiClient.ExecuteFunction(ApiFunction.ImportTranslations, CreateDummyDomainObject(domainObject), new FunctionArgument().WithString(importDto.ToJson(ImportExportSettings.EntitySettings)));

                    importFile.ImportCompleted = true;
                }
                catch (Exception ex)
                {
                    logs.Add($"Import failed for file {importFile.Path}, reason:\n{ex.Message}\n{ex.StackTrace.AddIndent("    ")}");
#pragma warning disable S2486 // Generic exceptions should not be ignored
                    NorrorelTracker.TrackException(ex);
                }

                logs.AddRange(importFile.Logs);
                sw.IntermediateResult($"[ImportTranslations] completed file: {importFile.FileName}");
            }

            return logs;
        }
        finally
        {
            sw?.Dispose();
        }
    }

    /// <summary>
    /// Rows whose ID is not a readable entity, or whose entity lacks update permission, are logged
    /// to file.Logs and skipped; AddEntity adds the rest.
    /// </summary>
    private async Task<ImportExportTranslationField> CreateImportStructure(TranslationMetaFileInfo file)
    {
        ImportExportTranslationField root = new()
        {
            BestmixTranslationTypeName = file.EntityType.Name,
            FieldTokenName = file.FieldToken.Name,
            Entities = []
        };

        IEnumerable<IListObject> entityData = await NorrorelApplication.CurrentApplication.ApiClient.GetListObjects(file.ListObjectType);
        // Only readable entities enter the lookup, and ToDictionary throws on a repeated Id, which
        // fails the whole file.
        Dictionary<int, IListObject> lookup = entityData.Where(entity => entity.HasReadPermission).ToDictionary(entity => entity.Id);

        using StreamReader reader = new(file.Path, Encoding.Default, true);
        using CsvReader csv = new(reader, AutoCsvConfiguration, leaveOpen: false);

        await csv.ReadAsync();
        csv.ReadHeader();

        while (await csv.ReadAsync())
        {
            int id = csv.GetField<int>("ID");

            if (!lookup.TryGetValue(id, out IListObject? entity))
            {
                file.Logs.Add(BestmixToken.ErrMsg_EntityWithIdDoesNotExistOrReadPerm.WithParams(NorrorelDomainType.GetByType(file.ListObjectType).TranslateToken, id));
                continue;
            }

            if (!entity.HasUpdatePermission)
            {
                file.Logs.Add(BestmixToken.ErrMsg_NoUpdatePermToUpdateEntityWithId.WithParams(NorrorelDomainType.GetByType(file.ListObjectType).TranslateToken, id));
                continue;
            }

            AddEntity(root, id, csv, file);
        }

        return root;
    }

    protected List<ImportExportLocale> TranslationsFromCsvLine(CsvReader csv, TranslationMetaFileInfo file)
    {
        List<ImportExportLocale> translations = [];

        foreach (ListDataLanguage dataLang in file.Languages!)
        {
            // When a language code also names an earlier column, such as a key column, index 1
            // reads the second column of that name; that is the language column, because language
            // columns come last.
            translations.Add(csv.HeaderRecord!.GetDuplicates().Contains(dataLang.Code)
                ? new() { Id = dataLang.Id, Text = csv.GetField<string>(dataLang.Code, 1)! }
                : new() { Id = dataLang.Id, Text = csv.GetField<string>(dataLang.Code)! });
        }

        return translations;
    }

    private IDomainObject CreateDummyDomainObject(Type domainObjectType)
    {
        // The constructor delegate is compiled once per type and called once per file; IsDummy
        // marks the object as not being a loaded entity.
        IDomainObject createdObject = ConstructorCache.GetOrAddValueForKey(domainObjectType, () => ExpressionTreeHelper.CreateParameterlessConstructor<IDomainObject>(domainObjectType))();
        createdObject.IsDummy = true;
        return createdObject;
    }
}

internal class DefaultTranslationStrategy : BaseTranslationStrategy
{
    /// <summary>
    /// Each row holds the ID, the key columns and then one text per language in the order of
    /// settings.Languages, matching the header; a missing value is written as an empty field.
    /// </summary>
    protected override void WriteCsvLines(CsvWriter csv, ExportTranslationSettings settings, KeyValuePair<NorrorelTranslateToken, BestmixTranslationType.Prop> pair)
    {
        foreach (ListObject entity in settings.ExportEntities!)
        {
            WriteMetaData(csv, entity);

            foreach (ListDataLanguage lang in settings.Languages!)
            {
                csv.WriteField(pair.Value.ListObjectGet(entity)?.GetText(lang.Id) ?? "");
            }

            csv.NextRecord();
        }
    }

    protected override void AddEntity(ImportExportTranslationField root, int id, CsvReader csv, TranslationMetaFileInfo file)
    {
        root.Entities!.Add(id, new ImportExportTranslationListWithId
        {
            Id = id,
            Translations = TranslationsFromCsvLine(csv, file)
        });
    }
}
