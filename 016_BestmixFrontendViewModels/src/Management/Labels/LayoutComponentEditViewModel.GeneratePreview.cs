/*
 * Guards pending-change handling for a layout component being edited, and builds its label preview
 * as HTML or XML. HandlePendingChanges blocks every save, navigate or close action while
 * composition rounding settings have errors. HasPendingChanges first normalizes the text content
 * of text and conditional-text components, and only then compares. GeneratePreview and GenerateXml
 * both run Generate, which works in four steps. It resets the preview, validates the entity, and
 * picks a builder for the component's DomainSubTypeName. It then gets data for that builder from
 * the server, or builds it locally for plain text, and passes the built string to SetPreviewText.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Newtonsoft.Json;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;

using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Reporting.Labeling.Builders.Html;
using Bestmix.Reporting.Labeling.Builders.Xml;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Bestmix.Reporting.Labeling.Builders;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.ListObjects;

using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

#endregion

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>, IHasTabIndexValidation, IHasVersionLinkedToProduct,
                                                    IHasIncludedProductionOrders
{
    #region HandlePendingChanges

    /// <summary>
    /// If the rounding check fails, this returns false before the base call, so neither
    /// confirmAction nor denyAction runs.
    /// </summary>
    public override async Task<bool> HandlePendingChanges(Func<Task> confirmAction = null, Func<Task> denyAction = null)
    {
        // Validate rounding factor settings before allowing any action (save / navigate / close)
        if (IsCompositionLayoutComponent && LayoutSettingsComposition.HasRoundingFactorErrors())
        {
            // The warning box is the only feedback. The caller gets false and must not go on with
            // the pending save, navigation or close.
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SaveValueSettingsNotPossible, NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.OK, MsgBoxImage.Warning, false, false, MsgBoxResult.Yes);
            return false;
        }
        
        // With valid rounding settings, the normal confirm or deny flow of the base class decides
        // the result.
        return await base.HandlePendingChanges(confirmAction, denyAction);
    }
    
    /// <summary>
    /// This changes Entity content before comparing. CleanupEmptyLanguages and
    /// SurroundWithPreTagsIfNecessary run before the base check, so the base comparison sees the
    /// normalized text.
    /// </summary>
    public override async Task<bool> HasPendingChanges()
    {
        CleanupEmptyLanguages();
        SurroundWithPreTagsIfNecessary();
        
        if (IsConditionalTextLayoutComponent)
        {
            // For conditional text, a query change counts as pending even when the base check
            // finds nothing. The || operator skips HasChangesInQuery once the base check already
            // returns true.
            return await base.HasPendingChanges() || this.HasChangesInQuery();
        }

        return await base.HasPendingChanges();
    }

    /// <summary>
    /// Uses the subtype name rather than the Is* flags. Only a text or a conditional-text component
    /// has its content cleaned, and any other subtype is left alone.
    /// </summary>
    private void CleanupEmptyLanguages()
    {
        if (Entity.DomainSubTypeName == nameof(BestmixLayoutComponentType.LayoutComponentText))
        {
            Entity.LayoutSettingsText.Content.CleanupEmptyMultiLanguage();
        }

        if (Entity.DomainSubTypeName == nameof(BestmixLayoutComponentType.LayoutComponentConditionalText))
        {
            Entity.LayoutSettingsConditionalText.Content.CleanupEmptyMultiLanguage();
        }
    }

    /// <summary>
    /// Also called from Generate, so a preview sees the same wrapped content that HasPendingChanges
    /// sees.
    /// </summary>
    private void SurroundWithPreTagsIfNecessary()
    {
        // A null Entity returns early, leaving the content untouched.
        if (Entity == null)
        {
            return;
        }

        // The two checks are independent. A component that is neither text nor conditional text is
        // not changed.
        if (IsTextLayoutComponent)
        {
            Entity.LayoutSettingsText.Content.SurroundWithPreTags();
        }

        if (IsConditionalTextLayoutComponent)
        {
            Entity.LayoutSettingsConditionalText.Content.SurroundWithPreTags();
        }
    }

  

    #endregion

    #region PreviewSettings GeneratePreview

    /// <summary>
    /// Picks the ListViewDisplayValue of the product master from the preview settings that match
    /// the component type. The first matching branch wins.
    /// </summary>
    private void SetPreviewSettingsToken()
    {
        // Stays null for a type with no branch, such as allergens or plain text, and also when no
        // product master is chosen.
        string productMaster = null;

        if (IsCompositionLayoutComponent)
        {
            productMaster = PreviewSettingsComposition.ProductMaster?.ListViewDisplayValue;
        }
        else if (IsAnalysisLayoutComponent)
        {
            productMaster = PreviewSettingsAnalysis.ProductMaster?.ListViewDisplayValue;
        }
        else if (IsConditionalTextLayoutComponent)
        {
            productMaster = PreviewSettingsConditionalText.ProductMaster?.ListViewDisplayValue;
        }
        else if (IsCombinationLayoutComponent)
        {
            productMaster = PreviewSettingsCombination.ProductMaster?.ListViewDisplayValue;
        }
        else if (IsGhsLayoutComponent)
        {
            productMaster = PreviewSettingsGhs.ProductMaster?.ListViewDisplayValue;
        }
        else if (IsCompendiumLayoutComponent)
        {
            productMaster = PreviewSettingsCompendium.ProductMaster?.ListViewDisplayValue;
        }
        else if (IsServingLayoutComponent)
        {
            productMaster = PreviewSettingsServing.ProductMaster?.ListViewDisplayValue;
        }
        else if (IsClaimLayoutComponent)
        {
            productMaster = PreviewSettingsClaim.ProductMaster?.ListViewDisplayValue;
        }
        else if (IsPackagingLayoutComponent)
        {
            productMaster = PreviewSettingsPackaging.ProductMaster?.ListViewDisplayValue;
        }
        
        // A null product master becomes an empty parameter. For example, an analysis component
        // with no product chosen still gets the title token, with an empty value.
        PreviewSettingsToken = BestmixToken.UiLabel_PreviewSettingsTitle.WithParams(productMaster ?? string.Empty);
    }

    /// <summary>
    /// async void, so callers cannot await it. The preview shows up only through the PreviewText
    /// update.
    /// </summary>
    public async void GeneratePreview()
    {
        await Generate(false);
    }

    /// <summary>
    /// Same path as GeneratePreview, with the XML builders chosen instead.
    /// </summary>
    public async void GenerateXml()
    {
        await Generate(true);
        // Set after Generate because Generate resets ShowAsXml to false at its start. It is set
        // even when Generate stopped early with a validation message.
        ShowAsXml = true;
    }

    /// <summary>
    /// generateXml only switches between the XML and the HTML builder in each case. Data fetching
    /// and validation are the same either way.
    /// </summary>
    private async Task Generate(bool generateXml)
    {
        // Clears the old output first, so a failed validation or a caught loop error never leaves
        // an older preview on screen.
        PreviewText = "";
        ShowAsXml   = false;

        // Awaited before the checks below, so HasValidationErrors reflects the entity as it is
        // now.
        await Validator.Validate(Entity);

        // ValidatePreview runs first. When it fails, HasValidationErrors is not read, and the
        // styled "no data" text replaces the preview.
        if (!ValidatePreview() || HasValidationErrors)
        {
            PreviewText = BestmixToken.UiLabel_NoResultingDataToPreview.TokenTranslatedValue.ApplyStyle(LabelStyle.DefaultStyle);

            return;
        }

        // Conditional-text parameter restrictions are checked only after general validation has
        // passed, and they get their own message.
        if (IsConditionalTextLayoutComponent && !ValidateConditionalTextParametersBeforeSaveAndPreview())
        {
            PreviewText = BestmixToken.MsgBox_ParameterRestrictionsIncorrectMsg.TokenTranslatedValue.ApplyStyle(LabelStyle.DefaultStyle);
            return;
        }

        // Column orders are synced before any builder reads the composition settings. Otherwise
        // the preview could use stale orders.
        if (IsCompositionColumnsFormat)
        {
            SyncParameterColumnOrders();
        }

        // Wraps the text content before building, so the builders work on the normalized form.
        SurroundWithPreTagsIfNecessary();

        try
        {
            
            string html;

            // Dispatches on the subtype name string. A subtype without a case falls to default,
            // which shows an untranslated message.
            switch (Entity.DomainSubTypeName)
            {
                case nameof(BestmixLayoutComponentType.LayoutComponentComposition):
                    {
                        // Each server-backed case calls the same preview API function and
                        // deserializes the result into the data type of its subtype. The XML
                        // builders get the whole Entity, while most HTML builders get only the
                        // layout settings.
                        var data = (await ExecuteFunction(ApiFunction.GetLayoutComponentDataForPreview)).Result.Json.FromJson<LayoutComponentCompositionData>();
                        ILabelBuilder compositionBuilder = generateXml
                                                            ? new LabelXmlBuilderComposition(data, Entity)
                                                            : new LabelHtmlBuilderComposition(data, LayoutSettingsComposition);
                        html = compositionBuilder.BuildLabelString();
                        SetPreviewText(html);
                        break;
                    }
                case nameof(BestmixLayoutComponentType.LayoutComponentAnalysis):
                    {
                        var data = (await ExecuteFunction(ApiFunction.GetLayoutComponentDataForPreview)).Result.Json.FromJson<LayoutComponentAnalysisData>();
                        ILabelBuilder analysisBuilder = generateXml
                                                         ? new LabelXmlBuilderAnalysis(data, Entity)
                                                         : new LabelHtmlBuilderAnalysis(data, LayoutSettingsAnalysis);
                        html          = analysisBuilder.BuildLabelString();
                        SetPreviewText(html);
                        break;
                    }
                case nameof(BestmixLayoutComponentType.LayoutComponentConditionalText):
                    {
                        var data = (await ExecuteFunction(ApiFunction.GetLayoutComponentDataForPreview)).Result.Json.FromJson<LayoutComponentConditionalTextData>();

                        // NotImplemented is checked before HasData, so a query with unsupported
                        // clauses always shows this explanation, even when it has data.
                        if (data.NotImplemented)
                        {
                            SetPreviewText(BestmixToken.UiLabel_TheQDContainsClausesOrConditionsWhichAreNotSupported.TokenTranslatedValue.ApplyStyle(LabelStyle.DefaultStyle));
                            break;
                        }

                        // No data gives an empty preview rather than an error text.
                        if (!data.HasData)
                        {
                            SetPreviewText(string.Empty);
                            break;
                        }

                        ILabelBuilder builderConditionalText = generateXml
                                                                   ? new LabelXmlBuilderConditionalText(data, Entity)
                                                                   : new LabelHtmlBuilderConditionalText(data, Entity.LayoutSettingsConditionalText);

                        html = builderConditionalText.BuildLabelString();
                        SetPreviewText(html);
                        break;
                    }
                case nameof(BestmixLayoutComponentType.LayoutComponentCombination):
                    {
                        // A combination needs a second call. Its sub-components are fetched as
                        // full LayoutComponent entities, so the builders can render each one.
                        var combinationDataResponse = await ExecuteFunction(ApiFunction.GetLayoutComponentDataForPreview);
                        var combinationData = combinationDataResponse.Result.Json.FromJson<LayoutComponentCombinationData>();

                        // Fetch the actual LayoutComponent entities for all sub-components (and the combination itself)
                        var subLayoutComponentIds = combinationData.SubComponentsData.GetAllUsedLayoutComponentIds();
                        // The combination's own id joins the list, so the lookup below holds the
                        // combination as well as its sub-components.
                        subLayoutComponentIds.Add(combinationData.LayoutComponentId); // Add the combination layout component itself
                        // One batch request gets every entity. ToDictionary on the result throws
                        // if the response holds two entities with the same Id.
                        var batchResponse = await ExecuteFunction(NorrorelApiFunction.BatchGetByIds, 
                                                                  entity: new LayoutComponent(), 
                                                                  arg: new FunctionArgument().WithIntList(subLayoutComponentIds));
                        
                        // Create a dictionary for quick lookup by LayoutComponent Id
                        var subLayoutComponents = batchResponse.Result.Json.FromJson<List<LayoutComponent>>()
                                                               .ToDictionary(x => x.Id);
                        
                        // Create a func that the label builders can use to fetch sub-components
                        Func<int, LayoutComponent> getSubComponentFunc = id => subLayoutComponents.GetValueForKey(id);
                        
                       
                        // Both builders get the lookup function. Note that the XML and HTML
                        // constructors take their arguments in a different order.
                        ILabelBuilder builderCombination = generateXml
                                                                   ? new LabelXmlBuilderCombination(combinationData, getSubComponentFunc, Entity)
                                                                   : new LabelHtmlBuilderCombination(combinationData, Entity, getSubComponentFunc);

                        html = builderCombination.BuildLabelString();
                        SetPreviewText(html);
                        break;
                    }
                case nameof(BestmixLayoutComponentType.LayoutComponentText):
                    // Plain text needs no server call. The data is built locally, and the text
                    // preview settings serve as its print settings.
                    var textData = new LayoutComponentTextData
                    {
                        LayoutComponentId   = Entity.Id,
                        PrintSettings       = Entity.PreviewSettingsText,
                        LayoutComponentCode = Entity.Code,
                    };

                    // The layout text content is filtered through the preview print settings, and
                    // the filtered result is what both builders render.
                    textData.Content = textData.PrintSettings.FilterAndApplyMarkMissing((IMultiLanguageTextRead)Entity.LayoutSettingsText.Content);

                    ILabelBuilder textBuilder = generateXml
                                                    ? new LabelXmlBuilderText(textData, Entity)
                                                    : new LabelHtmlBuilderText(textData, Entity.LayoutSettingsText);
                    html = textBuilder.BuildLabelString();
                    SetPreviewText(html);
                    break;
                // Same pattern as the other server-backed cases, with the GHS data type and GHS
                // settings.
                case nameof(BestmixLayoutComponentType.LayoutComponentGhs):
                    {
                        var data = (await ExecuteFunction(ApiFunction.GetLayoutComponentDataForPreview)).Result.Json.FromJson<LayoutComponentGhsData>();
                        ILabelBuilder ghsBuilder = generateXml
                                                         ? new LabelXmlBuilderGhs(data, Entity)
                                                         : new LabelHtmlBuilderGhs(data, Entity.LayoutSettingsGhs);
                        html = ghsBuilder.BuildLabelString();
                        SetPreviewText(html);
                        break;
                    }
                case nameof(BestmixLayoutComponentType.LayoutComponentCompendium):
                    {
                        var data = (await ExecuteFunction(ApiFunction.GetLayoutComponentDataForPreview)).Result.Json.FromJson<LayoutComponentCompendiumData>();
                        ILabelBuilder compendiumBuilder = generateXml
                                                         ? new LabelXmlBuilderCompendium(data, Entity)
                                                         : new LabelHtmlBuilderCompendium(data, LayoutSettingsCompendium);
                        html = compendiumBuilder.BuildLabelString();
                        SetPreviewText(html);
                        break;
                    }
                // Allergens have no branch in SetPreviewSettingsToken, but they still get a
                // server-backed preview here.
                case nameof(BestmixLayoutComponentType.LayoutComponentAllergens):
                    {
                        var data = (await ExecuteFunction(ApiFunction.GetLayoutComponentDataForPreview)).Result.Json.FromJson<LayoutComponentAllergensData>();
                        ILabelBuilder allergensBuilder = generateXml
                                                         ? new LabelXmlBuilderAllergens(data, Entity)
                                                         : new LabelHtmlBuilderAllergens(data, LayoutSettingsAllergens);
                        html = allergensBuilder.BuildLabelString();
                        SetPreviewText(html);
                        break;
                    }
                case nameof(BestmixLayoutComponentType.LayoutComponentServing):
                    {
                        var data = (await ExecuteFunction(ApiFunction.GetLayoutComponentDataForPreview)).Result.Json.FromJson<LayoutComponentServingData>();
                        ILabelBuilder servingBuilder = generateXml
                                                         ? new LabelXmlBuilderServing(data, Entity)
                                                         : new LabelHtmlBuilderServing(data, LayoutSettingsServing);
                        html = servingBuilder.BuildLabelString();
                        SetPreviewText(html);
                        break;
                    }
                case nameof(BestmixLayoutComponentType.LayoutComponentClaim):
                {
                    var data = (await ExecuteFunction(ApiFunction.GetLayoutComponentDataForPreview)).Result.Json.FromJson<LayoutComponentClaimData>();
                    ILabelBuilder claimBuilder = generateXml
                                                     ? new LabelXmlBuilderClaim(data, Entity)
                                                     : new LabelHtmlBuilderClaim(data, LayoutSettingsClaim);
                    html = claimBuilder.BuildLabelString();
                    SetPreviewText(html);
                    break;
                }
                case nameof(BestmixLayoutComponentType.LayoutComponentPackaging):
                {
                    var data = (await ExecuteFunction(ApiFunction.GetLayoutComponentDataForPreview)).Result.Json.FromJson<LayoutComponentPackagingData>();
                    ILabelBuilder packagingBuilder = generateXml
                                                     ? new LabelXmlBuilderPackaging(data, Entity)
                                                     : new LabelHtmlBuilderPackaging(data, LayoutSettingsPackaging);
                    html = packagingBuilder.BuildLabelString();
                    SetPreviewText(html);
                    break;
                }
                default:
                    // Assigned directly rather than through SetPreviewText. The text is a fixed
                    // English string with the subtype name inserted, not a translated token.
                    PreviewText = $"Not yet supported LayoutComponentType '{Entity.DomainSubTypeName}' for creating preview".ApplyStyle(LabelStyle.DefaultStyle);
                    break;
            }
        }
        catch (NorrorelException e) when (e.Code == NorrorelExceptionCode.SelfReferencingLoopError)
        {
            // Only a self-referencing loop error is caught. It opens a warning box with no owner,
            // filled with the exception's ExtraInfo, and leaves PreviewText empty from the reset
            // above. Any other exception goes on to the caller.
            DialogProvider.ShowMessageBox(null, BestmixToken.MsgBox_SelfReferencingLoopForLabelsDetected.WithParams(e.ExtraInfo), NorrorelTranslateToken.MsgBox_SelfReferencingLoopDetectedTitle, MsgBoxButton.OK, MsgBoxImage.Warning);
        }
    }

    #endregion
}
