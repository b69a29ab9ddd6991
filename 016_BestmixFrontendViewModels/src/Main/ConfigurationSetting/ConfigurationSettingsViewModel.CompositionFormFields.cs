/*
 * Builds the report configuration form and reacts to a few of its field changes. InitializeData
 * works out option lists from the entity's configuration types and defines local builders, each
 * adding one group of fields to the form context. It then awaits them in a fixed order, which is
 * the order the fields appear in. Most change handlers only call FlagIsDirty. The batch-weight
 * handler also fills or clears the Visual range values and sets BatchWeightNumericInputVisible,
 * which the numeric fields' dynamic lambdas read. DeclarationSetChanged updates one label-settings
 * row, and ValidatePermissionIssues clears a nutrient selection table reference the user cannot
 * read.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Helpers.UnitConverter;
using System;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Builders;
using System.Linq.Expressions;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
    {
        /// <summary>
        /// The local builders capture displayTypes, sortingMethods and loadingSheetOptions, which
        /// are computed once here, and they read Entity directly. Each builder appends to ctx, so
        /// the awaited calls at the end decide the field order.
        /// </summary>
        protected async Task InitializeData(NorrorelFormContext<Configuration> ctx)
        {
            var displayTypes = BestmixCompositionDisplayType.GetAll();
            var sortingMethods = BestmixCompositionReportSortingMethod.GetCompositionSortingMethods();
            // Only recipe and ration item reports get a loading-sheet option list. Any other
            // composed type leaves this null, and SetLoadingSheetOptions then adds nothing.
            var loadingSheetOptions =
                Entity.ConfigurationComposedTypeName
                    == BestmixConfigurationComposedType.ItemReportRecipes.Name ?
                BestmixCompositionLoadingSheetOption.GetRecipeCompositionLoadingSheetOptions() :
                Entity.ConfigurationComposedTypeName
                    == BestmixConfigurationComposedType.ItemReportRations.Name ?
                BestmixCompositionLoadingSheetOption.GetRationCompositionLoadingSheetOptions() :
                null;

            // The field is always added, but whether it shows is asked of ShowPrices each time, so
            // it can appear or hide without rebuilding the form. Changes go to
            // ProductUsePricesOptionChanged rather than straight to FlagIsDirty.
            async Task SetUsePrices(NorrorelFormContext<Configuration> ctx)
            {
                ctx.AddFieldEnumLookup(
                        BestmixToken.Field_UsePrices,
                        x => x.Settings.ProductUsePricesOptionName,
                        BestmixProductUsePricesOption.GetAll(),
                        ProductUsePricesOptionChanged,
                        DisplayWidth.WIDTH_150)
                    .WithDynamicIsVisible(() => ShowPrices);
            }

            async Task SetFormula(NorrorelFormContext<Configuration> ctx)
            {
                // The filter asks only for pricelists the user may read. The list is fetched once
                // and shared by all three pricelist lookups below.
                var pricelistForFormula = await ApiClient.GetListObjects<ListIngredientPricelist>(
                    new ApiFilter
                    {
                        { "HasReadPermission", "True" },
                    },
                    false);

                // All three pricelist lookups are optional, indented under the price option, and
                // shown or hidden together through AreMultiplePricelistsVisible. Picking or
                // clearing any of them only flags the form dirty.
                ctx.AddFieldForeignKeyLookup(
                        null,
                        this,
                        BestmixToken.Field_Pricelist,
                        x => x.Settings.PriceList,
                        pricelistForFormula,
                        null,
                        null,
                        _ => FlagIsDirty(true))
                    .WithDynamicIsVisible(() => AreMultiplePricelistsVisible)
                    .WithIndentation(25)
                    .WithIsRequired(false);
                ctx.AddFieldForeignKeyLookup(
                        null,
                        this,
                        BestmixToken.Field_Pricelist2,
                        x => x.Settings.PriceList2,
                        pricelistForFormula,
                        null,
                        null,
                        _ => FlagIsDirty(true))
                    .WithDynamicIsVisible(() => AreMultiplePricelistsVisible)
                    .WithIndentation(25)
                    .WithIsRequired(false);
                ctx.AddFieldForeignKeyLookup(
                        null,
                        this,
                        BestmixToken.Field_Pricelist3,
                        x => x.Settings.PriceList3,
                        pricelistForFormula,
                        null,
                        null,
                        _ => FlagIsDirty(true))
                    .WithDynamicIsVisible(() => AreMultiplePricelistsVisible)
                    .WithIndentation(25)
                    .WithIsRequired(false);
            }

            // Each level's ascending checkbox is indented to 50, one step past its combo at 25, so
            // it reads as belonging to that level.
            async Task SetSortingMethod(NorrorelFormContext<Configuration> ctx)
            {
                // Section header above the four Combo/Check rows.
                ctx.AddFieldLabel(BestmixToken.UiLabel_SortingOptions);

                // Level 1/2 stay inset to align with the other body fields.
                ctx.AddFieldEnumLookup(BestmixToken.UiLabel_Level1,
                            x => x.Settings.Level1SortingMethodName,
                            sortingMethods,
                            _ => FlagIsDirty(true),
                            DisplayWidth.WIDTH_150)
                   .WithIndentation(25);

                // Checkboxes take FlagIsDirty directly as their handler. The enum lookups wrap it
                // in a lambda that drops the selected value and passes true.
                ctx.AddFieldCheckBox(BestmixToken.UiLabel_Ascending,
                            x => x.Settings.IsLevel1SortingAscending,
                            FlagIsDirty)
                   .WithIndentation(50);
                   
                ctx.AddFieldEnumLookup(BestmixToken.UiLabel_Level2,
                            x => x.Settings.Level2SortingMethodName,
                            sortingMethods,
                            _ => FlagIsDirty(true),
                            DisplayWidth.WIDTH_150)
                   .WithIndentation(25);

                ctx.AddFieldCheckBox(BestmixToken.UiLabel_Ascending,
                            x => x.Settings.IsLevel2SortingAscending,
                            FlagIsDirty)
                   .WithIndentation(50);
            }

            // For flash reports the display-type lookup is not added at all, rather than hidden.
            // The choice is made when the form is built.
            async Task SetComposition(NorrorelFormContext<Configuration> ctx)
            {
                // Display mode verbergen bij flash-report.
                if (Entity.ConfigurationTypeName !=
                    BestmixConfigurationType.FlashReport.Name)
                {
                    ctx.AddFieldEnumLookup(
                                BestmixToken.Navigation_Composition,
                                x => x.Settings.CompositionDisplayTypeName,
                                displayTypes,
                                _ => FlagIsDirty(true),
                                DisplayWidth.WIDTH_150);
                }
            }

            async Task SetLoadingSheetOptions(NorrorelFormContext<Configuration> ctx)
            {
                // With no option list for this composed type there is nothing to choose from, so
                // neither the lookup nor the print checkboxes are added.
                if (loadingSheetOptions == null)
                    return;

                ctx.AddFieldEnumLookup(
                    BestmixToken.UiLabel_CompositionLoadingSheetOptions,
                    x => x.Settings.CompositionLoadingSheetOptionName,
                    loadingSheetOptions,
                    _ => FlagIsDirty(true),
                    DisplayWidth.WIDTH_150);

                // Sub-toggles per type. Alleen zichtbaar bij 'FromDefault'.
                if (Entity.Settings.CompositionLoadingSheetOptionName
                    == BestmixCompositionLoadingSheetOption.FromDefault.Name)
                {
                    // The FromDefault check runs while the fields are built. The lookup's own
                    // handler above only flags the form dirty, so these three checkboxes are not
                    // added or removed by it.
                    ctx.AddFieldCheckBox(BestmixToken.Field_LoadingSheetPrintAmounts,
                                x => x.Settings.IsPrintAmounts,
                                FlagIsDirty)
                       .WithIndentation(25);

                    ctx.AddFieldCheckBox(BestmixToken.Field_LoadingSheetPrintAccAmounts,
                                x => x.Settings.IsPrintAccumulatedAmounts,
                                FlagIsDirty)
                       .WithIndentation(25);

                    ctx.AddFieldCheckBox(BestmixToken.Field_LoadingSheetPrintTotals,
                                x => x.Settings.IsPrintTotals,
                                FlagIsDirty)
                       .WithIndentation(25);
                }
            }

            async Task SetBatchWeightOptions(NorrorelFormContext<Configuration> ctx)
            {
                // Recipe item reports map to the Recipe domain type and ration item reports to
                // Ration. Every other type gives null, and then no batch-weight fields are added.
                var formulaType =
                    Entity.ConfigurationComposedTypeName
                        == BestmixConfigurationComposedType.ItemReportRecipes.Name ?
                    BestmixDomainType.Recipe.Name :
                    Entity.ConfigurationComposedTypeName
                        == BestmixConfigurationComposedType.ItemReportRations.Name ?
                    BestmixDomainType.Ration.Name :
                    null;

                if (formulaType != null)
                {
                    // The default is applied only when no option is stored, so a saved choice is
                    // kept. It has to be set before the lookup and the visibility flag below read
                    // it.
                    Entity.Settings.BatchWeightOptionName ??=
                        BestmixBatchWeightOptions.Formula.Name;

                    // The option list depends on the formula type. The handler reads the bound
                    // value from Entity.Settings rather than its name argument.
                    ctx.AddFieldEnumLookup(
                                BestmixToken.UiLabel_BatchWeightOptions,
                                x => x.Settings.BatchWeightOptionName,
                                BestmixBatchWeightOptions.GetAllForFormulaType(formulaType),
                                async name =>
                                {
                                    // This flag drives whether the From, Till and Step fields are
                                    // visible and required.
                                    BatchWeightNumericInputVisible =
                                        Entity.Settings.BatchWeightOptionName
                                            == BestmixBatchWeightOptions.Default.Name;

                                    if (BatchWeightNumericInputVisible)
                                    {
                                        // Wanneer de batchgewicht-numeric input zichtbaar wordt, moet deze
                                        // een geldige initiële waarde hebben.
                                        if (Entity.Settings.VisualFrom == null)
                                        {
                                            // Example: switching to Default with all three values
                                            // null gives From 0, Till 10 and Step 10. Values that
                                            // are already set are left as they are. Switching to
                                            // any other option nulls only VisualFrom, so Till and
                                            // Step keep their last values.
                                            Entity.Settings.VisualFrom = 0;
                                        }
                                        if (Entity.Settings.VisualTill == null)
                                        {
                                            Entity.Settings.VisualTill = 10;
                                        }
                                        if (Entity.Settings.VisualStep == null)
                                        {
                                            Entity.Settings.VisualStep = 10;
                                        }
                                    }
                                    else
                                    {
                                        // Bij het kiezen van een andere batchgewicht-optie wordt From
                                        // op null gezet.
                                        Entity.Settings.VisualFrom = null;
                                    }
                                },
                                DisplayWidth.WIDTH_150);

                    // The handler above runs only on a change, so the flag is set here for the
                    // option already stored when the form is built.
                    BatchWeightNumericInputVisible =
                        Entity.Settings.BatchWeightOptionName
                            == BestmixBatchWeightOptions.Default.Name;

                    // The composition unit from the working data set's unit system is shown as the
                    // postfix of each numeric field.
                    var workingDataSet = new WorkingDataSet(ClientContext);
                    var unitSystem = workingDataSet.UnitSystem;
                    var unitConverter = new UnitConverterComposition(unitSystem, [unitSystem.CompositionUnit]);

                    // Adds one numeric field. It is enabled only while the option is Default, and
                    // it is visible and required while the flag is set. Both conditions come from
                    // the same option, so they normally agree.
                    void generateBatchWeightNumericInput(
                        NorrorelTranslateToken formLabelName, // The formlabel to be displayed to the user.
                        Expression<Func<Configuration, object>> targetField, // the route within the configuration which needs to be set by the numeric input
                        Func<double?, Task> valueChanged) // the Function to be invoked after changing the value
                    {
                        // Decimals come from the user's composition-decimals setting, read as
                        // JSON. The fallback is 4 when that key is missing.
                        ctx.AddFieldNumeric(
                                formLabelName,
                                targetField,
                                (DisplayWidth)400,
                                valueChanged)
                            .WithNumberOfDecimals(UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4)
                            .WithPostfixToken(NorrorelTranslateToken.FromText(unitSystem.CompositionUnit.DescriptionOrNoDescription))
                            .WithIndentation(25)
                            .WithDynamicIsEnabled(
                                () => Entity.Settings.BatchWeightOptionName
                                    == BestmixBatchWeightOptions.Default.Name)
                            .WithDynamicIsRequired(
                                () => BatchWeightNumericInputVisible)
                            .WithDynamicIsVisible(
                                () => BatchWeightNumericInputVisible);
                    }

                    // Each numeric change marks the form dirty.
                    generateBatchWeightNumericInput(BestmixToken.Field_From, x => x.Settings.VisualFrom, name => TriggerSubmit());
                    // Till and Step use the same helper and handler as From, so all three share
                    // the enable, visibility and required rules.
                    generateBatchWeightNumericInput(BestmixToken.Field_Till, x => x.Settings.VisualTill, name => TriggerSubmit());
                    generateBatchWeightNumericInput(BestmixToken.Field_Step, x => x.Settings.VisualStep, name => TriggerSubmit());
                }
            }

            // Only awaits FlagIsDirty(true). Nothing else is done here.
            async Task TriggerSubmit()
            {
                await FlagIsDirty(true);
            }

            // Product item reports get the price option and the three pricelists ahead of the
            // sorting fields. Other types skip both.
            if (Entity.ConfigurationComposedTypeName
                == BestmixConfigurationComposedType.ItemReportProducts.Name)
            {
                await SetUsePrices(ctx);
                await SetFormula(ctx);
            }
            await SetSortingMethod(ctx);
            await SetComposition(ctx);
            await SetLoadingSheetOptions(ctx);
            await SetBatchWeightOptions(ctx);
        }

        private async Task DeclarationSetChanged(RecipeLabelSettingsValue row, ListDeclarationSet value)
        {
            // Picking the set already displayed changes nothing, and the alternative set is kept.
            if (row.DisplayDeclarationSetId == value?.Id)
                return;

            // DeclarationSetId is only set to the chosen set when it differs from the one the
            // label definition gives; choosing the label definition's own set clears it.
            // A null value stands for no set.
            if (row.LabelDefinitionDeclarationSetId != value?.Id)
                row.DeclarationSetId = value?.Id;
            else
                row.DeclarationSetId = null;

            // Example: if the label definition's set has Id 5, picking Id 7 stores 7 and picking 5
            // stores null. Either way the alternative set is cleared and the row's alternative
            // lists are rebuilt, so no alternative from the earlier choice remains.
            row.AlternativeSetId = null;
            await InitializeAlternativeSetLists(row);
        }

        /// <summary>
        /// Clears the settings that point at objects the user can no longer read.
        /// </summary>
        public async Task ValidatePermissionIssues()
        {
            // The nutrient selection table is the only setting checked here.
            await ClearNutrientSelectionTableWithoutReadPermission();
        }

        private async Task ClearNutrientSelectionTableWithoutReadPermission()
        {
            // The reference is cleared only when an id is stored and the loaded table reports
            // HasReadPermission as false. If the table object is null, the comparison is not true,
            // so nothing is cleared. The property name tells
            // SetConfigurationSettingsBlobForeignKey which key to set to null.
            if (Entity.Settings?.NutrientSelectionTableForFormulaId != null
                && Entity.Settings?.NutrientSelectionTableForFormula?.HasReadPermission == false)
                await SetConfigurationSettingsBlobForeignKey(null, nameof(ConfigurationSettings.NutrientSelectionTableForFormulaId));
        }
    }
}
