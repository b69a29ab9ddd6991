/*
 * Builds the lookup fields of the configuration edit form. Each list is fetched through ApiClient
 * and, for folders, templates and statuses, narrowed by a Create-permission check in Permissions.
 * It is then registered on the form context as a foreign-key or enum lookup. Whether a field is
 * required or visible is tied to lambdas over view-model properties, so it can change after setup.
 * The recipe status field exists only when the recipe-status app setting is on.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// Awaits each list fetch in turn. The fields are added to ctx in the order they are registered
    /// here.
    /// </summary>
    private async Task OnInitializing(EditorBase<Configuration> model, FormContext<Configuration> ctx)
    {
        // Fetched once and split in memory into product and recipe folders below, so only one
        // request covers both folder lookups.
        var listFolders = await ApiClient.GetListObjects<ListFolder>();

        // ------------------------------------------------------------
        // >>> Array of product folders
        var allProdFolders = listFolders
            .Where(x => x.DomainTypeName == BestmixDomainType.Product.Name)
            .ToList();

        // Narrows the product folders to those that pass the Create check for the Product domain
        // type, matched on each folder's FolderId. Folders that fail it never reach the lookup.
        var productFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(
            allProdFolders,
            BestmixDomainType.Product,
            nameof(ListFolder.FolderId),
            EntityPermission.Create,
            fastCheckSecurityValues: null,
            usePermissionAssignments: true);

        // This filter goes to the lookup together with the already narrowed list. It compares
        // DomainTypeName with the member name string, while the Where above compares it with the
        // Name value.
        var prodFolderFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, nameof(BestmixDomainType.Product));

        // ------------------------------------------------------------
        // >>> Array of recipe folders
        var allRecFolders = listFolders
            .Where(x => x.DomainTypeName == BestmixDomainType.Recipe.Name)
            .ToList();

        var recipeFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(
            allRecFolders,
            BestmixDomainType.Recipe,
            nameof(ListFolder.FolderId),
            EntityPermission.Create,
            fastCheckSecurityValues: null,
            usePermissionAssignments: true);

        var recipeFolderFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, nameof(BestmixDomainType.Recipe));

        // ------------------------------------------------------------
        // >>> Array of Recipe Templates
        var allRecipeTemplates = await ApiClient.GetListObjects<ListRecipeTemplate>();

        // Recipe templates are not split by sub-type here. The absolute and percentual lookups
        // below share this one permitted list and differ only by the filter each receives.
        var recipeTemplates = Permissions.FilterForGivenDomainTypeSecurityProperty(
            allRecipeTemplates,
            BestmixDomainType.Recipe,
            nameof(ListRecipeTemplate.TemplateId),
            EntityPermission.Create,
            fastCheckSecurityValues: null,
            usePermissionAssignments: true);

        // Keeps a lookup to templates whose DomainSubTypeName equals the absolute sub-type's
        // member name. The next line does the same for percentual.
        var absoluteRecipeTemplateFilter = new NorrorelFilter<ListRecipeTemplate>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, nameof(BestmixDomainSubType.AbsoluteRecipe));
        var percentualRecipeTemplateFilter = new NorrorelFilter<ListRecipeTemplate>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, nameof(BestmixDomainSubType.PercentualRecipe));

        // >>> Templates and folders for new products and recipes
        ctx.AddFieldForeignKeyLookup(x => x.Settings.ImportProductFolder, productFolders, prodFolderFilter, BestmixToken.Field_FolderForNewProducts)
           .WithDynamicIsRequired(() => FieldIsRequiredWizard);

        // ------------------------------------------------------------
        // >>> Array of product master templates
        var allProductMasterTemplates = await ApiClient.GetListObjects<ListProductMasterTemplate>();

        var productMasterTemplates = Permissions.FilterForGivenDomainTypeSecurityProperty(
            allProductMasterTemplates,
            BestmixDomainType.ProductMaster,
            nameof(ListProductMasterTemplate.TemplateId),
            EntityPermission.Create,
            fastCheckSecurityValues: null,
            usePermissionAssignments: true);

        // Product master templates are checked against the ProductMaster domain type and keyed by
        // TemplateId. A null filter shows every permitted template.
        ctx.AddFieldForeignKeyLookup(x => x.Settings.ImportNewProductMasterTemplate, productMasterTemplates, null, BestmixToken.UILabel_TemplateForNewProducts)
           .WithDynamicIsRequired(() => FieldIsRequiredWizard);

        // Required only while FieldIsRequiredWizard returns true. The lambda is evaluated on
        // demand, so later changes to that property take effect without re-registering.
        ctx.AddFieldForeignKeyLookup(x => x.Settings.ImportRecipeFolder, recipeFolders, recipeFolderFilter, BestmixToken.Field_FolderForNewRecipes)
           .WithDynamicIsRequired(() => FieldIsRequiredWizard);

        // Never required. It shows only while ShowAbsoluteRecipeTemplate is true, and the
        // percentual field below follows ShowPercentualRecipeTemplate the same way.
        ctx.AddFieldForeignKeyLookup(x => x.Settings.ImportNewAbsoluteRecipeTemplate, recipeTemplates, absoluteRecipeTemplateFilter, BestmixToken.UILabel_TemplateForNewAbsoluteRecipes)
           .WithIsRequired(isRequired: false)
           .WithDynamicIsVisible(() => ShowAbsoluteRecipeTemplate);

        ctx.AddFieldForeignKeyLookup(x => x.Settings.ImportNewPercentualRecipeTemplate, recipeTemplates, percentualRecipeTemplateFilter, BestmixToken.UILabel_TemplateForNewPercentualRecipes)
           .WithIsRequired(isRequired: false)
           .WithDynamicIsVisible(() => ShowPercentualRecipeTemplate);

        // ------------------------------------------------------------
        // >>> Array of animal types
        var allAnimalTypes = await ApiClient.GetListObjects<ListAnimalType>();

        // Picked once at initialisation: the ImportProduct image when opened from the wizard,
        // otherwise the Configuration image. It is reused for the status field's information
        // dialog.
        var animalImageName = (IsOpenedFromWizard) ? (BestmixImage.ImportProduct) : (BestmixImage.Configuration);

        // Animal types get no permission filtering. The field shows only while CreateNew is true,
        // and AnimalTypeIsRequired decides whether it must be filled.
        ctx.AddFieldForeignKeyLookup(x => x.Settings.AnimalType, allAnimalTypes, null, BestmixToken.Field_AnimalType)
           .WithDynamicIsRequired(() => AnimalTypeIsRequired)
           .WithDynamicIsVisible(() => CreateNew)
           .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(animalImageName, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_AnimalType), BestmixToken.Tooltip_AnimalTypeWillBeAssignedToNewProductsAndRecipes, this));

        // When the setting is off, no ImportStatus field is registered at all.
        if (_appSettings.UseRecipeStatuses)
        {
            // Statuses
            var allStatuses = await ApiClient.GetListObjects<ListStatus>();
            // Reduces the list to recipe statuses before the permission check, so other status
            // types can never appear in the lookup.
            allStatuses = allStatuses.Where(x => x.DomainSubTypeName == BestmixStatusType.RecipeStatus.Name).ToList();

            var recipeStatuses = Permissions.FilterForGivenDomainTypeSecurityProperty(
                allStatuses,
                BestmixDomainType.Recipe,
                nameof(ListStatus.StatusId),
                EntityPermission.Create,
                fastCheckSecurityValues: null,
                usePermissionAssignments: true);

            var recipeStatusFilter = new NorrorelFilter<ListStatus>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, nameof(BestmixStatusType.RecipeStatus));

            // Visible under the same CreateNew condition as the animal type. Its information
            // dialog uses the image chosen above.
            ctx.AddFieldForeignKeyLookup(x => x.Settings.ImportStatus, recipeStatuses, null, BestmixToken.Field_StatusForNewRecipes)
               .WithDynamicIsRequired(() => StatusIsRequired)
               .WithDynamicIsVisible(() => CreateNew)
               .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(animalImageName, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_Status), BestmixToken.Tooltip_StatusWillBeAssignedToNewRecipes, this));
        }

        // A deferred query. It is enumerated again by each Contains call in the constraint list
        // below.
        var importConstraintTypeList = BestmixFormulaMaterialConstraintType.GetForImport().
            Select(x => x.Name);

        // Falls back to an empty string when the unit system, its composition unit or the
        // description is null.
        var customIsFixed = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
        // Registration must run before the tracker is read with this helper's Token below. Without
        // it, that lookup has nothing registered under the token.
        var constraintHelper = new FormulaTranslatedEnumHelper(false, customIsFixed, string.Empty, true);
        constraintHelper.RegisterTranslatedFormulaMaterialConstraintEnums();

        // Sorted by DisplaySequence, then any type whose Name is among the import types is
        // dropped. For example, if GetForImport yields two names, those two entries are missing
        // from the field.
        var productConstraintList = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintTypes(constraintHelper.Token).OrderBy(x => x.DisplaySequence).Where(x => !importConstraintTypeList.Contains(x.Name)).ToList();

        ctx.AddFieldEnumLookup(BestmixToken.UiLabel_MaterialConstraintType, x => x.Settings.MaterialConstraintTypeName, productConstraintList)
           .WithDynamicIsVisible(() => ShowProductMaterialConstraintType);

        // Unit systems are passed in unfiltered. The lookup's filter keeps only entries whose
        // HasReadPermission is true, and WithHideClear(true) is applied to the field.
        var allUnitSystems = await ApiClient.GetListObjects<ListUnitSystem>();
        var hasReadAccessFilter = new NorrorelFilter<ListUnitSystem>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);

        ctx.AddFieldForeignKeyLookup(x => x.Settings.UnitSystem, allUnitSystems, hasReadAccessFilter, BestmixToken.Field_UnitSystem).WithDynamicIsRequired(() => UnitSystemRequired)
            .WithDynamicIsVisible(() => ShowUnitSystem).WithHideClear(true);
    }
}
