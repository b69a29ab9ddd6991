/*
 * Migrates three groups of library data, extra information, parameters and free texts, each with
 * its own description rows. The application type decides whether the food or the feed variant of
 * the extra information and parameter queries runs, while free texts use one query pair for both.
 * All seven queries start at once and are awaited together; afterwards each group gets its
 * descriptions and is imported on its own, in the order extra information, parameters, free texts,
 * with its own translate token where one is passed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3LibraryDataMigrator(IDataMigrationSettings importSettings) : DataMigratorBase<Library, BX3ExtraInformation>(importSettings)
{
    public override async Task DoDataMigration(IDataMigrationOptions<Library> options)
    {
        // Only the food application type name selects the food queries; any other name, feed or
        // not, takes the feed queries.
        var isFood = ImportSettings.ApplicationTypeName == BestmixMigrationApplicationType.MigrationApplicationTypeFood.Name;

        var getExtraInformationTask = ExportFromSQL<BX3ExtraInformation>(isFood
                                                                          ? BX3SQL.BX3FoodExtraInformation
                                                                          : BX3SQL.BX3FeedExtraInformation);
        var getExtraInformationDescriptionsTask = ExportFromSQL<BX3Description>(isFood
                                                                                    ? BX3SQL
                                                                                        .BX3FoodExtraInformationDescription
                                                                                    : BX3SQL
                                                                                        .BX3FeedExtraInformationDescription);

        // Parameters are read into the same row type as extra information and free texts; only
        // parameters are given field list values here.
        var getParametersTask = ExportFromSQL<BX3ExtraInformation>(isFood
                                                                       ? BX3SQL.BX3RecipeParameterFieldListType
                                                                       : BX3SQL.BX3CompoundParameterFieldListType);
        var getParameterDescriptionsTask = ExportFromSQL<BX3Description>(isFood
                                                                             ? BX3SQL.BX3RecipeParameterDescription
                                                                             : BX3SQL.BX3CompoundParameterDescription);

        var getFieldListItemsTask = ExportFromSQL<BX3ParameterFieldListType>(isFood
                                                                                 ? BX3SQL
                                                                                     .BX3RecipeParameterFieldListTypeItems
                                                                                 : BX3SQL
                                                                                     .BX3CompoundParameterFieldListTypeItems);

        var getFreeTextTask = ExportFromSQL<BX3ExtraInformation>(BX3SQL.BX3FreeText);
        var getFreeTextDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3FreeTextDescription);

        // Waiting for all seven tasks first means a failure in any query surfaces before anything
        // is imported.
        await Task.WhenAll([
            getExtraInformationTask, getExtraInformationDescriptionsTask, getParametersTask, getParameterDescriptionsTask,
            getFieldListItemsTask, getFreeTextTask, getFreeTextDescriptionsTask
        ]);

        //Extra Information
        var extraInformation = await getExtraInformationTask;
        var extraInformationDescriptionsById = (await getExtraInformationDescriptionsTask).ToLookup(x => x.IdOfParent);

        foreach (var extraInfo in extraInformation)
        {
            extraInfo.Descriptions = [.. extraInformationDescriptionsById.GetValueOrEmpty(extraInfo.Id)];
        }

        await ImportInBestmix(extraInformation, options);

        //Parameters
        var parameters = await getParametersTask;
        var parameterDescriptionsById = (await getParameterDescriptionsTask).ToLookup(x => x.IdOfParent);

        // Field list items are grouped by their own Id, not by a parent id, so a parameter
        // receives the items whose Id equals its Id; for example, all items with Id 12 attach to
        // parameter 12.
        var parameterFieldListItemsById = (await getFieldListItemsTask).ToLookup(x => x.Id);
        foreach (var compoundParameter in parameters)
        {
            compoundParameter.Descriptions = [.. parameterDescriptionsById.GetValueOrEmpty(compoundParameter.Id)];
            compoundParameter.FieldListValues = [.. parameterFieldListItemsById.GetValueOrEmpty(compoundParameter.Id)];
        }

        await ImportInBestmix(parameters, options, BestmixDomainType.Parameter.TranslateTokenPlural);

        //Free texts
        var freeTexts = await getFreeTextTask;
        var freeTextsDescriptionsById = (await getFreeTextDescriptionsTask).ToLookup(x => x.IdOfParent);

        foreach (var freeText in freeTexts)
        {
            freeText.Descriptions = [.. freeTextsDescriptionsById.GetValueOrEmpty(freeText.Id)];
        }

        await ImportInBestmix(freeTexts, options, BestmixToken.UiLabel_Ghs);
    }
}
