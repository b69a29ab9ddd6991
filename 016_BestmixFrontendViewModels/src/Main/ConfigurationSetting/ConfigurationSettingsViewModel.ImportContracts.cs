/*
 * Builds the form fields for three import configurations: ration templates, compendium rules and
 * contracts. Each builder loads list objects through the API client and narrows folders or
 * templates with the permission filter for their domain type. It then adds checkboxes and
 * foreign-key lookups to the form context. A lookup's selection callback writes the chosen ID into
 * Entity.Settings through SetSettingsForeignKey. Several lookups read CreateNew and
 * FieldIsRequiredWizard each time their visibility or required state is evaluated, and the
 * ImportCreateNew checkbox calls CreateNewChanged when it changes. Contract template selections go
 * through SetSettingsForeignKeyContractTemplate, which also clears stale field errors.
 */
using System.Linq.Expressions;

using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Security;

using Autofac;

using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Jaldatia.Launcher.Shared;

using Caliburn.Micro;

using PropertyChanged;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// Adds the create-new checkbox and the folder lookup for new ration templates to the settings
    /// tab.
    /// </summary>
    private async Task AddFieldsToSettingsTabForImportRationTemplatesConfiguration(NorrorelFormContext<Configuration> ctx)
    {
        // Every folder is fetched and then narrowed on the client to ration template folders,
        // before the permission filter runs on the result.
        var filterForRationTemplateFolders = (await this.ApiClient.GetListObjects<ListFolder>())
        .Where(x => x.DomainTypeName == BestmixDomainType.RationTemplate.Name).ToList();

        var listUsableRationTemplatesFolders = this.Permissions.FilterForGivenDomainTypeSecurityProperty(filterForRationTemplateFolders, BestmixDomainType.RationTemplate, nameof(ListRationTemplate.FolderId));
        // The lookup gets both the prefiltered list and this filter on DomainTypeName, which
        // compares against the literal "RationTemplate".
        var filterForRationTemplatesFolder = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, "RationTemplate");

        ctx.AddFieldCheckBox(BestmixToken.UiLabel_CreateNewRationTemplates,
        x => x.Settings.ImportCreateNew, CreateNewChanged);

        // The lookup is shown only while CreateNew is true, and FieldIsRequiredWizard is re-read
        // each time the required state is evaluated. A selection is stored as
        // ImportRationTemplateFolderId.
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_FolderForNewRationTemplates,
            x => x.Settings.ImportRationTemplateFolder, listUsableRationTemplatesFolders,
            filterForRationTemplatesFolder, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.ImportRationTemplateFolderId)))
        .WithDynamicIsRequired(() => FieldIsRequiredWizard)
        .WithDynamicIsVisible(() => CreateNew)
        .WithIndentation(25);
    }

    /// <summary>
    /// Adds default-folder lookups for new compendium rules and new libraries.
    /// </summary>
    private async Task AddFieldsToSettingsTabForImportCompendiumRulesConfiguration(NorrorelFormContext<Configuration> ctx)
    {
        await this.ApiClient.GetListObjects<ListUnitSystem>();

        // Unlike the ration template builder, the folders are narrowed on the server through
        // ApiFilter.ForField rather than after the fetch.
        var listCompendiumRulesFolders = await this.ApiClient.GetListObjects<ListFolder>(ApiFilter.ForField(nameof(ListFolder.DomainTypeName), BestmixDomainType.CompendiumRule.Name));
        var filteredListCompendiumRulesFolders = this.Permissions.FilterForGivenDomainTypeSecurityProperty(listCompendiumRulesFolders, BestmixDomainType.CompendiumRule, nameof(ListCompendiumRule.FolderId));

        var listCompendiumRuleLibraryFolders = await this.ApiClient.GetListObjects<ListFolder>(ApiFilter.ForField(nameof(ListFolder.DomainTypeName), BestmixDomainType.Library.Name));
        var filteredListLibraryFolders = this.Permissions.FilterForGivenDomainTypeSecurityProperty(listCompendiumRuleLibraryFolders, BestmixDomainType.Library, nameof(ListLibrary.FolderId));

        ctx.AddFieldLabel(BestmixToken.UiLabel_DefaultFolderForNewItems);

        // The required flag comes from IsOpenedFromWizard once, when the field is built, so it
        // does not follow later changes. The library lookup below sets no required flag.
        ctx.AddFieldForeignKeyLookup(null, this, BestmixDomainType.CompendiumRule.TranslateToken,
            vm => vm.Settings.ImportCompendiumRuleFolder, filteredListCompendiumRulesFolders,
            additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.ImportCompendiumRuleFolderId)))
        .WithIsRequired(IsOpenedFromWizard)
        .WithIndentation(25);

        ctx.AddFieldForeignKeyLookup(null, this, BestmixDomainType.Library.TranslateToken,
            vm => vm.Settings.ImportLibraryFolder, filteredListLibraryFolders,
            additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.ImportLibraryFolderId))).WithIndentation(25);
    }

    /// <summary>
    /// Adds the contract import settings: the folder and the two template lookups for new
    /// contracts, three delete-before-update checkboxes and the ingredient equation lookup.
    /// </summary>
    private async Task AddFieldsToGeneralTabForImportContractConfiguration(NorrorelFormContext<Configuration> ctx)
    {
        var listContractFolders = await this.ApiClient.GetListObjects<ListFolder>();
        listContractFolders = listContractFolders.Where(x => x.DomainTypeName == BestmixDomainType.Contract.Name).ToList();

        var listContractTemplates = this.ApiClient.GetListObjects<ListContractTemplate>();

        var filterForContractFolders = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, "Contract");
        // The agreement and option lookups share one template list, which these two filters split
        // by DomainSubTypeName.
        var filterForAgreementTemplates = new NorrorelFilter<ListContractTemplate>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, "Agreement");
        var filterForOptionTemplates = new NorrorelFilter<ListContractTemplate>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, "Option");

        ctx.AddFieldCheckBox(BestmixToken.MsgBox_CreateNewContractTitle,
        x => x.Settings.ImportCreateNew, CreateNewChanged);

        // Folder permissions are checked through the FolderId property of IHasFolderId, and
        // template permissions through TemplateId of contracts.
        var listFilteredContractFolders = this.Permissions.FilterForGivenDomainTypeSecurityProperty(listContractFolders, BestmixDomainType.Contract, nameof(Norrorel.Framework.DomainObjectInterfaces.IHasFolderId.FolderId));
        var listFilteredContractTemplates = this.Permissions.FilterForGivenDomainTypeSecurityProperty(await listContractTemplates, BestmixDomainType.Contract, nameof(ListContract.TemplateId));

        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_FolderForNewContracts,
            confsettings => confsettings.Settings.ImportNewContractsFolder,
            listFilteredContractFolders,
            filterForContractFolders, additionalOnSelectItemChanged: listFolder => SetSettingsForeignKey(listFolder, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.ImportNewContractsFolderId), true))
        .WithDynamicIsRequired(() => FieldIsRequiredWizard)
        .WithDynamicIsVisible(() => CreateNew)
        .WithIndentation(25);

        // Both template lookups are optional and visible only while CreateNew is true. Their
        // selections go through SetSettingsForeignKeyContractTemplate instead of writing the key
        // directly.
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_TemplateForNewAgreementContracts, confsettings => confsettings.Settings.ImportNewAgreementContractTemplate,
            listFilteredContractTemplates, filterForAgreementTemplates, additionalOnSelectItemChanged: o => SetSettingsForeignKeyContractTemplate(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.ImportNewAgreementContractTemplateId)))
        .WithIsRequired(false)
        .WithDynamicIsVisible(() => CreateNew)
        .WithIndentation(25);

        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_TemplateForNewOptionContracts, confsettings => confsettings.Settings.ImportNewOptionContractTemplate,
            listFilteredContractTemplates, filterForOptionTemplates, additionalOnSelectItemChanged: o => SetSettingsForeignKeyContractTemplate(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.ImportNewOptionContractTemplateId)))
        .WithIsRequired(false)
        .WithDynamicIsVisible(() => CreateNew)
        .WithIndentation(25);

        // These three checkboxes bind straight to their settings and have no change callback.
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeleteAnalysisValuesBeforeUpdate, x => x.Settings.DeleteAnalysisValuesBeforeUpdate);
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeleteConstraintsBeforeUpdate, x => x.Settings.DeleteConstraintsBeforeUpdate);
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeletePricesBeforeUpdate, x => x.Settings.DeletePricesBeforeUpdate);

        var listEquations = await this.ApiClient.GetListObjects<ListEquation>();

        // Offers only equations for the Ingredient domain type that also have HasReadPermission
        // set. The list passed in is otherwise unfiltered.
        var equationFilter = new NorrorelFilter<ListEquation>(x => x.ForDomainType.Name, NorrorelFilterOperator.Equal, BestmixDomainType.Ingredient.Name);
        equationFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);

        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_ExecuteIngredientEquationBeforeUpdate, x => x.Settings.IngredientEquation,
            listEquations, equationFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.IngredientEquationId)));
    }

    /// <summary>
    /// Acts only for the agreement or option template ID names; any other settingName does nothing.
    /// After writing the key, a null ID means the optional template was cleared. In that case field
    /// errors for that template are removed, so the cleared lookup shows no stale error.
    /// </summary>
    private async Task SetSettingsForeignKeyContractTemplate(ListContractTemplate contractTemplate, string settingName)
    {
        if(settingName == nameof(Bestmix.Domain.Blobs.ConfigurationSettings.ImportNewAgreementContractTemplateId))
        {
            await SetSettingsForeignKey(contractTemplate, settingName);

            if(Entity.Settings.ImportNewAgreementContractTemplateId == null)
            {
                // Contains matches substrings, so any error whose FieldName includes the stem is
                // removed. This covers both "ImportNewAgreementContractTemplate" and
                // "ImportNewAgreementContractTemplateId".
                Entity.FieldErrors.RemoveAll(x => x.FieldName.Contains("ImportNewAgreementContractTemplate"));
            }
        }

        if(settingName == nameof(Bestmix.Domain.Blobs.ConfigurationSettings.ImportNewOptionContractTemplateId))
        {
            await SetSettingsForeignKey(contractTemplate, settingName);

            if(Entity.Settings.ImportNewOptionContractTemplateId == null)
            {
                Entity.FieldErrors.RemoveAll(x => x.FieldName.Contains("ImportNewOptionContractTemplate"));
            }
        }
    }

    /// <summary>
    /// Stores the material constraint type and then resets ImportRecipeConstraintsInFileTypeName to
    /// Batch, whatever value was chosen.
    /// </summary>
    private async Task SetRecipeMaterialConstraintType(string value)
    {
        await SetSettingsEnum(value, nameof(Bestmix.Domain.Blobs.ConfigurationSettings.MaterialConstraintTypeName));
        Entity.Settings.ImportRecipeConstraintsInFileTypeName = BestmixRecipeConstraintsInFileType.Batch.Name;
        // Tells the view to re-read ShowConstraintsInFile, which may depend on the two settings
        // just changed.
        NotifyOfPropertyChange(() => ShowConstraintsInFile);
    }

}
