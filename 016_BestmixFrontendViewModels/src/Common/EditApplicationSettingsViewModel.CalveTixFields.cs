/*
 * Builds the CalveTix part of the application settings form. It adds an environment choice, an
 * organization ID, and lookups that pick cross reference tables, a unit system and a parameter,
 * each filled from list data fetched through ApiClient. Lookup callbacks store only the chosen
 * item's Id on WorkingCopy, or null when the selection is cleared. The environment drives the
 * rest: when it is empty the dependent lookups are built read-only, and changing it calls
 * SetCalveTixFieldsReadOnly to lock or unlock all eight fields. Because that callback finds the
 * fields in ctx, AddCalveTixBaseFields and AddCalveTixLciaFields must both have run on the same
 * context before the environment is changed.
 */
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
    /// Adds a foreign-key lookup over allRelationTables, limited by the filter to tables whose
    /// DomainSubTypeName equals crossTableName. Each row is shown through ConstructNameLookup with
    /// connectorTypeName and propertyName, and the label wraps fieldToken in the cross reference
    /// field token. Indentation defaults to 25; passing null leaves the field unindented.
    /// </summary>
    private void AddCrossReferenceTableLookup(NorrorelFormContext<ApplicationSettings> ctx, IEnumerable<ListCrossReferenceTable> allRelationTables, string crossTableName, NorrorelTranslateToken fieldToken, Expression<Func<ApplicationSettings, ListCrossReferenceTable>> foreignKey, string propertyName, string connectorTypeName, NorrorelTranslateToken? pluralDomainType = null, NorrorelTranslateToken? dialogInfoToken = null, int? indentation = 25, bool isReadOnly = false)
    {
        var filterCrossReferenceTables = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, crossTableName);
        var crossReferenceTableField = ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_EntityCrossReferences.WithParams(fieldToken), foreignKey, allRelationTables, filterCrossReferenceTables, null, o => ConstructNameLookup(connectorTypeName, propertyName, o))
            .WithIsReadOnly(isReadOnly);

        if (indentation != null)
        {
            crossReferenceTableField.WithIndentation(indentation.Value);
        }

        // The information dialog is attached only when both tokens are supplied, because its text
        // is dialogInfoToken filled with pluralDomainType in lower case; if either is missing, the
        // field gets no info command.
        if (pluralDomainType != null && dialogInfoToken != null)
        {
            crossReferenceTableField.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Field_Connector_CrossReferenceInformation.WithParams(fieldToken), dialogInfoToken.WithParamsToLower(pluralDomainType), this));
        }
    }

    /// <summary>
    /// Looks up all eight CalveTix fields in ctx, so both the base and the LCIA sections must
    /// already be added before this runs.
    /// </summary>
    public void SetCalveTixFieldsReadOnly(NorrorelFormContext<ApplicationSettings> ctx, bool readOnly)
    {
        // Called from the environment callback with readOnly set to whether the new environment is
        // null or empty, so choosing an environment unlocks these fields and clearing it locks
        // them.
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

    /// <summary>
    /// Adds the LCIA calculation label, then five lookups: four pick a parameter cross reference
    /// table and one picks a parameter. Each is built read-only if WorkingCopy.CalveTixEnvironment
    /// is null or empty at build time; later changes come only through SetCalveTixFieldsReadOnly.
    /// </summary>
    public async Task AddCalveTixLciaFields(NorrorelFormContext<ApplicationSettings> ctx)
    {
        ctx.AddFieldLabel(BestmixToken.Field_LCIACalculation);
        // Cross reference tables are filtered by the API on DomainSubTypeName, while parameters
        // are fetched in full and reduced locally to those whose DataType is TextFieldList.
        var parameterRelationTables = await ApiClient.GetListObjects<ListCrossReferenceTable>(ApiFilter.ForField("DomainSubTypeName", BestmixCrossReferenceTableType.ParameterCrossReferenceTable));
        var textFieldListParameters = (await ApiClient.GetListObjects<ListParameter>()).Where(x => x.DataType == NorrorelDataType.TextFieldList);

        // One lookup context is shared by the four cross reference fields, so they all offer the
        // same list of parameter cross reference tables.
        var crossReferenceTableContext = GridContextBuilder.CreateLookupEditContext(parameterRelationTables);
        var parameterContext = GridContextBuilder.CreateLookupEditContext(textFieldListParameters);

        ctx.AddFieldLookupedit(BestmixToken.Field_CalveTix_InputParameterCrossReference, x => x.CalveTixInputParameterCrossReference, crossReferenceTableContext, DisplayWidth.Width300, x =>
        {
            // Only the Id is written back; a cleared selection arrives as null and stores null
            // through the null-conditional, as in every lookup callback below.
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
        // This is the only field in the section that uses parameterContext, so it lists
        // TextFieldList parameters instead of cross reference tables.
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

    /// <summary>
    /// Adds the environment selector, the organization ID text box, and the ingredient cross
    /// reference and unit system lookups. The last two are built read-only when no environment is
    /// set, and unlike the LCIA fields they get no indentation.
    /// </summary>
    public async Task AddCalveTixBaseFields(NorrorelFormContext<ApplicationSettings> ctx)
    {
        ctx.AddFieldEnumLookup(BestmixToken.Field_CalveTix_Environment, x => x.CalveTixEnvironment, BestmixCalveTixEnvironment.GetAll(), x =>
        {
            WorkingCopy.CalveTixEnvironment = x;
            // The new environment is stored before the toggle, and this call reaches fields added
            // by AddCalveTixLciaFields as well, so that method must already have run on the same
            // ctx when the user changes the selection.
            SetCalveTixFieldsReadOnly(ctx, x.IsNullOrEmpty());
            return Task.CompletedTask;
        }, DisplayWidth.Width300, false);

        ctx.AddFieldText(BestmixToken.Field_CalveTix_Organization_ID, x => x.CalveTixOrganizationId, DisplayWidth.Width300, x =>
        {
            // A null text is stored as an empty string, so this callback never sets
            // CalveTixOrganizationId to null; input is capped at 36 characters.
            WorkingCopy.CalveTixOrganizationId = x ?? "";
            return Task.CompletedTask;
        }).WithMaxLength(36);

        // Only cross reference tables of the ingredient type are requested, so this lookup does
        // not offer the parameter tables used in the LCIA section.
        var crossReferenceIngredientTable = await ApiClient.GetListObjects<ListCrossReferenceTable>(ApiFilter.ForField("DomainSubTypeName", BestmixCrossReferenceTableType.IngredientCrossReferenceTable));
        var crossReferenceIngredientTableContext = GridContextBuilder.CreateLookupEditContext(crossReferenceIngredientTable);
        ctx.AddFieldLookupedit(BestmixToken.Field_CalveTix_IngredientCrossReference, x => x.CalveTixIngredientCrossReference, crossReferenceIngredientTableContext, DisplayWidth.Width300, x =>
        {
            WorkingCopy.CalveTixIngredientCrossReferenceId = x?.Id;
            return Task.CompletedTask;
        }).WithIsReadOnly(WorkingCopy.CalveTixEnvironment.IsNullOrEmpty()).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CalveTix_IngredientCrossReference), BestmixToken.UiLabel_CalveTix_IngredientCrossReference, this));

        // Unit systems are fetched without a filter, so every unit system the API returns is
        // offered.
        var unitSystems = await ApiClient.GetListObjects<ListUnitSystem>();
        var unitSystemContext = GridContextBuilder.CreateLookupEditContext(unitSystems);
        ctx.AddFieldLookupedit(BestmixToken.Field_CalveTix_UnitSystem, x => x.CalveTixUnitSystem, unitSystemContext, DisplayWidth.Width300, x =>
        {
            WorkingCopy.CalveTixUnitSystemId = x?.Id;
            return Task.CompletedTask;
        }).WithIsReadOnly(WorkingCopy.CalveTixEnvironment.IsNullOrEmpty()).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CalveTix_UnitSystem), BestmixToken.UiLabel_CalveTix_UnitSystem, this));
    }

    #endregion
}
