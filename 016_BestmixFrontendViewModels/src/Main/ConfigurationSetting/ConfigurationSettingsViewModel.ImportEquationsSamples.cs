/*
 * Builds the General-tab form fields for two import configurations, one for equations and one for
 * samples. Each method fetches all list folders once, keeps only the folders of one domain type
 * where the user holds Create permission on the FolderId property, and adds lookup fields bound to
 * folder properties on Settings. A selection in a lookup is written back through
 * SetSettingsForeignKey, which receives the settings id property name as a string. The equations
 * form also adds checkboxes that choose which existing item kinds an import updates. The samples
 * form shows its folder lookups only while CreateNew is true.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Caliburn.Micro;


namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
    {
        /// <summary>
        /// Adds a "default folder" lookup for six item kinds, then an "update existing items"
        /// checkbox group, to the form context passed in by the caller.
        /// </summary>
        private async Task AddFieldsToGeneralTabForImportEquationsConfiguration(NorrorelFormContext<Configuration> ctx)
        {
            // The folder list is fetched once and reused for all six kinds, so only one API call
            // is awaited.
            var listFolders = await ApiClient.GetListObjects<ListFolder>();
            ctx.AddFieldLabel(BestmixToken.UiLabel_DefaultFolderForNewItems);

            var equationListFolders = listFolders.Where(x => x.DomainTypeName == BestmixDomainType.Equation.Name).ToList();
            // The list is first narrowed by domain type, then by Create permission on FolderId, so
            // the lookup offers only folders the user can create items in.
            equationListFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(equationListFolders, BestmixDomainType.Equation, "FolderId", EntityPermission.Create, null);
            // The lookup filter compares DomainTypeName with the literal "Equation", while the
            // preloaded list above uses BestmixDomainType.Equation.Name. Both must name the same
            // type, or the lookup and its list will disagree.
            var equationsFolderFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, "Equation");
            // This is the only required field in the group, and only when IsOpenedFromWizard is
            // true. Indentation 25 nests it under the label added above.
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Equation, s => s.Settings.ImportEquationFolder, equationListFolders, equationsFolderFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ImportEquationFolderId")).WithIndentation(25).WithIsRequired(IsOpenedFromWizard);

            var parameterListFolders = listFolders.Where(x => x.DomainTypeName == BestmixDomainType.Parameter.Name).ToList();
            parameterListFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(parameterListFolders, BestmixDomainType.Parameter, "FolderId", EntityPermission.Create, null);
            var parametersFolderFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, "Parameter");
            // Each kind passes its own settings property name to SetSettingsForeignKey. A
            // misspelled name would not be caught at compile time.
            ctx.AddFieldForeignKeyLookup(null, this, NorrorelTranslateToken.Field_Parameter, s => s.Settings.ImportParameterFolder, parameterListFolders, parametersFolderFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ImportParameterFolderId")).WithIndentation(25);

            var nutrientListFolders = listFolders.Where(x => x.DomainTypeName == BestmixDomainType.Nutrient.Name).ToList();
            nutrientListFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(nutrientListFolders, BestmixDomainType.Nutrient, "FolderId", EntityPermission.Create, null);
            var nutrientListFolderFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, "Nutrient");
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Nutrient, s => s.Settings.ImportNutrientFolder, nutrientListFolders, nutrientListFolderFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ImportNutrientFolderId")).WithIndentation(25);

            var coefficientListFolders = listFolders.Where(x => x.DomainTypeName == BestmixDomainType.Coefficient.Name).ToList();
            coefficientListFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(coefficientListFolders, BestmixDomainType.Coefficient, "FolderId", EntityPermission.Create, null);
            var coefficientListFolderFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, "Coefficient");
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Coefficient, s => s.Settings.ImportCoefficientFolder, coefficientListFolders, coefficientListFolderFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ImportCoefficientFolderId")).WithIndentation(25);

            var lookupTableListFolders = listFolders.Where(x => x.DomainTypeName == BestmixDomainType.LookupTable.Name).ToList();
            lookupTableListFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(lookupTableListFolders, BestmixDomainType.LookupTable, "FolderId", EntityPermission.Create, null);
            var lookupTableListFolderFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, "LookupTable");
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_LookupTable, s => s.Settings.ImportLookupTableFolder, lookupTableListFolders, lookupTableListFolderFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ImportLookupTableFolderId")).WithIndentation(25);

            var unitSystemsListFolders = listFolders.Where(x => x.DomainTypeName == BestmixDomainType.UnitSystem.Name).ToList();
            unitSystemsListFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(unitSystemsListFolders, BestmixDomainType.UnitSystem, "FolderId", EntityPermission.Create, null);
            var unitSystemFolderFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, "UnitSystem");
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_UnitSystem, s => s.Settings.ImportUnitSystemFolder, unitSystemsListFolders, unitSystemFolderFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ImportUnitSystemFolderId")).WithIndentation(25);

            // Starts the second group, with checkboxes that choose which existing item kinds an
            // import may overwrite.
            ctx.AddFieldLabel(BestmixToken.UiLabel_UpdateExistingItems);
            // The read-only state is given as a lambda, so IsUpdateDescriptionsNotAvailable is
            // read again during the form's life rather than fixed when the field is built.
            ctx.AddFieldCheckBox(BestmixToken.UILabel_UpdateDescriptions, s => s.Settings.ImportUpdateDescriptions, OnUpdateDescriptionsChanged).WithDynamicIsReadOnly(() => IsUpdateDescriptionsNotAvailable).WithIndentation();
            // Indentation 50 nests this option one level deeper than the other checkboxes, under
            // the descriptions option. It is visible only while ShowSubUseOneLanguageForAll is
            // true.
            ctx.AddFieldCheckBox(BestmixToken.UILabel_UseOneLanguageForAll, s => s.Settings.ImportSubUseOneLanguageForAll).WithDynamicIsVisible(() => ShowSubUseOneLanguageForAll).WithIndentation(50);
            // All the per-kind update checkboxes share OnUpdateExistingItemsChanged and tell it
            // apart only by the property name string passed with the new value.
            ctx.AddFieldCheckBox(NorrorelTranslateToken.Field_Parameter, s => s.Settings.ImportUpdateParameter, (o) => OnUpdateExistingItemsChanged(o, "ImportUpdateParameter")).WithIndentation();
            ctx.AddFieldCheckBox(BestmixToken.Field_Nutrient, s => s.Settings.ImportUpdateNutrient, (o) => OnUpdateExistingItemsChanged(o, "ImportUpdateNutrient")).WithIndentation();
            ctx.AddFieldCheckBox(BestmixToken.Field_Coefficient, s => s.Settings.ImportUpdateCoefficient, (o) => OnUpdateExistingItemsChanged(o, "ImportUpdateCoefficient")).WithIndentation();
            ctx.AddFieldCheckBox(BestmixToken.Field_LookupTable, s => s.Settings.ImportUpdateLookupTable, (o) => OnUpdateExistingItemsChanged(o, "ImportUpdateLookupTable")).WithIndentation();
            ctx.AddFieldCheckBox(BestmixToken.Field_UnitSystem, s => s.Settings.ImportUpdateUnitSystem, (o) => OnUpdateExistingItemsChanged(o, "ImportUpdateUnitSystem")).WithIndentation();
        }

        /// <summary>
        /// Adds a "create new samples" checkbox and two sample-folder lookups that depend on it.
        /// </summary>
        private async Task AddFieldsToGeneralTabForImportSamplesConfiguration(NorrorelFormContext<Configuration> ctx)
        {
            var listFolders = await ApiClient.GetListObjects<ListFolder>();
            var sampleListFolders = listFolders.Where(x => x.DomainTypeName == BestmixDomainType.Sample.Name).ToList();
            // As in the equations form, the sample folders are limited to those where the user
            // holds Create permission on FolderId.
            sampleListFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(sampleListFolders, BestmixDomainType.Sample, "FolderId", EntityPermission.Create, null);
            var folderFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, "Sample");

            // CreateNewChanged runs when the checkbox changes. The lookups below read CreateNew
            // for their visibility.
            ctx.AddFieldCheckBox(BestmixToken.UiLabel_CreateNewSamples, s => s.Settings.ImportCreateNew, CreateNewChanged);

            // The lookup is hidden while CreateNew is false, and it is required only when
            // FieldIsRequiredWizard is true. Both values are read through lambdas, so they can
            // change after the form is built.
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_FolderForNewSamples, s => s.Settings.ImportNewSampleFolder, sampleListFolders, folderFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ImportNewSampleFolderId")).WithDynamicIsRequired(() => FieldIsRequiredWizard).WithDynamicIsVisible(() => CreateNew).WithIndentation();
            // Uses the same sample folder list and filter as the lookup above, but writes to
            // ImportIncompleteSampleFolderId, so the two selections are stored separately.
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_FolderForIncompleteSamples, s => s.Settings.ImportIncompleteSampleFolder, sampleListFolders, folderFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ImportIncompleteSampleFolderId")).WithDynamicIsRequired(() => FieldIsRequiredWizard).WithDynamicIsVisible(() => CreateNew).WithIndentation();
        }
    }
}
