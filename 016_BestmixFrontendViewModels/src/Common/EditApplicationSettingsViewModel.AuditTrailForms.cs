/*
 * Builds two form contexts for the audit trail part of the application settings dialog, one for
 * recipes and one for production orders, and binds both to the shared WorkingCopy. Each edit
 * callback first writes the new value into WorkingCopy. It then recomputes view-model flags that
 * the dynamic required and visible lambdas read, and clears validation errors that no longer
 * apply. The months field for keeping information becomes required once any monitored category is
 * checked. The nutrient selection table lookup is shown and required only while analysis values is
 * checked.
 */
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Helpers;
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Async only because the lookup's grid context is awaited. The returned context edits
    /// WorkingCopy in place, so WorkingCopy must be set before this runs.
    /// </summary>
    private async Task<NorrorelFormContext<ApplicationSettings>> CreateAuditTrailRecipeSettingsFormContext()
    {
        // These run before any field is added, so the required and visible lambdas start from the
        // loaded WorkingCopy. They also clear errors that are already settled by the loaded
        // values.
        SetRecipeAuditTrailKeepInformationForIsMandatory();
        SetIsRecipeAuditTrailAnalysisValuesChecked();

        var ctx = new NorrorelFormContext<ApplicationSettings>();
        ctx.AddFieldTitle(BestmixToken.Field_Recipe);
        ctx.AddFieldNumericInt(
                BestmixToken.Field_KeepAuditTrailInformationFor,
                entity => entity.RecipeAuditTrailKeepInformationFor,
                onFieldUserEdited: async x =>
                {
                    // The value is stored before the helper runs, because the helper reads
                    // WorkingCopy to decide whether the months error may go.
                    WorkingCopy.RecipeAuditTrailKeepInformationFor = (int?)x;
                    RemoveRecipeAuditTrailKeepInformationForIsValidater();
                    await Task.FromResult(true);
                })
            .WithDynamicIsRequired(() => RecipeAuditTrailKeepInformationForIsMandatory)
            .WithPostfixToken(BestmixToken.Field_Months);

        // No edit callback is passed here or for the sub-recipes box, so these two checkboxes
        // never recompute the mandatory flag for the months field.
        ctx.AddFieldCheckBox(BestmixToken.Field_AuditTrailAskReasonForChange,
                x => x.RecipeAuditTrailAskReasonForChange)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.AuditTrail,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_AuditTrailAskReasonForChange),
                BestmixToken.Field_AuditTrailAskReasonForChangeInformationToken, this));
        ctx.AddFieldCheckBox(BestmixToken.Field_IncludeInformationOfSubRecipes,
                x => x.RecipeAuditTrailIncludeSubRecipes)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.AuditTrail,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_IncludeInformationOfSubRecipes),
                BestmixToken.Field_AuditTrailIncludeSubRecipesInformationToken, this));
        // Each category checkbox below follows one pattern: store the value, then recompute the
        // mandatory flag. For example, if General Information is the only checked category,
        // unchecking it makes the flag false, and any error on the months field is removed.
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_GeneralInformation, x => x.RecipeAuditTrailGeneralInformation,
            async x =>
            {
                WorkingCopy.RecipeAuditTrailGeneralInformation = x;
                SetRecipeAuditTrailKeepInformationForIsMandatory();
                await Task.FromResult(true);
            });
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_Parameters, x => x.RecipeAuditTrailParameters,
            async x =>
            {
                WorkingCopy.RecipeAuditTrailParameters = x;
                SetRecipeAuditTrailKeepInformationForIsMandatory();
                await Task.FromResult(true);
            });
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_Settings, x => x.RecipeAuditTrailParameterSettings,
                async x =>
                {
                    WorkingCopy.RecipeAuditTrailParameterSettings = x;
                    SetRecipeAuditTrailKeepInformationForIsMandatory();
                    await Task.FromResult(true);
                })
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.AuditTrail,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UiLabel_Settings),
                BestmixToken.Field_AuditTrailRecipeSettingsInformationToken, this));
        // Returns Task.CompletedTask instead of awaiting a finished task; the effect is the same
        // as the other callbacks.
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_Composition, x => x.RecipeAuditTrailComposition,
            x =>
            {
                WorkingCopy.RecipeAuditTrailComposition = x;
                SetRecipeAuditTrailKeepInformationForIsMandatory();
                return Task.CompletedTask;
            });
        ctx.AddFieldCheckBox(BestmixToken.UILabel_MaterialConstraints, x => x.RecipeAuditTrailMaterialConstraints,
                async x =>
                {
                    WorkingCopy.RecipeAuditTrailMaterialConstraints = x;
                    SetRecipeAuditTrailKeepInformationForIsMandatory();
                    await Task.FromResult(true);
                })
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.AuditTrail,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UILabel_MaterialConstraints),
                BestmixToken.Field_AuditTrailMonitoredMaterialConstraintsInformationToken, this));
        // Analysis values is also a monitored category, and it also controls the nutrient table
        // lookup, so both setters run in this order.
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_AnalysisValues, x => x.RecipeAuditTrailAnalysisValues,
            async x =>
            {
                WorkingCopy.RecipeAuditTrailAnalysisValues = x;
                SetRecipeAuditTrailKeepInformationForIsMandatory();
                SetIsRecipeAuditTrailAnalysisValuesChecked();
                await Task.FromResult(true);
            });

        // The lookup needs its own grid context, which is loaded asynchronously before the field
        // can be added.
        var listNutrientSelectionTable =
            await CommonGridContexts.CreateGridContextForLookupEdit<ListNutrientSelectionTable>();
        ctx.AddFieldLookupedit(
                BestmixToken.Field_NutrientSelectionTable,
                x => x.RecipeAuditTrailNutrientSelectionTable,
                context: listNutrientSelectionTable,
                displayWidth: DisplayWidth.Width300,
                onFieldUserEdited: async o =>
                {
                    // This compares by Id. Closing the lookup on the already selected
                    // table, or on null while none is set, changes nothing and keeps any existing
                    // error.
                    if (o?.Id == WorkingCopy.RecipeAuditTrailNutrientSelectionTableId)
                        return;
                    // Only the Id is written to WorkingCopy. Choosing null while analysis values
                    // is still checked keeps any existing error, because the helper removes the
                    // error only when an Id is set or the box is off.
                    WorkingCopy.RecipeAuditTrailNutrientSelectionTableId = o?.Id;
                    RemoveErrorOnRecipeAuditTrailNutrientSelectionTable();
                    await Task.FromResult(true);
                })
            .WithIndentation(25)
            .WithDynamicIsVisible(() => IsRecipeAuditTrailAnalysisValuesChecked)
            .WithDynamicIsRequired(() => IsRecipeAuditTrailAnalysisValuesChecked);
        ctx.AddFieldCheckBox(BestmixToken.UILabel_NutrientConstraints, x => x.RecipeAuditTrailNutrientConstraints,
            async x =>
            {
                WorkingCopy.RecipeAuditTrailNutrientConstraints = x;
                SetRecipeAuditTrailKeepInformationForIsMandatory();
                await Task.FromResult(true);
            });
        ctx.AddFieldCheckBox(BestmixToken.Navigation_Allergens, x => x.RecipeAuditTrailAllergens,
            async x =>
            {
                WorkingCopy.RecipeAuditTrailAllergens = x;
                SetRecipeAuditTrailKeepInformationForIsMandatory();
                await Task.FromResult(true);
            });
        ctx.AddFieldCheckBox(BestmixToken.Navigation_Claims, x => x.RecipeAuditTrailClaims,
            async x =>
            {
                WorkingCopy.RecipeAuditTrailClaims = x;
                SetRecipeAuditTrailKeepInformationForIsMandatory();
                await Task.FromResult(true);
            });
        ctx.AddFieldCheckBox(BestmixToken.Navigation_Declaration, x => x.RecipeAuditTrailDeclaration,
            async x =>
            {
                WorkingCopy.RecipeAuditTrailDeclaration = x;
                SetRecipeAuditTrailKeepInformationForIsMandatory();
                await Task.FromResult(true);
            });
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_ProductionParameters, x => x.RecipeAuditTrailProductionParameters,
            async x =>
            {
                WorkingCopy.RecipeAuditTrailProductionParameters = x;
                SetRecipeAuditTrailKeepInformationForIsMandatory();
                await Task.FromResult(true);
            });
        // The entity is assigned only after every field has been added.
        ctx.Entity = WorkingCopy;

        return ctx;
    }

    /// <summary>
    /// ORs eleven category flags; AskReasonForChange and IncludeSubRecipes are not among them. For
    /// example, if only Claims is checked, the flag is true, and the months field is required.
    /// </summary>
    private void SetRecipeAuditTrailKeepInformationForIsMandatory()
    {
        RecipeAuditTrailKeepInformationForIsMandatory = WorkingCopy.RecipeAuditTrailGeneralInformation
                                                        || WorkingCopy.RecipeAuditTrailMaterialConstraints
                                                        || WorkingCopy.RecipeAuditTrailAnalysisValues
                                                        || WorkingCopy.RecipeAuditTrailNutrientConstraints
                                                        || WorkingCopy.RecipeAuditTrailProductionParameters
                                                        || WorkingCopy.RecipeAuditTrailParameters
                                                        || WorkingCopy.RecipeAuditTrailParameterSettings
                                                        || WorkingCopy.RecipeAuditTrailAllergens
                                                        || WorkingCopy.RecipeAuditTrailDeclaration
                                                        || WorkingCopy.RecipeAuditTrailComposition
                                                        || WorkingCopy.RecipeAuditTrailClaims;
        // After the flag changes, the months error is re-checked right away, so an error left over
        // from a required state goes away once the field stops being required.
        RemoveRecipeAuditTrailKeepInformationForIsValidater();
    }

    /// <summary>
    /// Only ever removes an error and never adds one, keyed by the property name. Months null and
    /// no category checked removes the error. Months null with Claims checked keeps the error.
    /// </summary>
    private void RemoveRecipeAuditTrailKeepInformationForIsValidater()
    {
        if (WorkingCopy.RecipeAuditTrailKeepInformationFor.HasValue ||
            !RecipeAuditTrailKeepInformationForIsMandatory)
            WorkingCopy.FieldErrors.RemoveError(nameof(WorkingCopy.RecipeAuditTrailKeepInformationFor));
    }

    /// <summary>
    /// Copies the checkbox into the property that the lookup's visible and required lambdas read,
    /// then re-checks that lookup's error.
    /// </summary>
    private void SetIsRecipeAuditTrailAnalysisValuesChecked()
    {
        IsRecipeAuditTrailAnalysisValuesChecked = WorkingCopy.RecipeAuditTrailAnalysisValues;
        RemoveErrorOnRecipeAuditTrailNutrientSelectionTable();
    }

    /// <summary>
    /// Checks the Id but clears the error stored under the navigation property's name. The error is
    /// removed once a table is chosen, or once analysis values is unchecked.
    /// </summary>
    private void RemoveErrorOnRecipeAuditTrailNutrientSelectionTable()
    {
        if (WorkingCopy.RecipeAuditTrailNutrientSelectionTableId.HasValue ||
            !IsRecipeAuditTrailAnalysisValuesChecked)
            WorkingCopy.FieldErrors.RemoveError(nameof(WorkingCopy.RecipeAuditTrailNutrientSelectionTable));
    }

    /// <summary>
    /// Same pattern as the recipe form, but synchronous because it has no lookup, and only two
    /// category flags drive the months requirement.
    /// </summary>
    private NorrorelFormContext<ApplicationSettings> CreateAuditTrailProductionOrderSettingsFormContext()
    {
        // Computed before the months field is added, so its required state matches WorkingCopy
        // from the start.
        SetProductionOrderAuditTrailKeepInformationForIsMandatory();

        var ctx = new NorrorelFormContext<ApplicationSettings>();
        ctx.AddFieldTitle(BestmixToken.Field_ProductionOrder);
        ctx.AddFieldNumericInt(
                BestmixToken.Field_KeepAuditTrailInformationFor,
                entity => entity.ProductionOrderAuditTrailKeepInformationFor,
                onFieldUserEdited: async x =>
                {
                    WorkingCopy.ProductionOrderAuditTrailKeepInformationFor = (int?)x;
                    RemoveErrorOnProductionOrderAuditTrailKeepInformationFor();
                    await Task.FromResult(true);
                })
            .WithDynamicIsRequired(() => ProductionOrderAuditTrailKeepInformationForIsMandatory)
            .WithPostfixToken(BestmixToken.Field_Months);

        // This callback writes the value at once, because the visibility of the
        // exclude-extra-materials box reads
        // WorkingCopy.ProductionOrderAuditTrailAskReasonForChange directly. The mandatory flag is
        // left alone.
        ctx.AddFieldCheckBox(BestmixToken.Field_AuditTrailAskReasonForChange,
                x => x.ProductionOrderAuditTrailAskReasonForChange,
                x =>
                {
                    WorkingCopy.ProductionOrderAuditTrailAskReasonForChange = x;
                    return Task.CompletedTask;
                })
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.AuditTrail,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_AuditTrailAskReasonForChange),
                BestmixToken.Field_AuditTrailAskReasonForChangeInformationToken, this));
        // Shown only while ask-reason-for-change is checked. Hiding it does not reset its stored
        // value. Its information dialog uses a dedicated title token.
        ctx.AddFieldCheckBox(BestmixToken.Field_AuditTrailExcludeExtraMaterials,
                x => x.ProductionOrderAuditTrailExcludeExtraMaterials)
            .WithIndentation(25)
            .WithDynamicIsVisible(() => WorkingCopy.ProductionOrderAuditTrailAskReasonForChange)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.AuditTrail,
                BestmixToken.Field_AuditTrailExcludeExtraMaterialsInformationTitle,
                BestmixToken.Field_AuditTrailExcludeExtraMaterialsInformationToken, this));
        // The material constraints and nutrient constraints checkboxes are the only inputs to the
        // production order mandatory flag.
        ctx.AddFieldCheckBox(BestmixToken.UILabel_MaterialConstraints, x => x.ProductionOrderAuditTrailMaterialConstraints,
            async x =>
            {
                WorkingCopy.ProductionOrderAuditTrailMaterialConstraints = x;
                SetProductionOrderAuditTrailKeepInformationForIsMandatory();
                await Task.FromResult(true);
            });
        ctx.AddFieldCheckBox(BestmixToken.UILabel_NutrientConstraints, x => x.ProductionOrderAuditTrailNutrientConstraints,
            async x =>
            {
                WorkingCopy.ProductionOrderAuditTrailNutrientConstraints = x;
                SetProductionOrderAuditTrailKeepInformationForIsMandatory();
                await Task.FromResult(true);
            });

        ctx.Entity = WorkingCopy;

        return ctx;
    }

    /// <summary>
    /// For example, if material constraints is unchecked and nutrient constraints is checked, the
    /// result is true, so an empty months field stays required and keeps any error it has.
    /// </summary>
    private void SetProductionOrderAuditTrailKeepInformationForIsMandatory()
    {
        ProductionOrderAuditTrailKeepInformationForIsMandatory =
            WorkingCopy.ProductionOrderAuditTrailMaterialConstraints
            || WorkingCopy.ProductionOrderAuditTrailNutrientConstraints;
        RemoveErrorOnProductionOrderAuditTrailKeepInformationFor();
    }

    /// <summary>
    /// Same rule as the recipe helper: the error is removed when a months value exists or the field
    /// is no longer mandatory.
    /// </summary>
    private void RemoveErrorOnProductionOrderAuditTrailKeepInformationFor()
    {
        if (WorkingCopy.ProductionOrderAuditTrailKeepInformationFor.HasValue ||
            !ProductionOrderAuditTrailKeepInformationForIsMandatory)
            WorkingCopy.FieldErrors.RemoveError(nameof(WorkingCopy.ProductionOrderAuditTrailKeepInformationFor));
    }
}
