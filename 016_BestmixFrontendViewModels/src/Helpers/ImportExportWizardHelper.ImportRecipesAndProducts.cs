/*
 * Runs the import wizards for recipes, products, ration templates, compendium rules and
 * translations. For the four entity kinds, a Show method builds a grid context and hands
 * ShowImportWizard a loader delegate. That loader reads the file through GetEntitiesFromFile and
 * rejects a missing or empty collection. It then registers each parsed item in
 * _sharedState.ImportExportsWithId under a non-positive id and returns grid rows from
 * GetImportEntities. The matching Import method later writes the user's filtered selection back
 * into the shared file before calling the shared Import routine, while translations use their own
 * wizard pages and a log-based result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.Translations;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Bestmix.Frontend.ViewModels.Wizard.Translation;
using Bestmix.ImportExport.Business;
using Bestmix.ImportExport.Domain;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.ImportExportDtos;

namespace Bestmix.Frontend.ViewModels.Helpers;

public partial class ImportExportWizardHelper
{
    #region ImportRecipes

    /// <summary>
    /// The loader is passed as a lambda, so no file is read here; it runs only when the wizard
    /// invokes it with its model, and ExecuteWithErrorHandling wraps that call.
    /// </summary>
    private Task ShowImportRecipesWizard()
    {
        var listContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListRecipe>();
        return ShowImportWizard<ListRecipe>(
            BestmixConfigurationComposedType.ImportRecipes,
            BestmixDomainType.Recipe.Name,
            BestmixToken.UiLabel_ImportRecipes,
            BestmixImage.ImportRecipe,
            listContext,
            model => ExecuteWithErrorHandling(GetRecipesFromFile, model));
    }

    /// <summary>
    /// Returns a result paired with the grid rows; the row list is null whenever the result is an
    /// error.
    /// </summary>
    private async Task<(FrontendTaskResult, List<ListRecipe>?)> GetRecipesFromFile()
    {
        var (result, importRecipes) = await GetEntitiesFromFile<ImportExportRecipes>(BestmixToken.UiLabel_ImportRecipes);

        // An error from reading or parsing the file is passed on unchanged, before the parsed
        // object is touched.
        if(result.IsError)
        {
            return (result, null);
        }

        // The null-forgiving operator relies on a non-error result carrying a parsed file. A null
        // or empty Recipes collection becomes an invalid-structure error whose parameter is the
        // empty-or-invalid-recipes token, titled with the import-recipes label.
        if(importRecipes!.Recipes.IsNullOrEmpty())
        {
            return
                (
                    FrontendTaskResult.Error(
                        BestmixToken.UILabel_ImportFileInvalidStructure.WithParams(
                            BestmixToken.UILabel_ImportFileEmptyOrInvalidRecipes), BestmixToken.UiLabel_ImportRecipes),
                    null
                );
        }

        foreach(var notImportedRecipe in importRecipes.Recipes)
        {
            // Each recipe gets the negated position of its first match in the list as its id. With
            // three distinct recipes, the ids are 0, -1 and -2.
            _sharedState.ImportExportsWithId.Add
                (
                    new ImportExportWithId()
                    {
                        Id = 0 - importRecipes.Recipes.IndexOf(notImportedRecipe),
                        ImportExport = notImportedRecipe
                    }
                );
        }

        // Runs only after the loop, so every recipe from this file is already registered in the
        // shared state when the rows are built.
        var recipes = await GetImportEntities<ListRecipe>();

        return (FrontendTaskResult.Success(), recipes);
    }

    /// <summary>
    /// Replaces the file's Recipes with only the ImportExportRecipe items from the filtered
    /// entities. The file sent by Import therefore holds the user's selection rather than the whole
    /// parsed list. If ImportExportFile is not an ImportExportRecipes, the as-cast yields null and
    /// the assignment throws.
    /// </summary>
    private async Task<FrontendTaskResult> ImportRecipes()
    {
        (_sharedState.ImportExportFile as ImportExportRecipes)!.Recipes 
            = GetFilteredImportEntities().OfType<ImportExportRecipe>().ToList();

        // Supplies the title, success, failure and success-with-comments tokens, plus the
        // operation name string, to the shared Import routine.
        return await Import<ListRecipe>(
           BestmixToken.UiLabel_ImportRecipes,
           BestmixToken.UiLabel_RecipesAreSuccessfullyImported,
           BestmixToken.UiLabel_RecipesAreNotSuccessfullyImported,
           BestmixToken.UiLabel_RecipesSuccessfullyImportedWithComments,
           "ImportRecipes");
    }

    #endregion

    #region ImportProducts

    /// <summary>
    /// Same flow as the recipe wizard, with product types, configuration, token and image; the
    /// loader runs only when the wizard calls it.
    /// </summary>
    private Task ShowImportProductsWizard()
    {
        var listContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListProduct>();
        return ShowImportWizard<ListProduct>(
            BestmixConfigurationComposedType.ImportProducts,
            BestmixDomainType.Product.Name,
            BestmixToken.UiLabel_ImportProducts,
            BestmixImage.ImportProduct,
            listContext,
            model => ExecuteWithErrorHandling(GetProductsFromFile, model));
    }

    /// <summary>
    /// Returns null rows on any error, including an empty or null Products collection.
    /// </summary>
    private async Task<(FrontendTaskResult, List<ListProduct>?)> GetProductsFromFile()
    {
        var (result, importProducts) = await GetEntitiesFromFile<ImportExportProducts>(BestmixToken.UiLabel_ImportProducts);

        if(result.IsError)
        {
            return (result, null);
        }

        // A parsed file without products is reported as an invalid structure, using the
        // empty-or-invalid-products token as the parameter.
        if(importProducts!.Products.IsNullOrEmpty())
        {
            return
                (
                    FrontendTaskResult.Error(
                        BestmixToken.UILabel_ImportFileInvalidStructure.WithParams(
                            BestmixToken.UILabel_ImportFileEmptyOrInvalidProducts), BestmixToken.UiLabel_ImportProducts),
                    null
                );
        }

        // Ids are negated list positions, so the first product gets 0 and the fourth gets -3.
        foreach(var notImportedProduct in importProducts.Products)
        {
            _sharedState.ImportExportsWithId.Add
                (
                    new ImportExportWithId()
                    {
                        Id = 0 - importProducts.Products.IndexOf(notImportedProduct),
                        ImportExport = notImportedProduct
                    }
                );
        }

        // Called after registration so the built rows can cover every product added above.
        var products = await GetImportEntities<ListProduct>();

        return (FrontendTaskResult.Success(), products);
    }

    /// <summary>
    /// Narrows the shared file's Products to the filtered ImportExportProduct entries before
    /// importing. The cast throws if the shared file holds another import type.
    /// </summary>
    private async Task<FrontendTaskResult> ImportProducts()
    {
        (_sharedState.ImportExportFile as ImportExportProducts)!.Products 
            = GetFilteredImportEntities().OfType<ImportExportProduct>().ToList();

        // Product-specific title, outcome tokens and operation name for the shared Import routine.
        return await Import<ListProduct>(
           BestmixToken.UiLabel_ImportProducts,
           BestmixToken.UiLabel_ProductsAreSuccessfullyImported,
           BestmixToken.UiLabel_ProductsAreNotSuccessfullyImported,
           BestmixToken.UiLabel_ProductsSuccessfullyImportedWithComments,
           "ImportProducts");
    }

    #endregion

    #region ImportRationTemplates

    /// <summary>
    /// Ration templates follow the same pattern, with their own list type, configuration key, token
    /// and image.
    /// </summary>
    private Task ShowImportRationTemplatesWizard()
    {
        var listContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListRationTemplate>();
        return ShowImportWizard<ListRationTemplate>(
            BestmixConfigurationComposedType.ImportRationTemplates,
            BestmixDomainType.RationTemplate.Name,
            BestmixToken.UiLabel_ImportRationTemplates,
            BestmixImage.ImportRationTemplate,
            listContext,
            model => ExecuteWithErrorHandling(GetRationTemplatesFromFile, model));
    }

    /// <summary>
    /// Error results carry null rows, so callers must check the result before using the list.
    /// </summary>
    private async Task<(FrontendTaskResult, List<ListRationTemplate>?)> GetRationTemplatesFromFile()
    {
        var (result, importRationTemplates) = await GetEntitiesFromFile<ImportExportRationTemplates>(BestmixToken.UiLabel_ImportRationTemplates);

        if(result.IsError)
        {
            return (result, null);
        }

        // An empty or null RationTemplates collection stops the load with the ration-template
        // variant of the invalid-structure message.
        if(importRationTemplates!.RationTemplates.IsNullOrEmpty())
        {
            return
                (
                    FrontendTaskResult.Error(
                        BestmixToken.UILabel_ImportFileInvalidStructure.WithParams(
                            BestmixToken.UILabel_ImportFileEmptyOrInvalidRationTemplates), BestmixToken.UiLabel_ImportRationTemplates),
                    null
                );
        }

        // Registers each template with id 0 minus its list position, for example -1 for the second
        // entry.
        foreach(var notImportedRationTemplate in importRationTemplates.RationTemplates)
        {
            _sharedState.ImportExportsWithId.Add
                (
                    new ImportExportWithId()
                    {
                        Id = 0 - importRationTemplates.RationTemplates.IndexOf(notImportedRationTemplate),
                        ImportExport = notImportedRationTemplate
                    }
                );
        }

        // Must follow the loop above, since the rows come after every template has been registered
        // in the shared state.
        var rationTemplates = await GetImportEntities<ListRationTemplate>();

        return (FrontendTaskResult.Success(), rationTemplates);
    }

    /// <summary>
    /// Keeps only filtered ImportExportRationTemplate items in the shared file, so unselected
    /// templates are not sent to Import.
    /// </summary>
    private async Task<FrontendTaskResult> ImportRationTemplates()
    {
        (_sharedState.ImportExportFile as ImportExportRationTemplates)!.RationTemplates 
            = GetFilteredImportEntities().OfType<ImportExportRationTemplate>().ToList();

        return await Import<ListRationTemplate>(
           BestmixToken.UiLabel_ImportRationTemplates,
           BestmixToken.UiLabel_RationTemplatesAreSuccessfullyImported,
           BestmixToken.UiLabel_RationTemplatesAreNotSuccessfullyImported,
           BestmixToken.UiLabel_RationTemplatesSuccessfullyImportedWithComments,
           "ImportRationTemplates");
    }

    #endregion

    #region ImportTranslations

    /// <summary>
    /// Translations skip the grid-based import wizard and use the dedicated translation wizard for
    /// the data-language domain type.
    /// </summary>
    private Task ShowImportTranslationWizard()
    {
        return ShowTranslationImportWizard
        (
            BestmixDomainType.DataLanguage.Name,
            BestmixToken.UiLabel_ImportTranslations,
            BestmixImage.ImportTranslations
        );
    }

    /// <summary>
    /// Builds two pages that share _sharedState: file selection first, then an overview that also
    /// receives this helper. The settings key for the wizard comes from the domain type name.
    /// </summary>
    private Task<bool> ShowTranslationImportWizard
    (
        string domainTypeName,
        NorrorelTranslateToken importToken,
        NorrorelImage importImage
    )
    {
        var pages = new List<IWizardPageViewModel>
        {
            new SelectImportFilesTranslationViewModel(_sharedState),
            new ImportTranslationOverviewViewModel(_sharedState, this),
        };

        return ShowWizard
        (
            pages,
            importToken,
            UserSettingKey.GetOrCreateKeyForImportExportWizard(false, domainTypeName),
            importImage
        );
    }

    /// <summary>
    /// Imports the chosen translation files, builds a log header and result from the outcome, and
    /// shows the result message over dialogOwner.
    /// </summary>
    public async Task ImportTranslations(
        List<TranslationMetaFileInfo> files,
        IWizardPageViewModel? dialogOwner)
    {
        // Taken before the import starts, so the log and result report when the import began, in
        // local time.
        var startTime = NorrorelDateTime.UtcNow.ToLocalTime();
        List<string> exportedFilePaths;

        // The using block disposes the busy indicator when the awaited import finishes or throws.
        using(new BusyIndicator(_ownerViewModel))
        {
            exportedFilePaths = await TranslationFileSystemHelper.ImportTranslations(files, ApiClient);
        }

        var clientContext = ClientContext;
        var session = clientContext.Session;

        // The header lists the start time and user name. It also lists only the paths of files
        // marked CanImport, one per line, and the number of returned paths. For two importable
        // files and three returned paths, the last parameter is "3".
        var log =
            BestmixToken.UiLabel_ImportLogHeader.WithParams(
                startTime.ToString(),
                session.UserFullname,
                string.Join("\n", files.Where(file => file.CanImport).Select(file => file.Path)),
                exportedFilePaths.Count.ToString());

        // True if at least one file reports ImportCompleted; false for an empty file list.
        var importCompleted = files.Any(file => file.ImportCompleted);

        // ToList hands CreateResult a new list holding the returned paths, together with the
        // timing, log and completion flag.
        var frontendResult
            = CreateResult(
                BestmixToken.UiLabel_ImportTranslations,
                BestmixToken.UiLabel_ImportTranslationsSuccess,
                BestmixToken.UiLabel_ImportTranslationsNoSuccess,
                BestmixToken.UiLabel_ImportTranslationsNotFullySuccess,
                "ImportTranslations",
                startTime, 
                log, 
                exportedFilePaths.ToList(), 
                importCompleted);
        
        // The message is shown over the given wizard page; dialogOwner may be null.
        ShowMessage(dialogOwner, frontendResult);
    }

    #endregion

    #region ImportCompendiumRule

    /// <summary>
    /// Compendium rules use the common import wizard, with the rule list type, configuration key,
    /// token and image.
    /// </summary>
    private Task ShowImportCompendiumRulesWizard()
    {
        var listContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListCompendiumRule>();
        return ShowImportWizard<ListCompendiumRule>(
            BestmixConfigurationComposedType.ImportCompendiumRules,
            BestmixDomainType.CompendiumRule.Name,
            BestmixToken.UiLabel_ImportCompendiumRules,
            BestmixImage.ImportCompendiumRule,
            listContext,
            model => ExecuteWithErrorHandling(GetCompendiumRulesFromFile, model));
    }

    /// <summary>
    /// Error results return null rows, matching the other entity loaders.
    /// </summary>
    private async Task<(FrontendTaskResult, List<ListCompendiumRule>?)> GetCompendiumRulesFromFile()
    {
        var (result, importCompendiumRules) = await GetEntitiesFromFile<ImportExportCompendiumRules>(BestmixToken.UiLabel_ImportCompendiumRules);

        if(result.IsError)
        {
            return (result, null);
        }

        // A file with no compendium rules gives an invalid-structure error with the
        // compendium-rule parameter token.
        if(importCompendiumRules!.CompendiumRules.IsNullOrEmpty())
        {
            return
                (
                    FrontendTaskResult.Error(
                        BestmixToken.UILabel_ImportFileInvalidStructure.WithParams(
                            BestmixToken.UILabel_ImportFileEmptyOrInvalidCompendiumRules), BestmixToken.UiLabel_ImportCompendiumRules),
                    null
                );
        }

        // Each rule's id is 0 minus its list position, so three rules get 0, -1 and -2.
        foreach(var notImportedRule in importCompendiumRules.CompendiumRules)
        {
            _sharedState.ImportExportsWithId.Add
                (
                    new ImportExportWithId()
                    {
                        Id = 0 - importCompendiumRules.CompendiumRules.IndexOf(notImportedRule),
                        ImportExport = notImportedRule
                    }
                );
        }

        // Rows are requested only after every rule has been registered in the shared state.
        var rules = await GetImportEntities<ListCompendiumRule>();

        return (FrontendTaskResult.Success(), rules);
    }

    /// <summary>
    /// Writes the filtered ImportExportCompendiumRule items back into the shared file, then runs
    /// the shared Import with rule-specific tokens. The cast throws if another file type is loaded.
    /// </summary>
    private async Task<FrontendTaskResult> ImportCompendiumRules()
    {
        (_sharedState.ImportExportFile as ImportExportCompendiumRules)!.CompendiumRules 
            = GetFilteredImportEntities().OfType<ImportExportCompendiumRule>().ToList();

        return await Import<ListCompendiumRule>(
           BestmixToken.UiLabel_ImportCompendiumRules,
           BestmixToken.UiLabel_CompendiumRulesAreSuccessfullyImported,
           BestmixToken.UiLabel_CompendiumRulesAreNotSuccessfullyImported,
           BestmixToken.UiLabel_CompendiumRulesSuccessfullyImportedWithComments,
           "ImportCompendiumRules");
    }

    #endregion
}
