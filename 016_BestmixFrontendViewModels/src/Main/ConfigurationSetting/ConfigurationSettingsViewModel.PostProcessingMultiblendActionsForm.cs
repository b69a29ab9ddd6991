/*
 * Builds the form for a configuration's multiblend post-processing actions and publishes it
 * through PostProcessingMultiblendActionsSettingsFormContext. The single method first loads report
 * and export configurations, recipe and ingredient price lists and task definitions. It then adds
 * the report and export options, followed by three bold-headed sections: recipes, subrecipes and
 * actions after post-processing. Checkbox callbacks write view-model flags, and the lookups that
 * follow read those flags through lambdas to decide whether they are visible or required. Chosen
 * lookup items are written back through SetSettingsForeignKey, and the finished context receives
 * the current Entity before it is published.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using TranslateTokens = Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
    {
        #region ------------------------------------------ Action Methodes ------------------------------------------

        /// <summary>
        /// Each load is awaited in turn before any field is created. If any load throws, the method
        /// exits before the final assignment, so PostProcessingMultiblendActionsSettingsFormContext
        /// keeps whatever context it held before.
        /// </summary>
        private async Task CreateAndSetPostProcessingMultiblendActionsSettingsFormContext()
        {
            // This list feeds two lookups, the recipe report definition and the subrecipe report
            // definition, so both offer the same report configurations.
            var productItemReportConfigurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.ItemReportProducts);
            // Consumption report configurations are used only by the consumption report lookup
            // under its checkbox.
            var consumptionReportConfigurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.MultiblendProjectMaterialConsumptionReport);
            var priceReportConfigurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.ListReportRecipePrices);
            // Export configurations back the lookup shown under the export multiblend project
            // checkbox.
            var exportMultiblendProjectConfigurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.ExportMultiblendProjects);

            var mbProductItemReportConfigurations = (await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.MultiblendProjectMaterialConsumptionReport)).ToList();

            // The And filter wraps a single condition that keeps only recipe price lists whose
            // HasUpdatePermission is true. Both the list and the filter are used only inside the
            // ShowProductPrices blocks.
            var recipePricelists = await ApiClient.GetListObjects<ListRecipePricelist>();
            var recipePricelistsFilter = new NorrorelFilter<ListRecipePricelist>(NorrorelBooleanOperator.And,
                new NorrorelFilter<ListRecipePricelist>(x => x.HasUpdatePermission, NorrorelFilterOperator.Equal, true)
            );

            // Ingredient price lists and their update-permission filter are shared by the recipe
            // and subrecipe save-as-ingredient price lookups.
            var ingredientPricelist = await ApiClient.GetListObjects<ListIngredientPricelist>();
            var ingredientPricelistsFilter = new NorrorelFilter<ListIngredientPricelist>(NorrorelBooleanOperator.And,
                new NorrorelFilter<ListIngredientPricelist>(x => x.HasUpdatePermission, NorrorelFilterOperator.Equal, true)
            );

            // Task definitions serve only the lookup in the after-post-processing section.
            var taskDefinitions = await ApiClient.GetListObjects<ListTaskDefinition>();

            // Fields are attached one at a time. The entity is bound only after the last field is
            // added.
            var formContext = new NorrorelFormContext<Configuration>();

            // The callback receives the new checked value, stores it in
            // IsPPMBGenerateRecipePricesReportsChecked, and returns a completed task because it
            // does no asynchronous work. The lookup added next reads this flag.
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UILabel_GenerateRecipePricesReport, x => x.Settings.PPMBRecipeGeneratePricesReport, o =>
                {
                    IsPPMBGenerateRecipePricesReportsChecked = o; return Task.CompletedTask;
                });
            // The visible and required predicates are lambdas, so they read the flag each time
            // they are called rather than its value at build time. Unchecking the box therefore
            // hides the report lookup and drops its required rule together. nameof keeps the
            // foreign key name passed to SetSettingsForeignKey in step with the Settings property.
            formContext.AddFieldForeignKeyLookup(
                    null,
                    this,
                    label: TranslateTokens.BestmixToken.Field_ReportConfiguration,
                    foreignKeyObjectProperty: x => x.Settings.RecipePricesReportConfiguration,
                    lookupItemList: priceReportConfigurations,
                    additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.RecipePricesReportConfigurationId))
                )
                .WithIndentation(25d)
                .WithDynamicIsRequired(() => IsPPMBGenerateRecipePricesReportsChecked)
                .WithDynamicIsVisible(() => IsPPMBGenerateRecipePricesReportsChecked);
            // Same pairing for the consumption report: IsPPMBGenerateConsumptionReportsChecked
            // controls both the visibility and the required rule of the following lookup.
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UILabel_GenerateConsumptionReport, x => x.Settings.PPMBRecipeGenerateConsumptionReport, o =>
                {
                    IsPPMBGenerateConsumptionReportsChecked = o; return Task.CompletedTask;
                });
            formContext.AddFieldForeignKeyLookup(
                    null,
                    this,
                    label: TranslateTokens.BestmixToken.Field_ReportConfiguration,
                    foreignKeyObjectProperty: x => x.Settings.RecipeConsumptionReportConfiguration,
                    lookupItemList: consumptionReportConfigurations,
                    additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.RecipeConsumptionReportConfigurationId))
                )
                .WithIndentation(25d)
                .WithDynamicIsRequired(() => IsPPMBGenerateConsumptionReportsChecked)
                .WithDynamicIsVisible(() => IsPPMBGenerateConsumptionReportsChecked);
            // Same pairing for the export: IsPPMBExportMultiblendProjectChecked controls the
            // export configuration lookup below.
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_ExportMultiblendProject, x => x.Settings.PPMBExportMultiblendProject, o =>
                {
                    IsPPMBExportMultiblendProjectChecked = o; return Task.CompletedTask;
                });
            formContext.AddFieldForeignKeyLookup(
                    null,
                    this,
                    label: TranslateTokens.BestmixToken.Field_ExportConfiguration,
                    foreignKeyObjectProperty: x => x.Settings.PPMBExportMultiblendProjectConfiguration,
                    lookupItemList: exportMultiblendProjectConfigurations,
                    additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.PPMBExportMultiblendProjectConfigurationId))
                )
                .WithIndentation(25d)
                .WithDynamicIsRequired(() => IsPPMBExportMultiblendProjectChecked)
                .WithDynamicIsVisible(() => IsPPMBExportMultiblendProjectChecked);
            // This bold label is the heading of the recipe actions and has no binding.
            formContext.AddFieldLabel(TranslateTokens.BestmixToken.UILabel_ActionsForRecipes)
                .WithShowLabelAsBold();
            // The read-only predicate always returns true, so the stored value is shown but can
            // never be changed from this form.
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UILabel_SaveProducts, x => x.Settings.PPMBRecipeSaveProducts)
                .WithDynamicIsReadOnly(() => true);
            // Generate labels and send products only bind to their settings values; no callback is
            // attached and no other field depends on them.
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UILabel_GenerateLabels, x => x.Settings.PPMBRecipeGenerateLabels);
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UILabel_SendProducts, x => x.Settings.PPMBRecipeSendProducts);
            // IsPPMBMainGenerateRecipeItemReportsChecked controls the report definition lookup
            // below, which draws from productItemReportConfigurations.
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UILabel_GenerateProductItemReports, x => x.Settings.PPMBRecipeGenerateReports, o =>
                {
                    IsPPMBMainGenerateRecipeItemReportsChecked = o; return Task.CompletedTask;
                });
            formContext.AddFieldForeignKeyLookup(
                    null,
                    this,
                    label: TranslateTokens.BestmixToken.Field_ReportConfiguration,
                    foreignKeyObjectProperty: x => x.Settings.RecipeReportDefinition,
                    lookupItemList: productItemReportConfigurations,
                    additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.RecipeReportDefinitionId))
                )
                .WithIndentation(25d)
                .WithDynamicIsRequired(() => IsPPMBMainGenerateRecipeItemReportsChecked)
                .WithDynamicIsVisible(() => IsPPMBMainGenerateRecipeItemReportsChecked);
            // The callback is the method group OnExecuteSaveAsIngredient. This method never
            // assigns IsPPMBSaveAsIngredientChecked itself, yet the analysis and price fields
            // below depend on it. The information command opens a dialog whose title token is
            // filled with this field's own label.
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_SaveAsIngredient, x => x.Settings.PPMBSaveAsIngredient, OnExecuteSaveAsIngredient)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.Information, TranslateTokens.BestmixToken.Tooltip_FieldInformation.WithParams(TranslateTokens.BestmixToken.UiLabel_SaveAsIngredient), TranslateTokens.BestmixToken.Tooltip_SaveAsIngredient, this));
            // Two indentation levels are used: 25 for the sub-headings and 50 for the fields
            // beneath them. All of them are visible only while IsPPMBSaveAsIngredientChecked is
            // true.
            formContext.AddFieldLabel(TranslateTokens.BestmixToken.UILabel_Analysis)
                .WithIndentation(25d)
                .WithDynamicIsVisible(() => IsPPMBSaveAsIngredientChecked);
            // enumList is a lambda, so AnalysisModes is read each time the list is requested. The
            // selection binds through PPMBAnalysisModeName and is reported to SetMBAnalysisMode.
            formContext.AddFieldEnumLookup(TranslateTokens.BestmixToken.Field_SaveIngredientAnalysis,
                    enumNameProperty: x => x.Settings.PPMBAnalysisModeName,
                    enumList: () => AnalysisModes,
                    selectedItemChanged: SetMBAnalysisMode,
                    displayWidth: DisplayWidth.TwoThirdsOfTheField)
                .WithIndentation(50)
                .WithDynamicIsVisible(() => IsPPMBSaveAsIngredientChecked);
            formContext.AddFieldLabel(TranslateTokens.BestmixToken.UiLabel_Prices)
                .WithIndentation(25d)
                .WithDynamicIsVisible(() => IsPPMBSaveAsIngredientChecked);
            // This flag only makes the price list required; the list's visibility still follows
            // the save-as-ingredient flag. With save-as-ingredient on and this box off, the list
            // is shown but optional; with save-as-ingredient off, it is hidden whatever this box
            // says.
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_SavePrice, x => x.Settings.PPMBSaveAsIngredientPrice, o =>
                {
                    IsPPMBSaveAsIngredientPriceChecked = o; return Task.CompletedTask;
                })
                .WithIndentation(50)
                .WithDynamicIsVisible(() => IsPPMBSaveAsIngredientChecked);
            // Only ingredient price lists that pass the HasUpdatePermission filter can be chosen
            // here.
            formContext.AddFieldForeignKeyLookup(
                    null,
                    this,
                    label: TranslateTokens.BestmixToken.Field_Pricelist,
                    foreignKeyObjectProperty: x => x.Settings.PPMBSaveAsIngredientPriceList,
                    lookupItemList: ingredientPricelist,
                    filter: ingredientPricelistsFilter,
                    additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.PPMBSaveAsIngredientPriceListId)))
                .WithDynamicIsRequired(() => IsPPMBSaveAsIngredientPriceChecked)
                .WithIndentation(50)
                .WithDynamicIsVisible(() => IsPPMBSaveAsIngredientChecked);
            // The price mode works like the analysis mode: PriceModes is read through a lambda and
            // the change goes to SetMBPriceMode.
            formContext.AddFieldEnumLookup(TranslateTokens.BestmixToken.Field_SaveIngredientPrice,
                    enumNameProperty: x => x.Settings.PPMBPriceModeName,
                    enumList: () => PriceModes,
                    selectedItemChanged: SetMBPriceMode,
                    displayWidth: DisplayWidth.TwoThirdsOfTheField)
                .WithIndentation(50)
                .WithDynamicIsVisible(() => IsPPMBSaveAsIngredientChecked);

            // ShowProductPrices is checked once, while the form is built. If it is false at that
            // moment, the recipe price fields are never added to this context.
            if (ShowProductPrices)
            {
                // Unlike the ingredient price list, IsPPMBSaveRecipePriceChecked controls both the
                // visibility and the required rule of the recipe price list.
                formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_SaveProductPrice, x => x.Settings.PPMBSaveRecipePrice, o =>
                    {
                        IsPPMBSaveRecipePriceChecked = o; return Task.CompletedTask;
                    });
                formContext.AddFieldForeignKeyLookup(
                        null,
                        this,
                        label: TranslateTokens.BestmixToken.Field_RecipePricelist,
                        foreignKeyObjectProperty: x => x.Settings.PPMBRecipePriceList,
                        lookupItemList: recipePricelists,
                        filter: recipePricelistsFilter,
                        additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.PPMBRecipePriceListId)))
                    .WithDynamicIsRequired(() => IsPPMBSaveRecipePriceChecked)
                    .WithIndentation(25d)
                    .WithDynamicIsVisible(() => IsPPMBSaveRecipePriceChecked);
            }

            // The subrecipe section mirrors the recipe section with PPMBSub settings and its own
            // flags, but reuses the same lookup lists and filters.
            formContext.AddFieldLabel(TranslateTokens.BestmixToken.UILabel_ActionsForSubrecipes)
                .WithShowLabelAsBold();
            // Read-only for good, exactly like the recipe-level save products box.
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UILabel_SaveProducts, x => x.Settings.PPMBSubRecipeSaveProducts)
                .WithDynamicIsReadOnly(() => true);
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UILabel_GenerateLabels, x => x.Settings.PPMBSubRecipeGenerateLabels);
            // For subrecipes, send products passes FlagIsDirty as its callback, which receives the
            // new value; the recipe-level box has no callback.
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UILabel_SendProducts, x => x.Settings.PPMBSubRecipeSendProducts, FlagIsDirty);
            // Besides storing the flag, this callback forwards the value to FlagIsDirty and
            // returns that task, so it completes when FlagIsDirty does.
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UILabel_GenerateProductItemReports, x => x.Settings.PPMBSubRecipeGenerateReports, o =>
                {
                    IsPPMBSubGenerateRecipeItemReportsChecked = o; return FlagIsDirty(o);
                });
            formContext.AddFieldForeignKeyLookup(
                    null,
                    this,
                    label: TranslateTokens.BestmixToken.Field_ReportConfiguration,
                    foreignKeyObjectProperty: x => x.Settings.SubRecipeReportDefinition,
                    lookupItemList: productItemReportConfigurations,
                    additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.SubRecipeReportDefinitionId))
                    )
                .WithIndentation(25d)
                .WithDynamicIsRequired(() => IsPPMBSubGenerateRecipeItemReportsChecked)
                .WithDynamicIsVisible(() => IsPPMBSubGenerateRecipeItemReportsChecked);
            // The subrecipe save-as-ingredient box has no information dialog.
            // IsPPMBSubSaveAsIngredientChecked, which the following fields depend on, is not
            // assigned in this method.
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_SaveAsIngredient, x => x.Settings.PPMBSubSaveAsIngredient, OnExecuteSubSaveAsIngredient);
            formContext.AddFieldLabel(TranslateTokens.BestmixToken.UILabel_Analysis)
                .WithIndentation(25d)
                .WithDynamicIsVisible(() => IsPPMBSubSaveAsIngredientChecked);
            // The analysis mode binds through PPMBSubAnalysisModeName and reports changes to
            // SetMBSubAnalysisMode, sharing the AnalysisModes source with the recipe field.
            formContext.AddFieldEnumLookup(TranslateTokens.BestmixToken.Field_SaveIngredientAnalysis,
                    enumNameProperty: x => x.Settings.PPMBSubAnalysisModeName,
                    enumList: () => AnalysisModes,
                    selectedItemChanged: SetMBSubAnalysisMode,
                    displayWidth: DisplayWidth.TwoThirdsOfTheField)
                .WithIndentation(50)
                .WithDynamicIsVisible(() => IsPPMBSubSaveAsIngredientChecked);
            formContext.AddFieldLabel(TranslateTokens.BestmixToken.UiLabel_Prices)
                .WithIndentation(25d)
                .WithDynamicIsVisible(() => IsPPMBSubSaveAsIngredientChecked);
            // IsPPMBSubSaveAsIngredientPriceChecked only makes the subrecipe price list required;
            // visibility follows the subrecipe save-as-ingredient flag.
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_SavePrice, x => x.Settings.PPMBSubSaveAsIngredientPrice, o =>
                {
                    IsPPMBSubSaveAsIngredientPriceChecked = o; return Task.CompletedTask;
                })
                .WithIndentation(50)
                .WithDynamicIsVisible(() => IsPPMBSubSaveAsIngredientChecked);
            formContext.AddFieldForeignKeyLookup(
                    null,
                    this,
                    label: TranslateTokens.BestmixToken.Field_Pricelist,
                    foreignKeyObjectProperty: x => x.Settings.PPMBSubSaveAsIngredientPriceList,
                    lookupItemList: ingredientPricelist,
                    filter: ingredientPricelistsFilter,
                    additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.PPMBSubSaveAsIngredientPriceListId)))
                .WithDynamicIsRequired(() => IsPPMBSubSaveAsIngredientPriceChecked)
                .WithIndentation(50)
                .WithDynamicIsVisible(() => IsPPMBSubSaveAsIngredientChecked);
            // The subrecipe price mode uses the shared PriceModes list and reports changes to
            // SetMBSubPriceMode.
            formContext.AddFieldEnumLookup(TranslateTokens.BestmixToken.Field_SaveIngredientPrice,
                    enumNameProperty: x => x.Settings.PPMBSubPriceModeName,
                    enumList: () => PriceModes,
                    selectedItemChanged: SetMBSubPriceMode,
                    displayWidth: DisplayWidth.TwoThirdsOfTheField)
                .WithIndentation(50)
                .WithDynamicIsVisible(() => IsPPMBSubSaveAsIngredientChecked);

            // This is a second, independent read of ShowProductPrices with the same rule: when it
            // is false, the subrecipe price fields are not added.
            if (ShowProductPrices)
            {
                formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_SaveProductPrice, x => x.Settings.PPMBSaveSubRecipePrice, o =>
                    {
                        IsPPMBSaveSubRecipePriceChecked = o; return Task.CompletedTask;
                    });
                // IsPPMBSaveSubRecipePriceChecked both shows and requires this lookup, which is
                // limited to updatable recipe price lists.
                formContext.AddFieldForeignKeyLookup(
                        null,
                        this,
                        label: TranslateTokens.BestmixToken.Field_RecipePricelist,
                        foreignKeyObjectProperty: x => x.Settings.PPMBSubRecipePriceList,
                        lookupItemList: recipePricelists,
                        filter: recipePricelistsFilter,
                        additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.PPMBSubRecipePriceListId)))
                    .WithDynamicIsRequired(() => IsPPMBSaveSubRecipePriceChecked)
                    .WithIndentation(25d)
                    .WithDynamicIsVisible(() => IsPPMBSaveSubRecipePriceChecked);
            }

            // Bold heading for the actions that run after post-processing.
            formContext.AddFieldLabel(TranslateTokens.BestmixToken.UILabel_ActionsAfterPostProcessing)
                .WithShowLabelAsBold();
            // The label comes from the TaskDefinition domain type's token. dynamicFilter reads
            // TaskDefinitionFilter each time it is invoked, so the filter can change after build
            // while the item list stays the one loaded above. This lookup has no visibility or
            // required predicate.
            formContext.AddFieldForeignKeyLookup(
                    null,
                    this,
                    label: BestmixDomainType.TaskDefinition.TranslateToken,
                    foreignKeyObjectProperty: x => x.Settings.PPMBTaskDefinition,
                    lookupItemList: () => taskDefinitions,
                    dynamicFilter: () => TaskDefinitionFilter,
                    additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.PPMBTaskDefinitionId)));
            // Plain binding with no callback and no dependent fields.
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_SetValidTillDateForPreviousProductVersion, x => x.Settings.SetValidTillDateForPreviousProductVersion);

            // The entity is bound only after every field exists, and the context is stored in the
            // property only after that. Code reading the property therefore never receives a
            // partly built context from this method.
            formContext.Entity = Entity;
            PostProcessingMultiblendActionsSettingsFormContext = formContext;
        }

        #endregion  /----------------------------------------- Action Methodes ------------------------------------------
    }
}
