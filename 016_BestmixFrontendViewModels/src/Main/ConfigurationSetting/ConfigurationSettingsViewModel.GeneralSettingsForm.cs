/*
 * Builds the general-settings form for a configuration entity in one async method. It creates a
 * NorrorelFormContext, fetches lookup lists from ApiClient, and adds fields chosen by the entity's
 * domain types, configuration type and composed type name. Each field writes back through a
 * callback, either a setter elsewhere in the class (SetSettingsForeignKey,
 * SetSpreadSheetDefinition, SetNutrientSelectionTable, SetAnimalType and others) or an inline
 * assignment. Visibility, enabled and required state are given as lambdas over view-model
 * properties, so they are read when the form evaluates them, not when the field is added. The
 * context gets its entity and is published through GeneralSettingsFormContext only after every
 * field has been added.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums;
using Jaldatia.Launcher.Shared;
using DevExpress.Xpf.Grid;
using System.Linq.Expressions;
using Bestmix.Frontend.ViewModels.Wizard;
using static System.Runtime.InteropServices.JavaScript.JSType;
using System.Collections;
using Norrorel.Framework.NorrorelEnums;
using System.Windows.Threading;
using System.CodeDom.Compiler;
using Norrorel.Framework.Frontend.Classes;
using Newtonsoft.Json.Linq;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Bestmix.Domain.DomainObjects.Configuration>
{
    /// <summary>
    /// Runs top to bottom: an ingredient-overlay block for one composed type, the report language
    /// lookup for every configuration, export fields for report types, then one switch branch per
    /// composed type. Every ApiClient call is awaited in sequence, so the number of round trips
    /// grows with the branch taken.
    /// </summary>
    private async Task CreateAndSetGeneralSettingsFormContext()
    {
        // Declared up front but used only by the report-language lookup below. The list itself is
        // fetched unfiltered and this filter is handed to the lookup.
        NorrorelFilter<ListDataLanguage> dataLangReadRightsFilter = new(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
        // Fetched before any branching, because the report-language field is added for every
        // configuration.
        IList<ListDataLanguage> languages = await ApiClient.GetListObjects<ListDataLanguage>();

        // The entity is not set here. It is assigned at the end, after all fields exist.
        NorrorelFormContext<Bestmix.Domain.DomainObjects.Configuration> ctx = new(this);

        // This block applies only when both conditions hold: the second domain type is Ingredient
        // and the composed type is ItemReportIngredients. Only then are the print-value choice and
        // the site and customer overlay lookups shown.
        if (Entity.DomainType2Name == BestmixDomainType.Ingredient.Name && Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportIngredients.Name)
        {
            // Both flags come from the stored print-value name. If it matches neither SiteValues
            // nor CustomerValues (for example it is null), both are false and both overlay lookups
            // below stay hidden.
            IsIngredientPrintValueSite = Entity.Settings.ItemReportIngredientsPrintValueName == BestmixItemReportIngredientPrintValues.SiteValues.Name;
            IsIngredientPrintValueCustomer = Entity.Settings.ItemReportIngredientsPrintValueName == BestmixItemReportIngredientPrintValues.CustomerValues.Name;

            // Shared information dialog for the print-values field. It pairs an information token
            // with a title token under the Configuration image.
            var infoCmd = Norrorel.Framework.Frontend.ViewModels.CommonDialogs.FieldInformationDialogViewModel.CreateDialogCommand(
                                              BestmixImage.Configuration,
                                              BestmixToken.UiLabel_ItemReportIngredientsPrintValueInformation,
                                              BestmixToken.UiLabel_ItemReportIngredientsValues,
                                              this);

            // Enum lookup bound to Settings.ItemReportIngredientsPrintValueName, with options from
            // BestmixItemReportIngredientPrintValues.GetAll(). Changes go through
            // OnPrintValueChanged instead of a plain assignment.
            ctx.AddFieldEnumLookup(
                BestmixToken.UiLabel_ItemReportIngredientsPrintValues,
                x => x.Settings.ItemReportIngredientsPrintValueName,
                BestmixItemReportIngredientPrintValues.GetAll(),
                OnPrintValueChanged,
                DisplayWidth.W300)
            .WithInformationTokenDialogCommand(infoCmd);

            // Awaited only after the print-value field is registered, and before the site and
            // customer lookups are built.
            await SetDefaultPrintValue();

            // Name/value filter sent to the API, asking only for rows whose HasReadPermission is
            // "True". The same instance is reused for the site and customer requests.
            ApiFilter apiFilter = new() { { "HasReadPermission", "True" } };

            // Materialised into a List because the permission filter below takes the list form.
            List<ListSite> sites = (await ApiClient.GetListObjects<ListSite>(apiFilter)).ToList();
            // Narrows the readable sites to those where the user holds Update permission on
            // IngredientSiteOverlay, checked through the SiteId property. A readable site without
            // that right is dropped from the choices.
            var sitesWithEditRights = Permissions.FilterForGivenDomainTypeSecurityProperty<ListSite>(sites, BestmixDomainType.IngredientSiteOverlay, nameof(Bestmix.Domain.DomainObjectInterfaces.IHasSiteId.SiteId), EntityPermission.Update);
            
            // Site overlay lookup bound to Settings.ItemReportIngredientsSiteList. The selection
            // is written under the literal property name "ItemReportIngredientsSiteId", which must
            // match the settings property exactly. It is indented 25 and visible only while
            // IsIngredientPrintValueSite is true. Its required state follows
            // IsIngredientPrintValueSiteRequired each time it is evaluated.
            ctx.AddFieldForeignKeyLookup(
                    null,
                    this,
                    BestmixToken.UiLabel_Site,
                    x => x.Settings.ItemReportIngredientsSiteList,
                    sitesWithEditRights,
                    null,
                    null,
                    o => SetSettingsForeignKey(o, "ItemReportIngredientsSiteId"),
                    false,
                    false,
                    null,
                    false,
                    false,
                    null,
                    true)
                .WithIndentation(25)
                .WithDynamicIsVisible(() => IsIngredientPrintValueSite)
                .WithDynamicIsRequired(() => IsIngredientPrintValueSiteRequired);

            // Uses the same read-permission API filter as the sites request.
            List<ListCustomer> customers = (await ApiClient.GetListObjects<ListCustomer>(apiFilter)).ToList();
            // Keeps customers where the user holds Update on IngredientCustomerOverlay. The
            // security property is named through nameof(ListIngredient.CustomerId), so it resolves
            // to "CustomerId".
            var customersWithEditRights = Permissions.FilterForGivenDomainTypeSecurityProperty<ListCustomer>(customers, BestmixDomainType.IngredientCustomerOverlay, nameof(ListIngredient.CustomerId), EntityPermission.Update);

            // Mirrors the site lookup for customers. It is shown only while
            // IsIngredientPrintValueCustomer is true, and the selection is stored under
            // "ItemReportIngredientsCustomerId".
            ctx.AddFieldForeignKeyLookup(
                    null,
                    this,
                    NorrorelTranslateToken.UILabel_Customer,
                    x => x.Settings.ItemReportIngredientsCustomerList,
                    customersWithEditRights,
                    null,
                    null,
                    o => SetSettingsForeignKey(o, "ItemReportIngredientsCustomerId"),
                    false,
                    false,
                    null,
                    false,
                    false,
                    null,
                    true)
                .WithIndentation(25)
                .WithDynamicIsVisible(() => IsIngredientPrintValueCustomer)
                .WithDynamicIsRequired(() => IsIngredientPrintValueCustomerRequired);
        }
        // Added for every configuration. The list is limited to languages with read permission,
        // and the field is required with a failure indicator, so the form flags it while it is
        // empty.
        ctx.AddFieldForeignKeyLookup(
            this,
            BestmixToken.Field_ReportLanguage,
            x => x.Settings.ReportLanguage,
            languages,
            dataLangReadRightsFilter,
            null,
            o => SetSettingsForeignKey(o, "ReportLanguageId"))
        .WithIsRequired(true)
        .WithShowFailureIndicator(true);

        // Export-related fields apply only to item, overview, list and flash reports. With the
        // null-conditional access, a null Entity matches none of them and skips the block.
        if ((Entity?.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name) ||
            (Entity?.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name) ||
            (Entity?.ConfigurationTypeName == BestmixConfigurationType.ListReport.Name) ||
            (Entity?.ConfigurationTypeName == BestmixConfigurationType.FlashReport.Name))
        {
            // Builds the information command attached to the export-file field.
            var infoCmd = InfoCmdExportFile();

            // The file layout choice exists only for item and flash reports. Overview and list
            // reports get the export file and preview fields without it.
            if (Entity?.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name || Entity?.ConfigurationTypeName == BestmixConfigurationType.FlashReport.Name) 
            { 
                // Options come from GetItemReportLayouts(). The callback assigns the chosen name
                // straight to Entity.Settings.FileLayoutName and returns a completed task, so
                // nothing else runs on change.
                ctx.AddFieldEnumLookup(
                    BestmixToken.UiLabel_FileLayout,
                    x => x.Settings.FileLayoutName,
                    BestmixFileLayoutType.GetItemReportLayouts(),
                    fileLayoutName => { Entity.Settings.FileLayoutName = fileLayoutName; return Task.CompletedTask; },
                    DisplayWidth.W300);
            }

            // File picker for Settings.ExportFile, 600 wide. Edits are routed through
            // OnExportFileEdited.
            ctx.AddFieldFileEdit(
                BestmixToken.UiLabel_ExportFile,
                BestmixToken.UiLabel_SelectExportFile,
                x => x.Settings.ExportFile,
                DisplayWidth.W600,
                OnExportFileEdited)
                .WithInformationTokenDialogCommand(infoCmd);

            // Preview checkbox, enabled while IsShowReportPreviewEnabled is true and indented 25
            // under the export file.
            ctx.AddFieldCheckBox(
                    BestmixToken.UiLabel_ShowReportPreview,
                    x => x.Settings.ShowReportPreview,
                    async showReportPreview =>
                    {
                        // The finisher is switched only when the parent view model is a wizard
                        // page. Otherwise toggling the box just stores the value.
                        if (_parentViewModel is Norrorel.Framework.Frontend.Classes.Wizard.IWizardPageViewModel ps)
                            await SwitchReportFinisher(ps.Wizard, Entity.ConfigurationTypeName, showReportPreview);
                    })
                .WithDynamicIsEnabled(() => IsShowReportPreviewEnabled)
                .WithIndentation(25);
        }

        // Null-safe read of the composed type name. A null name falls through to the default
        // branch.
        string configurationComposedTypeName = Entity?.ConfigurationComposedTypeName;
        // Case labels use nameof of the composed-type members, while other checks compare against
        // .Name. A case matches only when a type's stored name equals its member identifier.
        switch (configurationComposedTypeName)
        {
            // Both material-consumption reports share one spreadsheet-definition lookup and differ
            // only in the subtype filter.
            case nameof(BestmixConfigurationComposedType.ListReportRecipeMaterialConsumption):
            case nameof(BestmixConfigurationComposedType.MultiblendProjectMaterialConsumptionReport):

                var spreadsheetDefinitions = await ApiClient.GetListObjects<ListSpreadsheetDefinition>();
                // ListReportRecipeMaterialConsumption maps to the RecipeMaterialConsumption
                // subtype. The other case label, MultiblendProjectMaterialConsumptionReport, maps
                // to MultiblendProjectMaterialConsumption.
                string configurationDomainSubTypeName = Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportRecipeMaterialConsumption.Name
                    ? BestmixSpreadsheetDefinitionType.RecipeMaterialConsumption.Name
                    : BestmixSpreadsheetDefinitionType.MultiblendProjectMaterialConsumption.Name; 

                // The lookup offers only definitions whose DomainSubTypeName equals the chosen
                // subtype name.
                NorrorelFilter<ListSpreadsheetDefinition> spreadsheetDefinitionsFilter = new(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, configurationDomainSubTypeName);
                // Uses SetSpreadSheetDefinition rather than SetSettingsForeignKey to store the
                // selection.
                ctx.AddFieldForeignKeyLookup(
                    this,
                    BestmixToken.Field_SpreadsheetDefinition,
                    x => x.Settings.SpreadsheetDefinition,
                    spreadsheetDefinitions,
                    spreadsheetDefinitionsFilter,
                    null,
                    o => SetSpreadSheetDefinition(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.SpreadsheetDefinitionId))
                );
                break;

            // The production-order-project report adds a nutrient selection table, an animal type
            // and a spreadsheet definition.
            case nameof(BestmixConfigurationComposedType.ListReportProductionOrderProjects):

                // Local variables declared in one switch section share the switch's scope, so
                // later cases reassign nstFilter, nsts and animalTypes instead of redeclaring
                // them.
                NorrorelFilter<ListNutrientSelectionTable> nstFilter = CreateNutrientSelectionTableFilter();
                IList<ListNutrientSelectionTable> nsts = await ApiClient.GetListObjects<ListNutrientSelectionTable>();
                IList<ListAnimalType> animalTypes = await ApiClient.GetListObjects<ListAnimalType>();
                // Optional, but it shows a failure indicator.
                ctx.AddFieldForeignKeyLookup(
                        this,
                        BestmixToken.Field_NutrientSelectionTable,
                        x => x.Settings.NutrientSelectionTableForProductionOrderProject,
                        nsts,
                        nstFilter,
                        null,
                        o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.NutrientSelectionTableForProductionOrderProjectId)))
                    .WithIsRequired(false)
                    .WithShowFailureIndicator(true);

                // The animal-type list has no filter, so every returned animal type is offered.
                ctx.AddFieldForeignKeyLookup(
                        this,
                        BestmixToken.UILabel_UseNutrientSelectionOfAnimalType,
                        x => x.Settings.AnimalType,
                        animalTypes,
                        null,
                        null,
                        o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.AnimalTypeId)));

                // Reuses the variable declared in the material-consumption case, now holding the
                // ProductionOrderProjectItemReport subtype name.
                configurationDomainSubTypeName = BestmixSpreadsheetDefinitionType.ProductionOrderProjectItemReport.Name;
                // The definitions are fetched again here, because the earlier case's list is not
                // filled when this case runs.
                spreadsheetDefinitions = await ApiClient.GetListObjects<ListSpreadsheetDefinition>();

                spreadsheetDefinitionsFilter = new(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, configurationDomainSubTypeName);
                ctx.AddFieldForeignKeyLookup(
                    this,
                    BestmixToken.Field_SpreadsheetDefinition,
                    x => x.Settings.SpreadsheetDefinition,
                    spreadsheetDefinitions,
                    spreadsheetDefinitionsFilter,
                    null,
                    o => SetSpreadSheetDefinition(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.SpreadsheetDefinitionId))
                );
                break;

            // Ingredient analysis values and lot analysis share this branch. Which settings
            // property the nutrient table binds to depends on which of the two applies.
            case nameof(BestmixConfigurationComposedType.ListReportIngredientAnalysisValues):
            case nameof(BestmixConfigurationComposedType.LotAnalysis):
                nstFilter = CreateNutrientSelectionTableFilter();
                nsts = await ApiClient.GetListObjects<ListNutrientSelectionTable>();
                animalTypes = await ApiClient.GetListObjects<ListAnimalType>();

                // Starts as the lot-analysis subtype and is switched to IngredientAnalysisValues
                // below for the ingredient report. It then drives the spreadsheet filter after the
                // if/else.
                var filterType = BestmixSpreadsheetDefinitionType.SpreadsheetLotAnalysis;
                if (configurationComposedTypeName == nameof(BestmixConfigurationComposedType.ListReportIngredientAnalysisValues))
                {
                    filterType = BestmixSpreadsheetDefinitionType.IngredientAnalysisValues;
                    // Nutrient table for ingredients. The setter receives the chosen row's Id, or
                    // null when the selection is cleared.
                    ctx.AddFieldForeignKeyLookup(
                            this,
                            BestmixToken.Field_NutrientSelectionTable,
                            x => x.Settings.NutrientSelectionTableForIngredient,
                            nsts,
                            nstFilter,
                            null,
                            nst => SetNutrientSelectionTable(nst, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.NutrientSelectionTableForIngredientId), nst?.Id))
                        .WithIsRequired(false)
                        .WithShowFailureIndicator(true);

                    // The lambda reads Entity.Settings.NutrientSelectionTableForIngredientId when
                    // the animal type changes, not when the field is built. A nutrient table
                    // picked before the animal type is therefore seen.
                    ctx.AddFieldForeignKeyLookup(
                            this,
                            BestmixToken.UILabel_UseNutrientSelectionOfAnimalType,
                            x => x.Settings.AnimalType,
                            animalTypes,
                            null,
                            null,
                            o => SetAnimalType(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.AnimalTypeId), Entity.Settings.NutrientSelectionTableForIngredientId));
                }
                else
                {
                    // The lot branch binds to the lot-specific nutrient table property and id
                    // instead.
                    ctx.AddFieldForeignKeyLookup(
                            this,
                            BestmixToken.Field_NutrientSelectionTable,
                            x => x.Settings.NutrientSelectionTableForLot,
                            nsts,
                            nstFilter,
                            null,
                            nst => SetNutrientSelectionTable(nst, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.NutrientSelectionTableForLotId), nst?.Id))
                        .WithIsRequired(false)
                        .WithShowFailureIndicator(true);

                    // Passes the lot nutrient table id, again read at the time the callback runs.
                    ctx.AddFieldForeignKeyLookup(
                            this,
                            BestmixToken.UILabel_UseNutrientSelectionOfAnimalType,
                            x => x.Settings.AnimalType,
                            animalTypes,
                            null,
                            null,
                            o => SetAnimalType(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.AnimalTypeId), Entity.Settings.NutrientSelectionTableForLotId));

                }

                // Added for both analysis report kinds.
                ctx.AddFieldCheckBox(
                    BestmixToken.UiLabel_ShowEmptyValues,
                    x => x.Settings.DoShowEmptyValues);

                // Printing site analysis applies only to the ingredient analysis report, not to
                // lot analysis.
                if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportIngredientAnalysisValues.Name)
                {
                    ctx.AddFieldCheckBox(
                        BestmixToken.UiLabel_PrintSiteAnalysis,
                        x => x.Settings.DoPrintSiteAnalysis,
                        OnPrintSiteAnalysisChecked);
                }
                // The filter compares DomainSubTypeName with the filterType chosen above.
                spreadsheetDefinitions = await ApiClient.GetListObjects<ListSpreadsheetDefinition>();
                spreadsheetDefinitionsFilter = new(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, filterType);
                ctx.AddFieldForeignKeyLookup(
                    this,
                    BestmixToken.Field_SpreadsheetDefinition,
                    x => x.Settings.SpreadsheetDefinition,
                    spreadsheetDefinitions,
                    spreadsheetDefinitionsFilter,
                    null,
                    o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.SpreadsheetDefinitionId))
                );

                break;

            // The ingredient prices report has a print-site-prices checkbox with its own callback,
            // plus a spreadsheet definition limited to the IngredientPrices subtype.
            case nameof(BestmixConfigurationComposedType.ListReportIngredientPrices):

                ctx.AddFieldCheckBox(
                    BestmixToken.UiLabel_PrintSitePrices,
                    x => x.Settings.DoPrintSitePrices,
                    OnPrintSitePricesChecked);

                spreadsheetDefinitions = await ApiClient.GetListObjects<ListSpreadsheetDefinition>();
                // Declared here and reassigned by the forecast, declaration and allergen cases
                // that follow.
                BestmixSpreadsheetDefinitionType spreadsheetDefinitionType = BestmixSpreadsheetDefinitionType.IngredientPrices;
                spreadsheetDefinitionsFilter = new NorrorelFilter<ListSpreadsheetDefinition>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, spreadsheetDefinitionType);
                ctx.AddFieldForeignKeyLookup(
                    this,
                    BestmixToken.Field_SpreadsheetDefinition,
                    x => x.Settings.SpreadsheetDefinition,
                    spreadsheetDefinitions,
                    spreadsheetDefinitionsFilter,
                    null,
                    o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.SpreadsheetDefinitionId))
                );
                break;

            // The forecast list compare report adds a ForecastListCompare spreadsheet definition
            // and a show-empty-values checkbox.
            case nameof(BestmixConfigurationComposedType.ListReportForecastListCompare):

                spreadsheetDefinitions = await ApiClient.GetListObjects<ListSpreadsheetDefinition>();
                spreadsheetDefinitionType = BestmixSpreadsheetDefinitionType.ForecastListCompare;
                spreadsheetDefinitionsFilter = new NorrorelFilter<ListSpreadsheetDefinition>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, spreadsheetDefinitionType);
                ctx.AddFieldForeignKeyLookup(
                    this,
                    BestmixToken.Field_SpreadsheetDefinition,
                    x => x.Settings.SpreadsheetDefinition,
                    spreadsheetDefinitions,
                    spreadsheetDefinitionsFilter,
                    null,
                    o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.SpreadsheetDefinitionId))
                );

                ctx.AddFieldCheckBox(
                    BestmixToken.UiLabel_ShowEmptyValues,
                    x => x.Settings.DoShowEmptyValues);
                break;
            
            // The ingredient declaration report adds an IngredientDeclaration spreadsheet
            // definition and a checkbox for unassigned ingredients.
            case nameof(BestmixConfigurationComposedType.ListReportIngredientDeclaration):

                spreadsheetDefinitions = await ApiClient.GetListObjects<ListSpreadsheetDefinition>();
                spreadsheetDefinitionType = BestmixSpreadsheetDefinitionType.IngredientDeclaration;
                spreadsheetDefinitionsFilter = new NorrorelFilter<ListSpreadsheetDefinition>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, spreadsheetDefinitionType);
                ctx.AddFieldForeignKeyLookup(
                    this,
                    BestmixToken.Field_SpreadsheetDefinition,
                    x => x.Settings.SpreadsheetDefinition,
                    spreadsheetDefinitions,
                    spreadsheetDefinitionsFilter,
                    null,
                    o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.SpreadsheetDefinitionId))
                );

                ctx.AddFieldCheckBox(
                    BestmixToken.UiLabel_ShowUnassignedIngredients,
                    x => x.Settings.ShowUnassignedIngredients);

                break;

            // The allergens-and-claims report offers allergen and claim selection tables, each
            // limited to rows with read permission. Their setters also receive the selected row's
            // Id, or null when cleared.
            case nameof(BestmixConfigurationComposedType.ListReportIngredientAllergensAndClaims):

                NorrorelFilter<ListAllergenSelectionTable> allergenSelectionTableReadRightsFilter = new(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
                IList<ListAllergenSelectionTable> allergenSelectionTables = await ApiClient.GetListObjects<ListAllergenSelectionTable>();
                ctx.AddFieldForeignKeyLookup(
                    this,
                    BestmixToken.UILabel_UseAllergenSelectionTable,
                    x => x.Settings.AllergenSelectionTable,
                    allergenSelectionTables,
                    allergenSelectionTableReadRightsFilter,
                    null,
                    ast => SetAllergenSelectionTable(ast, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.AllergenSelectionTableId), ast?.Id)
                );

                NorrorelFilter<ListClaimSelectionTable> claimSelectionTableReadRightsFilter = new(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
                IList<ListClaimSelectionTable> claimSelectionTables = await ApiClient.GetListObjects<ListClaimSelectionTable>();
                ctx.AddFieldForeignKeyLookup(
                    this,
                    BestmixToken.UILabel_UseClaimSelectionTable,
                    x => x.Settings.ClaimSelectionTable,
                    claimSelectionTables,
                    claimSelectionTableReadRightsFilter,
                    null,
                    cst => SetClaimSelectionTable(cst, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.ClaimSelectionTableId), cst?.Id)
                );

                // The spreadsheet definition is limited to the IngredientAllergensAndClaims
                // subtype.
                spreadsheetDefinitions = await ApiClient.GetListObjects<ListSpreadsheetDefinition>();
                spreadsheetDefinitionType = BestmixSpreadsheetDefinitionType.IngredientAllergensAndClaims;
                spreadsheetDefinitionsFilter = new NorrorelFilter<ListSpreadsheetDefinition>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, spreadsheetDefinitionType);
                ctx.AddFieldForeignKeyLookup(
                    this,
                    BestmixToken.Field_SpreadsheetDefinition,
                    x => x.Settings.SpreadsheetDefinition,
                    spreadsheetDefinitions,
                    spreadsheetDefinitionsFilter,
                    null,
                    o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.SpreadsheetDefinitionId))
                );
                break;

            // Field building for this report is delegated, and the fields go into the same ctx.
            case nameof(BestmixConfigurationComposedType.ListReportRecipeNutrientDeviation):
                await AddRecipeNutrientDeviationReportFields(ctx);
                break;

            // Three cases remain: formula-compare types, list-report price types, and everything
            // else, which gets customer, remark and related fields.
            default:

                if (BestmixConfigurationComposedType.IsListReportFormulaCompare(configurationComposedTypeName))
                {
                    // Reassigns the allergen and claim variables declared in the allergens case.
                    // They are fetched for every formula-compare type but used only in the recipe
                    // and product compare block below.
                    allergenSelectionTableReadRightsFilter = new(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
                    allergenSelectionTables = await ApiClient.GetListObjects<ListAllergenSelectionTable>();

                    claimSelectionTableReadRightsFilter = new(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
                    claimSelectionTables = await ApiClient.GetListObjects<ListClaimSelectionTable>();

                    // The definition list is fetched inline. The subtype filter comes from
                    // DetermineSpreadsheetDefinitionType for the entity's composed type.
                    ctx.AddFieldForeignKeyLookup(
                        this,
                        BestmixToken.Field_SpreadsheetDefinition,
                        x => x.Settings.SpreadsheetDefinition,
                        await ApiClient.GetListObjects<ListSpreadsheetDefinition>(),
                        new(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, DetermineSpreadsheetDefinitionType(Entity.ConfigurationComposedType)),
                        null,
                        o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.SpreadsheetDefinitionId))
                    );

                    // The price list field appears only while ShowPrices is true.
                    if (ShowPrices)
                    {
                        ctx.AddFieldForeignKeyLookup(
                            this,
                            BestmixToken.Field_Pricelist,
                            x => x.Settings.PriceList,
                            await ApiClient.GetListObjects<ListIngredientPricelist>(),
                            null,
                            null,
                            o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.PriceListId)));
                    }

                    // Opened from the wizard, every nutrient selection table is offered. Otherwise
                    // only tables with IsPublic set are listed.
                    ctx.AddFieldForeignKeyLookup(
                            this,
                            BestmixToken.Field_NutrientSelectionTable,
                            x => x.Settings.NutrientSelectionTableForIngredient,
                            await ApiClient.GetListObjects<ListNutrientSelectionTable>(),
                            IsOpenedFromWizard ? null : new NorrorelFilter<ListNutrientSelectionTable>(x => x.IsPublic, true),
                            null,
                            nst => SetNutrientSelectionTable(nst, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.NutrientSelectionTableForIngredientId), nst?.Id));

                    // As in the analysis branch, the current ingredient nutrient table id is read
                    // when the animal type changes.
                    ctx.AddFieldForeignKeyLookup(
                            this,
                            BestmixToken.UILabel_UseNutrientSelectionOfAnimalType,
                            x => x.Settings.AnimalType,
                            await ApiClient.GetListObjects<ListAnimalType>(),
                            null,
                            null,
                            o => SetAnimalType(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.AnimalTypeId), Entity.Settings.NutrientSelectionTableForIngredientId));

                    // Only recipe and product compare reports add allergen and claim tables and
                    // the alternative-site lookup.
                    if (configurationComposedTypeName == nameof(BestmixConfigurationComposedType.ListReportRecipeCompare) ||
                        configurationComposedTypeName == nameof(BestmixConfigurationComposedType.ListReportProductCompare))
                    {
                        ctx.AddFieldForeignKeyLookup(
                            this,
                            BestmixToken.UiLabel_AllergenSelectionTable,
                            x => x.Settings.AllergenSelectionTable,
                            allergenSelectionTables,
                            allergenSelectionTableReadRightsFilter,
                            null,
                            o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.AllergenSelectionTableId)));

                        ctx.AddFieldForeignKeyLookup(
                            this,
                            BestmixToken.UiLabel_ClaimSelectionTable,
                            x => x.Settings.ClaimSelectionTable,
                            claimSelectionTables,
                            claimSelectionTableReadRightsFilter,
                            null,
                            o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.ClaimSelectionTableId)));

                        // Recalculating analysis values is offered only for product compare.
                        if (configurationComposedTypeName == nameof(BestmixConfigurationComposedType.ListReportProductCompare))
                        {
                            ctx.AddFieldCheckBox(
                                    BestmixToken.UiLabel_RecalculateAnalysisValues,
                                    x => x.Settings.DoRecalculateAnalysisValues);
                        }

                        // Product compare maps to the Product domain type and recipe compare to
                        // Recipe. Any other name gives null. The result decides whose site
                        // permissions are checked below.
                        NorrorelDomainType domainType = Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportProductCompare.Name
                                                        ? BestmixDomainType.Product
                                                        : (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportRecipeCompare.Name
                                                        ? BestmixDomainType.Recipe
                                                        : null);
                        // A fresh read-permission filter, so only readable sites are requested.
                        ApiFilter filter = new() { { "HasReadPermission", "True" } };
                        List<ListSite> sites = (await ApiClient.GetListObjects<ListSite>(filter)).ToList();
                        // Keeps sites where the user holds Update permission on the chosen domain
                        // type through its SiteId property.
                        var sitesWithReadRights = Permissions.FilterForGivenDomainTypeSecurityProperty<ListSite>(sites, domainType, nameof(Bestmix.Domain.DomainObjectInterfaces.IHasSiteId.SiteId), EntityPermission.Update);
                        // Optional alternative site for calculating analysis values, with a
                        // failure indicator.
                        ctx.AddFieldForeignKeyLookup(
                                this,
                                BestmixToken.UiLabel_CalculateAnalysisValuesForAlternativeSite,
                                x => x.Settings.CalculateAnalysisValuesForAlternativeSiteList,
                                sitesWithReadRights,
                                null,
                                null,
                                o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.CalculateAnalysisValuesForAlternativeSiteId)))
                            .WithIsRequired(false)
                            .WithShowFailureIndicator(true);
                    }

                    ctx.AddFieldCheckBox(
                        BestmixToken.UiLabel_ShowEmptyValues,
                        x => x.Settings.DoShowEmptyValues);

                    // Changing the batch weight does not assign the setting directly. It runs the
                    // SetConfigurationSettingsBatchWeight API function with the entered value as a
                    // double argument.
                    var visualBatchSizeField = ctx.AddFieldNumeric(
                                BestmixToken.Field_BatchWeight,
                                x => x.Settings.VisualBatchWeight,
                                DisplayWidth.W150,
                                async (x) => await ExecuteFunction(ApiFunction.SetConfigurationSettingsBatchWeight, Entity, new FunctionArgument().WithDouble(x), null)
                    );

                    // The unit suffix is the description of the composition unit from _wds's unit
                    // system. Two decimals are shown, so 12.5 displays as 12.50.
                    visualBatchSizeField.PostfixToken = NorrorelTranslateToken.FromText(_wds.UnitSystem.CompositionUnit.DescriptionOrNoDescription);
                    visualBatchSizeField.NumberOfDecimals = 2;

                    // Leaves the switch from inside the formula-compare branch. The other default
                    // paths reach the break at the end.
                    break;
                }
                else if (BestmixConfigurationComposedType.IsListReportPrices(configurationComposedTypeName))
                {
                    // ListReportRecipePrices selects the RecipePrices subtype. Any other
                    // price-report type selects ProductPrices.
                    configurationDomainSubTypeName =
                        Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportRecipePrices.Name
                        ? BestmixSpreadsheetDefinitionType.RecipePrices.Name
                        : BestmixSpreadsheetDefinitionType.ProductPrices.Name;

                    // The filter combines two conditions: a matching DomainSubTypeName and
                    // HasReadPermission.
                    NorrorelFilter<ListSpreadsheetDefinition> filter = new(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, configurationDomainSubTypeName);
                    filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);

                    ctx.AddFieldForeignKeyLookup(
                        this,
                        BestmixToken.Field_SpreadsheetDefinition,
                        x => x.Settings.SpreadsheetDefinition,
                        await ApiClient.GetListObjects<ListSpreadsheetDefinition>(),
                        filter,
                        null,
                        o => SetSpreadSheetDefinition(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.SpreadsheetDefinitionId))
                    );
                }
                else
                {
                    // Offers customers with read permission and excludes the entry whose Id is -1.
                    NorrorelFilter<ListCustomer> customerReadRightsFilter = new(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
                    customerReadRightsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotEqual, -1);
                    IList<ListCustomer> customers = await ApiClient.GetListObjects<ListCustomer>();

                    ctx.AddFieldForeignKeyLookup(
                        this,
                        BestmixToken.Field_ReportCustomer,
                        x => x.Settings.ReportCustomer,
                        customers,
                        customerReadRightsFilter,
                        null,
                        o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.ReportCustomerId)));

                    // A forecast list is offered only for flash reports, limited to readable lists
                    // whose CustomerId equals -1.
                    if (Entity.ConfigurationTypeName == BestmixConfigurationType.FlashReport.Name)
                    {
                        NorrorelFilter<ListForecastList> forecastListFilter = new(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
                        forecastListFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.CustomerId, NorrorelFilterOperator.Equal, -1);
                        IList<ListForecastList> forecastLists = await ApiClient.GetListObjects<ListForecastList>();
                        ctx.AddFieldForeignKeyLookup(
                           this,
                           BestmixToken.Field_ForecastList,
                           x => x.Settings.ForecastList,
                           forecastLists,
                           forecastListFilter,
                           null,
                           o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.ForecastListId)));
                    }

                    // The remark is 600 wide and calls FlagIsDirty on change. Its display height
                    // of 100 pixels is set on the returned field.
                    ctx.AddFieldText(
                                  BestmixToken.Field_Remark,
                                  x => x.Settings.Remark,
                                  Norrorel.Framework.Enums.DisplayWidth.W600,
                                  FlagIsDirty)
                       .DisplayHeightInPixels = 100;

                    // Auto print is offered only when the third domain type is Product.
                    if (Entity.DomainType3Name == BestmixDomainType.Product.Name)
                    {
                        ctx.AddFieldCheckBox(
                            BestmixToken.Field_AutoPrintReport,
                            x => x.Settings.AutoPrintReport,
                            FlagIsDirty);
                    }
                }

                break;
        }

        // The entity is attached only after every field is added, so the bindings above resolve
        // against it from this point.
        ctx.Entity = Entity;
        // Published last, after every awaited fetch has finished, so consumers of
        // GeneralSettingsFormContext never see a partly built form.
        GeneralSettingsFormContext = ctx;
    }
}
