/*
 * Builds the list of property paths a configuration edit form should validate, and handles form
 * callbacks that write to the entity's settings. GetFieldsForValidation combines the bound fields
 * of a fixed set of form contexts with any from the nested settings view model. It then adds
 * foreign-key id paths whose foreign-object path is already in the list.
 * ConfigurationIsPublicChanged clears a private PPMB task definition when the configuration
 * becomes public. The remaining handlers either route a picked list object through
 * SetSettingsForeignKey or set IsDirty, sometimes writing a settings value too.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    public override List<string> GetFieldsForValidation()
    {
        // With no entity or settings, an empty list is returned rather than null, and the later
        // steps that dereference Entity.Settings are never reached.
        if (Entity?.Settings == null)
            return new List<string>();

        var fieldsForValidation = GetBoundFields(
        [
            GeneralSettingsFormContext, 
            CompositionFormContext, 
            AnalysisSettingsFormContext,
            ParameterSettingsFormContext,
            ActionsSettingsFormContext, 
            PostProcessingGeneralSettingsFormContext, 
            PostProcessingReportConfigurationSettingsFormContext,
            PostProcessingIngredientSettingsFormContext,
            ConsumptionSettingsFormContext
        ]);

        // The nested settings view model adds its own form contexts only when it exists.
        if (SettingsViewModel != null)
            fieldsForValidation.AddRange(GetBoundFields(SettingsViewModel.GetFormContexts()));

        // The label selection grid is not passed to GetBoundFields, so its settings path is added
        // by hand whenever the grid exists.
        if (DefaultLabelSelectionGridContext != null)
            fieldsForValidation.Add("Settings.RecipeLabelSettings");

        // Reflects over the runtime type of the settings for properties marked with
        // ForeignKeyIdAttribute and takes each entry's Key as the id property name.
        var foreignObjectNames = Entity.Settings.GetType()
            .GetPropertiesWithAttribute<ForeignKeyIdAttribute>().Select(x => x.Key);
    
        foreach (var foreignKeyId in foreignObjectNames)
        {
            // The id property is resolved on ConfigurationSettings, not on the runtime type, and
            // mapped to the name of its foreign-object property.
            var foreignObjectName = ValidatorHelper.GetForeignObjectPropertyName(ValidatorHelper.GetPropertyInfo<ConfigurationSettings>(foreignKeyId));
            // An id path is added only when its foreign-object path is already listed, so ids
            // whose object is bound to no form are left out.
            if (fieldsForValidation.Contains("Settings." + foreignObjectName))
                fieldsForValidation.Add("Settings." + foreignKeyId);
        }

        return fieldsForValidation;
    }

    public async Task ConfigurationIsPublicChanged(bool isPublic)
    {
        // Clearing happens only on a switch to public. It passes false as the last argument, while
        // every setter below passes true.
        if (isPublic)
        {
            var PPMBTaskDefinition = Entity.Settings?.PPMBTaskDefinition;
            if (PPMBTaskDefinition?.IsPrivate == true)
                await SetSettingsForeignKey(null, nameof(ConfigurationSettings.PPMBTaskDefinitionId), false);
        }
    
        // Raised for both true and false so bindings re-read the task definition filter after any
        // change.
        NotifyOfPropertyChange(nameof(TaskDefinitionFilter));
    }

    /// <summary>
    /// Each of these setters forwards the picked list object and the name of the target id property
    /// to SetSettingsForeignKey.
    /// </summary>
    private Task SetChangeAnimalType(ListAnimalType o) => SetSettingsForeignKey(o, nameof(ConfigurationSettings.ChangeAnimalTypeId), true);
    private Task SetChangeSite(ListSite o) => SetSettingsForeignKey(o, nameof(ConfigurationSettings.ChangeSiteId), true);
    private Task SetChangeRecipeTemplate(ListRecipeTemplate o) => SetSettingsForeignKey(o, nameof(ConfigurationSettings.ChangeRecipeTemplateId), true);
    private Task SetChangeRationTemplate(ListRationTemplate o) => SetSettingsForeignKey(o, nameof(ConfigurationSettings.ChangeRationTemplateId), true);
    private Task SetChangeIngredientPriceList(ListIngredientPricelist o) => SetSettingsForeignKey(o, nameof(ConfigurationSettings.ChangeIngredientPriceListId), true);
    private Task SetChangeIngredientPriceListConcentrate(ListIngredientPricelist o) => SetSettingsForeignKey(o, nameof(ConfigurationSettings.ChangeIngredientPriceListConcentrateId), true);
    /// <summary>
    /// The numeric callbacks ignore the value passed in and only set IsDirty.
    /// </summary>
    private Task OnNumericValue1Changed(double? value) { IsDirty = true; return Task.CompletedTask; }
    private Task OnNumericValue2Changed(double? value) { IsDirty = true; return Task.CompletedTask; }
    private Task OnEvaporationMethodToggled(string arg) => OnEvaporationMethodChanged(arg);
    private Task OnNumericValue3Changed(double? value) { IsDirty = true; return Task.CompletedTask; }
    private Task OnNumericValue4Changed(double? value) { IsDirty = true; return Task.CompletedTask; }
    private Task OnNumericValue5Changed(double? value) { IsDirty = true; return Task.CompletedTask; }
    private Task OnNumericValue6Changed(double? value) { IsDirty = true; return Task.CompletedTask; }
    private Task OnNumericValue7Changed(double? value) { IsDirty = true; return Task.CompletedTask; }
    /// <summary>
    /// Storing a composition state also sets DoChangeRecipeComposition to true, so choosing any
    /// state, even one chosen before, turns that change on.
    /// </summary>
    private Task SetCompositionState(string value)
    {
        IsDirty = true;
        Entity.Settings.CompositionState = value;
        Entity.Settings.DoChangeRecipeComposition = true;
        return Task.CompletedTask;
    }
    /// <summary>
    /// Mirrors SetCompositionState for the sub-recipe case, setting DoChangeWhenUsedAsSubRecipe
    /// instead.
    /// </summary>
    private Task SetCompositionStateInc(string value)
    {
        IsDirty = true;
        Entity.Settings.CompositionStateInc = value;
        Entity.Settings.DoChangeWhenUsedAsSubRecipe = true;
        return Task.CompletedTask;
    }
    private Task SetChangeProductMasterTemplate(ListProductMasterTemplate o) => SetSettingsForeignKey(o, nameof(ConfigurationSettings.ChangeProductMasterTemplateId), true);
    private Task SetChangeProductIngredientPriceList(ListIngredientPricelist o) => SetSettingsForeignKey(o, nameof(ConfigurationSettings.ChangeIngredientPriceListId), true);
    private Task OnNumericValue8Changed(double? value) { IsDirty = true; return Task.CompletedTask; }
    /// <summary>
    /// Unlike the composition setters, the historical-recalculation setters only store the value
    /// and set IsDirty, with no flag side effect.
    /// </summary>
    private Task SetUseHistoricalRecalculatedPrice(string value)
    {
        IsDirty = true;
        Entity.Settings.UseHistoricalRecalculatedPrice = value;
        return Task.CompletedTask;
    }
    private Task SetUseHistoricalRecalculatedAnalysis(string value)
    {
        IsDirty = true;
        Entity.Settings.UseHistoricalRecalculatedAnalysis = value;
        return Task.CompletedTask;
    }
    /// <summary>
    /// The main-recipe and sub-recipe post-processing configurations take the same
    /// ListConfiguration type but write separate id properties.
    /// </summary>
    private Task SetPostProcessingConfigurationMainRecipe(ListConfiguration o) => SetSettingsForeignKey(o, nameof(ConfigurationSettings.PostProcessingConfigurationMainRecipeId), true);
    private Task SetPostProcessingConfigurationSubRecipe(ListConfiguration o) => SetSettingsForeignKey(o, nameof(ConfigurationSettings.PostProcessingConfigurationSubRecipeId), true);
}
