using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using System.Linq.Expressions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    #region Methods

    /// <summary>
    /// Adds a foreign-key lookup of cross-reference tables of one subtype. Picking a table resolves
    /// its connector into the property named propertyName.
    /// </summary>
    private void AddCrossReferenceTableLookup(NorrorelFormContext<ApplicationSettings> ctx, IEnumerable<ListCrossReferenceTable> allRelationTables, string crossTableName, NorrorelTranslateToken fieldToken, Expression<Func<ApplicationSettings, ListCrossReferenceTable>> foreignKey, string propertyName, string connectorTypeName, NorrorelTranslateToken? pluralDomainType = null, NorrorelTranslateToken? dialogInfoToken = null, int? indentation = 25, bool isReadOnly = false)
    {
        // The list passed in is already restricted by the caller's API filter. This filter narrows
        // it further by subtype, so only tables matching both conditions are offered.
        var filterCrossReferenceTables = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, crossTableName);
        var crossReferenceTableField = ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_EntityCrossReferences.WithParams(fieldToken), foreignKey, allRelationTables, filterCrossReferenceTables, null, o => RelationTableChanged(o, propertyName, connectorTypeName))
            .WithIsReadOnly(isReadOnly);

        // Indentation defaults to 25. Pass null to keep the field's default layout.
        if (indentation != null)
        {
            crossReferenceTableField.WithIndentation(indentation.Value);
        }

        // The information dialog is attached only when both tokens are supplied. Passing just one
        // of them adds no dialog.
        if (pluralDomainType != null && dialogInfoToken != null)
        {
            crossReferenceTableField.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Field_Connector_CrossReferenceInformation.WithParams(fieldToken), dialogInfoToken.WithParamsToLower(pluralDomainType), this));
        }
    }

    /// <summary>
    /// Runs when a cross-reference table is picked. It looks up the single connector of subtype
    /// connectorTypeName and writes its Id into the property named propertyName.
    /// </summary>
    private async Task RelationTableChanged(ListObject? listObject, string propertyName, string connectorTypeName)
    {
        // Choosing the empty item does not clear the linked property. The last connector Id
        // written stays on WorkingCopy.
        if (listObject == null)
        {
            //Do Nothing
            return;
        }

        ApiFilter apiFilter = ApiFilter.ForField("DomainSubTypeName", connectorTypeName);
        var connectors = (await ApiClient.GetListObjects<ListColumnsLookupTable>(apiFilter)).ToList();
        TranslationHelper.ValidatePropertyExists(propertyName, WorkingCopy, connectorTypeName);

        // Empty connector names and TEXT_PARAMETER… subtypes leave the property unchanged. This
        // check comes after the API query and the property validation, so both still run for these
        // names.
        if (string.IsNullOrEmpty(connectorTypeName) || connectorTypeName.StartsWith("TEXT_PARAMETER", StringComparison.OrdinalIgnoreCase))
        {
            //Do Nothing
            return;
        }

        // Exactly one connector must match the subtype. The message box is shown before the throw,
        // so the user sees the reason even if the caller swallows the exception.
        if (connectors.Count == 0)
        {
            string errorMessage = BestmixToken.Validation_SubTypeNameConnectorNotFound.WithParams(connectorTypeName).Translate();
            DialogHelpers.ShowInformationMessageBox(DialogHelpers.LocalizeCaption(NorrorelCaption.Instance.ErrorOccurredCaption), errorMessage, null);
            throw new NorrorelValidationFailedException(errorMessage);
        }

        // More than one match is ambiguous. Nothing is written, and the existing value stays as it
        // was.
        if (connectors.Count > 1)
        {
            string errorMessage = BestmixToken.Validation_SubTypeNameConnectorFoundTooOften.WithParams(connectors.GetLengthWithH()).Translate();
            DialogHelpers.ShowInformationMessageBox(DialogHelpers.LocalizeCaption(NorrorelCaption.Instance.ErrorOccurredCaption), errorMessage, null);
            throw new NorrorelValidationFailedException(errorMessage);
        }

        // The property is set by name, so propertyName must name a settable property of
        // ApplicationSettings whose type accepts the connector Id.
        WorkingCopy.SetPropertyValue(propertyName, connectors[0].Id);
    }

    public async Task<NorrorelFormContext<ApplicationSettings>> CreateImportSamplesFormContext()
    {
        var ctx = EditApplicationSettingsContextBuilder.CreateImportSamplesContext(WorkingCopy);

        ApiFilter filter = ApiFilter.ForField("DomainType", BestmixTableType.CustomTable);
        // Functional domains are the structure tables owned by the application's security account.
        // Custom tables are fetched separately below.
        ApiFilter filterAuthenticated = ApiFilter.ForField("AuthenticationAccountId", Bestmix.Frontend.ViewModels.Constants.ApplicationConstants.SecurityAccountId);
        var allFunctionalDomains = await ApiClient.GetListObjects<ListStructureTable>(filterAuthenticated);
        var allStructureTables = await ApiClient.GetListObjects<ListStructureTable>(filter);
        var allLookupTables = await ApiClient.GetListReferenceObjects<ListLookupTable>();
        // Only label-information cross-reference tables flagged for samples are fetched. Every
        // lookup below filters this single list.
        var filterRelationTables = ApiFilter.ForField("DomainSubTypeName", BestmixCrossReferenceTableType.XLabelInformationCrossReferenceTable).And("DomainSamples", 1);
        var allRelationTables = await ApiClient.GetListObjects<ListCrossReferenceTable>(filterRelationTables);
        // SampleProcessId gates most of the sample fields. IngredientXLabelProcessId gates the
        // quality, supplier and last-modified fields.
        Expression<Func<ApplicationSettings, bool>> sampleProcessIsVisible = settings => settings.SampleProcessId != null;
        Expression<Func<ApplicationSettings, bool>> ingredientXLabelProcessIsVisible = settings => settings.IngredientXLabelProcessId != null;
        // Its item list is rebuilt when either process Id is set, because the candidate relations
        // depend on both processes.
        ctx.GetField(x => x.SampleToIngredientXLabelRelation)
                .WithVisibilityExpression(sampleProcessIsVisible)
                .WithValueItemsInvalidator(x => x.SampleProcessId != null)
                .WithValueItemsInvalidator(x => x.IngredientProcessId != null);

        ctx.GetField(x => x.SampleProcessId)
            .MakeRequired()
            .WithOnChangedFunction(id => RelationTableProcessChanged(id, DataStructureDomainsHelper.SamplesDomain, nameof(WorkingCopy.SampleToIngredientXLabelRelation), allFunctionalDomains, allStructureTables, allLookupTables));

        ctx.GetField(x => x.IngredientXLabelProcessId)
           .WithVisibilityExpression(sampleProcessIsVisible)
           .WithOnChangedFunction(id => RelationTableProcessChanged(id, DataStructureDomainsHelper.IngredientProcessXLabelDomain, nameof(WorkingCopy.SampleToIngredientXLabelRelation), allFunctionalDomains, allStructureTables, allLookupTables));

        // This relation is made required here, after its visibility rules. It is required only
        // while its process fields are visible.
        ctx.GetField(x => x.SampleToIngredientXLabelRelation)
            .MakeRequired();

        // Picking the sample relation table writes the samples connector Id into SampleProcessId,
        // not into the relation field itself.
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.SampleToIngredientXLabelRelation, BestmixToken.SysTable_SampleXIngredients, x => x.SampleToIngredientXLabelRelation, nameof(WorkingCopy.SampleProcessId), StructureFieldPapiTradeNames.SAMPLES_TRADENAME);

        ctx.GetField(x => x.IngredientXLabelVisualisationProfile)
           .WithVisibilityExpression(sampleProcessIsVisible);

        ctx.GetField(x => x.IngredientXLabelQualityCalculationProfile)
            .WithVisibilityExpression(ingredientXLabelProcessIsVisible);

        ctx.GetField(x => x.IngredientXLabelFormulaProfile)
            .WithVisibilityExpression(sampleProcessIsVisible);

        ctx.GetField(x => x.IngredientXLabelSupplierParameter)
            .WithVisibilityExpression(sampleProcessIsVisible);

        ctx.GetField(x => x.BagWeight)
            .WithVisibilityExpression(sampleProcessIsVisible);

        ctx.GetField(x => x.DefaultMinBulkDensity)
            .WithVisibilityExpression(sampleProcessIsVisible);

        ctx.GetField(x => x.DefaultMaxBulkDensity)
            .WithVisibilityExpression(sampleProcessIsVisible);

        // Indented deeper than the cross-reference lookups (40 vs 25) to show it sits under the
        // sample process.
        ctx.GetField(x => x.IngredientXLabelProcess)
            .WithVisibilityExpression(sampleProcessIsVisible)
            .WithIndentation(40)
            .WithValueItemsInvalidator(x => x.SampleProcessId != null);

        // All four label lookups write their connector Id into IngredientXLabelProcessId, so the
        // last one picked wins.
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.LabelInformationParameterLayoutCrossReference, BestmixToken.SysTable_IngredientXLabelXLayout, x => x.IngredientXLabelVisualisationProfile, nameof(WorkingCopy.IngredientXLabelProcessId), StructureFieldPapiTradeNames.IXL_LAYOUT_TRADENAME, dialogInfoToken: BestmixToken.Tooltip_ParameterLayoutInformation);
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.SampleQualityCalculationProfileCrossReference, BestmixToken.SysTable_IngredientXLabelXQSpec, x => x.IngredientXLabelQualityCalculationProfile, nameof(WorkingCopy.IngredientXLabelProcessId), StructureFieldPapiTradeNames.IXL_QSPEC_TRADENAME);
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.ProductFormulaProfileCrossReference, BestmixToken.SysTable_IngredientXLabelXFormulaSpec, x => x.IngredientXLabelFormulaProfile, nameof(WorkingCopy.IngredientXLabelProcessId), StructureFieldPapiTradeNames.IXL_FSPEC_TRADENAME);
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.SupplierParameterLayoutCrossReference, BestmixToken.SysTable_IngredientXLabelXSLayout, x => x.IngredientXLabelSupplierParameter, nameof(WorkingCopy.IngredientXLabelProcessId), StructureFieldPapiTradeNames.IXL_SLAYOUT_TRADENAME);

        // The empty item lets the user clear these optional profiles, which the change handler
        // then leaves linked as described there.
        ctx.GetField(x => x.IngredientXLabelVisualisationProfile)
           .WithHasEmptyItem();

        ctx.GetField(x => x.IngredientXLabelQualityCalculationProfile)
           .WithHasEmptyItem();

        ctx.GetField(x => x.IngredientXLabelFormulaProfile)
           .WithHasEmptyItem();

        ctx.GetField(x => x.IngredientXLabelSupplierParameter)
           .WithHasEmptyItem();

        ctx.AddFieldLabel(BestmixToken.Field_SupplierInformation)
            .WithVisibilityExpression(ingredientXLabelProcessIsVisible);

        // FormulaProfile visibility is set a second time, here bound to IngredientXLabelProcessId
        // instead of SampleProcessId.
        ctx.GetField(x => x.IngredientXLabelFormulaProfile)
            .WithVisibilityExpression(ingredientXLabelProcessIsVisible);
        ctx.GetField(x => x.IngredientXLabelLastModifiedParameter)
            .WithVisibilityExpression(ingredientXLabelProcessIsVisible);

        return ctx;
    }

    /// <summary>
    /// Looks up all eight CalveTix fields in ctx, so both the base and the LCIA sections must
    /// already be added before this runs.
    /// </summary>
    public void SetCalveTixFieldsReadOnly(NorrorelFormContext<ApplicationSettings> ctx, bool readOnly)
    {
        ctx.GetField(fieldname => fieldname.CalveTixOrganizationId)
           .IsReadOnly = readOnly;
        ctx.GetField(fieldname => fieldname.CalveTixIngredientCrossReference)
           .IsReadOnly = readOnly;
        ctx.GetField(fieldname => fieldname.CalveTixUnitSystem)
           .IsReadOnly = readOnly;
        ctx.GetField(fieldname => fieldname.CalveTixInputParameterCrossReference)
           .IsReadOnly = readOnly;
        ctx.GetField(fieldname => fieldname.CalveTixRecipeRationParameterCrossReference)
           .IsReadOnly = readOnly;
        ctx.GetField(fieldname => fieldname.CalveTixLifeCycleStageParameterCrossReference)
           .IsReadOnly = readOnly;
        ctx.GetField(fieldname => fieldname.CalveTixLifeCycleStageParameter)
           .IsReadOnly = readOnly;
        ctx.GetField(fieldname => fieldname.CalveTixResultParameterCrossReference)
           .IsReadOnly = readOnly;

        // Values are cleared only when locking the fields. Unlocking never restores them.
        // CalveTixOrganizationId is locked but not cleared here, and CalveTixEnvironment
        // itself is never touched.
        if (readOnly)
        {
            WorkingCopy.CalveTixIngredientCrossReferenceId = null;
            WorkingCopy.CalveTixUnitSystemId = null;
            WorkingCopy.CalveTixInputParameterCrossReferenceId = null;
            WorkingCopy.CalveTixRecipeRationParameterCrossReferenceId = null;
            WorkingCopy.CalveTixLifeCycleStageParameterCrossReferenceId = null;
            WorkingCopy.CalveTixLifeCycleStageParameterId = null;
            WorkingCopy.CalveTixResultParameterCrossReferenceId = null;
        }
    }

    public async Task AddCalveTixLciaFields(NorrorelFormContext<ApplicationSettings> ctx)
    {
        ctx.AddFieldLabel(BestmixToken.Field_LCIACalculation);
        var parameterRelationTables = await ApiClient.GetListObjects<ListCrossReferenceTable>(ApiFilter.ForField("DomainSubTypeName", BestmixCrossReferenceTableType.ParameterCrossReferenceTable));
        // Only parameters of data type TextFieldList can serve as the life-cycle stage parameter.
        var textFieldListParameters = (await ApiClient.GetListObjects<ListParameter>()).Where(x => x.DataType == NorrorelDataType.TextFieldList);

        // One lookup context is shared by the four parameter cross-reference fields, so they all
        // offer the same table list.
        var crossReferenceTableContext = GridContextBuilder.CreateLookupEditContext(parameterRelationTables);
        var parameterContext = GridContextBuilder.CreateLookupEditContext(textFieldListParameters);

        ctx.AddFieldLookupedit(BestmixToken.Field_CalveTix_InputParameterCrossReference, x => x.CalveTixInputParameterCrossReference, crossReferenceTableContext, DisplayWidth.Width300, x =>
        {
            WorkingCopy.CalveTixInputParameterCrossReferenceId = x?.Id;
            return Task.CompletedTask;
        }).WithIsReadOnly(WorkingCopy.CalveTixEnvironment.IsNullOrEmpty()).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CalveTix_InputParameterCrossReference), BestmixToken.UiLabel_CalveTix_InputParameterCrossReference, this)).WithIndentation(25);
        ctx.AddFieldLookupedit(BestmixToken.Field_CalveTix_RecipeRationParameterCrossReference, x => x.CalveTixRecipeRationParameterCrossReference, crossReferenceTableContext, DisplayWidth.Width300, x =>
        {
            WorkingCopy.CalveTixRecipeRationParameterCrossReferenceId = x?.Id;
            return Task.CompletedTask;
        }).WithIsReadOnly(WorkingCopy.CalveTixEnvironment.IsNullOrEmpty()).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CalveTix_RecipeRationParameterCrossReference), BestmixToken.UiLabel_CalveTix_RecipeRationParameterCrossReference, this)).WithIndentation(25);
        ctx.AddFieldLookupedit(BestmixToken.Field_CalveTix_LifeCycleStageParameterCrossReference, x => x.CalveTixLifeCycleStageParameterCrossReference, crossReferenceTableContext, DisplayWidth.Width300, x =>
        {
            WorkingCopy.CalveTixLifeCycleStageParameterCrossReferenceId = x?.Id;
            return Task.CompletedTask;
        }).WithIsReadOnly(WorkingCopy.CalveTixEnvironment.IsNullOrEmpty()).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CalveTix_LifeCycleStageParameterCrossReference), BestmixToken.UiLabel_CalveTix_LifeCycleStageCrossReference, this)).WithIndentation(25);
        ctx.AddFieldLookupedit(BestmixToken.Field_CalveTix_LifeCycleStageParameter, x => x.CalveTixLifeCycleStageParameter, parameterContext, DisplayWidth.Width300, x =>
        {
            WorkingCopy.CalveTixLifeCycleStageParameterId = x?.Id;
            return Task.CompletedTask;
        }).WithIsReadOnly(WorkingCopy.CalveTixEnvironment.IsNullOrEmpty()).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CalveTix_LifeCycleStageParameter), BestmixToken.UiLabel_CalveTix_LifeCycleStage, this)).WithIndentation(25);
        ctx.AddFieldLookupedit(BestmixToken.Field_CalveTix_ResultParameterCrossReference, x => x.CalveTixResultParameterCrossReference, crossReferenceTableContext, DisplayWidth.Width300, x =>
        {
            WorkingCopy.CalveTixResultParameterCrossReferenceId = x?.Id;
            return Task.CompletedTask;
        }).WithIsReadOnly(WorkingCopy.CalveTixEnvironment.IsNullOrEmpty()).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CalveTix_ResultParameterCrossReference), BestmixToken.UiLabel_CalveTix_ResultParameterCrossReference, this)).WithIndentation(25);
    }

    public async Task AddCalveTixBaseFields(NorrorelFormContext<ApplicationSettings> ctx)
    {
        ctx.AddFieldEnumLookup(BestmixToken.Field_CalveTix_Environment, x => x.CalveTixEnvironment, BestmixCalveTixEnvironment.GetAll(), x =>
        {
            WorkingCopy.CalveTixEnvironment = x;
            // Environment changes are the only runtime trigger for locking or unlocking the
            // dependent fields. An empty environment locks them and clears their Ids.
            SetCalveTixFieldsReadOnly(ctx, x.IsNullOrEmpty());
            return Task.CompletedTask;
        }, DisplayWidth.Width300, false);

        ctx.AddFieldText(BestmixToken.Field_CalveTix_Organization_ID, x => x.CalveTixOrganizationId, DisplayWidth.Width300, x =>
        {
            // A cleared text box is stored as an empty string rather than null.
            WorkingCopy.CalveTixOrganizationId = x ?? "";
            return Task.CompletedTask;
        }).WithMaxLength(36);

        var crossReferenceIngredientTable = await ApiClient.GetListObjects<ListCrossReferenceTable>(ApiFilter.ForField("DomainSubTypeName", BestmixCrossReferenceTableType.IngredientCrossReferenceTable));
        var crossReferenceIngredientTableContext = GridContextBuilder.CreateLookupEditContext(crossReferenceIngredientTable);
        ctx.AddFieldLookupedit(BestmixToken.Field_CalveTix_IngredientCrossReference, x => x.CalveTixIngredientCrossReference, crossReferenceIngredientTableContext, DisplayWidth.Width300, x =>
        {
            WorkingCopy.CalveTixIngredientCrossReferenceId = x?.Id;
            return Task.CompletedTask;
        }).WithIsReadOnly(WorkingCopy.CalveTixEnvironment.IsNullOrEmpty()).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CalveTix_IngredientCrossReference), BestmixToken.UiLabel_CalveTix_IngredientCrossReference, this));

        var unitSystems = await ApiClient.GetListObjects<ListUnitSystem>();
        var unitSystemContext = GridContextBuilder.CreateLookupEditContext(unitSystems);
        ctx.AddFieldLookupedit(BestmixToken.Field_CalveTix_UnitSystem, x => x.CalveTixUnitSystem, unitSystemContext, DisplayWidth.Width300, x =>
        {
            WorkingCopy.CalveTixUnitSystemId = x?.Id;
            return Task.CompletedTask;
        }).WithIsReadOnly(WorkingCopy.CalveTixEnvironment.IsNullOrEmpty()).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CalveTix_UnitSystem), BestmixToken.UiLabel_CalveTix_UnitSystem, this));
    }

    public async Task<NorrorelFormContext<ApplicationSettings>> CreateCalveTixFormContext()
    {
        var ctx = EditApplicationSettingsContextBuilder.CreateCalveTixContext(WorkingCopy);
        // Base fields go first so the environment selector sits above the fields it locks. Both
        // sections must be added before the environment can change.
        await AddCalveTixBaseFields(ctx);
        await AddCalveTixLciaFields(ctx);

        return ctx;
    }

    /// <summary>
    /// The Sustell section needs no data from the API. Everything comes from the context builder.
    /// </summary>
    public async Task<NorrorelFormContext<ApplicationSettings>> CreateSustellFormContext()
    {
        var ctx = EditApplicationSettingsContextBuilder.CreateSustellContext(WorkingCopy);

        return ctx;
    }

    #endregion
}
