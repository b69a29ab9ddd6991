/*
 * Handles the report-related parts of the configuration settings form. It switches the ingredient
 * print value between site and customer and fills in a default id from shared wizard state. It
 * builds the recipe nutrient deviation report fields. It also refreshes the entity's selected id
 * collections when a nutrient, animal type, allergen or claim selection table is picked. Most
 * handlers write into Entity.Settings and then call backend functions through ExecuteFunction,
 * either to store a foreign key or to fetch the ids a selection table resolves to. Several steps
 * depend on IsOpenedFromWizard and on the type of _sharedState.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// The two flags are set by comparing against the site and customer names. Any other name
    /// leaves both false, and SetDefaultPrintValue then changes nothing. The flags must be set
    /// before that call because it reads them.
    /// </summary>
    private async Task OnPrintValueChanged(string ingredientPrintValueName)
    {
        IsIngredientPrintValueSite = ingredientPrintValueName == BestmixItemReportIngredientPrintValues.SiteValues.Name;
        IsIngredientPrintValueCustomer = ingredientPrintValueName == BestmixItemReportIngredientPrintValues.CustomerValues.Name;
        this.Entity.Settings.ItemReportIngredientsPrintValueName = ingredientPrintValueName;

        await SetDefaultPrintValue();

        // Errors from the previous print value choice are cleared on the entity and, when hosted
        // in a wizard page, on the current page too.
        this.Entity.FieldErrors.Clear();
        if (_parentViewModel is IWizardPageViewModel parentViewModel)
        {
            parentViewModel.Wizard.CurrentPage.Errors.Clear();
        }

        IsDirty = true;
    }

    /// <summary>
    /// Fills a default only when _sharedState is a SharedIngredientItemReportsConfiguration and the
    /// id for the chosen print value is still null. An id already chosen is therefore never
    /// overwritten.
    /// </summary>
    private async Task SetDefaultPrintValue()
    {
        if (_sharedState is SharedIngredientItemReportsConfiguration sharedIngredientItemReportsConfiguration)
        {
            int? printValue;
            if (IsIngredientPrintValueSite && this.Entity.Settings.ItemReportIngredientsSiteId == null)
            {
                // Example: with overlay type Site and OverlayObjectId 12 the result is 12. If
                // OverlayObjectId is null and WdsSiteId is 5, the result is 5. With WdsSiteId 0 it
                // is null. For any other overlay type only WdsSiteId is considered, and only when
                // it is above zero.
                printValue = sharedIngredientItemReportsConfiguration.OverlayTypeName == BestmixOverlayType.Site.Name ? sharedIngredientItemReportsConfiguration.OverlayObjectId ?? (sharedIngredientItemReportsConfiguration.WdsSiteId > 0 ? sharedIngredientItemReportsConfiguration.WdsSiteId : null) : sharedIngredientItemReportsConfiguration.WdsSiteId > 0 ? sharedIngredientItemReportsConfiguration.WdsSiteId : null;
                this.Entity.Settings.ItemReportIngredientsSiteId = printValue;
                // The settings key name and the possibly null id are both sent, so the backend
                // stores the same value just written locally.
                await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, this.Entity, new FunctionArgument().WithString("ItemReportIngredientsSiteId").WithInt(printValue));
            }
            else if (IsIngredientPrintValueCustomer && this.Entity.Settings.ItemReportIngredientsCustomerId == null)
            {
                // Same resolution as the site branch, using the Customer overlay type and
                // WdsCustomerId.
                printValue = sharedIngredientItemReportsConfiguration.OverlayTypeName == BestmixOverlayType.Customer.Name ? sharedIngredientItemReportsConfiguration.OverlayObjectId ?? (sharedIngredientItemReportsConfiguration.WdsCustomerId > 0 ? sharedIngredientItemReportsConfiguration.WdsCustomerId : null) : sharedIngredientItemReportsConfiguration.WdsCustomerId > 0 ? sharedIngredientItemReportsConfiguration.WdsCustomerId : null;
                this.Entity.Settings.ItemReportIngredientsCustomerId = printValue;
                await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, this.Entity, new FunctionArgument().WithString("ItemReportIngredientsCustomerId").WithInt(printValue));
            }
        }
    }

    /// <summary>
    /// Adds, in sequence, the spreadsheet definition lookup, two read-only validation labels, the
    /// nutrient selection table and animal type lookups, and two checkboxes. It ends with a recipe
    /// selection lookup that only shows while the update checkbox is ticked.
    /// </summary>
    private async Task AddRecipeNutrientDeviationReportFields(NorrorelFormContext<Configuration> ctx)
    {
        var spreadsheetDefinitions = await ApiClient.GetListObjects<ListSpreadsheetDefinition>();
        var definitionTypeName = BestmixSpreadsheetDefinitionType.RecipeNutrientDeviation.Name;
        // Limits the lookup to spreadsheet definitions of the recipe nutrient deviation subtype.
        var listFilter = new NorrorelFilter<ListSpreadsheetDefinition>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equals, definitionTypeName);

        ctx.AddFieldForeignKeyLookup<Configuration, ListSpreadsheetDefinition>(
            null,
            this,
            BestmixToken.Field_SpreadsheetDefinition,
            x => x.Settings.SpreadsheetDefinition,
            spreadsheetDefinitions,
            listFilter,
            null,
            o => SetSpreadSheetDefinition(o, nameof(Settings.SpreadsheetDefinitionId)), 
            false);

        ctx.AddFieldText(
                 BestmixToken.UiLabel_Validate,
                 x => x.Settings.RecipeNutrientDeviationReportValidateTypeDisplayValue,
                 displayWidth: DisplayWidth.W6)
            .WithIsReadOnly(true);
        ctx.AddFieldText(
                 BestmixToken.UILabel_With,
                 x => x.Settings.ValidateWithDisplayValue,
                 displayWidth: DisplayWidth.W6)
            .WithIndentation(25.0)
            .WithIsReadOnly(true);
        
        var nutrientSelectionTables = await ApiClient.GetListObjects<ListNutrientSelectionTable>();
        // The filter narrows tables by ownership and read permission; see
        // CreateNutrientSelectionTableFilter.
        var listFilterNutrientSelectionTable = CreateNutrientSelectionTableFilter();
        ctx.AddFieldForeignKeyLookup<Configuration, ListNutrientSelectionTable>(
                 null,
                 this,
                 BestmixToken.Field_NutrientSelectionTable,
                 x => x.Settings.NutrientSelectionTableForFormula,
                 nutrientSelectionTables,
                 listFilterNutrientSelectionTable,
                 null,
                 o => SetSettingsForeignKey(o, nameof(Settings.NutrientSelectionTableForFormulaId)))
            .WithIsRequired(false)
            .WithShowFailureIndicator(true);
        
        var animalTypes = await ApiClient.GetListObjects<ListAnimalType>();
        // Only the image shown in the animal type information dialog depends on whether the form
        // was opened from a wizard.
        var imageValue = IsOpenedFromWizard ? BestmixImage.Report : BestmixImage.Configuration;

        ctx.AddFieldForeignKeyLookup<Configuration, ListAnimalType>(
                null,
                this,
                BestmixToken.UILabel_UseNutrientSelectionOfAnimalType,
                x => x.Settings.AnimalType,
                animalTypes,
                null,
                null,
                o => SetSettingsForeignKey(o, nameof(Settings.AnimalTypeId)))
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(imageValue, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_AnimalType), BestmixToken.Field_WhenNotFilledAnimalTypeInRecipeUsed, this));

        ctx.AddFieldCheckBox(BestmixToken.Field_OnlyShowNutrientsExceedingDeviations, x => x.Settings.OnlyShowNutrientsExceedingDeviations);
        
        // Seeds the backing flag from the stored setting, so the recipe selection lookup's dynamic
        // visibility is correct before the checkbox is ever toggled.
        IsUpdateRecipesWithExceedingDeviationsChecked = Entity.Settings.UpdateRecipesWithExceedingDeviations;
        ctx.AddFieldCheckBox(BestmixToken.UILabel_UpdateRecipesWithExceedingDeviations, x => x.Settings.UpdateRecipesWithExceedingDeviations, x =>
        {
            IsUpdateRecipesWithExceedingDeviationsChecked = x;
            return Task.CompletedTask;
        });

        // Recipe selections come from the client-side list object cache filtered to the recipe
        // selection subtype, not from a fresh API request.
        var selections = ApiClient.ListObjectCache.Get<ListSelection>().Where(x => x.DomainSubTypeName == BestmixSelectionType.RecipeSelection.Name).ToList();
        ctx.AddFieldForeignKeyLookup<Configuration, ListSelection>(
                null,
                this,
                NorrorelTranslateToken.UILabel_Selection,
                x => x.Settings.RecipeSelection,
                selections,
                null,
                null,
                x =>
                {
                    // Only the id is written here; unlike the other lookups, no settings foreign
                    // key call is made.
                    Entity.Settings.RecipeSelectionId = x.Id;
                    return Task.CompletedTask;
                })
            .WithIndentation(25)
            .WithDynamicIsRequired(() => IsSelectionRequired)
            .WithShowFailureIndicator(true)
            .WithDynamicIsVisible(() => IsUpdateRecipesWithExceedingDeviationsChecked);
    }
    
    /// <summary>
    /// Users lacking both full function and full data permission see only tables whose UserId is
    /// their own or null. Every user additionally sees only tables with HasReadPermission true.
    /// </summary>
    private NorrorelFilter<ListNutrientSelectionTable> CreateNutrientSelectionTableFilter()
    {
        var listFilter = new NorrorelFilter<ListNutrientSelectionTable>();
        if (!ClientContext.Permissions.HasFullFunctionPermission && !ClientContext.Permissions.HasFullDataPermission)
        {
            // While impersonating, ownership is checked against the impersonated user id rather
            // than the real login.
            var loggedInUserId = ClientContext.Session.IsRunningInImpersonationMode ?
                ClientContext.Session.LoggedInAsUserId :
                ClientContext.Session.LoggedInUserId;
            listFilter.AddFilterOrFields<int?>(x => x.UserId, [loggedInUserId, null]);
        }

        listFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.Equals, true);

        return listFilter;
    }

    /// <summary>
    /// A non-empty export file unlocks the preview toggle without changing its value. Clearing the
    /// file forces ShowReportPreview back to true and locks the toggle.
    /// </summary>
    private Task OnExportFileEdited(string exportFile)
    {
        if (exportFile.IsNotNullOrEmpty())
        {
            IsShowReportPreviewEnabled = true;
        }
        else
        {
            Entity.Settings.ShowReportPreview = true;
            IsShowReportPreviewEnabled = false;
        }
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// Acts only for item, overview, list and flash report configurations. The intermediate
    /// finisher page with the highest PageIndex receives showReportPreview and its negation. The
    /// Any check guarantees MaxBy has an element.
    /// </summary>
    public static async Task SwitchReportFinisher(IWizardPageContext currentWizard, string configurationTypeName, bool showReportPreview)
    {
        if (configurationTypeName == BestmixConfigurationType.ItemReport.Name ||
            configurationTypeName == BestmixConfigurationType.OverviewReport.Name ||
            configurationTypeName == BestmixConfigurationType.ListReport.Name ||
            configurationTypeName == BestmixConfigurationType.FlashReport.Name)
        {
            var intermediateWizardPages = currentWizard.GetPages<WizardIntermediateFinisherViewModel>();
            if (intermediateWizardPages.Any())
            {
                await intermediateWizardPages.MaxBy(x => x.PageIndex)!.SwitchFinisher(showReportPreview, !showReportPreview);
            }
        }
    }

    /// <summary>
    /// The four setters share one order: store the foreign key, mark the entity dirty, then rebuild
    /// the id collection for the new table.
    /// </summary>
    private async Task SetNutrientSelectionTable(ListNutrientSelectionTable nst, string bindingString, int? nutrientSelectionTableId)
    {
        await SetSettingsForeignKey(nst, bindingString);
        await FlagIsDirty(true);
        await FillObjectCollectionWithNutrientsIds(nutrientSelectionTableId);
    }
    
    /// <summary>
    /// Refills nutrient ids as well, because the nutrient selection request also carries
    /// Entity.Settings.AnimalTypeId, so a new animal type can change the result.
    /// </summary>
    private async Task SetAnimalType(ListAnimalType animalType, string bindingString, int? nutrientSelectionTableId)
    {
        await SetSettingsForeignKey(animalType, bindingString);
        await FlagIsDirty(true);
        await FillObjectCollectionWithNutrientsIds(nutrientSelectionTableId);
    }

    private async Task SetAllergenSelectionTable(ListAllergenSelectionTable ast, string bindingString, int? allergenSelectionTableId)
    {
        await SetSettingsForeignKey(ast, bindingString);
        await FlagIsDirty(true);
        await FillObjectCollectionWithAllergenIds(allergenSelectionTableId);
    }

    private async Task SetClaimSelectionTable(ListClaimSelectionTable cst, string bindingString, int? claimSelectionTableId)
    {
        await SetSettingsForeignKey(cst, bindingString);
        await FlagIsDirty(true);
        await FillObjectCollectionWithClaimIds(claimSelectionTableId);
    }

    /// <summary>
    /// The collection is cleared first, so outside a wizard it is left empty. Unlike the allergen
    /// and claim versions, the request is made even when the table id is null. A null JSON result
    /// becomes an empty list.
    /// </summary>
    private async Task FillObjectCollectionWithNutrientsIds(int? nutrientSelectionTableId)
    {
        Entity.Selections.ObjectCollection2.EntityIds.Clear();
        if (IsOpenedFromWizard)
        {
            var arg = new Domain.FunctionArguments.NutrientSelectionTables.GetNutrientSelectionArg(nutrientSelectionTableId, Entity.Settings.AnimalTypeId);
            var result = await ExecuteFunction(ApiFunction.NutrientSelectionTableGetNutrientSelection, new NutrientSelectionTable(), new FunctionArgument().WithJsonObject(arg));
            var nsNutrientIds = result.Result.Json.FromJson<List<int>>() ?? new List<int>();
            Entity.Selections.ObjectCollection2.EntityIds.AddRange(nsNutrientIds);
        }
    }

    /// <summary>
    /// Allergen ids share ObjectCollection2 with nutrient ids, so picking either replaces the
    /// other's contents.
    /// </summary>
    private async Task FillObjectCollectionWithAllergenIds(int? allergenSelectionTableId)
    {
        Entity.Selections.ObjectCollection2.EntityIds.Clear();
        if (IsOpenedFromWizard && allergenSelectionTableId.HasValue)
        {
            var result = await ExecuteFunction(ApiFunction.GetAllergenSelection, new AllergenSelectionTable(), new FunctionArgument { Int = allergenSelectionTableId.Value });
            var astAllergenIds = result.Result.Json.FromJson<List<int>>();
            Entity.Selections.ObjectCollection2.EntityIds.AddRange(astAllergenIds);
        }
    }

    /// <summary>
    /// Claim ids go to ObjectCollection3 and are fetched only in a wizard with a table id.
    /// </summary>
    private async Task FillObjectCollectionWithClaimIds(int? claimSelectionTableId)
    {
        Entity.Selections.ObjectCollection3.EntityIds.Clear();
        if (IsOpenedFromWizard && claimSelectionTableId.HasValue)
        {
            var result = await ExecuteFunction(ApiFunction.GetClaimSelection, new ClaimSelectionTable(), new FunctionArgument { Int = claimSelectionTableId.Value });
            var cstClaimIds = result.Result.Json.FromJson<List<int>>();
            Entity.Selections.ObjectCollection3.EntityIds.AddRange(cstClaimIds);
        }
    }

    /// <summary>
    /// Builds a fresh context and only then swaps it into CompositionFormContext. Production order
    /// entities use their own field set. Any other entity, including a null Entity, goes through
    /// InitializeData. Entity is attached after the fields are added.
    /// </summary>
    private async Task CreateAndSetCompositionFormContext()
    {
        var ctx = new NorrorelFormContext<Configuration>(null);

        if (Entity?.DomainType2.Name == BestmixDomainType.ProductionOrder.Name)
        {
            CreateCompositionFormContextForProductionOrder(ctx);
        }
        else
        {
            await InitializeData(ctx);
        }

        ctx.Entity = Entity;

        CompositionFormContext = ctx;
    }

    private Task ProductUsePricesOptionChanged(string optionName)
    {
        SetSettingsEnum(optionName, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.ProductUsePricesOptionName));
        // Multiple price lists are shown only for the Current option and only when the base class
        // reports that prices are shown.
        AreMultiplePricelistsVisible = optionName == BestmixProductUsePricesOption.Current.Name && base.ShowPrices;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The three print flags are reset before the new option is stored. The composition form is
    /// then rebuilt, so its fields match the chosen loading sheet option.
    /// </summary>
    private async Task LoadingSheetOptionChanged(string value)
    {
        Entity.Settings.IsPrintTotals = false; 
        Entity.Settings.IsPrintAmounts = false;
        Entity.Settings.IsPrintAccumulatedAmounts = false;
        Entity.Settings.CompositionLoadingSheetOptionName = value;

        await CreateAndSetCompositionFormContext();
    }

}
