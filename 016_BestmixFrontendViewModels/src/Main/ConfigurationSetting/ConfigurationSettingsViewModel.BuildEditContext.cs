/*
 * Builds the edit form for a recipe-import configuration. It loads lookup lists through the API
 * client, narrows most of them by the user's permissions, and adds each field to the form context
 * in display order. Visibility, required and enabled states are passed as lambdas over view-model
 * properties rather than fixed values, and change callbacks such as CreateNewChanged and
 * ResetReferenceValues are attached to some fields. Status and default-version fields are added
 * only when the matching app settings are switched on.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    protected override async Task BuildEditContext(NorrorelFormContextBuilder<Configuration> ctx)
    {
        // Folders are narrowed twice: first to the recipe domain type by name, then to those whose
        // FolderId passes the Update permission check for recipes.
        var recipeFolders = (await ApiClient.GetListObjects<ListFolder>()).ToList()
            .Where(x => x.DomainTypeName == BestmixDomainType.Recipe.Name).ToList();
        recipeFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(recipeFolders,
            BestmixDomainType.Recipe, nameof(ListFolder.FolderId), EntityPermission.Update);

        // This filter is handed to the lookup in addition to the pre-filtered list and matches the
        // domain type name against the Recipe member name.
        var recipeFolderFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName,
            NorrorelFilterOperator.Equal, nameof(BestmixDomainType.Recipe));

        // One template list serves both template lookups. The two filters below split it by
        // subtype, so each lookup shows only absolute or only percentual templates.
        var templates = await ApiClient.GetListObjects<ListRecipeTemplate>();
        templates = Permissions.FilterForGivenDomainTypeSecurityProperty(templates,
            BestmixDomainType.Recipe, nameof(ListRecipe.TemplateId), EntityPermission.Update);

        var filterAbsolute = new NorrorelFilter<ListRecipeTemplate>(x => x.DomainSubTypeName,
            NorrorelFilterOperator.Equal, nameof(FormulaDomainSubType.AbsoluteRecipe));

        var filterPercentual = new NorrorelFilter<ListRecipeTemplate>(x => x.DomainSubTypeName,
            NorrorelFilterOperator.Equal, nameof(FormulaDomainSubType.PercentualRecipe));

        // Sites are checked against the configuration's own domain type with Read permission,
        // unlike folders and templates, which are checked against the recipe type with Update.
        var sites = await ApiClient.GetListObjects<ListSite>();
        sites = Permissions.FilterForGivenDomainTypeSecurityProperty(sites, Entity.DomainType,
            nameof(ListSite.SiteId), EntityPermission.Read);

        // Any site with an Id of 0 or more passes this filter. WithHideClear removes the clear
        // option, so a chosen site can be changed but not emptied.
        var filterSite = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.GreatherThan, -1);
        ctx.AddFieldForeignKeyLookup(nameof(Configuration.Settings.Site), BestmixToken.Field_Site, sites,
            filterSite)
            .WithDynamicIsVisible(() => ShowSite)
            .WithDynamicIsRequired(() => SiteIsRequired)
            .WithHideClear();

        // CreateNewChanged runs when this box is toggled. The folder, animal type and status
        // fields below are visible only while CreateNew is true.
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_CreateNewRecipe,
            x => x.Settings.ImportCreateNew, CreateNewChanged);

        ctx.AddFieldForeignKeyLookup(nameof(Configuration.Settings.ImportRecipeFolder),
            BestmixToken.Field_FolderForNewRecipes, recipeFolders, recipeFolderFilter)
            .WithDynamicIsRequired(() => FieldIsRequiredWizard)
            .WithDynamicIsVisible(() => CreateNew)
            .WithIndentation(25);

        ctx.AddFieldForeignKeyLookup(nameof(Configuration.Settings.ImportNewAbsoluteRecipeTemplate),
            BestmixToken.UILabel_TemplateForNewAbsoluteRecipes, templates, filterAbsolute)
            .WithDynamicIsRequired(() => AbsoluteRecipeTemplateIsRequired)
            .WithDynamicIsVisible(() => ShowAbsoluteRecipeTemplate)
            .WithIndentation(25);

        // The percentual template is never required, while the absolute template's requirement
        // depends on AbsoluteRecipeTemplateIsRequired.
        ctx.AddFieldForeignKeyLookup(nameof(Configuration.Settings.ImportNewPercentualRecipeTemplate),
            BestmixToken.UILabel_TemplateForNewPercentualRecipes, templates, filterPercentual)
            .WithIsRequired(false)
            .WithDynamicIsVisible(() => ShowPercentualRecipeTemplate)
            .WithIndentation(25);

        var animalTypes = await ApiClient.GetListObjects<ListAnimalType>();

        // The image is chosen once and reused by every information dialog below, so all of them
        // show the import image when opened from the wizard.
        var tokenImage = IsOpenedFromWizard ? BestmixImage.ImportRecipe : BestmixImage.Configuration;
        ctx.AddFieldForeignKeyLookup(nameof(Configuration.Settings.AnimalType), BestmixToken.Field_AnimalType, animalTypes)
            .WithDynamicIsRequired(() => AnimalTypeIsRequired)
            .WithDynamicIsVisible(() => CreateNew)
            .WithIndentation(25)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(tokenImage,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_AnimalType),
                BestmixToken.Tooltip_AnimalTypeWillBeAssignedToNewRecipes, this));

        // Recipe statuses are kept only if their subtype is RecipeStatus and their StatusId passes
        // the Update permission check for recipes.
        if (_appSettings.UseRecipeStatuses)
        {
            var statuses = await ApiClient.GetListObjects<ListStatus>();
            statuses = statuses.Where(x => x.DomainSubTypeName == BestmixStatusType.RecipeStatus.Name).ToList();
            statuses = Permissions.FilterForGivenDomainTypeSecurityProperty(statuses, BestmixDomainType.Recipe,
                nameof(ListRecipe.StatusId), EntityPermission.Update);

            ctx.AddFieldForeignKeyLookup(nameof(Configuration.Settings.ImportStatus),
                BestmixToken.Field_Status, statuses)
                .WithDynamicIsRequired(() => StatusIsRequired)
                .WithDynamicIsVisible(() => CreateNew)
                .WithIndentation(25)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(tokenImage,
                    BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_Status),
                    BestmixToken.Tooltip_StatusWillBeAssignedToNewRecipes, this));
        }

        ctx.AddFieldCheckBox(BestmixToken.UILabel_UpdateGeneralData,
                x => x.Settings.ImportUpdateGeneralData)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(tokenImage,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UILabel_UpdateGeneralData),
                BestmixToken.Tooltip_UpdateGeneralDataRecipe, this));

        // ImportUpdatesCheckChanged runs on toggle. The delete-before-update box below shares
        // ImportParameterSettingsAreVisible with this box, is indented under it, and gets its
        // enabled state from DeleteParametersIsEnabled.
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_UpdateParameters, 
            x => x.Settings.ImportUpdateParameter, ImportUpdatesCheckChanged)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(tokenImage,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UiLabel_UpdateParameters),
                BestmixToken.Tooltip_UpdateParametersRecipe, this))
            .WithDynamicIsVisible(() => ImportParameterSettingsAreVisible);

        ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeleteParameterValuesBeforeUpdate,
                x => x.Settings.DeleteParameterValuesBeforeUpdate)
            .WithDynamicIsEnabled(() => DeleteParametersIsEnabled)
            .WithIndentation(25)
            .WithDynamicIsVisible(() => ImportParameterSettingsAreVisible);

        ctx.AddFieldCheckBox(BestmixToken.UiLabel_UpdateComposition, 
                x => x.Settings.ImportUpdateComposition)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(tokenImage,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UiLabel_UpdateComposition),
                BestmixToken.Tooltip_UpdateComposition, this));

        ctx.AddFieldCheckBox(BestmixToken.UiLabel_UpdateConstraints,
                x => x.Settings.ImportUpdateConstraints)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(tokenImage,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UiLabel_UpdateConstraints),
                BestmixToken.Tooltip_UpdateConstraints, this))
            .WithDynamicIsVisible(() => ShowUpdateConstraints);

        // The set-as-default box has no dynamic state; it is either always present or absent,
        // depending on UseRecipeVersions.
        if (_appSettings.UseRecipeVersions)
        {
            ctx.AddFieldCheckBox(BestmixToken.UiLabel_SetVersionAsDefault,
                x => x.Settings.ImportSetVersionAsDefault);
        }

        // This Select is deferred, so each Contains call in the Where below enumerates
        // GetForImport again.
        var importConstraintTypeList = BestmixFormulaMaterialConstraintType.GetForImport().Select(x => x.Name);

        // When the working unit system or its composition unit is null, an empty string is used as
        // the unit description. Registration runs before the tracker query, which reads by this
        // helper's Token.
        var tokenHelper = new FormulaTranslatedEnumHelper(false, 
            _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty , 
            string.Empty, true);
        tokenHelper.RegisterTranslatedFormulaMaterialConstraintEnums();

        // Translated constraint types are sorted by DisplaySequence, then only those whose name is
        // in the import list are kept. For example, a type missing from GetForImport is dropped
        // even if it is registered.
        var list = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintTypes(tokenHelper.Token)
            .OrderBy(x => x.DisplaySequence).Where(x => importConstraintTypeList.Contains(x.GetName())).ToList();

        // ResetReferenceValues is called when the material constraint type changes. The value is
        // stored by name in MaterialConstraintTypeName.
        ctx.AddFieldEnumLookup(BestmixToken.UiLabel_MaterialConstraintType,
            nameof(Configuration.Settings.MaterialConstraintTypeName), list, ResetReferenceValues,
        DisplayWidth.W).WithDynamicIsVisible(() => ShowRecipeMaterialConstraintType);

        // Every constraints-in-file type is offered, with no import restriction, and the field is
        // indented under the material constraint type.
        ctx.AddFieldEnumLookup(BestmixToken.UiLabel_ConstraintsInFile,
            nameof(Configuration.Settings.ImportRecipeConstraintsInFileTypeName), BestmixRecipeConstraintsInFileType.GetAll(),
            DisplayWidth.W).WithIndentation(25).WithDynamicIsVisible(() => ShowConstraintsInFile);

        // The chosen ingredient type is stored in AnalysisBaseName, and NutrientCnstrTypeChanged
        // is called when it changes.
        var ingredientTypes = FormulaNutrientConstraintHelper.GetIngredientTypes();
        ctx.AddFieldEnumLookup(BestmixToken.UiLabel_NutrientConstraintType,
                nameof(Configuration.Settings.AnalysisBaseName), ingredientTypes, NutrientCnstrTypeChanged,
                DisplayWidth.W)
            .WithDynamicIsVisible(() => ShowRecipeNutrientConstraintType);

        var unitSystems = await ApiClient.GetListObjects<ListUnitSystem>();
        // Unit systems are not pre-filtered by Permissions. Instead, the lookup filter keeps only
        // entries whose HasReadPermission is true.
        var filterUnitSystem = new NorrorelFilter<ListUnitSystem>(x => x.HasReadPermission, NorrorelFilterOperator.Equal,
            true);

        // Like the site field, the unit system hides its clear option and takes its required and
        // visible states from view-model properties.
        ctx.AddFieldForeignKeyLookup(nameof(Configuration.Settings.UnitSystem), BestmixToken.Field_UnitSystem,
            unitSystems, filterUnitSystem)
            .WithDynamicIsRequired(() => UnitSystemRequired).WithDynamicIsVisible(() => ShowUnitSystem).WithHideClear();
    }
}
