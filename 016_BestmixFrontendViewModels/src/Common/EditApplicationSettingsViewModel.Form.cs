/*
 * Builds the field layouts for the application settings dialog. GetFormContext creates a form over
 * ApplicationSettings and adds lookup, numeric, checkbox, enum and text fields one after another.
 * Change callbacks write most edits back into WorkingCopy, and the method then attaches
 * WorkingCopy as the form entity. GetSustellFormContext builds a second form with a title and
 * fills it by awaiting AddSustellBaseFields and then AddSustellLCIAFields. The product-version
 * lookup and an indented checkbox share ProcisionUseValidityDates, which decides whether that
 * checkbox is visible.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Awaits one API call for the nutrient list and then builds the whole form. WorkingCopy is
    /// read and written throughout, so it must be populated before this is called.
    /// </summary>
    public async Task<NorrorelFormContext<ApplicationSettings>> GetFormContext()
    {
        var formContext = new NorrorelFormContext<ApplicationSettings>();

        // Fetched once and used by two fields, the reference-nutrient lookup and the dry-matter
        // lookup further down, so both offer the same nutrients.
        var listObjects = await ApiClient.GetListObjects<ListNutrient>();
        // Uses the fetched list as a fixed data source, with no filter applied.
        var nutrientLookupEditContext = GridContextBuilder.CreateLookupEditContext(
            fixedList: listObjects,
            filter: null);

            formContext.AddFieldLookupedit(
                    BestmixToken.Field_ApplicationSetting_ProcisionReferenceNutrient,
                    entity => entity.ProcisionReferenceNutrient,
                    nutrientLookupEditContext,
                    DisplayWidth.Px300,
                    async (ListNutrient x) =>
                    {
                        // The null-conditional stores a null Id when the selection is cleared and
                        // x is null.
                        WorkingCopy.ProcisionReferenceNutrientId = x?.Id;
                        // Completes at once; it only gives the async lambda something to await.
                        await Task.FromResult(true);
                    })
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel
                    .CreateDialogCommand(
                        dialogImage: BestmixImage.Procision,
                        dialogTitleToken: BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken
                            .Field_ApplicationSetting_ProcisionReferenceNutrient),
                        dialogInfoToken: BestmixToken.Field_ApplicationSetting_ProcisionReferenceNutrientInfo,
                        owner: this));

        // Null when UnitSystem or CompositionUnit is missing; the result becomes the unit suffix
        // of the minimum-weight field below.
        var method = Wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription;

        var procisionMinWeightLotTakenField = formContext
            .AddFieldNumeric(
                BestmixToken.Field_ApplicationSetting_ProcisionMinWeightLotTaken,
                entity => entity.ProcisionMinWeightLotVisualValue, DisplayWidth.Px150,
                async (double? x) =>
                {
                    WorkingCopy.ProcisionMinWeightLotVisualValue = x;
                    await Task.FromResult(true);
                })
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel
                .CreateDialogCommand(
                    dialogImage: BestmixImage.Procision,
                    dialogTitleToken: BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken
                        .Field_ApplicationSetting_ProcisionMinWeightLotTaken),
                    dialogInfoToken: BestmixToken.Field_ApplicationSetting_ProcisionMinWeightLotTakenInfo,
                    owner: this));

        // The suffix text comes from the composition unit description read above, so the unit
        // shown depends on the configured unit system.
        procisionMinWeightLotTakenField.PostfixToken = NorrorelTranslateToken.FromText(method);
        procisionMinWeightLotTakenField.NumberOfDecimals = 2;

        var procisionToleranceOnTotalField = formContext
            .AddFieldNumeric(
                BestmixToken.Field_ToleranceOnTotalQuantity,
                entity => entity.ProcisionToleranceOnTotalVisual,
                DisplayWidth.Px150,
                async (double? x) =>
                {
                    WorkingCopy.ProcisionToleranceOnTotalVisual = x;
                    await Task.FromResult(true);
                })
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel
                .CreateDialogCommand(
                    dialogImage: BestmixImage.Procision,
                    dialogTitleToken: BestmixToken.Field_ApplicationSetting_TolerancePercentageOnTotalQuantity,
                    dialogInfoToken: BestmixToken.Field_ApplicationSetting_ThisPercentageIsUsedInOptimizationToAllowTheRealAllocatedQuantityToDeviateFromThePoQuantity,
                    owner: this));

        // A literal percent sign is the suffix here, unlike the unit-based suffix of the weight
        // field.
        procisionToleranceOnTotalField.PostfixToken = NorrorelTranslateToken.FromText("%");
        procisionToleranceOnTotalField.NumberOfDecimals = 2;

        // Bound only through valueBinding, with no change callback, unlike the fields above that
        // copy values or Ids into WorkingCopy.
        formContext.AddFieldCheckBox(
            token: BestmixToken.Field_ApplicationSetting_ProcisionReportUnavailableMaterials,
            valueBinding: x => x.ProcisionReportUnavailableMaterials);

        // Reuses the nutrient list fetched at the start. The extra callback copies the selected
        // nutrient's Id, or null when nothing is selected, into WorkingCopy.
        formContext.AddFieldForeignKeyLookup(
            null,
            this,
            BestmixApplicationSettingKey.DratavikDryMatterToBePrintedOnReport.TranslateToken,
            x => x.ProcisionDryMatterToBePrintedOnReport,
            listObjects,
            additionalOnSelectItemChanged: nutrient => { WorkingCopy.ProcisionDryMatterToBePrintedOnReportId = nutrient?.Id; return Task.CompletedTask; });

        // The options come from GetAllForMinimalApproval instead of the full enum. The setting is
        // stored as the selected enum name string.
        formContext.AddFieldEnumLookup(
            label: BestmixApplicationSettingKey.MinimalStatusForApproval.TranslateToken,
            enumNameProperty: x => x.MinimalStatusForApprovalName,
            enumList: BestmixFormulaOptimizationStatus.GetAllForMinimalApproval(),
            selectedItemChanged: arg => { WorkingCopy.MinimalStatusForApprovalName = arg; return Task.CompletedTask; },
            displayWidth: DisplayWidth.Width300);

        // The flag is set from the stored value before the dependent checkbox is added, so the
        // checkbox's visibility is correct as soon as the form opens. It is true only when the
        // stored name equals UseValidityDates.Name.
        ProcisionUseValidityDates = WorkingCopy.DefaultProductVersionForProductionOrderName ==
                                    BestmixDefaultProductVersion.UseValidityDates.Name;

        formContext.AddFieldEnumLookup(
                label: BestmixApplicationSettingKey.DefaultProductVersionForProductionOrder.TranslateToken,
                enumNameProperty: x => x.DefaultProductVersionForProductionOrderName,
                enumList: NorrorelEnum.GetAll<BestmixDefaultProductVersion>(),
                selectedItemChanged: arg =>
                {
                    // The name is written first and the flag then recomputed with the same
                    // comparison used when the form was built, keeping the two in step.
                    WorkingCopy.DefaultProductVersionForProductionOrderName = arg;
                    ProcisionUseValidityDates = arg == BestmixDefaultProductVersion.UseValidityDates.Name;
                    return Task.CompletedTask;
                },
                displayWidth: DisplayWidth.Width300)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel
                .CreateDialogCommand(
                    dialogImage: BestmixImage.Procision,
                    dialogTitleToken: BestmixToken.Tooltip_FieldInformation.WithParams(
                        BestmixApplicationSettingKey.DefaultProductVersionForProductionOrder.TranslateToken),
                    dialogInfoToken: BestmixToken.Field_ApplicationSetting_DefaultProductVersionInformation,
                    owner: this));

        // Indented by 25 under the product-version lookup. The visibility delegate reads the flag
        // each time it is evaluated, so the checkbox shows only while UseValidityDates is
        // selected.
        formContext.AddFieldCheckBox(
                token: BestmixApplicationSettingKey.ProcisionOnlyAllowValidProductVersions.TranslateToken,
                valueBinding: x => x.ProcisionOnlyAllowValidProductVersions)
            .WithIndentation(25)
            .WithDynamicIsVisible(() => ProcisionUseValidityDates);

        // Passes the selected name to UpdateLeadingWeightInProductionOrderName and returns that
        // method's task.
        formContext.AddFieldEnumLookup(
            label: BestmixApplicationSettingKey.LeadingWeightInProductionOrder.TranslateToken,
            enumNameProperty: x => x.LeadingWeightInProductionOrderName,
            enumList: NorrorelEnum.GetAll<BestmixLeadingWeight>(),
            selectedItemChanged: arg => UpdateLeadingWeightInProductionOrderName(arg),
            displayWidth: DisplayWidth.Width300);

        // Keeps only parameters whose DataTypeName equals the Bool data type name. Both parameter
        // lookups below share this one filter.
        var dataTypeBool = new NorrorelFilter<ListParameter>(
            filterProperty: x => x.DataTypeName,
            operation: NorrorelFilterOperator.Equals,
            value: NorrorelDataType.Bool.Name);

        // Lists entries from _allParameters that pass the Bool filter. The selected parameter's
        // Id, or null, is copied into WorkingCopy.
        formContext.AddFieldForeignKeyLookup(
            null,
            this,
            BestmixApplicationSettingKey.ParameterForBasal.TranslateToken,
            x => x.ParameterForBasal,
            _allParameters,
            dataTypeBool,
            additionalOnSelectItemChanged: x => { WorkingCopy.ParameterForBasalId = x?.Id; return Task.CompletedTask; });

        // Same source and filter as the basal parameter, but the selected Id is written to
        // ParameterForMeatMixId.
        formContext.AddFieldForeignKeyLookup(
            null,
            this,
            BestmixApplicationSettingKey.ParameterForMeatMix.TranslateToken,
            x => x.ParameterForMeatMix,
            _allParameters,
            dataTypeBool,
            additionalOnSelectItemChanged: x => { WorkingCopy.ParameterForMeatMixId = x?.Id; return Task.CompletedTask; });

        // Binds directly to the setting and adds an information dialog button that explains its
        // effect when approving.
        formContext.AddFieldCheckBox(
                token: BestmixApplicationSettingKey.RemoveUnallocatedLotsWhenApproving.TranslateToken,
                valueBinding: x => x.RemoveUnallocatedLotsWhenApproving)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                dialogImage: BestmixImage.Procision,
                dialogTitleToken: BestmixToken.Tooltip_FieldInformation.WithParams(BestmixApplicationSettingKey
                    .RemoveUnallocatedLotsWhenApproving.TranslateToken),
                dialogInfoToken: BestmixToken.Field_ApplicationSetting_RemoveUnallocatedLotsWhenApproving,
                owner: this));

        // Free text for solver options, shown 600 wide and 100 pixels high for multi-line input.
        formContext.AddFieldText(
                token: BestmixApplicationSettingKey.DratavikOptimizationSolverOptions.TranslateToken,
                valueBinding: x => x.ProcisionOptimizationSolverOptions,
                displayWidth: DisplayWidth.Px600)
            .WithDisplayHeightInPixels(100);

        // The entity is assigned only after every field has been added.
        formContext.Entity = WorkingCopy;

        return formContext;
    }

    /// <summary>
    /// Unlike GetFormContext, the form context is constructed with this view model passed in. The
    /// two Sustell field groups are awaited in sequence, so the base fields are added before the
    /// LCIA fields.
    /// </summary>
    private async Task<NorrorelFormContext<ApplicationSettings>> GetSustellFormContext()
    {
        var formContext = new NorrorelFormContext<ApplicationSettings>(this);

        // Adding the title first places it ahead of every Sustell field.
        formContext.AddFieldTitle(BestmixToken.Navigation_Sustell);

        await AddSustellBaseFields(formContext);
        await AddSustellLCIAFields(formContext);

        formContext.Entity = WorkingCopy;

        return formContext;
    }
}
