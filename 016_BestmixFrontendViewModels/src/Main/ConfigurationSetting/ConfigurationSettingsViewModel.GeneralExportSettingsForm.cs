/*
 * Builds the general export settings form for the Configuration being edited. A single async
 * method adds fields bound to Entity.Settings and decides which ones exist by comparing
 * Entity.ConfigurationComposedTypeName with the export composed types. Field visibility is tied to
 * view-model properties such as OnlyJson, IsExportCSVLayout and IsBestmixConnectLayout, and those
 * properties are evaluated through lambdas. Lookup lists are fetched through ApiClient while the
 * form is being built. User selections flow back through SetSettingsEnum, SetSettingsForeignKey
 * and the ...Changed handlers, and the finished context is published as GeneralSettingsFormContext
 * only at the very end.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Linq.Expressions;
using Bestmix.Domain.Blobs;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    /// <summary>
    /// Configurationsettingsviewmodel
    /// </summary>
    public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
    {
        /// <summary>
        /// Each ApiClient fetch is awaited in turn, so the form is assembled in the order the
        /// fields should appear. It also stores the export file, currency and price weight unit
        /// fields in _exportFile, _exportCurrency and _exportPriceWeightUnit; the last two are set
        /// only for the price export types.
        /// </summary>
        private async Task CreateAndSetGeneralExportSettingsFormContext()
        {
            var formContext = new NorrorelFormContext<Configuration>(this);

            // Runs before any field is added, including the delimiter, decimal sign and thousand
            // separator lookups that bind to those settings.
            SetImportExportCurrentDelimiterSeparatorSign();

            // Two fields share the File layout label. One is a read-only, one-way text showing the
            // translated layout name and is shown when OnlyJson holds. The other is an editable
            // lookup, shown when NotOnlyJson holds, whose selection goes to SetExportFileLayout.
            formContext.AddFieldText(BestmixToken.UiLabel_FileLayout, x => x.Settings.ExportFileLayout.TranslateToken.TokenTranslatedValue, DisplayWidth.DisplayWidth300)
                .WithIsReadOnly(true)
                .WithIsOneWayBinding(true)
                .WithDynamicIsVisible(() => OnlyJson);
            formContext.AddFieldEnumLookup(BestmixToken.UiLabel_FileLayout, x => x.Settings.ExportFileLayoutName, GetExportFileLayoutTypes(), o => SetExportFileLayout(o), DisplayWidth.DisplayWidth300)
                .WithDynamicIsVisible(() => NotOnlyJson);

            // The three CSV-only lookups are indented 25 under the layout. Each writes back
            // through SetSettingsEnum using its settings property name. The decimal sign list
            // comes from GetOnlyDecimalSigns, while the thousand separator list uses GetAll.
            formContext.AddFieldEnumLookup(BestmixToken.Field_Delimiter, x => x.Settings.ImportExportDelimiter, BestmixDelimiter.GetAll(), o => SetSettingsEnum(o, nameof(ConfigurationSettings.ImportExportDelimiter)), DisplayWidth.Auto)
                .WithIndentation(25)
                .WithDynamicIsVisible(() => IsExportCSVLayout);
            formContext.AddFieldEnumLookup(BestmixToken.Field_DecimalSign, x => x.Settings.ImportExportDecimalSign, BestmixDecimalSign.GetOnlyDecimalSigns(), o => SetSettingsEnum(o, nameof(ConfigurationSettings.ImportExportDecimalSign)), DisplayWidth.Auto)
                .WithIndentation(25)
                .WithDynamicIsVisible(() => IsExportCSVLayout);
            formContext.AddFieldEnumLookup(BestmixToken.Field_ThousandSeparator, x => x.Settings.ImportExportThousandSeparator, BestmixDecimalSign.GetAll(), o => SetSettingsEnum(o, nameof(ConfigurationSettings.ImportExportThousandSeparator)), DisplayWidth.Auto)
                .WithIndentation(25)
                .WithDynamicIsVisible(() => IsExportCSVLayout);

            // The information dialog command from InfoCmd is attached to the export file field
            // below.
            var showInformationDialogCommand = InfoCmd();

            // The export file is required only when IsOpenedFromWizard is true, and it is shown
            // only when IsNotBestmixConnectLayout holds. User edits are passed to
            // ExportFileChanged.
            _exportFile = formContext.AddFieldFileEdit(BestmixToken.UiLabel_ExportFile, BestmixToken.UiLabel_SelectExportFile, x => x.Settings.ExportFile, DisplayWidth.DisplayWidth600, onFieldUserEdited: ExportFileChanged)
                .WithInformationTokenDialogCommand(showInformationDialogCommand)
                .WithIsRequired(IsOpenedFromWizard)
                .WithDynamicIsVisible(() => IsNotBestmixConnectLayout);

            // Only the recipe price, ingredient price and ingredient exports get an endpoint code
            // field. It is shown under IsBestmixConnectLayout and is required only from the
            // wizard.
            if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipePrices.Name || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredientPrices.Name || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name)
            {
                formContext.AddFieldText(BestmixToken.Field_EndpointCode, x => x.Settings.EndpointCode, DisplayWidth.DisplayWidth600)
                    .WithIsRequired(IsOpenedFromWizard)
                    .WithDynamicIsVisible(() => IsBestmixConnectLayout);
            }

            // The language list is fetched for every composed type, because the language lookup is
            // added unconditionally.
            var langs = await ApiClient.GetListObjects<ListDataLanguage>();

            // The language lookup has no filter and uses NorrorelApiFunction.Nothing. Selecting a
            // language writes LanguageId through SetSettingsForeignKey, and its clear button is
            // hidden.
            formContext.AddFieldForeignKeyLookup(this, NorrorelTranslateToken.Field_Language, x => x.Settings.Language, langs, null, NorrorelApiFunction.Nothing, o => SetSettingsForeignKey(o, "LanguageId"), false, true)
                .WithDynamicIsVisible(() => ShowExportLanguage)
                .WithHideClear(true);

            // Seven types skip this block: report definitions, equations, coefficient sets, recipe
            // prices, ingredient prices, ration templates and compendium rules. Every other type
            // gets a nutrient selection table lookup plus the type-specific fields below.
            if (Entity.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ExportReportDefinitions.Name && Entity.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ExportEquations.Name && Entity.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ExportCoefficientSets.Name && Entity.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ExportRecipePrices.Name && Entity.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ExportIngredientPrices.Name && Entity.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ExportRationTemplates.Name && Entity.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ExportCompendiumRules.Name)
            {
                var nutritionTable = await ApiClient.GetListObjects<ListNutrientSelectionTable>();

                var nutritionTableFilter = new NorrorelFilter<ListNutrientSelectionTable>();

                // The defaults produce a single "UserId is null" condition with no parentheses, so
                // a non-private configuration offers only tables without an owner.
                var addOperator = NorrorelBooleanOperator.And;
                var parenthesisMode = NorrorelFilterFieldParenthesisMode.None;
                // For a private configuration the filter becomes "(UserId = Entity.UserId OR
                // UserId is null)". The equality condition opens the parenthesis, and the null
                // check, joined with Or, closes it. For example, private user 7 sees its own
                // tables and the shared ones.
                if (Entity.IsPrivate)
                {
                    parenthesisMode = NorrorelFilterFieldParenthesisMode.EndParenthesis;
                    addOperator = NorrorelBooleanOperator.Or;

                    nutritionTableFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.UserId, NorrorelFilterOperator.EqualTo, Entity.UserId, NorrorelFilterFieldParenthesisMode.StartParenthesis);
                }

                nutritionTableFilter.AddFilterField(addOperator, x => x.UserId, NorrorelFilterOperator.IsNull, true, parenthesisMode);

                // The selected nutrient selection table is written to
                // ExportNutrientSelectionTableId.
                formContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_NutrientSelectionTable, x => x.Settings.ExportNutrientSelectionTable, nutritionTable, nutritionTableFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ExportNutrientSelectionTableId"));

                // Ingredient exports also offer allergen and claim selection tables. Each is
                // limited to rows with HasReadPermission and shown only for JSON or Bestmix
                // connect layouts.
                if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name)
                {
                    var allergenSelectionTables = await ApiClient.GetListObjects<ListAllergenSelectionTable>();

                    var allergenSelectionTableFilter = new NorrorelFilter<ListAllergenSelectionTable>(x => x.HasReadPermission, NorrorelFilterOperator.EqualTo, true);
                    formContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_AllergenSelectionTable, x => x.Settings.ExportAllergenSelectionTable, allergenSelectionTables, allergenSelectionTableFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ExportAllergenSelectionTableId"))
                        .WithDynamicIsVisible(() => IsJsonOrBestmixConnectExportLayout);

                    var claimSelectionTables = await ApiClient.GetListObjects<ListClaimSelectionTable>();

                    var claimSelectionTableFilter = new NorrorelFilter<ListClaimSelectionTable>(x => x.HasReadPermission, NorrorelFilterOperator.EqualTo, true);
                    formContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_ClaimSelectionTable, x => x.Settings.ExportClaimSelectionTable, claimSelectionTables, claimSelectionTableFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ExportClaimSelectionTableId"))
                        .WithDynamicIsVisible(() => IsJsonOrBestmixConnectExportLayout);
                }

                // Multiblend, recipe and ration project exports share the price option and two
                // levels of sorting settings.
                if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportMultiblendProjects.Name || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipeProjects.Name || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRationProjects.Name)
                {
                    // The export prices checkbox is added only when ShowPrices is true at build
                    // time. Its edits only mark the form dirty.
                    if (ShowPrices)
                    {
                        formContext.AddFieldCheckBox(BestmixToken.UiLabel_ExportPrices, x => x.Settings.ExportPrices, onFieldUserEdited: FlagIsDirty);
                    }

                    // Product masters is offered only for multiblend projects with
                    // HasRequiredMultiblendOption. Its information dialog uses the export image
                    // from the wizard and the configuration image otherwise.
                    if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportMultiblendProjects.Name && HasRequiredMultiblendOption)
                    {
                        NorrorelImage imageType = IsOpenedFromWizard ? NorrorelImage.Export : BestmixImage.Configuration;
                        formContext.AddFieldCheckBox(BestmixToken.UiLabel_ExportProductMasters, x => x.Settings.ExportProductMasters, onFieldUserEdited: FlagIsDirty)
                            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(imageType, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UiLabel_ExportProductMasters), BestmixToken.UiLabel_ExportProductMastersInfo, this));
                    }

                    formContext.AddFieldLabel(BestmixToken.UiLabel_SortingOptions);

                    // Both sorting levels use the same list of sorting methods. Each level lookup
                    // is indented 25, and its Ascending checkbox is indented 50 beneath it.
                    var enumBaseValues = BestmixProjectExportSortingMethod.GetAll();
                    formContext.AddFieldEnumLookup(BestmixToken.UiLabel_Level1, x => x.Settings.ExportLevel1SortingMethodName, enumBaseValues, o => SetSettingsEnum(o, nameof(ConfigurationSettings.ExportLevel1SortingMethodName)), DisplayWidth.Auto)
                        .WithIndentation(25);

                    formContext.AddFieldCheckBox(BestmixToken.UiLabel_Ascending, x => x.Settings.ExportIsLevel1SortingAscending, onFieldUserEdited: FlagIsDirty)
                        .WithIndentation(50);

                    formContext.AddFieldEnumLookup(BestmixToken.UiLabel_Level2, x => x.Settings.ExportLevel2SortingMethodName, enumBaseValues, o => SetSettingsEnum(o, nameof(ConfigurationSettings.ExportLevel2SortingMethodName)), DisplayWidth.Auto)
                        .WithIndentation(25);

                    formContext.AddFieldCheckBox(BestmixToken.UiLabel_Ascending, x => x.Settings.ExportIsLevel2SortingAscending, onFieldUserEdited: FlagIsDirty)
                        .WithIndentation(50);
                }
                else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipes.Name)
                {
                    // Recipe exports only add the unit system lookup.
                    await AddExportUnitSystemLookupField(formContext);
                }
                else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name)
                {
                    // Animal type shows the General watermark, and a selection writes
                    // AnimalTypeId.
                    var animalTypes = await ApiClient.GetListObjects<ListAnimalType>();

                    formContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_AnimalType, x => x.Settings.AnimalType, animalTypes, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "AnimalTypeId"))
                        .WithWatermarkToken(BestmixToken.Field_General);

                    var exportAnalysisBaseTypes = BestmixImportExportAnalysisBaseType.GetAll();
                    // The lookup binds to IngredientAnalysisBase.Name, but the change is written
                    // back under the IngredientAnalysisBaseName setting.
                    formContext.AddFieldEnumLookup(BestmixToken.Field_AnalysisBase, x => x.Settings.IngredientAnalysisBase.Name, exportAnalysisBaseTypes, o => SetSettingsEnum(o, nameof(ConfigurationSettings.IngredientAnalysisBaseName)), DisplayWidth.Auto);

                    await AddExportUnitSystemLookupField(formContext);

                    // Toggling site analysis values goes to OnIsExportAnalysisValuesSelected for
                    // ListSite.
                    formContext.AddFieldCheckBox(BestmixToken.UiLabel_ExportSiteAnalysisValues, x => x.Settings.ExportSiteAnalysisValues, onFieldUserEdited: OnIsExportAnalysisValuesSelected<ListSite>)
                        .OnFieldUserEdited = OnIsExportAnalysisValuesSelected<ListSite>;

                    var exportAnalysisValues = BestmixImportExportAnalysisValues.GetAll();
                    // The site analysis values lookup is indented under its checkbox and shown
                    // while ShowSiteAnalysisValuesExport holds.
                    formContext.AddFieldEnumLookup(BestmixToken.UiLabel_SiteAnalysisValues, x => x.Settings.SiteAnalysisValues.Name, exportAnalysisValues, o => SetSettingsEnum(o, nameof(ConfigurationSettings.SiteAnalysisValuesName)), DisplayWidth.Auto)
                        .WithDynamicIsVisible(() => ShowSiteAnalysisValuesExport)
                        .WithIndentation(25);

                    // This flag is computed from the layout at build time. It is true for any
                    // layout other than XF1 and Csv, so with XF1 it is false and the customer
                    // checkbox below is not shown.
                    HideCustomerAnalysisValuesExport = Entity.Settings.ExportFileLayoutName != BestmixImportExportFileLayoutType.XF1.Name && Entity.Settings.ExportFileLayoutName != BestmixImportExportFileLayoutType.Csv.Name;

                    // The customer analysis values checkbox is shown while
                    // HideCustomerAnalysisValuesExport is true. Its edits go to
                    // OnIsExportAnalysisValuesSelected for ListCustomer.
                    formContext.AddFieldCheckBox(BestmixToken.UiLabel_ExportCustomerAnalysisValues, x => x.Settings.ExportCustomerAnalysisValues, onFieldUserEdited: OnIsExportAnalysisValuesSelected<ListCustomer>)
                        .WithDynamicIsVisible(() => HideCustomerAnalysisValuesExport)
                        .OnFieldUserEdited = OnIsExportAnalysisValuesSelected<ListCustomer>;

                    formContext.AddFieldEnumLookup(BestmixToken.UiLabel_CustomerAnalysisValues, x => x.Settings.CustomerAnalysisValues.Name, exportAnalysisValues, o => SetSettingsEnum(o, nameof(ConfigurationSettings.CustomerAnalysisValuesName)), DisplayWidth.Auto)
                        .WithDynamicIsVisible(() => ShowCustomerAnalysisValuesExport)
                        .WithIndentation(25);

                    // Exporting nutrients is offered only for JSON or Bestmix connect layouts.
                    formContext.AddFieldCheckBox(BestmixToken.UiLabel_ExportNutrients, x => x.Settings.ExportNutrients, onFieldUserEdited: FlagIsDirty)
                        .WithDynamicIsVisible(() => IsJsonOrBestmixConnectExportLayout);
                }
                else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportContracts.Name)
                {
                    // Contract exports get the animal type lookup, a read-only one-way analysis
                    // base text, and the unit system lookup.
                    var animalTypes = await ApiClient.GetListObjects<ListAnimalType>();

                    formContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_AnimalType, x => x.Settings.AnimalType, animalTypes, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "AnimalTypeId"))
                        .WithWatermarkToken(BestmixToken.Field_General);

                    formContext.AddFieldText(BestmixToken.Field_AnalysisBase, x => x.Settings.ContractAnalysisBase.DisplayValue)
                        .WithIsOneWayBinding(true)
                        .WithIsReadOnly(true);

                    await AddExportUnitSystemLookupField(formContext);
                }
                else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportProductionOrders.Name)
                {
                    // Outside the wizard, the lot analysis table lookup is limited to public
                    // tables. From the wizard, no filter is applied.
                    var nutritionTables = await ApiClient.GetListObjects<ListNutrientSelectionTable>();

                    formContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_NstLotAnalysis, x => x.Settings.NstLotAnalysis, nutritionTables, IsOpenedFromWizard ? null : new NorrorelFilter<ListNutrientSelectionTable>(x => x.IsPublic, true), additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "NstLotAnalysisId"))
                        .WithInformationToken(BestmixToken.UiLabel_ExportProductionOrder_LotAnalysisNutrientSelectionTableInfo);

                    formContext.AddFieldCheckBox(BestmixToken.UiLabel_ArchiveExportedProductionOrders, x => x.Settings.ArchiveExportedProductionOrders);

                    // The minimal optimization status list is limited to the statuses returned by
                    // GetAllSaveable.
                    var optimizationStatuses = BestmixFormulaOptimizationStatus.GetAllSaveable();
                    formContext.AddFieldEnumLookup(BestmixToken.UiLabel_ExportMinimalOptimizationStatus, x => x.Settings.ExportMimimumOptimizationStatusName, optimizationStatuses, o => SetSettingsEnum(o, nameof(ConfigurationSettings.ExportMimimumOptimizationStatusName)), DisplayWidth.DisplayWidth300);

                    // The number of decimals field is indented 50 under the Composition label.
                    formContext.AddFieldLabel(BestmixToken.UiLabel_Composition);
                    formContext.AddFieldNumericInt(BestmixToken.Report_NumberOfDecimals, x => x.Settings.NumberOfDecimals, DisplayWidth.DisplayWidth300)
                        .WithIndentation(50);
                }
            }

            // The price export types load units and keep, on the client, only readable rows whose
            // Id is not -1. The same list feeds the currency and weight lookups, each narrowed by
            // its own DomainSubTypeName filter.
            if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipePrices.Name)
            {
                var exportUnitTypes = (await ApiClient.GetListObjects<ListUnit>()).Where(x => x.HasReadPermission && x.Id != -1);
                var currencyTypeFilter = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixUnitType.CurrencyUnit.Name);
                var exportWeightTypeFilter = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixUnitType.WeightUnit.Name);

                // Changes go to ExportCurrencyChanged. The field is required only from the wizard
                // and is stored in _exportCurrency.
                _exportCurrency = formContext.AddFieldForeignKeyLookup(this, BestmixToken.UiLabel_CurrencyInFile, x => x.Settings.ExportCurrency, exportUnitTypes, currencyTypeFilter, additionalOnSelectItemChanged: ExportCurrencyChanged)
                    .WithIsRequired(IsOpenedFromWizard);

                // Changes go to ExportPriceWeightUnitChanged, and the field is stored in
                // _exportPriceWeightUnit.
                _exportPriceWeightUnit = formContext.AddFieldForeignKeyLookup(this, BestmixToken.UiLabel_PriceWeightUnitInFile, x => x.Settings.ExportPriceWeightUnit, exportUnitTypes, exportWeightTypeFilter, additionalOnSelectItemChanged: ExportPriceWeightUnitChanged)
                    .WithIsRequired(IsOpenedFromWizard);
            }
            else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredientPrices.Name)
            {
                // Ingredient prices repeat the recipe price unit setup and then add site prices
                // and a consumption weight unit.
                var exportUnitTypes = (await ApiClient.GetListObjects<ListUnit>()).Where(x => x.HasReadPermission && x.Id != -1);
                var currencyTypeFilter = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixUnitType.CurrencyUnit.Name);
                var exportWeightTypeFilter = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixUnitType.WeightUnit.Name);

                _exportCurrency = formContext.AddFieldForeignKeyLookup(this, BestmixToken.UiLabel_CurrencyInFile, x => x.Settings.ExportCurrency, exportUnitTypes, currencyTypeFilter, additionalOnSelectItemChanged: ExportCurrencyChanged)
                    .WithIsRequired(IsOpenedFromWizard);

                _exportPriceWeightUnit = formContext.AddFieldForeignKeyLookup(this, BestmixToken.UiLabel_PriceWeightUnitInFile, x => x.Settings.ExportPriceWeightUnit, exportUnitTypes, exportWeightTypeFilter, additionalOnSelectItemChanged: ExportPriceWeightUnitChanged)
                    .WithIsRequired(IsOpenedFromWizard);

                // The site prices checkbox passes user edits to OnExportFromSitesSelected.
                formContext.AddFieldCheckBox(BestmixToken.UiLabel_ExportSitePrices, x => x.Settings.ExportSitePrices, onFieldUserEdited: OnExportFromSitesSelected);

                // The consumption weight unit reuses the weight filter, writes
                // ExportConsumptionWeightUnitId, and is shown only with
                // HasRequiredMultiblendOption.
                formContext.AddFieldForeignKeyLookup(this, BestmixToken.UiLabel_ConsumptionWeightUnitInFile, x => x.Settings.ExportConsumptionWeightUnit, exportUnitTypes, exportWeightTypeFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ExportConsumptionWeightUnitId"))
                    .WithDynamicIsVisible(() => HasRequiredMultiblendOption);
            }
            else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRationTemplates.Name || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportCompendiumRules.Name)
            {
                // Ration templates and compendium rules add only the unit system lookup.
                await AddExportUnitSystemLookupField(formContext);
            }

            // The entity is bound only after all fields are added, and only then is the context
            // published. Until this method finishes, GeneralSettingsFormContext keeps whatever it
            // held before.
            formContext.Entity = Entity;

            GeneralSettingsFormContext = formContext;
        }
    }
}
