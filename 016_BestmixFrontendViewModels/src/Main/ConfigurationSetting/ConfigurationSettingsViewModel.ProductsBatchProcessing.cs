/*
 * Builds the form contexts that the configuration settings screen shows for product batch
 * processing: product detail actions (status, version information, valid-from and valid-till
 * dates, tags), product substitution, and recursive update. Each builder creates a
 * NorrorelFormContext bound to this view model and adds its fields, directly or through
 * AddRecursiveUpdateSettings. It then assigns Entity and publishes the context to
 * ActionsSettingsFormContext or GeneralSettingsFormContext. Lookup lists for statuses, tags and
 * configurations are fetched from ApiClient while the form is built, so the builders are async.
 * ValidateSubstitutionProductInfo checks the substitution state: each material needs exactly one
 * replacement, and no replacement material may repeat.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.Substitute;
using System.Collections;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// Most fields come in pairs: a checkbox with TriggersOnPropertyChanged set, then an indented
    /// value field whose dynamic visibility reads the same Entity.Settings flag, so the value shows
    /// only while its box is ticked. The status pair is added only when UseStatuses is on. The tag
    /// checkbox needs UseProductTags, and its value field also needs IsOpenedFromWizard.
    /// </summary>
    public async Task CreateAndSetProductsDetailActionsSettingsFormContext()
    {
        NorrorelFormContext<Configuration> ctx = new NorrorelFormContext<Configuration>(this);
        if (_appSettings.UseStatuses)
        {
            ctx.AddFieldCheckBox(BestmixToken.Field_Status, (Expression<Func<Configuration, object>>)(x => x.Settings.DoChangeStatus), (Func<bool, Task>)OnDoChangeStatus).TriggersOnPropertyChanged = true;
            ApiFilter filter = new ApiFilter();
            filter.Add("HasReadPermission", "True");
            // The API filter limits statuses to those the user can read; the Where then keeps only
            // statuses for the Product domain type, so the lookup never offers statuses of other
            // types.
            List<ListStatus> statuses = (await ApiClient.GetListObjects<ListStatus>(filter)).Where(delegate (ListStatus status)
            {
                return status.ForDomainTypeName == BestmixDomainType.Product.Name;
            }).ToList();
            ctx.AddFieldForeignKeyLookup((IHasEntity)null, this, BestmixToken.Field_DefaultValue, (Expression<Func<Configuration, ListStatus>>)((Configuration x) => x.Settings.ChangeStatus), statuses, (NorrorelFilter<ListStatus>)null, (NorrorelApiFunction)null, (Func<ListStatus, Task>)OnStatusValueChanged).WithDynamicIsVisible((Expression<Func<bool>>)(() => Entity.Settings.DoChangeStatus))
                .WithIndentation(25.0);
        }
        ctx.AddFieldCheckBox(NorrorelTranslateToken.Field_VersionInformation, (Expression<Func<Configuration, object>>)(x => x.Settings.DoChangeVersionInformation), (Func<bool, Task>)OnDoChangeVersionInformationEdited).TriggersOnPropertyChanged = true;
        ctx.AddFieldMultiLanguage(BestmixToken.Field_DefaultValue, (Expression<Func<Configuration, object>>)(x => x.Settings.VersionInformation), DisplayWidth._600, (Func<MultiLanguageText, Task>)OnVersionInformationEdited).WithDynamicIsVisible((Expression<Func<bool>>)(() => Entity.Settings.DoChangeVersionInformation))
            .WithIndentation(25.0);
        ctx.AddFieldCheckBox(BestmixToken.Field_ValidFrom, (Expression<Func<Configuration, object>>)(x => x.Settings.DoChangeValidFrom), (Func<bool, Task>)OnDoChangeValidFromEdited).TriggersOnPropertyChanged = true;
        ctx.AddFieldDateTime(BestmixToken.Field_DefaultValue, (Expression<Func<Configuration, object>>)(x => x.Settings.ValidFromDateLocal), DisplayWidth._300, isRequired: false, (Func<DateTime?, Task>)OnValidFromEdited, null, defaultIsEndOfDay: false).WithDynamicIsVisible((Expression<Func<bool>>)(() => Entity.Settings.DoChangeValidFrom))
            .WithIndentation(25.0);
        ctx.AddFieldCheckBox(BestmixToken.Field_ValidTill, (Expression<Func<Configuration, object>>)(x => x.Settings.DoChangeValidTill), (Func<bool, Task>)OnDoChangeValidTillEdited).TriggersOnPropertyChanged = true;
        ctx.AddFieldDateTime(BestmixToken.Field_DefaultValue, (Expression<Func<Configuration, object>>)(x => x.Settings.ValidTillDateLocal), DisplayWidth._300, isRequired: false, (Func<DateTime?, Task>)OnValidTillEdited, null, defaultIsEndOfDay: false).WithDynamicIsVisible((Expression<Func<bool>>)(() => Entity.Settings.DoChangeValidTill))
            .WithIndentation(25.0);
        if (_appSettings.UseProductTags)
        {
            // The variable is declared before the checkbox so that the checkbox lambda captures it
            // and sees the field assigned later in the wizard branch; outside the wizard,
            // OnDoChangeTagsEdited receives null.
            NorrorelFormField<IEnumerable> tagCodesField = null;
            ctx.AddFieldCheckBox(BestmixToken.UiLabel_AddTags, (Expression<Func<Configuration, object>>)(x => x.Settings.DoAddTags), (Func<bool, Task>)((bool x) => OnDoChangeTagsEdited(x, tagCodesField)));
            if (IsOpenedFromWizard)
            {
                IList<ListTag> allTags = await ApiClient.GetListObjects<ListTag>();
                // A null tag list from the API yields null codes; otherwise the codes are sorted
                // ascending, for example "B", "A" becomes "A", "B".
                List<string> allTagCodes = allTags == null
                    ? null
                    : (from x in allTags.Select((ListTag x) => x.Code)
                       orderby x
                       select x).ToList();
                int? defaultFolderId = _appSettings.DefaultProductTagFolderId;
                // The folder comes from the user setting stored as JSON, and otherwise from the
                // app default. If both are null, GetValueOrDefault passes 0 to the permission
                // check.
                int? folderId = UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsProduct_ProductTagFolderId.Name).FromJson<int?>() ?? defaultFolderId;
                bool canSaveInFolder = base.Permissions.HasDataPermission(new Tag { FolderId = folderId.GetValueOrDefault() }, Norrorel.Framework.Enums.EntityPermission.Delete, throwExceptionIfNoPermission: false, null, true);
                // Edits are handled by OnTagEdited together with the fetched tags and codes
                // captured here, so that handler works on the same snapshot the combo box shows.
                tagCodesField = ctx.AddFieldTokenEditComboBox(NorrorelTranslateToken.Field_Value, (Expression<Func<Configuration, object>>)(x => x.Settings.LinkedTagCodes), DisplayWidth._600, (Expression<Func<object>>)(() => allTagCodes), (Func<IEnumerable, Task>)((IEnumerable x) => OnTagEdited(x, allTags, allTagCodes)));
                // Creating new tags needs both Delete permission on the Tag domain type and data
                // permission for a tag in the chosen folder; the non-short-circuit & evaluates
                // both checks every time.
                tagCodesField.WithAllowCreateNew(Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Tag, Norrorel.Framework.Enums.EntityPermission.Delete, throwExceptionIfNoPermission: false) & canSaveInFolder).WithDynamicIsVisible((Expression<Func<bool>>)(() => Entity.Settings.DoAddTags))
                    .WithIndentation(25.0);
            }
        }
        // Entity is set only after all fields have been added. The finished context then replaces
        // ActionsSettingsFormContext.
        ctx.Entity = Entity;
        ActionsSettingsFormContext = ctx;
    }

    private async Task CreateAndSetBatchProcessingProductsSubstitution()
    {
        NorrorelFormContext<Configuration> ctx = new NorrorelFormContext<Configuration>(this);
        IList<ListConfiguration> configurations = await ApiClient.GetListObjects<ListConfiguration>();
        // The three conditions are joined with And: the lookup offers only configurations that are
        // readable, public and of the PostProcessing composed type, out of the full list fetched
        // above.
        NorrorelFilter<ListConfiguration> productRecipeConfigurationFilter = new NorrorelFilter<ListConfiguration>(NorrorelBooleanOperator.And, new NorrorelFilter<ListConfiguration>((Expression<Func<ListConfiguration, object>>)(x => x.HasReadPermission), NorrorelFilterOperator.IsEqualTo, true), new NorrorelFilter<ListConfiguration>((Expression<Func<ListConfiguration, object>>)(x => x.IsPublic), NorrorelFilterOperator.IsEqualTo, true), new NorrorelFilter<ListConfiguration>((Expression<Func<ListConfiguration, object>>)(x => x.ConfigurationComposedTypeName), NorrorelFilterOperator.IsEqualTo, BestmixConfigurationComposedType.PostProcessing.Name));
        // A selection is written through SetSettingsForeignKey under
        // "PostProcessingRecipesConfigurationId". The field is required only when the screen is
        // opened from the wizard.
        ctx.AddFieldForeignKeyLookup((IHasEntity)null, this, BestmixToken.Field_PostProcessingConfiguration, (Expression<Func<Configuration, ListConfiguration>>)(x => x.Settings.PostProcessingRecipesConfiguration), configurations, productRecipeConfigurationFilter, (NorrorelApiFunction)null, (Func<ListConfiguration, Task>)((ListConfiguration o) => SetSettingsForeignKey(o, "PostProcessingRecipesConfigurationId", false))).WithIsRequired(IsOpenedFromWizard);
        ctx.AddFieldCheckBox(BestmixToken.Field_UseTargetValuesFromRecipe, (Expression<Func<Configuration, object>>)(x => x.Settings.UseTargetValuesFromRecipe));
        // Whether this box can be changed is re-evaluated from UpdateRecipeForSubstitutionEnabled
        // rather than fixed at build time.
        ctx.AddFieldCheckBox(BestmixToken.Field_UpdateRecipes, (Expression<Func<Configuration, object>>)(x => x.Settings.UpdateRecipes)).WithDynamicIsEnabled((Expression<Func<bool>>)(() => UpdateRecipeForSubstitutionEnabled));
        if (IsOpenedFromWizard && _appSettings.UseTags)
        {
            // AllTags must be filled before the combo box evaluates SharedProductTags.AllTagCodes.
            // This block depends on UseTags, not UseProductTags.
            SharedProductTags.AllTags = await ApiClient.GetListObjects<ListTag>();
            int? defaultFolderId = _appSettings.DefaultProductTagFolderId;
            int? folderId = UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsProduct_ProductTagFolderId.Name).FromJson<int?>() ?? defaultFolderId;
            bool canSaveInFolder = base.Permissions.HasDataPermission(new Tag { FolderId = folderId.GetValueOrDefault() }, Norrorel.Framework.Enums.EntityPermission.Delete, throwExceptionIfNoPermission: false, null, true);
            ctx.AddFieldTokenEditComboBox(BestmixDomainType.Tag.TranslateTokenPlural, (Expression<Func<Configuration, object>>)(x => x.Settings.SharedLinkedTags), DisplayWidth._600, (Expression<Func<object>>)(() => SharedProductTags.AllTagCodes), (Func<IEnumerable, Task>)((IEnumerable x) =>
            {
                // Edits are passed to the shared helper with the full tag list and the entity's
                // SharedLinkedTags, so the chosen codes end up in that collection.
                return SharedProductTagsViewModelHelper.OnTagEdited(x, SharedProductTags.AllTags, Entity.Settings.SharedLinkedTags);
            })).WithAllowCreateNew(Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Tag, Norrorel.Framework.Enums.EntityPermission.Delete, throwExceptionIfNoPermission: false) & canSaveInFolder);
        }
        FieldInformationDialogViewModel infoDialog = new FieldInformationDialogViewModel(IsOpenedFromWizard ? BestmixImage.BatchProcessing : BestmixImage.Configuration, BestmixToken.Field_InformationProductsUpdateSubstitution, BestmixToken.MsgBox_SubstitutionRecursiveUpdateMessage);
        // OnRecursiveUpdateChanged keeps the recursive settings in step with this checkbox. The
        // info button opens a dialog explaining the recursive update for substitution.
        ctx.AddFieldCheckBox(BestmixToken.UILabel_RecursiveUpdate, (Expression<Func<Configuration, object>>)(x => x.Settings.RecursiveUpdate), (Func<bool, Task>)OnRecursiveUpdateChanged).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(infoDialog, this));
        // isSubstitution is true here. The recursive update checkbox has already been added above,
        // so the extra settings follow it in the form.
        await AddRecursiveUpdateSettings(ctx, isSubstitution: true);
        ctx.Entity = Entity;
        GeneralSettingsFormContext = ctx;
    }

    /// <summary>
    /// Any state that is not a SharedSubstituteProductInfo, null included, passes validation.
    /// </summary>
    private bool ValidateSubstitutionProductInfo(object sharedState)
    {
        if (!(sharedState is SharedSubstituteProductInfo info))
        {
            return true;
        }
        return HasValidReplacements(info) && HasUniqueReplacements(info);
    }

    private bool HasValidReplacements(SharedSubstituteProductInfo info)
    {
        IEnumerable<BatchProcessingProductSubstitutionMaterialToReplace> materialsToReplace = info.MaterialsToReplace;
        // A material with zero or two replacements fails the check. An empty MaterialsToReplace
        // passes, because All is true on an empty sequence.
        return materialsToReplace.All((BatchProcessingProductSubstitutionMaterialToReplace m) => m.Replacements.Count == 1);
    }

    private bool HasUniqueReplacements(SharedSubstituteProductInfo info)
    {
        // All replacements are flattened and compared against a copy that is distinct by
        // MaterialTypedId. For example, replacements A, B, A give 3 against 2 and fail; A, B give
        // 2 against 2 and pass.
        List<BatchProcessingProductSubstitutionReplaceWith> replacementMaterials = info.MaterialsToReplace.SelectMany((BatchProcessingProductSubstitutionMaterialToReplace m) => m.Replacements).ToList();
        IEnumerable<BatchProcessingProductSubstitutionReplaceWith> materials = replacementMaterials.DistinctBy((BatchProcessingProductSubstitutionReplaceWith r) => r.MaterialTypedId);
        return materials.ToList().Count == replacementMaterials.Count;
    }

    private Task OnRecursiveUpdateChanged(bool isRecursiveUpdate)
    {
        // Ticking the box shows the recursive settings and sets all four recalculation flags to
        // true. Unticking hides them and clears all four, so previous choices are not kept.
        RecursiveUpdateSettingsVisible = isRecursiveUpdate;
        base.Entity.Settings.UpdateRecalculatePrices = isRecursiveUpdate;
        base.Entity.Settings.RecursiveUpdateRecalculateRecipePrices = isRecursiveUpdate;
        base.Entity.Settings.RecursiveUpdateRecalculatePremixIngredientPrices = isRecursiveUpdate;
        base.Entity.Settings.UpdateRecalculateAnalysis = isRecursiveUpdate;
        return Task.CompletedTask;
    }

    private async Task CreateAndSetBatchProcessingProductsRecursiveUpdate()
    {
        NorrorelFormContext<Configuration> ctx = new NorrorelFormContext<Configuration>(this);
        // Visibility is forced on because this form has no checkbox controlling it. The context is
        // stored in ActionsSettingsFormContext, the same property the product detail builder
        // writes, so the last builder run wins.
        RecursiveUpdateSettingsVisible = true;
        await AddRecursiveUpdateSettings(ctx, isSubstitution: false);
        ctx.Entity = Entity;
        ActionsSettingsFormContext = ctx;
    }
}
