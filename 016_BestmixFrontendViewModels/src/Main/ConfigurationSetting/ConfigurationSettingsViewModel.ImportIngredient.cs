/*
 * Builds the general-tab form for an ingredient import configuration, binding checkboxes,
 * foreign-key lookups and an enum lookup to Entity.Settings. It loads folders, ingredient
 * templates, equations and unit systems through ApiClient. Folders and templates are narrowed to
 * those where the user holds Create permission. Visibility and required state are tied to
 * view-model properties such as CreateNew, IsJsonLayout and AlternativeEquationIsNotReadOnly, and
 * fields appear in the order the ctx.Add calls are made. Clearing the execute-equation checkbox
 * makes the alternative equation read-only, clears its stored key through an API function and
 * marks the view model dirty.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Autofac;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    // -- Private Methods --
    private async Task AddFieldsToGeneralTabForImportIngredientConfiguration(NorrorelFormContext<Configuration> ctx)
    {
        // The full folder list is fetched and then cut down to folders whose domain type is
        // Ingredient, so nutrient and other folders never reach the new-ingredient folder lookup.
        var foldersForNewIngredients = await ApiClient.GetListObjects<ListFolder>();
        foldersForNewIngredients = foldersForNewIngredients.Where(x => x.DomainTypeName == BestmixDomainType.Ingredient.Name).ToList();

        var ingredientTemplatesTask = ApiClient.GetListObjects<ListIngredientTemplate>();
        var filterForImportIngredientsFolder = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, "Ingredient");

        var equations = await ApiClient.GetListObjects<ListEquation>();
        // Equations are offered only when they target the Ingredient domain type and the user can
        // read them; both conditions must hold.
        var equationFilter = new NorrorelFilter<ListEquation>(x => x.ForDomainType.Name, NorrorelFilterOperator.Equal, BestmixDomainType.Ingredient.Name);
        equationFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.None);

        // The two lookups that follow are shown only while CreateNew is true, so they appear only
        // when creating new ingredients is chosen.
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_CreateIngredient, x => x.Settings.ImportCreateNew, CreateNewChanged);
        // Keeps only folders in which the user may create ingredients, checked against the
        // "FolderId" security property; templates get the same check against "TemplateId".
        var listFilteredIngredientsFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(foldersForNewIngredients, BestmixDomainType.Ingredient, "FolderId", EntityPermission.Create);
        var listFilteredIngredientTemplates = Permissions.FilterForGivenDomainTypeSecurityProperty(await ingredientTemplatesTask, BestmixDomainType.Ingredient, "TemplateId", EntityPermission.Create);
        // A chosen folder is written to the settings under the key "ImportNewIngredientsFolderId".
        // The field is required only while FieldIsRequiredWizard is true, and the indentation of
        // 25 places it under the create checkbox.
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_FolderForNewIngredients, confsettings => confsettings.Settings.ImportNewIngredientsFolder, listFilteredIngredientsFolders, filterForImportIngredientsFolder, null, listFolder => SetSettingsForeignKey(listFolder, "ImportNewIngredientsFolderId", true))
            .WithDynamicIsRequired(() => FieldIsRequiredWizard)
            .WithDynamicIsVisible(() => CreateNew)
            .WithIndentation(25);
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_TemplateForNewIngredients, confsettings => confsettings.Settings.TemplateForNewIngredients, listFilteredIngredientTemplates, null, null, listIngTemplate => SetSettingsForeignKey(listIngTemplate, "TemplateForNewIngredientsId", true))
            .WithDynamicIsRequired(() => FieldIsRequiredWizard)
            .WithDynamicIsVisible(() => CreateNew)
            .WithIndentation(25);

        ctx.AddFieldLabel(BestmixToken.UiLabel_Nutrients);
        // The setting's name is passed along so that OnUpdateExistingItemsChanged can tell which
        // checkbox raised the change.
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_UpdateNutrients, x => x.Settings.ImportUpdateNutrient, o => OnUpdateExistingItemsChanged(o, nameof(Configuration.Settings.ImportUpdateNutrient))).WithIndentation(25);
        // Folders are fetched a second time here and filtered to the Nutrient domain type and
        // Create permission, in the same way as the ingredient folders.
        var allNutrientFolders = (await ApiClient.GetListObjects<ListFolder>()).Where(x => x.DomainTypeName == BestmixDomainType.Nutrient.Name).ToList();
        var acceptedNutrientFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(allNutrientFolders, BestmixDomainType.Nutrient, "FolderId", EntityPermission.Create);
        var filterForImportNutrientFolder = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, "Nutrient");
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_FolderForNewNutrients, x => x.Settings.ImportNutrientFolder, acceptedNutrientFolders, filterForImportNutrientFolder, null, o => SetSettingsForeignKey(o, "ImportNutrientFolderId"))
            .WithIndentation(25);

        // A new configuration defaults to updating general data. The value is set before the
        // checkbox is added, so the box starts out checked.
        if (Entity.IsNew)
        {
            Entity.Settings.ImportUpdateGeneralData = true;
        }

        // The wizard shows the import image in its information dialogs, and the plain settings
        // screen shows the configuration image. The same image is reused for the
        // alternative-equation dialog.
        var modalImage = IsOpenedFromWizard ? BestmixImage.ImportIngredients : BestmixImage.Configuration;
        ctx.AddFieldCheckBox(BestmixToken.UILabel_UpdateGeneralData, x => x.Settings.ImportUpdateGeneralData)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(modalImage, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UILabel_UpdateGeneralData), BestmixToken.Tooltip_UpdateGeneralDataIngredient, this));

        ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeleteAnalysisValuesBeforeUpdate, x => x.Settings.DeleteAnalysisValuesBeforeUpdate);
        // The allergen, claim and declaration delete options are shown only for a JSON layout.
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeleteAllergenValuesBeforeUpdate, x => x.Settings.DeleteAllergenValuesBeforeUpdate)
            .WithDynamicIsVisible(() => IsJsonLayout);
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeleteClaimValuesBeforeUpdate, x => x.Settings.DeleteClaimValuesBeforeUpdate)
            .WithDynamicIsVisible(() => IsJsonLayout);
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeleteParameterValuesBeforeUpdate, x => x.Settings.DeleteParameterValuesBeforeUpdate);
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeleteSiteAnalysisValuesBeforeUpdate, x => x.Settings.DeleteSiteAnalysisValuesBeforeUpdate);
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeleteCustomerAnalysisValuesBeforeUpdate, x => x.Settings.DeleteCustomerAnalysisValuesBeforeUpdate)
            .WithDynamicIsVisible(() => CanDeleteCustomerAnalysisValues);
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeleteDeclarationValuesBeforeUpdate, x => x.Settings.DeleteDeclarationValuesBeforeUpdate)
            .WithDynamicIsVisible(() => IsJsonLayout);

        // Every unit system is passed in, but the filter on the next line leaves only those the
        // user can read in the lookup.
        var unitSystems = await ApiClient.GetListObjects<ListUnitSystem>();
        var unitSystemFilter = new NorrorelFilter<ListUnitSystem>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_UnitSystem, x => x.Settings.UnitSystem, unitSystems, unitSystemFilter, null, o => SetSettingsForeignKey(o, "UnitSystemId"))
            .WithDynamicIsRequired(() => UnitSystemRequired).WithDynamicIsVisible(() => ShowUnitSystem);

        // The analysis-base choices come from the helper's ingredient types, and the chosen value
        // is stored by name under "AnalysisBaseName".
        var analysisBaseList = FormulaNutrientConstraintHelper.GetIngredientTypes();
        ctx.AddFieldEnumLookup<Configuration, BestmixFormulaNutrientValueType>(BestmixToken.Field_AnalysisBase, x => x.Settings.AnalysisBaseName, analysisBaseList, o => SetSettingsEnum(o, "AnalysisBaseName"), DisplayWidth.Width300)
            .WithDynamicIsVisible(() => ShowAnalysisBase);

        ctx.AddFieldCheckBox(BestmixToken.Field_ExecuteIngredientEquationWhenSavingValues, x => x.Settings.ExecuteIngredientEquation, OnImportIngredientExecuteIngredientEquationEdited);
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_AlternativeEquation, x => x.Settings.IngredientEquation, equations, equationFilter, null, o => SetSettingsForeignKey(o, "IngredientEquationId"))
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(modalImage, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_AlternativeEquation), BestmixToken.Field_WhenNotFilledIngredientEquationUsed, this))
            .WithIndentation(25)
            .WithDynamicIsVisible(() => AlternativeEquationIsNotReadOnly);
        // Sets the starting read-only state. The field is editable only when
        // ExecuteIngredientEquation is exactly true. A false value, or a null Entity or Settings,
        // gives read-only, because null != true holds.
        AlternativeEquationIsReadOnly = Entity?.Settings?.ExecuteIngredientEquation != true;
        ctx.AddFieldCheckBox(BestmixToken.Field_PreviewIngredients, x => x.Settings.ShowImportPreviewPage, OnShowImportPreviewPageSelected);
    }

    /// <summary>
    /// Runs when the execute-equation checkbox changes. It keeps the alternative-equation field
    /// editable only while equations are being executed.
    /// </summary>
    private async Task OnImportIngredientExecuteIngredientEquationEdited(bool value)
    {
        AlternativeEquationIsReadOnly = !value;
        if (!value)
        {
            // Passing a null int together with the key "IngredientEquationId" clears the stored
            // alternative equation. As a result, unticking the checkbox also drops any equation
            // chosen earlier.
            await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Entity, new FunctionArgument().WithInt((int?)null).WithString("IngredientEquationId"));
        }
        // This is set for both ticking and unticking, and only after the clearing call has
        // finished.
        IsDirty = true;
    }
}
