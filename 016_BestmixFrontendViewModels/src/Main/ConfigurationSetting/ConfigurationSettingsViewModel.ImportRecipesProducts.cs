/*
 * Builds the settings tabs of the recipe import and product import configuration forms. Each
 * builder fetches list objects through ApiClient, narrows most of them with Permissions, and adds
 * lookup and check box fields to the form context. Each field's visibility and required state come
 * from view-model flags passed as lambdas, so they are read again whenever the form asks rather
 * than fixed at build time. Both tabs reuse AddRecipeCreationFields for the folder, templates,
 * animal type and status of new recipes, and both end with AddImportUnitSystemField. The
 * translated material constraint types are split between the tabs: the recipe tab offers the types
 * returned by GetForImport, and the product tab offers all the others.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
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
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// Settings tab of the recipe import: where and how new recipes are created, which parts of
    /// existing recipes are updated, and how the file's constraints and analysis are read. Only
    /// folders, templates and statuses the user may create recipes with are offered.
    /// </summary>
    private async Task AddFieldsToSettingsTabForImportRecipesConfiguration(NorrorelFormContext<Configuration> ctx)
    {
        // ToList is needed because the fetched sequence is reassigned to the permission-filtered
        // result on the next line.
        var sites = (await ApiClient.GetListObjects<ListSite>()).ToList();
        // Sites need only Read permission on SiteId. The folders, templates and statuses further
        // down are filtered with Create permission.
        sites = Permissions.FilterForGivenDomainTypeSecurityProperty(sites, Entity.DomainType, "SiteId", EntityPermission.Read);
        var siteFilter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.GreaterThan, -1);
        // The string "SiteId" tells SetSettingsForeignKey which settings key gets the chosen site.
        // ShowSite and SiteIsRequired are evaluated dynamically, so the field can appear or become
        // mandatory without rebuilding the form.
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Site, x => x.Settings.Site, sites, siteFilter, null, o => SetSettingsForeignKey(o, "SiteId"))
            .WithDynamicIsVisible(() => ShowSite)
            .WithDynamicIsRequired(() => SiteIsRequired);

        // The recipe-creation fields added next are visible only through CreateNew, and
        // CreateNewChanged runs whenever this box is toggled.
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_CreateNewRecipe, x => x.Settings.ImportCreateNew, CreateNewChanged);
        // The creation fields are added right after the check box and indented by 25, so they
        // appear as its sub-options.
        await AddRecipeCreationFields(ctx, BestmixImage.ImportRecipe, BestmixToken.Tooltip_AnimalTypeWillBeAssignedToNewRecipes);

        // The information dialogs show the import-recipe image when the form is opened from the
        // wizard, and the configuration image otherwise.
        var tokenImage = IsOpenedFromWizard ? BestmixImage.ImportRecipe : BestmixImage.Configuration;
        ctx.AddFieldCheckBox(BestmixToken.UILabel_UpdateGeneralData, x => x.Settings.ImportUpdateGeneralData)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(tokenImage,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UILabel_UpdateGeneralData), BestmixToken.Tooltip_UpdateGeneralDataRecipe, this));
        // Only this update check box reports its change through OnUpdateExistingItemsChanged,
        // passing the settings property name. The other update check boxes use FlagIsDirty.
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_UpdateParameters, x => x.Settings.ImportUpdateParameter,
                o => OnUpdateExistingItemsChanged(o, nameof(Configuration.Settings.ImportUpdateParameter)))
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(tokenImage,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UiLabel_UpdateParameters), BestmixToken.Tooltip_UpdateParametersRecipe, this))
            .WithDynamicIsVisible(() => ImportParameterSettingsAreVisible);
        // This field is indented and shares the ImportParameterSettingsAreVisible flag with the
        // parameters box. It therefore shows and hides together with that box.
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeleteParameterValuesBeforeUpdate, x => x.Settings.DeleteParameterValuesBeforeUpdate, FlagIsDirty)
            .WithIndentation(25)
            .WithDynamicIsVisible(() => ImportParameterSettingsAreVisible);
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_UpdateComposition, x => x.Settings.ImportUpdateComposition, FlagIsDirty)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(tokenImage,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UiLabel_UpdateComposition), BestmixToken.Tooltip_UpdateComposition, this));
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_UpdateConstraints, x => x.Settings.ImportUpdateConstraints, FlagIsDirty)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(tokenImage,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UiLabel_UpdateConstraints), BestmixToken.Tooltip_UpdateConstraints, this))
            .WithDynamicIsVisible(() => ShowUpdateConstraints);

        // The version check box is added or left out once, when the tab is built; it is not
        // toggled dynamically like the other fields.
        if (_appSettings.UseRecipeVersions)
        {
            ctx.AddFieldCheckBox(BestmixToken.UiLabel_SetVersionAsDefault, x => x.Settings.ImportSetVersionAsDefault, FlagIsDirty);
        }

        // Only the constraint types allowed for import are offered, in their display order.
        var importConstraintTypeNames = BestmixFormulaMaterialConstraintType.GetForImport().Select(x => x.Name).ToList();
        // Filtering by name keeps the DisplaySequence order of the translated list. A type missing
        // from GetForImport is simply not offered here.
        var constraintTypes = GetTranslatedMaterialConstraintTypes().Where(x => importConstraintTypeNames.Contains(x.Name)).ToList();
        // This lookup writes through SetRecipeMaterialConstraintType, whereas the product tab
        // writes the same property through SetSettingsEnum.
        ctx.AddFieldEnumLookup<Configuration, BestmixFormulaMaterialConstraintType>(BestmixToken.UiLabel_MaterialConstraintType, x => x.Settings.MaterialConstraintTypeName, constraintTypes,
                SetRecipeMaterialConstraintType, DisplayWidth.Width300)
            .WithDynamicIsVisible(() => ShowRecipeMaterialConstraintType);
        // This field offers every ConstraintsInFile value and is indented under the constraint
        // type lookup. ShowConstraintsInFile alone decides whether it is visible.
        ctx.AddFieldEnumLookup<Configuration, BestmixRecipeConstraintsInFileType>(BestmixToken.UiLabel_ConstraintsInFile, x => x.Settings.ImportRecipeConstraintsInFileTypeName, BestmixRecipeConstraintsInFileType.GetAll(),
                o => SetSettingsEnum(o, nameof(Configuration.Settings.ImportRecipeConstraintsInFileTypeName)), DisplayWidth.Width300)
            .WithIndentation(25)
            .WithDynamicIsVisible(() => ShowConstraintsInFile);
        // The choices come from FormulaNutrientConstraintHelper.GetIngredientTypes, and the chosen
        // value is stored as AnalysisBaseName.
        ctx.AddFieldEnumLookup<Configuration, BestmixFormulaNutrientValueType>(BestmixToken.UiLabel_NutrientConstraintType, x => x.Settings.AnalysisBaseName, FormulaNutrientConstraintHelper.GetIngredientTypes(),
                o => SetSettingsEnum(o, nameof(Configuration.Settings.AnalysisBaseName)), DisplayWidth.Width300)
            .WithDynamicIsVisible(() => ShowRecipeNutrientConstraintType);

        // Awaited last, so the unit system is the final field of the tab.
        await AddImportUnitSystemField(ctx);
    }

    /// <summary>
    /// Settings tab of the product import: the folder and product master template for new
    /// products, the recipe fields for the recipes created with them, the material constraint type
    /// of the file and the unit system.
    /// </summary>
    private async Task AddFieldsToSettingsTabForImportProductsConfiguration(NorrorelFormContext<Configuration> ctx)
    {
        // Folders are first narrowed locally to the product domain type, then to those the user
        // may create in. The lookup filter also matches on the product domain type name.
        var productFolders = (await ApiClient.GetListObjects<ListFolder>()).Where(x => x.DomainTypeName == BestmixDomainType.Product.Name).ToList();
        productFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(productFolders, BestmixDomainType.Product, "FolderId", EntityPermission.Create);
        var productFolderFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, nameof(BestmixDomainType.Product));
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_FolderForNewProducts, x => x.Settings.ImportProductFolder, productFolders, productFolderFilter, null,
                o => SetSettingsForeignKey(o, "ImportProductFolderId"))
            .WithDynamicIsRequired(() => FieldIsRequiredWizard);

        // Templates are checked against the ProductMaster domain type, not Product, under the
        // TemplateId property.
        var productMasterTemplates = await ApiClient.GetListObjects<ListProductMasterTemplate>();
        productMasterTemplates = Permissions.FilterForGivenDomainTypeSecurityProperty(productMasterTemplates, BestmixDomainType.ProductMaster, "TemplateId", EntityPermission.Create);
        // This lookup passes no filter, so every permitted template is offered. Like the folder
        // above, it is required only while FieldIsRequiredWizard is true.
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UILabel_TemplateForNewProducts, x => x.Settings.ImportNewProductMasterTemplate, productMasterTemplates, null, null,
                o => SetSettingsForeignKey(o, "ImportNewProductMasterTemplateId"))
            .WithDynamicIsRequired(() => FieldIsRequiredWizard);

        // The product image and product tooltip are passed, so the shared animal type dialog
        // refers to both new products and new recipes.
        await AddRecipeCreationFields(ctx, BestmixImage.ImportProduct, BestmixToken.Tooltip_AnimalTypeWillBeAssignedToNewProductsAndRecipes);

        // Products take the constraint types that are not reserved for the recipe import.
        var importConstraintTypeNames = BestmixFormulaMaterialConstraintType.GetForImport().Select(x => x.Name).ToList();
        // This is the complement of the recipe tab. A type named by GetForImport appears only in
        // the recipe lookup, and any other type appears only here.
        var constraintTypes = GetTranslatedMaterialConstraintTypes().Where(x => !importConstraintTypeNames.Contains(x.Name)).ToList();
        ctx.AddFieldEnumLookup<Configuration, BestmixFormulaMaterialConstraintType>(BestmixToken.UiLabel_MaterialConstraintType, x => x.Settings.MaterialConstraintTypeName, constraintTypes,
                o => SetSettingsEnum(o, nameof(Configuration.Settings.MaterialConstraintTypeName)), DisplayWidth.Width300)
            .WithDynamicIsVisible(() => ShowProductMaterialConstraintType);

        await AddImportUnitSystemField(ctx);
    }

    /// <summary>
    /// The folder, templates, animal type and status given to recipes created by an import. The
    /// folder and animal type are shown only while new items are created.
    /// </summary>
    private async Task AddRecipeCreationFields(NorrorelFormContext<Configuration> ctx, NorrorelImage wizardImage, NorrorelTranslateToken animalTypeInformation)
    {
        // Same pattern as the product folders: filter by domain type name, then by Create
        // permission on FolderId.
        var recipeFolders = (await ApiClient.GetListObjects<ListFolder>()).Where(x => x.DomainTypeName == BestmixDomainType.Recipe.Name).ToList();
        recipeFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(recipeFolders, BestmixDomainType.Recipe, "FolderId", EntityPermission.Create);
        var recipeFolderFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, nameof(BestmixDomainType.Recipe));
        // Visible only while CreateNew is true; required only while FieldIsRequiredWizard is true.
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_FolderForNewRecipes, x => x.Settings.ImportRecipeFolder, recipeFolders, recipeFolderFilter, null,
                o => SetSettingsForeignKey(o, "ImportRecipeFolderId"))
            .WithDynamicIsRequired(() => FieldIsRequiredWizard)
            .WithDynamicIsVisible(() => CreateNew)
            .WithIndentation(25);

        // Absolute and percentual templates share one permitted list; each lookup offers its own
        // subtype.
        var recipeTemplates = await ApiClient.GetListObjects<ListRecipeTemplate>();
        // Both template lookups receive the same permitted list; each lookup's filter picks its
        // own subtype.
        recipeTemplates = Permissions.FilterForGivenDomainTypeSecurityProperty(recipeTemplates, BestmixDomainType.Recipe, "TemplateId", EntityPermission.Create);
        var absoluteFilter = new NorrorelFilter<ListRecipeTemplate>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, nameof(BestmixRecipeSubType.AbsoluteRecipe));
        var percentualFilter = new NorrorelFilter<ListRecipeTemplate>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, nameof(BestmixRecipeSubType.PercentualRecipe));
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UILabel_TemplateForNewAbsoluteRecipes, x => x.Settings.ImportNewAbsoluteRecipeTemplate, recipeTemplates, absoluteFilter, null,
                o => SetSettingsForeignKeyRecipeTemplate(o, "ImportNewAbsoluteRecipeTemplateId"))
            .WithDynamicIsRequired(() => AbsoluteRecipeTemplateIsRequired)
            .WithDynamicIsVisible(() => ShowAbsoluteRecipeTemplate)
            .WithIndentation(25);
        // The percutal template is never required, and WithIsRequired(false) sets that once rather
        // than through a dynamic flag.
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UILabel_TemplateForNewPercentualRecipes, x => x.Settings.ImportNewPercentualRecipeTemplate, recipeTemplates, percentualFilter, null,
                o => SetSettingsForeignKeyRecipeTemplate(o, "ImportNewPercentualRecipeTemplateId"))
            .WithIsRequired(false)
            .WithDynamicIsVisible(() => ShowPercentualRecipeTemplate)
            .WithIndentation(25);

        // wizardImage is the caller's image: ImportRecipe from the recipe tab, ImportProduct from
        // the product tab.
        var tokenImage = IsOpenedFromWizard ? wizardImage : BestmixImage.Configuration;
        var animalTypes = await ApiClient.GetListObjects<ListAnimalType>();
        // The animal type list is passed exactly as fetched, without a Permissions call. Its
        // required state follows AnimalTypeIsRequired.
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_AnimalType, x => x.Settings.AnimalType, animalTypes, null, null,
                o => SetSettingsForeignKey(o, "AnimalTypeId"))
            .WithDynamicIsRequired(() => AnimalTypeIsRequired)
            .WithDynamicIsVisible(() => CreateNew)
            .WithIndentation(25)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(tokenImage,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_AnimalType), animalTypeInformation, this));

        // The status field exists only when recipe statuses are enabled.
        if (_appSettings.UseRecipeStatuses)
        {
            // Statuses are narrowed to the recipe-status subtype, then to those the user may
            // create recipes with under StatusId.
            var statuses = (await ApiClient.GetListObjects<ListStatus>()).Where(x => x.DomainSubTypeName == BestmixStatusType.RecipeStatus.Name).ToList();
            statuses = Permissions.FilterForGivenDomainTypeSecurityProperty(statuses, BestmixDomainType.Recipe, "StatusId", EntityPermission.Create);
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_StatusForNewRecipes, x => x.Settings.ImportStatus, statuses, null, null,
                    o => SetSettingsForeignKey(o, "ImportStatusId"))
                .WithDynamicIsRequired(() => StatusIsRequired)
                .WithDynamicIsVisible(() => CreateNew)
                .WithIndentation(25)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(tokenImage,
                    BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_Status), BestmixToken.Tooltip_StatusWillBeAssignedToNewRecipes, this));
        }
    }

    /// <summary>
    /// The material constraint types translated for the composition unit, in display order.
    /// </summary>
    private List<BestmixFormulaMaterialConstraintType> GetTranslatedMaterialConstraintTypes()
    {
        // When the unit system or its composition unit is null, the null-conditional chain passes
        // an empty description instead of throwing.
        var tokenHelper = new FormulaTranslatedEnumHelper(false, _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty, string.Empty, true);
        // The enums must be registered before the tracker is asked for the helper's token.
        tokenHelper.RegisterTranslatedFormulaMaterialConstraintEnums();
        // The result is ordered by DisplaySequence. Both tabs filter this list by name, so they
        // keep that order.
        return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintTypes(tokenHelper.Token)
            .OrderBy(x => x.DisplaySequence).ToList();
    }

    /// <summary>
    /// Unit system of the file; only unit systems the user can read are offered.
    /// </summary>
    private async Task AddImportUnitSystemField(NorrorelFormContext<Configuration> ctx)
    {
        // Unit systems are not passed through Permissions. The lookup filter on the next line
        // narrows them by their own HasReadPermission flag instead.
        var unitSystems = await ApiClient.GetListObjects<ListUnitSystem>();
        var unitSystemFilter = new NorrorelFilter<ListUnitSystem>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
        // WithHideClear(true) removes the clear action, so the user can switch to another unit
        // system but cannot empty the lookup from it.
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_UnitSystem, x => x.Settings.UnitSystem, unitSystems, unitSystemFilter, null,
                o => SetSettingsForeignKey(o, "UnitSystemId"))
            .WithDynamicIsRequired(() => UnitSystemRequired)
            .WithDynamicIsVisible(() => ShowUnitSystem)
            .WithHideClear(true);
    }
}
