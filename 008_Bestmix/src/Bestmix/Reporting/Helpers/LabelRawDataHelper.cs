using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Dtos.Labeling.RawData;

namespace Bestmix.Reporting.Helpers;

/// <summary>
///     This helper is used to make changes to the rawData in a label, when a user wants to reset the labelling to normal.
///     Or in case of a recipe, it's used to make sure the data layoutComponent caches in the recipeLabel are filled
/// </summary>
public class LabelRawDataHelper
{
    /// <summary>
    /// Holds the settings, permissions and product-specification flag needed to build a
    /// LabelDataSource for each label.
    /// </summary>
    private readonly Dictionary<string, IApplicationSetting> _applicationSettingsByKey;
    private readonly ICanExecuteApiFunction _apiFunctionExecutor;
    private readonly bool _isProductSpecification;
    private readonly PermissionSet _permissions;

    public LabelRawDataHelper(ICanExecuteApiFunction apiFunctionExecutor, bool isProductSpecification,
        Dictionary<string, IApplicationSetting> applicationSettingsByKey, PermissionSet permissions)
    {
        _apiFunctionExecutor = apiFunctionExecutor;
        _isProductSpecification = isProductSpecification;
        _applicationSettingsByKey = applicationSettingsByKey;
        _permissions = permissions;
    }

    /// <summary>
    ///     Fills the RawData and LabelDefinition.LayoutComponentCaches - i.e. replaces what is stored in the database -
    ///     with all three the details from the labelDefinition
    /// </summary>
    public async Task FillRawDataInLabel(Label label, LabelDefinition labelDefinition, Product inMemoryProduct = null)
    {
        // A new data source is built per call so each label definition gets its own product data
        // and print settings.
        var dataSource = new LabelDataSource(NorrorelApplication.CurrentApplication.GetListObjectCache(), null,
            _applicationSettingsByKey, _permissions);

        // Print settings are narrowed to the label's language, extra languages and servings before
        // being sent to the server, so the returned data matches what is printed.
        var printSettingsToUse = labelDefinition.PrintSettings.CreateOverridePrintSettings(label.LanguageId,
            label.ExtraLanguages?.EntityIds, label.ServingIds?.EntityIds);

        var declarationsToUse = new LabelDeclaration(label.DeclarationSetId, label.AlternativeSetId);

        GetLabelProductDataArg getLabelProductDataArg;

        // Input data is given by user, so we use the in memory product to build up the label data
        if (inMemoryProduct != null)
            getLabelProductDataArg = new GetLabelProductDataArg(inMemoryProduct,
                inMemoryProduct.IncludedSubProducts, printSettingsToUse, declarationsToUse, label:label,
                labelDefinition.Id, labelDefinition.EquationId);
        // Input data is retrieved from the database
        else
            getLabelProductDataArg = new GetLabelProductDataArg(label.ProductMasterId, label.TentativeProductVersion.Value,
                printSettingsToUse,
                declarationsToUse, label, labelDefinition.Id);

        var result = await _apiFunctionExecutor.ExecuteFunction(ApiFunction.GetLabelProductData, labelDefinition,
            new FunctionArgument().WithJsonObject(getLabelProductDataArg));

        // The server computes the product data; the same result is used both for the data source
        // and for the raw data saved on the label.
        var labelProductData = result.Result.Json.FromJson<LabelProductAndDeviatingData>();

        // On the server all calculations are done with the dataSource, So we wire it in.
        dataSource.SetProductData(labelProductData, _isProductSpecification);
        dataSource.PrintSettings = printSettingsToUse;
        dataSource.DeclarationIds = declarationsToUse;
        // Place the dataSource on the label
        labelDefinition.DataSource = dataSource;

        // Set the rawData into the label
        label.RawData = RawLabelData.MapFromLabelData(labelProductData);

        // Make sure we use the print settings for the specified language
        labelDefinition.PrintSettings = printSettingsToUse;

        // Now the layoutComponent caches in the labelDefinition have been setup, and the label has the raw data
        label.CachedLabelDefinition = labelDefinition;
    }

    /// <summary>
    ///     Makes sure the labelDefinition and recipeLabel are linked up for a local (client) preview
    /// </summary>
    public void PrepareRecipeLabelPreview(RecipeLabel recipeLabel, LabelDefinition labelDefinition)
    {
        // Recipe previews use the caches already in the recipe label instead of calling the
        // server, so they must be filled beforehand.
        Ensure.That(recipeLabel.LabelAndProductDeviatingData.ProductData.LayoutComponentDataCacheIsRequiredAndFilled,
            "This method expects the LayoutComponentCaches to be filled in!");

        var dataSource = new LabelDataSource(NorrorelApplication.CurrentApplication.GetListObjectCache(), null,
            _applicationSettingsByKey, _permissions);

        var printSettingsToUse = labelDefinition.PrintSettings.CreateOverridePrintSettings(recipeLabel.LanguageId,
            recipeLabel.ExtraLanguages?.EntityIds, recipeLabel.ServingIds?.EntityIds);

        var declarationsToUse = new LabelDeclaration(recipeLabel.DeclarationSetId, recipeLabel.AlternativeSetId);


        // On the server all calculations are done with the dataSource, So we wire it in.
        dataSource.SetProductData(recipeLabel.LabelAndProductDeviatingData, _isProductSpecification);
        dataSource.PrintSettings = printSettingsToUse;
        dataSource.DeclarationIds = declarationsToUse;
        // Place the dataSource on the label
        labelDefinition.DataSource = dataSource;

        // Now the layoutComponent caches in the labelDefinition have been setup, and the label has the raw data
        recipeLabel.CachedLabelDefinition = labelDefinition;
    }

    public async Task<List<ResurrectedLabelDefinitionData>> ReconstructLabelDefinitionFromLabels(
        List<Label> allCreatedLabels)
    {
        // Cast succeeds only because Label implements IPreviewLabel.
        var previewLabels = allCreatedLabels.Cast<IPreviewLabel>().ToList();
        return await ReconstructLabelDefinitionFromLabels(previewLabels);
    }

    public async Task<LabelDefinition> ReconstructLabelDefinitionFromRecipeLabelRawData(
        IPreviewLabel label,
        LabelDefinition labelDefinition,
        Product inMemoryProduct)
    {
        // The serving argument is passed the ServingIds here, like the other print setting calls.
        var printSettingsToUse = labelDefinition.PrintSettings.CreateOverridePrintSettings(label.LanguageId,
            label.ExtraLanguages?.EntityIds, ((label as Label)?.ServingIds ?? (label as RecipeLabel)?.ServingIds)?.EntityIds);

        labelDefinition.PrintSettings = printSettingsToUse;

        // Product header fields are taken from the unsaved in-memory product so the preview shows
        // the user's current edits rather than stored values.
        label.RawData.ProductData.BatchWeight = inMemoryProduct.BatchWeight;
        label.RawData.ProductData.Code = inMemoryProduct.Code;
        label.RawData.ProductData.Description =
            new LabelLocaleValues(
                printSettingsToUse.CreateMultiLanguage(inMemoryProduct.Description));
        label.RawData.ProductData.Id = inMemoryProduct.Id;
        label.RawData.ProductData.ExtendedDescription = new LabelLocaleValues(printSettingsToUse
            .CreateMultiLanguage(inMemoryProduct.ExtendedDescription));
        label.RawData.ProductData.Version = inMemoryProduct.Version;

        label.RawData.ProductData.ValidFrom = inMemoryProduct.ValidFrom;
        label.RawData.ProductData.ValidTill = inMemoryProduct.ValidTill;

        return await ReconstructLabelDefinitionFromLabels(label);
    }


    public async Task<LabelDefinition> ReconstructLabelDefinitionFromLabels(IPreviewLabel label)
    {
        var reconstructLabelDefinitions =
            await ReconstructLabelDefinitionFromLabels([label]);
        // A single label always yields exactly one entry, so First cannot fail on an empty list.
        return reconstructLabelDefinitions.First().LabelDefinition;
    }

    public async Task<List<ResurrectedLabelDefinitionData>> ReconstructLabelDefinitionFromLabels(
        List<IPreviewLabel> labels)
    {
        // for validation we need the labelDefinition for each label
        var labelDefinitionIds = labels.Select(x => x.LabelDefinitionId);
        var batchGetIdResponse = await _apiFunctionExecutor.ExecuteFunction(NorrorelApiFunction.BatchGetByIds,
            new LabelDefinition(), new FunctionArgument().WithIntList(labelDefinitionIds));

        // ToDictionary throws on duplicate ids; later lookups by LabelDefinitionId fail for any id
        // the server did not return.
        var labelDefinitionDict = batchGetIdResponse.Result.Json.FromJson<List<LabelDefinition>>()
            .ToDictionary(x => x.Id);

        // we throw 30 labels in at a time so that we don't overload the sqlite db parameter size (1000)
        var labelChunks = labels.Chunk(30);

        var labelProductDataDictResult = new Dictionary<int, LabelProductAndDeviatingData>();

        foreach (var chunk in labelChunks)
        {
            // Label ids must be unique within a chunk or ToDictionary throws.
            var labelProductDataDictArg = chunk.ToDictionary(label => label.Id, label =>
                RawLabelData.MapToLabelData(label.RawData));

            var missingRawDataLabelInformation = await _apiFunctionExecutor.ExecuteFunction(
                ApiFunction.GetMissingRawDataLabelInformation, new LabelDefinition(),
                new FunctionArgument().WithJsonObject(labelProductDataDictArg));

            var result = missingRawDataLabelInformation.Result.Json
                .FromJson<Dictionary<int, LabelProductAndDeviatingData>>();
            
            // Results of all chunks are merged into one dictionary keyed by label id; the same id
            // across chunks would collide there.
            labelProductDataDictResult.AddRange(result);
        }

        var reconstructLabelDefinitions = new List<ResurrectedLabelDefinitionData>();

        // Print settings and declarations come from the server result per label, not from the
        // label definition, so each label keeps its own language and declaration set.
        foreach (var label in labels)
        {
            var dataSource = new LabelDataSource(NorrorelApplication.CurrentApplication.GetListObjectCache(), null,
                _applicationSettingsByKey, _permissions);

            var labelProductAndDeviatingData =
                labelProductDataDictResult.GetValueForKey(label.Id);

            dataSource.SetProductData(labelProductAndDeviatingData, _isProductSpecification);
            dataSource.PrintSettings = labelProductAndDeviatingData.ProductData.PrintSettings;
            dataSource.DeclarationIds = labelProductAndDeviatingData.ProductData.LabelDeclaration;

            // Labels sharing a definition each get a clone, since the data source and print
            // settings set below differ per label.
            var labelDefinition =
                NorrorelCloner.Clone(labelDefinitionDict.GetValueForKey(label.LabelDefinitionId));

            labelDefinition.DataSource = dataSource;
            labelDefinition.PrintSettings = labelProductAndDeviatingData.ProductData.PrintSettings;
            labelDefinition.DeclarationSetId = labelProductAndDeviatingData.ProductData.LabelDeclaration.DeclarationSetId;
            labelDefinition.AlternativeSetId = labelProductAndDeviatingData.ProductData.LabelDeclaration.AlternativeSetId;

            reconstructLabelDefinitions.Add(
                new ResurrectedLabelDefinitionData(label.LabelDefinitionId, label.Id, label.LanguageId,
                    labelDefinition));
        }

        return reconstructLabelDefinitions;
    }
}
