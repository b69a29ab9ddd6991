/*
 * Builds the settings-tab fields of a configuration form for two import kinds: coefficient sets
 * and ingredient prices. Each builder loads folder list objects from the API, keeps those of the
 * relevant domain type that pass the Update permission check, and adds foreign-key lookups whose
 * selections are written back through SetSettingsForeignKey under a named settings key. Visibility
 * and required state of several fields are passed as lambdas over view-model properties such as
 * CreateNew, CreateSecondNew and FieldIsRequiredWizard, so they follow those properties rather
 * than being fixed when the form is built. The preview checkbox also updates the wizard's
 * finishing step when this view model sits inside a wizard page.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers.ImportExport.Import;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
    {
        /// <summary>
        /// Adds a create-new-set switch with its folder lookup, then the coefficient update and
        /// create options with a second folder lookup, and a delete-values option.
        /// </summary>
        private async Task AddFieldToSettingsTabForImportCoefficientSetsConfiguration(NorrorelFormContext<Configuration> ctx)
        {
            // Seeds SecondFieldIsRequired from the stored create-new-coefficients flag before any
            // field is built, so it reflects the saved settings when the form opens.
            SecondFieldIsRequired = Entity.Settings.ImportCreateNewCoefficients;

            // One list call serves both folder lookups below; each one narrows it in memory by
            // domain type.
            var lfs = await ApiClient.GetListObjects<ListFolder>();
            var coefficientSetFolders = lfs.Where(x => x.DomainTypeName == BestmixDomainType.CoefficientSet.Name).ToList();
            // Keeps only the folders for which the FolderId security property of CoefficientSet
            // grants Update.
            coefficientSetFolders = Permissions
                .FilterForGivenDomainTypeSecurityProperty(coefficientSetFolders, BestmixDomainType.CoefficientSet, "FolderId", EntityPermission.Update).ToList();

            // This filter goes to the lookup together with the already narrowed list.
            var coefficientSetFoldersFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName,
                NorrorelFilterOperator.Equal,
                nameof(BestmixDomainType.CoefficientSet));

            var coefficientFolders = lfs.Where(x => x.DomainTypeName == BestmixDomainType.Coefficient.Name).ToList();
            coefficientFolders = Permissions
                .FilterForGivenDomainTypeSecurityProperty(coefficientFolders, BestmixDomainType.Coefficient, "FolderId",EntityPermission.Update).ToList();

            var coefficientFoldersFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, nameof(BestmixDomainType.Coefficient));

            ctx.AddFieldCheckBox(BestmixToken.UILabel_CreateNewCoefficientSet, x => x.Settings.ImportCreateNew, CreateNewChanged);
            // The folder for new sets is shown only while CreateNew holds and required only while
            // FieldIsRequiredWizard holds; the selected folder is stored under
            // ImportCoefficientSetFolderId.
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_FolderForNewCoefficientSets, x => x.Settings.ImportCoefficientSetsFolder,
                coefficientSetFolders, coefficientSetFoldersFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ImportCoefficientSetFolderId")).WithIndentation().WithDynamicIsRequired(() => FieldIsRequiredWizard).WithDynamicIsVisible(() => CreateNew);
            ctx.AddFieldLabel(BestmixToken.UILabel_Coefficients);
            ctx.AddFieldCheckBox(BestmixToken.UILabel_UpdateExistingCoefficients, x => x.Settings.ImportUpdateCoefficient).WithIndentation();
            ctx.AddFieldCheckBox(BestmixToken.UILabel_UpdateDescriptions, x => x.Settings.ImportUpdateDescriptions, OnUpdateDescriptionsChanged).WithIndentation();
            // Indented further (75) and shown only while ShowSubUseOneLanguageForAll holds, so it
            // appears as a sub-option of the descriptions checkbox above.
            ctx.AddFieldCheckBox(BestmixToken.UILabel_UseOneLanguageForAll, x => x.Settings.ImportSubUseOneLanguageForAll).WithDynamicIsVisible(() => ShowSubUseOneLanguageForAll).WithIndentation(75);
            // The callback receives the coefficient folder key so CreateNewSubEntityChanged is
            // told which setting belongs to the sub-entity folder.
            ctx.AddFieldCheckBox(BestmixToken.UILabel_CreateNewCoefficients, x => x.Settings.ImportCreateNewCoefficients, o => CreateNewSubEntityChanged(o, "ImportCoefficientFolderId")).WithIndentation();
            // Visibility and required state both follow CreateSecondNew, so the coefficient folder
            // is demanded exactly when it is shown.
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_FolderForNewCoefficients, x => x.Settings.ImportCoefficientFolder,
                coefficientFolders, coefficientFoldersFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ImportCoefficientFolderId")).WithIndentation().WithDynamicIsRequired(() => CreateSecondNew).WithDynamicIsVisible(() => CreateSecondNew);
            ctx.AddFieldCheckBox(BestmixToken.UILabel_DeleteCoefficientValuesBeforeUpdate, x => x.Settings.DeleteCoefficientValuesBeforeUpdate);
        }

        /// <summary>
        /// Adds the unit-system, currency and weight-unit lookups, the create-new pricelist switch
        /// with its folder, permission-gated delete options and the preview switch.
        /// </summary>
        private async Task AddFieldsToSettingsTabForImportIngredientPricesConfiguration(
            NorrorelFormContext<Configuration> ctx)
        {

            //init field related to UnitSystem
            var lfs = await ApiClient.GetListObjects<ListFolder>();
            // lfs is narrowed to unit-system folders here, which is why pricelist folders are
            // fetched again further down.
            lfs = lfs.Where(x => x.DomainTypeName == BestmixDomainType.UnitSystem.Name).ToList();
            lfs = Permissions.FilterForGivenDomainTypeSecurityProperty(lfs, BestmixDomainType.UnitSystem, "FolderId", EntityPermission.Update).ToList();
            var lfFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, nameof(BestmixDomainType.UnitSystem)); 
            // The unit-system lookup is shown only while ShowUnitSystem holds and is not marked
            // required.
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_UnitSystem, x => x.Settings.ImportUnitSystemFolder,
                lfs, lfFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ImportUnitSystemFolderId")).WithIndentation().WithDynamicIsVisible(() => ShowUnitSystem);

            //init all fields related to ListUnit
            var units = await ApiClient.GetListObjects<ListUnit>();
            // A single unit list feeds three lookups; these filters split it by DomainSubTypeName
            // into currency units and weight units.
            var currencyUnitfiler = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixUnitType.CurrencyUnit.Name);           
            var weightUnitfiler = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixUnitType.WeightUnit.Name);

            //fields themselve and form builder
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_CurrencyInFile, x => x.Settings.ImportCurrency,
                units, currencyUnitfiler, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ImportCurrencyId")).WithIsRequired();
            // The price and consumption weight units share the weight filter; only the price unit
            // is required, and the consumption unit is shown only with the pricelist fields.
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_PriceWeightUnitInFile, x => x.Settings.ImportPriceWeightUnit,
                units, weightUnitfiler, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ImportPriceWeightUnitId")).WithIsRequired();
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_ConsumptionWeightUnitInFile, x => x.Settings.ImportConsumptionWeightUnit,
                units, weightUnitfiler, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ImportConsumptionWeightUnitId")).WithDynamicIsVisible(() => ShowImportIngredientPricelistFields);

            ctx.AddFieldCheckBox(BestmixToken.UiLabel_CreateNewIngredientPriceList, x => x.Settings.ImportCreateNew, CreateNewChanged);
            // Fetched again because lfs above now holds only unit-system folders.
            var lfss = await ApiClient.GetListObjects<ListFolder>();
            var pricelistFolders = lfss.Where(x => x.DomainTypeName == BestmixDomainType.IngredientPricelist.Name).ToList();
            pricelistFolders = Permissions
                .FilterForGivenDomainTypeSecurityProperty(pricelistFolders, BestmixDomainType.IngredientPricelist, "FolderId", EntityPermission.Update).ToList();

            var pricelistFoldersFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, nameof(BestmixDomainType.IngredientPricelist));
            // As with coefficient sets, this folder is visible only while CreateNew holds and
            // required only while FieldIsRequiredWizard holds.
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_FolderForNewIngredientPriceList, x => x.Settings.ImportIngredientPriceListFolder,
                pricelistFolders, pricelistFoldersFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ImportIngredientPriceListFolderId")).WithDynamicIsRequired(() => FieldIsRequiredWizard).WithDynamicIsVisible(() => CreateNew).WithIndentation();

            // Each delete-before-update option is added only when the user holds the matching
            // permission; without it the field is left out of the form entirely, not just hidden.
            // Each option marks the form dirty through FlagIsDirty.
            if (HasDeleteIngredientGeneralPricesPermission)
            {
                ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeleteIngredientBasePricesBeforeUpdate, x => x.Settings.ImportDeleteIngredientBasePricesBeforeUpdate, FlagIsDirty);
            }
            if (HasDeleteIngredientSitePricesPermission)
            {
                ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeleteIngredientSitePricesBeforeUpdate, x => x.Settings.ImportDeleteIngredientSitePricesBeforeUpdate, FlagIsDirty);
            }

            if (HasDeleteIngredientCustomerPricesPermission)
            {
                ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeleteIngredientCustomerPricesBeforeUpdate, x => x.Settings.ImportDeleteIngredientCustomerPricesBeforeUpdate, FlagIsDirty);
            }

            if (HasDeleteConsumptionConstraintsPermission)
            {
                // Besides the permission gate, this option is hidden unless the pricelist fields
                // are shown.
                ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeleteConsumptionConstraintsBeforeUpdate, x => x.Settings.ImportDeleteMinimumAndMaximumBeforeUpdate, FlagIsDirty).WithDynamicIsVisible(() => ShowImportIngredientPricelistFields);
            }
            ctx.AddFieldCheckBox(BestmixToken.UiLabel_PreviewPrices, x => x.Settings.ShowImportPreviewPage, OnShowImportPreviewPageSelected);

            // The view model's Entity is bound to the context only after all fields are
            // registered.
            ctx.Entity = Entity;
        }

        /// <summary>
        /// Inside a wizard page, refreshes the wizard's finishing step through the preview helper
        /// according to the new checkbox state; in every case the form is then flagged dirty.
        /// </summary>
        private async Task OnShowImportPreviewPageSelected(bool isSelected)
        {
            if (_parentViewModel is IWizardPageViewModel wiz)
            {
                // The configuration's composed type name identifies the primary import entity for
                // the preview.
                var primaryImportEntity = _sharedState.Configuration.ConfigurationComposedTypeName;
                // The explicit cast throws InvalidCastException if the shared state does not
                // implement ISharedImportExport.
                var hlp = new ImportWizardPreviewHelper(this, (ISharedImportExport)_sharedState);
                await hlp.UpdateWizardFinisher(wiz, primaryImportEntity, isSelected);
            }
            // Runs whether or not a wizard page is present, so the change is always recorded.
            await FlagIsDirty(isSelected);
        }
    }
}
