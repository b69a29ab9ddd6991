/*
 * Reacts to edits on a configuration's settings and builds the ration material evaluation part of
 * its form. Changing the recipe price equation sets the foreign key, asks the API which recipe
 * pricelists the previous and new equations use, and moves those ids in the edited entity's
 * collection. The report and export checkbox handlers switch read-only flags and clear field
 * errors. A builder loads report definitions, data languages and numeric parameters into lookup
 * fields of a form context stored in GeneralSettingsFormContext. A validator reports missing
 * selections, and two getters choose composition labels from the display type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// RecipePriceEquationId still holds the previous equation here and is only overwritten at the
    /// end, so the old id has to be read before that assignment.
    /// </summary>
    private async Task OnRecipePriceEquationEdited(ListObject equation)
    {
        await SetSettingsForeignKey(equation, nameof(Configuration.Settings.RecipePriceCalculationEquationId), false);

        var oldEquationId = RecipePriceEquationId;
        var newEquationId = equation?.Id;

        // A single call covers both ids and returns JSON that maps each equation id to the set of
        // its RecipePricelist ids.
        var feResult = await ExecuteFunction(
            ApiFunction.GetUsedEntitiesIdsFromEquation,
            new Equation(),
            new FunctionArgument()
                .WithIntList([oldEquationId, newEquationId])
                .WithString(BestmixDomainType.RecipePricelist.Name));

        var recipePricelistIdsByEquation =
            feResult.Result.Json.FromJson<Dictionary<int, HashSet<int>>>();

        // A null id is looked up as key 0. For example, with no previous equation, oldEquationId
        // is null and removal runs only if the result holds an entry for 0 with at least one id.
        if (recipePricelistIdsByEquation.TryGetValue(oldEquationId ?? 0,
                out var oldEquationRecipePricelistIds) &&
            oldEquationRecipePricelistIds.Any())
        {
            // The old equation's pricelist ids are removed before the new ones are added, so ids
            // used by both equations go through removal first and addition after.
            await ExecuteFunction(
                ApiFunction.RemoveIdsFromObjectCollection2,
                Entity,
                new FunctionArgument()
                    .WithIntList(oldEquationRecipePricelistIds));
        }

        if (recipePricelistIdsByEquation.TryGetValue(newEquationId ?? 0,
                out var newlEquationRecipePricelistIds) &&
            newlEquationRecipePricelistIds.Any())
        {
            await ExecuteFunction(
                ApiFunction.AddIdsToObjectCollection2,
                Entity,
                new FunctionArgument()
                    .WithIntList(newlEquationRecipePricelistIds));
        }

        // This is stored last, so the next edit treats this equation as the old one.
        RecipePriceEquationId = newEquationId;
    }
    /// <summary>
    /// The read-only flag is always the inverse of the checkbox.
    /// </summary>
    private Task GenerateReportChanged(bool value)
    {
        IsGenerateReportChecked = value;
        IsGeneralReportReadOnly = !value;

        // When the option is switched off, errors on both the id and the object path of the report
        // configuration are cleared, so a disabled field no longer carries a validation error.
        if (IsGeneralReportReadOnly)
        {
            Entity.FieldErrors.RemoveError($"{nameof(Configuration.Settings)}.{nameof(Configuration.Settings.ApprovePoItemReportConfigurationId)}");
            Entity.FieldErrors.RemoveError($"{nameof(Configuration.Settings)}.{nameof(Configuration.Settings.ApprovePoItemReportConfiguration)}");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// This follows the same pattern as GenerateReportChanged, but for the production order export
    /// configuration.
    /// </summary>
    private Task ExportChanged(bool value)
    {
        IsExportChecked = value;
        IsExportReadOnly = !value;

        if (IsExportReadOnly)
        {
            Entity.FieldErrors.RemoveError($"{nameof(Configuration.Settings)}.{nameof(Configuration.Settings.ExportProductionOrdersConfigurationId)}");
            Entity.FieldErrors.RemoveError($"{nameof(Configuration.Settings)}.{nameof(Configuration.Settings.ExportProductionOrdersConfiguration)}");
        }

        return Task.CompletedTask;
    }

    private async Task CreateAndSetRationMaterialEvaluationSettingsFormContextAsync()
    {
        NorrorelFormContext<Configuration> ctx = new NorrorelFormContext<Configuration>();

        // Only report definitions of the RationItemReport type that the user may read are offered.
        var filter = new ApiFilter
        {
            {
                nameof(ListReportDefinition.ReportTypeName),
                BestmixReportDefinitionType.RationItemReport.Name
            },
            {
                nameof(ListReportDefinition.HasReadPermission),
                "true"
            },
        };

        var listReportDefinitions =
            await ApiClient.GetListObjects<ListReportDefinition>(filter, false);

        // Choosing an item also writes MaterialEvaluationReportDefinitionId through
        // SetSettingsForeignKey, and the field is marked required.
        ctx.AddFieldForeignKeyLookup<Configuration, ListReportDefinition>(
            viewmodel: this,
            label: BestmixToken.Field_ReportDefinition,
            foreignKeyObjectProperty: x => x.Settings.MaterialEvaluationReportDefinition,
            lookupItemList: listReportDefinitions,
            additionalOnSelectItemChanged: o => SetSettingsForeignKey(o,
                nameof(Configuration.Settings.MaterialEvaluationReportDefinitionId),
                false)).WithIsRequired(true);

        // Data languages are filtered on read permission only.
        var filter2 = new ApiFilter
        {
            {
                nameof(ListReportDefinition.HasReadPermission),
                "true"
            }
        };

        var listDataLanguages =
            await ApiClient.GetListObjects<ListDataLanguage>(filter2, false);

        ctx.AddFieldForeignKeyLookup<Configuration, ListDataLanguage>(
            viewmodel: this,
            label: BestmixToken.Field_ReportLanguage,
            foreignKeyObjectProperty: x => x.Settings.ReportLanguage,
            lookupItemList: listDataLanguages,
            additionalOnSelectItemChanged: o => SetSettingsForeignKey(o,
                nameof(Configuration.Settings.ReportLanguageId),
                false)).WithIndentation(25).WithIsRequired(true);

        var filter3 = new ApiFilter
        {
            {
                nameof(ListParameter.HasReadPermission),
                "true"
            },
            {
                nameof(ListParameter.IsNumeric),
                "true"
            },
            {
                nameof(ListParameter.IsReportParameter),
                "false"
            },
        };

        var listParameters = await ApiClient.GetListObjects<ListParameter>(filter3, false);

        // After the server-side filter, only parameters whose data type name is Numeric or
        // NumericFieldList are kept.
        listParameters = listParameters.Where(x => x.DataTypeName == "Numeric" || x.DataTypeName == "NumericFieldList")
            .ToList();

        // Storage loss is not marked required, and its selection goes through StorageLossChanged
        // instead of SetSettingsForeignKey.
        ctx.AddFieldForeignKeyLookup<Configuration, ListParameter>(
            viewmodel: this,
            label: BestmixToken.Field_StorageLoss,
            foreignKeyObjectProperty: x => x.Settings.StorageLoss,
            lookupItemList: listParameters,
            additionalOnSelectItemChanged: o => StorageLossChanged(o, nameof(Configuration.Settings.StorageLossId)));

        // The entity is attached after all fields are added, and then the context is published to
        // the view.
        ctx.Entity = this.Entity;
        GeneralSettingsFormContext = ctx;
    }

    /// <summary>
    /// This reads the shared state's configuration rather than Entity, and returns an empty list
    /// when both ids are set.
    /// </summary>
    private IEnumerable<NorrorelTranslateToken> GetIngredientStepValidationErrors()
    {
        var errors = new List<NorrorelTranslateToken>();

        if (!_sharedState.Configuration.Settings.MaterialEvaluationReportDefinitionId.HasValue)
        {
            errors.Add(BestmixToken.UILabel_NeedSelectToReportDefinition);
        }

        if (!_sharedState.Configuration.Settings.ReportLanguageId.HasValue)
        {
            errors.Add(BestmixToken.UILabel_NeedToReportLanguage);
        }

        return errors;
    }

    /// <summary>
    /// Any display type name other than InPercent, including null, gives the batch label.
    /// </summary>
    public NorrorelTranslateToken GetCompositionDisplayValue()
    {
        if (_wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name)
        {
            return BestmixToken.Field_Percentage;
        }

        return BestmixToken.Field_Batch;
    }

    /// <summary>
    /// The same rule applies here as in GetCompositionDisplayValue, but with the sub-recipe
    /// variants of the labels.
    /// </summary>
    public NorrorelTranslateToken GetCompositionInSubRecipeValue()
    {
        if (_wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name)
        {
            return BestmixToken.Field_PercentageInSubRecipe;
        }

        return BestmixToken.Field_BatchInSubRecipe;
    }
}
