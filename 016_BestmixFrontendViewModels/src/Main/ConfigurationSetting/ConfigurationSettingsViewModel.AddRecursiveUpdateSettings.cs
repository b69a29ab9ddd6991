/*
 * Builds the recursive-update section of the configuration edit form by adding check boxes,
 * foreign-key lookups and enum lookups bound to Configuration.Settings, laid out as an indented
 * hierarchy. The single method awaits several API list fetches between field additions, so fields
 * appear in the order they are added here. Visibility, requirement and enabled state are passed as
 * lambdas over view-model properties rather than fixed values. The isSubstitution flag shifts
 * every level one step to the right and changes the field set: it adds an information dialog to
 * the analysis check box and drops product refresh, post-processing and tags.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dialogs;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;


namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
    {
        #region Init

        /// <summary>
        /// Must be awaited before the form is used, because the price-list, configuration and tag
        /// lookups are populated only after their API calls complete.
        /// </summary>
        private async Task AddRecursiveUpdateSettings(NorrorelFormContext<Configuration> ctx, bool isSubstitution = false)
        {
            // One list of save-as options serves both the price and the analysis save-as lookups.
            var saveAsOptions = NorrorelEnum.GetAll<BestmixIngredientSaveAs>();

            // The image and title token are chosen once and shared by all three information
            // dialogs; only their message tokens differ.
            var img = IsOpenedFromWizard ? BestmixImage.BatchProcessing : BestmixImage.Configuration;
            var token = isSubstitution
                ? BestmixToken.Field_InformationProductsUpdateSubstitution
                : BestmixToken.Field_InformationProductsRecursiveUpdate;

            var informationDialogViewModelPrices =
                new FieldInformationDialogViewModel(img, token, BestmixToken.Field_UpdatePricesInfoIconMessage);
            var informationDialogViewModelAnalysis =
                new FieldInformationDialogViewModel(img, token, BestmixToken.Field_UpdateAnalysisInfoIconMessage);
            var informationDialogViewModelRecalculateAnalysis =
                new FieldInformationDialogViewModel(img, token, BestmixToken.MsgBox_SubstitutionRecalculateAnalysisMessage);

            // Normal layout uses levels 0/25/50 and substitution uses 25/50/75, so the whole
            // substitution section sits one level deeper while keeping the same relative nesting.
            var baseIndentation = isSubstitution ? 25 : 0;
            var firstIndentation = isSubstitution ? 50 : 25;
            var secondIndentation = isSubstitution ? 75 : 50;

            // Without prices, the analysis check box becomes the first field of the section.
            if (ShowPrices)
            {
                ctx.AddFieldCheckBox(BestmixToken.Field_RecalculatePrices, x => x.Settings.UpdateRecalculatePrices,
                        OnRecursiveUpdateRecalculatePricesChanged)
                    .WithDynamicIsVisible(() => RecursiveUpdateSettingsVisible)
                    .WithIndentation(baseIndentation);
                
                // All ingredient price lists are fetched, and the lookup's filter decides which
                // ones can be picked.
                var updateIngredientPricelists = await ApiClient.GetListObjects<ListIngredientPricelist>();
                
                // The read-permission filter is assigned only outside the wizard; inside the
                // wizard the property keeps whatever value it already had.
                if (!IsOpenedFromWizard)
                {
                    UpdateIngredientPricelistsFilter = new NorrorelFilter<ListIngredientPricelist>(NorrorelBooleanOperator.And,
                        new NorrorelFilter<ListIngredientPricelist>(x => x.HasReadPermission,
                            NorrorelFilterOperator.Equal, true)
                    );
                }

                // Nested one level under the recalculate-prices check box; changes go through
                // OnIngredientPriceChanged, and it is required only when the wizard-driven
                // property says so.
                ctx.AddFieldForeignKeyLookup(null, this,
                        BestmixToken.Field_IngredientPricelist,
                        x => x.Settings.UpdateIngredientPricelist, updateIngredientPricelists,
                        UpdateIngredientPricelistsFilter, null,
                        OnIngredientPriceChanged)
                    .WithDynamicIsRequired(() => UpdateIngredientPricelistRequiredFromWizard)
                    .WithDynamicIsVisible(() => UpdateIngredientPriceListVisible)
                    .WithIndentation(firstIndentation);

                ctx.AddFieldCheckBox(BestmixToken.Field_RecalculateRecipePrices,
                        x => x.Settings.RecursiveUpdateRecalculateRecipePrices,
                        OnRecalculateRecipePricesChanged)
                    .WithIndentation(firstIndentation)
                    .WithDynamicIsVisible(() => UpdateIngredientPriceListVisible);

                var updateRecipePricelists = await ApiClient.GetListObjects<ListRecipePricelist>();
                // Unlike the ingredient lookup, this filter requires update permission and is
                // applied whether or not the wizard opened the view.
                var updateRecipePricelistsFilter = new NorrorelFilter<ListRecipePricelist>(NorrorelBooleanOperator.And,
                    new NorrorelFilter<ListRecipePricelist>(x => x.HasUpdatePermission,
                        NorrorelFilterOperator.Equal, true)
                );
                // The chosen price list is written through SetSettingsForeignKey using the id
                // property name, and sits at the second level beneath the recipe-price check box.
                ctx.AddFieldForeignKeyLookup(null, this,
                        BestmixToken.Field_RecipePricelist,
                        x => x.Settings.RecursiveUpdateRecipePricelist,
                        updateRecipePricelists,
                        updateRecipePricelistsFilter, null,
                        o => SetSettingsForeignKey(o, nameof(Configuration.Settings.RecursiveUpdateRecipePricelistId)))
                    .WithDynamicIsRequired(() => RecursiveUpdateRecalculateRecipePricesRequiredFromWizard)
                    .WithDynamicIsVisible(() => RecursiveUpdateRecalculateRecipePricesVisible)
                    .WithIndentation(secondIndentation);

                ctx.AddFieldCheckBox(BestmixToken.Field_RecalculatePremixIngredientPrices,
                        x => x.Settings.RecursiveUpdateRecalculatePremixIngredientPrices,
                        OnRecalculateIngredientPricesChanged)
                    .WithIndentation(firstIndentation)
                    .WithDynamicIsVisible(() => UpdateIngredientPriceListVisible);

                // Shown at the second level, with visibility and enabled state controlled
                // separately so it can appear greyed out; its information dialog uses the prices
                // message.
                ctx.AddFieldEnumLookup(BestmixToken.Field_SaveIngredientPrice,
                        x => x.Settings.SaveIngredientPriceTypeName, saveAsOptions,
                        o => SetSettingsEnum(o, nameof(Configuration.Settings.SaveIngredientPriceTypeName)), DisplayWidth.Fill)
                    .WithIndentation(secondIndentation)
                    .WithDynamicIsVisible(() => RecursiveUpdateSaveIngredientPriceVisible)
                    .WithDynamicIsEnabled(() => UpdateIsSaveIngredientPricesEnabled)
                    .WithInformationTokenDialogCommand(
                        FieldInformationDialogViewModel.CreateDialogCommand(informationDialogViewModelPrices,
                            this)
                    );
            }
            

            // Kept in a variable so the substitution-only information dialog can be attached after
            // the field is created.
            NorrorelFormField<bool> recalculateAnalysisChk = ctx
                .AddFieldCheckBox(BestmixToken.Field_RecalculateAnalysis,
                    x => x.Settings.UpdateRecalculateAnalysis,
                    OnRecalculateAnalysisChanged)
                .WithDynamicIsVisible(() => RecursiveUpdateSettingsVisible)
                .WithIndentation(baseIndentation);
            if (isSubstitution)
            {
                recalculateAnalysisChk.ShowInformationTokenDialogCommand = FieldInformationDialogViewModel.CreateDialogCommand(informationDialogViewModelRecalculateAnalysis, this);
            }

            // Analysis save-as choice, shown one level below the analysis check box.
            ctx.AddFieldEnumLookup(BestmixToken.Field_SaveAnalysisValues,
                    x => x.Settings.SaveIngredientAnalysisTypeName, saveAsOptions,
                    o => SetSettingsEnum(o, nameof(Configuration.Settings.SaveIngredientAnalysisTypeName)), DisplayWidth.Fill)
                .WithIndentation(firstIndentation)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(informationDialogViewModelAnalysis,
                        this))
                .WithDynamicIsVisible(() => UpdateAnalysisFieldsVisible);

            // Product refresh, post-processing and tag fields exist only for the normal recursive
            // update.
            if (!isSubstitution)
            {
                ctx.AddFieldCheckBox(BestmixToken.Field_RefreshAndSetAsProductSource,
                        x => x.Settings.RecursiveUpdateRefreshProducts,
                        OnRefreshProductsChanged)
                    .WithIndentation(firstIndentation)
                    .WithDynamicIsVisible(() => UpdateAnalysisFieldsVisible);

                //Post processings
                var configurations = await ApiClient.GetListObjects<ListConfiguration>();
                // Filtering happens in memory: only post-processing configurations that are
                // readable and public remain selectable.
                configurations = configurations.Where(x =>
                    x.ConfigurationComposedTypeName == BestmixConfigurationComposedType.PostProcessing.Name &&
                    x.HasReadPermission && x.IsPublic).ToList();
                // No filter is passed here because the list was already narrowed above.
                ctx.AddFieldForeignKeyLookup(null, this,
                        BestmixToken.Field_PostProcessingConfiguration,
                        x => x.Settings.RecursiveUpdatePostProcessingConfiguration,
                        configurations, null, null,
                        o => SetSettingsForeignKey(o, nameof(Configuration.Settings.RecursiveUpdatePostProcessingConfigurationId)))
                    .WithDynamicIsRequired(() => RecursiveUpdatePostProcessingRequiredFromWizard)
                    .WithDynamicIsVisible(() => RecursiveUpdatePostProcessingVisible)
                    .WithIndentation(secondIndentation);

                // Tag editing is offered only when the view comes from the wizard and tags are
                // enabled in the app settings.
                if (IsOpenedFromWizard && _appSettings.UseTags)
                {
                    // Fills the shared tag list that both the combo box's code source and its edit
                    // handler read.
                    SharedProductTags.AllTags = await ApiClient.GetListObjects<ListTag>();
                    var folderIdFromSetting =
                        UserSettingsService.Data
                            .GetValueForKey(UserSettingKey.UserSettingsProduct_ProductTagFolderId.Name)
                            .FromJson<int?>();
                    // The user's stored folder id wins over the application default; if both are
                    // null, GetValueOrDefault below yields 0 for the permission check.
                    var productTagFolderId = folderIdFromSetting != null ? folderIdFromSetting : _appSettings.DefaultProductTagFolderId;
                    // Permission is checked against a probe Tag carrying only the folder id, so
                    // the result reflects folder-level create rights.
                    var canCreateTags = Permissions.HasDataPermission(new Tag { FolderId = productTagFolderId.GetValueOrDefault() },
                        EntityPermission.Create, false, null, true);

                    // Creating new tags needs both the domain-type create permission and the
                    // folder-level right; the non-short-circuit & evaluates both before combining
                    // them. Edits are handled against the current entity's SharedLinkedTags.
                    ctx.AddFieldTokenEditComboBox(BestmixDomainType.Tag.TranslateTokenPlural,
                            x => x.Settings.SharedLinkedTags, DisplayWidth.MediumLarge, 
                            () => SharedProductTags.AllTagCodes,
                            async (x) => await SharedProductTagsViewModelHelper.OnTagEdited(x, SharedProductTags.AllTags, Entity.Settings.SharedLinkedTags))
                        .WithAllowCreateNew(Permissions.HasPermissionForGivenDomainType(
                            BestmixDomainType.Tag, EntityPermission.Create, false) & canCreateTags)
                        .WithDynamicIsVisible(() => RecursiveUpdatePostProcessingVisible)
                        .WithIndentation(secondIndentation);
                }
            }
        }

        #endregion
    }
}
