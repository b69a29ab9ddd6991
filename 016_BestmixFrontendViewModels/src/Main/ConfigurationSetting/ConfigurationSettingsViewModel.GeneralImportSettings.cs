/*
 * Builds the editing UI for a configuration's post-processing and general import settings, writing
 * user choices into Entity.Settings. The tab-settings grid lets the user pick which tabs are
 * available and marks exactly one as default, hiding the Declaration row unless that feature is
 * licensed. The mode setters store a mode name and, for analysis and price, flip the flags that
 * show site-specific options. The general import form adds shared layout, file and language
 * fields, then one type-specific group selected by ConfigurationComposedTypeName. Many fields read
 * flags such as OnlyJson, IsCSVLayout or ShowLanguage through dynamic visibility lambdas.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.TemplateSettings;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// Builds the post-processing tabs grid from Entity.Settings.PostProcessingTabSettings and
    /// publishes it through PostProcessingProductTabsGridContext once filters and user settings are
    /// in place.
    /// </summary>
    private void CreateAndSetFormulaTabsContext()
    {
        var controlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Configuration_PostProcessing_TabsGrid);

        var tabSettingsGrid = new NorrorelGridContext<TabSettingRow>();

        List<TabSettingRow> rows = TabSettingRow.FromSettings<FormulaTabKey>(Entity.Settings.PostProcessingTabSettings);

        // Captures rows so the Default column behaves like a radio group. For example, with rows
        // A, B and C and B as default, checking C sets C true and A and B false, because every row
        // whose Key differs from C's is cleared.
        void SetDefault(TabSettingRow foundRow)
        {
            // Set this row to default
            foundRow.Setting.IsDefault = true;

            // Set all the others to not default!
            foreach (var row in rows.Where(row => row.Key != foundRow.Key))
            {
                row.Setting.IsDefault = false;
            }
        }

        tabSettingsGrid.AddFieldLabel(BestmixToken.Field_Tab, x => x.Key.DisplayValue).WithIsSortable(false);
        tabSettingsGrid.AddFieldCheckBox(BestmixToken.Field_Available, x => x.Setting.IsVisible).WithIsSortable(false).WithDynamicIsReadonly<TabSettingRow>(tab => tab.IsReadOnly);
        // The edit callback runs SetDefault on the changed row so the other rows lose their
        // default flag. Rows whose key reports IsDefaultReadOnly cannot be changed here.
        tabSettingsGrid.AddFieldCheckBox(BestmixToken.Field_Default, x => x.Setting.IsDefault, true, async (RowCellValue x) => { SetDefault((TabSettingRow)x.CurrentRow); }).WithIsSortable(false).WithDynamicIsReadonly<TabSettingRow>(tab => tab.Key.IsDefaultReadOnly);

        // Sorting casts each Key to IHasDisplaySequence, so a key type without that interface
        // would throw InvalidCastException once the grid enumerates Items.
        tabSettingsGrid.Items = rows.OrderBy(x => ((IHasDisplaySequence)x.Key).DisplaySequence);
        tabSettingsGrid.UserSettings = controlUserSetting;

        // Without the UseDeclaration feature, a fixed filter removes the row whose key name
        // matches the Declaration name. The match is on the name string.
        if (!Permissions.HasFeature(BestmixFeature.UseDeclaration, false) )
        {
            tabSettingsGrid.FixedFilter = new NorrorelFilter<TabSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqualTo, IngredientTabKey.Declaration.Name);
        }

        PostProcessingProductTabsGridContext = tabSettingsGrid;
    }

    /// <summary>
    /// Returns a completed task so this synchronous update fits the asynchronous callback
    /// signature.
    /// </summary>
    private Task OnDoSavePriceChanged(bool value)
    {
        PriceModeIsEnabled = value;

        return Task.CompletedTask;
    }

    /// <summary>
    /// The site-specific analysis options become visible only when the chosen name equals
    /// SiteSpecific. Any other value, null included, hides them.
    /// </summary>
    private Task SetAnalysisMode(string arg)
    {
        Entity.Settings.PostProcessingAnalysisModeName = arg;
        PostProcessingAnalysisSiteVisible = arg == BestmixIngredientSaveAs.SiteSpecific.Name;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Mirrors SetAnalysisMode for price: the mode is stored and the site-specific price options
    /// are shown only for the SiteSpecific name.
    /// </summary>
    private Task SetPriceMode(string arg)
    {
        Entity.Settings.PostProcessingPriceModeName = arg;
        PostProcessingPriceSiteVisible = arg == BestmixIngredientSaveAs.SiteSpecific.Name;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Stores the mode name only and changes no visibility flags, unlike the analysis and price
    /// setters.
    /// </summary>
    private Task SetMBAnalysisMode(string arg)
    {
        Entity.Settings.PPMBAnalysisModeName = arg;

        return Task.CompletedTask;
    }

    private Task SetMBPriceMode(string arg)
    {
        Entity.Settings.PPMBPriceModeName = arg;

        return Task.CompletedTask;
    }

    private Task SetMBSubAnalysisMode(string arg)
    {
        Entity.Settings.PPMBSubAnalysisModeName = arg;

        return Task.CompletedTask;
    }

    private Task SetMBSubPriceMode(string arg)
    {
        Entity.Settings.PPMBSubPriceModeName = arg;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Assembles the general import form: shared fields first, then at most one type-specific
    /// group, and finally binding and publishing the form.
    /// </summary>
    private async Task CreateAndSetGeneralImportSettingsFormContext()
    {
        var form = new NorrorelFormContext<Configuration>(this);

        // Refreshes the delimiter and separator signs before any field is added, but only when
        // regional culture is included.
        if (IncludeRegionalCulture)
        {
            SetImportExportCurrentDelimiterSeparatorSign();
        }

        // Two File layout fields share one label. This read-only, one-way text is shown when
        // OnlyJson holds, and the editable lookup below is shown when NotOnlyJson holds.
        form.AddFieldText(BestmixToken.UiLabel_FileLayout, x => x.Settings.ImportFileLayout.TranslateToken.TokenTranslatedValue, DisplayWidth.Col300)
            .WithIsReadOnly()
            .WithIsOneWayBinding()
            .WithDynamicIsVisible(() => OnlyJson);

        form.AddFieldEnumLookup(BestmixToken.UiLabel_FileLayout, x => x.Settings.ImportFileLayoutName, GetImportFileLayoutTypes(), o => SetImportFileLayout(o), DisplayWidth.Col300)
            .WithDynamicIsVisible(() => NotOnlyJson);

        // The delimiter, decimal sign and thousand separator lookups are indented under the layout
        // and appear only for CSV. Each passes its property name to SetSettingsEnum. The thousand
        // separator offers GetAll, while decimal sign offers GetOnlyDecimalSigns.
        form.AddFieldEnumLookup(BestmixToken.Field_Delimiter, x => x.Settings.ImportExportDelimiter, BestmixDelimiter.GetAll(), o => SetSettingsEnum(o, nameof(Settings.ImportExportDelimiter), false), DisplayWidth.Col150)
            .WithIndentation(25)
            .WithDynamicIsVisible(() => IsCSVLayout);

        form.AddFieldEnumLookup(BestmixToken.Field_DecimalSign, x => x.Settings.ImportExportDecimalSign, BestmixDecimalSign.GetOnlyDecimalSigns(), o => SetSettingsEnum(o, nameof(Settings.ImportExportDecimalSign), false), DisplayWidth.Col150)
            .WithIndentation(25)
            .WithDynamicIsVisible(() => IsCSVLayout);

        form.AddFieldEnumLookup(BestmixToken.Field_ThousandSeparator, x => x.Settings.ImportExportThousandSeparator, BestmixDecimalSign.GetAll(), o => SetSettingsEnum(o, nameof(Settings.ImportExportThousandSeparator), false), DisplayWidth.Col150)
            .WithIndentation(25)
            .WithDynamicIsVisible(() => IsCSVLayout);

        // The import file is mandatory only when the screen was opened from the wizard. User edits
        // go to ImportFileChanged.
        form.AddFieldFileEdit(BestmixToken.UiLabel_ImportFile, BestmixToken.UiLabel_SelectImportFile, x => x.Settings.ImportFile, displayWidth: DisplayWidth.Col600, onFieldUserEdited: ImportFileChanged)
            .WithIsRequired(IsOpenedFromWizard);

        // The language field stays flush left unless the update-descriptions checkbox is added, in
        // which case it is nested at 25. For example, ImportProducts skips the checkbox, so its
        // indentation stays 0.
        int indentationLanguageField = 0;

        // Product and compendium-rule imports get no update-descriptions or one-language options.
        if (Entity.ConfigurationComposedTypeName != Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportProducts.Name &&
            Entity.ConfigurationComposedTypeName != Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportCompendiumRules.Name)
        {
            form.AddFieldCheckBox(BestmixToken.UILabel_UpdateDescriptions, x => x.Settings.ImportUpdateGeneralDescriptions, UpdateDescriptionsChanged);
            indentationLanguageField = 25;
            form.AddFieldCheckBox(BestmixToken.UILabel_UseOneLanguageForAll, x => x.Settings.ImportMainUseOneLanguageForAll).WithIndentation(25)
                .WithDynamicIsVisible(() => ShowMainUseOneLanguageForAll);
        }

        // Form construction waits for the language list from the API before the lookup is added.
        var languages = await ApiClient.GetListObjects<ListDataLanguage>();
        // Whether the language is required and whether it is visible both follow ShowLanguage.
        // Choosing an item also calls SetSettingsForeignKey for LanguageId.
        form.AddFieldForeignKeyLookup(null, this, NorrorelTranslateToken.Field_Language, x => x.Settings.Language!, languages, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.LanguageId), false))
            .WithIndentation(indentationLanguageField)
            .WithDynamicIsRequired(() => ShowLanguage)
            .WithDynamicIsReadOnly(() => LanguageIsReadOnly)
            .WithDynamicIsVisible(() => ShowLanguage).WithHideClear(true);

        // Only the first matching branch adds type-specific fields. A configuration type not
        // listed keeps just the shared fields.
        if (Entity.ConfigurationComposedTypeName == Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportReportDefinitions.Name)
        {
            await AddFieldsToGeneralTabForImportReportDefinitionsConfiguration(form);
        }
        else if (Entity.ConfigurationComposedTypeName == Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportEquations.Name)
        {
            await AddFieldsToGeneralTabForImportEquationsConfiguration(form);
        }
        else if (Entity.ConfigurationComposedTypeName == Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportSamples.Name)
        {
            await AddFieldsToGeneralTabForImportSamplesConfiguration(form);
        }
        else if (Entity.ConfigurationComposedTypeName == Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportIngredients.Name)
        {
            await AddFieldsToGeneralTabForImportIngredientConfiguration(form);
        }
        else if (Entity.ConfigurationComposedTypeName == Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportLots.Name)
        {
            await AddFieldsToGeneralTabForImportLotsConfiguration(form);
        }
        else if (Entity.ConfigurationComposedTypeName == Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportProductionOrders.Name)
        {
            await AddFieldsToSettingsTabForImportProductionOrdersConfiguration(form);
        }
        else if (Entity.ConfigurationComposedTypeName == Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportStockLists.Name)
        {
            await AddFieldToSettingsTabForImportStockListConfiguration(form);
        }
        else if (Entity.ConfigurationComposedTypeName == Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportForecastLists.Name)
        {
            await AddFieldToSettingsTabForImportForecastListConfiguration(form);
        }
        else if (Entity.ConfigurationComposedTypeName == Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportCoefficientSets.Name)
        {
            await AddFieldToSettingsTabForImportCoefficientSetsConfiguration(form);
        }
        else if (Entity.ConfigurationComposedTypeName == Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportRecipes.Name)
        {
            await AddFieldsToSettingsTabForImportRecipesConfiguration(form);
        }
        else if (Entity.ConfigurationComposedTypeName == Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportProducts.Name)
        {
            await AddFieldsToSettingsTabForImportProductsConfiguration(form);
        }
        else if (Entity.ConfigurationComposedTypeName == Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportIngredientPrices.Name)
        {
            await AddFieldsToSettingsTabForImportIngredientPricesConfiguration(form);
        }
        else if (Entity.ConfigurationComposedTypeName == Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportRationTemplates.Name)
        {
            await AddFieldsToSettingsTabForImportRationTemplatesConfiguration(form);
        }
        else if (Entity.ConfigurationComposedTypeName == Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportCompendiumRules.Name)
        {
            await AddFieldsToSettingsTabForImportCompendiumRulesConfiguration(form);
        }
         else if (Entity.ConfigurationComposedTypeName == Domain.NorrorelEnums.BestmixConfigurationComposedType.ImportContracts.Name)
        {
            await AddFieldsToGeneralTabForImportContractConfiguration(form);
        }

        // The entity is bound only after every field exists, and the form is exposed last so
        // observers never see a partly built form.
        form.Entity = Entity;

        GeneralSettingsFormContext = form;
    }

    /// <summary>
    /// Handles the update-descriptions checkbox. If Settings is null, it returns without changing
    /// flags or marking the entity dirty.
    /// </summary>
    private async Task UpdateDescriptionsChanged(bool updateDescriptions)
    {
        if (Entity.Settings is null)
        {
            return;
        }

        LanguageIsRequired = updateDescriptions;

        // Both description flags are kept equal to the checkbox value.
        Entity.Settings.ImportUpdateDescriptions = updateDescriptions;
        Entity.Settings.ImportUpdateGeneralDescriptions = updateDescriptions;

        // Turning updates off also clears the nested one-language option, so a hidden option
        // cannot stay true.
        if (!updateDescriptions)
        {
            Entity.Settings.ImportMainUseOneLanguageForAll = false;
        }

        // Notifies the view so the nested checkbox's visibility is re-evaluated after the flags
        // change.
        NotifyOfPropertyChange(() => ShowMainUseOneLanguageForAll);
        // Calls the API function with LanguageId as its argument.
        await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Entity, new FunctionArgument().WithString(nameof(Settings.LanguageId)));

        // The entity is marked dirty only after the API call completes. If that call throws,
        // IsDirty is not set.
        IsDirty = true;
    }
}
