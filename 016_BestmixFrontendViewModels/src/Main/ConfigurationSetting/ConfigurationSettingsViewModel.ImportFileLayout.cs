using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Caliburn.Micro;
using System.Linq.Expressions;
using TranslateTokens = Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Blobs;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
   /// <summary>
   /// The layout name is stored and the notifications raised before the Show* checks below, so
   /// those checks read the properties after the new layout is in place.
   /// </summary>
   private async Task SetImportFileLayout(string fileLayoutName)
   {
      // Without a settings object there is nothing to write, so the method returns before any
      // notification or API call.
      if (Entity.Settings == null) return;

      await SetSettingsEnum(fileLayoutName, nameof(ConfigurationSettings.ImportFileLayoutName), false);

      NotifyOfPropertyChange(() => ShowUnitSystem);

      NotifyOfPropertyChange(() => IsJsonLayout);
      NotifyOfPropertyChange(() => IsExpLayout);
      NotifyOfPropertyChange(() => IsCSVLayout);
      NotifyOfPropertyChange(() => IsXmlLayout);
      NotifyOfPropertyChange(() => IsXmlSimpleLayout);
      NotifyOfPropertyChange(() => IsJsonLayout);
      NotifyOfPropertyChange(() => ShowUpdateConstraints);

      NotifyOfPropertyChange(() => ShowRecipeMaterialConstraintType);
      NotifyOfPropertyChange(() => ShowRecipeNutrientConstraintType);
      NotifyOfPropertyChange(() => ImportParameterSettingsAreVisible);
      NotifyOfPropertyChange(() => ShowProductMaterialConstraintType);
      NotifyOfPropertyChange(() => ShowLanguage);
      NotifyOfPropertyChange(() => ShowAnalysisBase);
      NotifyOfPropertyChange(() => ShowImportIngredientPricelistFields);
      NotifyOfPropertyChange(() => CanDeleteCustomerAnalysisValues);
      NotifyOfPropertyChange(() => AnimalTypeIsRequired);
      NotifyOfPropertyChange(() => SiteIsRequired);
      NotifyOfPropertyChange(() => ShowSite);
      NotifyOfPropertyChange(() => ShowAbsoluteRecipeTemplate);
      NotifyOfPropertyChange(() => ShowPercentualRecipeTemplate);
      NotifyOfPropertyChange(() => UnitSystemRequired);

      // Foreign keys inside the settings blob are changed through the
      // SetConfigurationSettingsBlobForeignKey API function, passing the key name and an id; a
      // null id clears the key, here when the unit system is hidden.
      if (!ShowUnitSystem)
         await ExecuteFunction(
            ApiFunction.SetConfigurationSettingsBlobForeignKey,
            Entity,
            new FunctionArgument().WithString("UnitSystemId").WithInt(null));

      // A shown language keeps any existing choice and defaults to _wds.DataLanguageId only when
      // unset; a hidden language is cleared.
      if (ShowLanguage)
      {
         if (Entity.Settings.LanguageId is null)
         {
            await ExecuteFunction(
               ApiFunction.SetConfigurationSettingsBlobForeignKey,
               Entity,
               new FunctionArgument().WithString("LanguageId").WithInt(_wds.DataLanguageId));
         }
      }
      else
      {
         await ExecuteFunction(
            ApiFunction.SetConfigurationSettingsBlobForeignKey,
            Entity,
            new FunctionArgument().WithString("LanguageId").WithInt(null));
      }

      // These name settings are assigned directly: a shown field is reset to its default
      // (OnProduct, Amount, Percentual) and a hidden one becomes null, so a value chosen under an
      // earlier layout is overwritten either way.
      if (ShowAnalysisBase)
         Entity.Settings.AnalysisBaseName = BestmixFormulaNutrientValueType.OnProduct.Name;
      else
         Entity.Settings.AnalysisBaseName = null;

      if (ShowRecipeMaterialConstraintType)
         Entity.Settings.MaterialConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name;
      else
         Entity.Settings.MaterialConstraintTypeName = null;

      if (ShowConstraintsInFile)
         Entity.Settings.ImportRecipeConstraintsInFileTypeName = BestmixRecipeConstraintsInFileType.Percentual.Name;
      else
         Entity.Settings.ImportRecipeConstraintsInFileTypeName = null;

      // The flag is only forced off when hidden; when shown, the user's current value stays.
      if (!ShowUpdateConstraints) Entity.Settings.ImportUpdateConstraints = false;

      if (!ShowPercentualRecipeTemplate)
         await ExecuteFunction(
            ApiFunction.SetConfigurationSettingsBlobForeignKey,
            Entity,
            new FunctionArgument().WithString("ImportNewPercentualRecipeTemplateId").WithInt(null));

      if (!ShowSite)
         await ExecuteFunction(
            ApiFunction.SetConfigurationSettingsBlobForeignKey,
            Entity,
            new FunctionArgument().WithString("SiteId").WithInt(null));

      // ShowConstraintsInFile is notified last, after the constraint settings above have been
      // written.
      NotifyOfPropertyChange(() => ShowConstraintsInFile);
   }

   /// <summary>
   /// Runs when the user toggles "update descriptions". Turning it off sets the manual-uncheck mark
   /// that OnUpdateExistingItemsChanged respects, and also turns off ImportSubUseOneLanguageForAll.
   /// Turning it on clears the mark.
   /// </summary>
   private Task OnUpdateDescriptionsChanged(bool itemState)
   {
      UpdateSubDescriptionsUncheckedManually = !itemState;
      Entity.Settings.ImportUpdateDescriptions = itemState;
      
      if (!itemState)
        Entity.Settings.ImportSubUseOneLanguageForAll = false;

      // Re-read so the view hides or shows the one-language option after the change above.
      NotifyOfPropertyChange(() => ShowSubUseOneLanguageForAll);

      return Task.CompletedTask;
   }

   /// <summary>
   /// OnlyJson wins over everything. Otherwise the composed type name selects a matching list, e.g.
   /// ImportLots gives GetImportLots(). A null Entity or an unlisted type falls back to all import
   /// layouts.
   /// </summary>
   private List<BestmixImportExportFileLayoutType> GetImportFileLayoutTypes()
   {
      if (OnlyJson) return BestmixImportExportFileLayoutType.GetAllJson();

      if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportStockLists.Name)
         return BestmixImportExportFileLayoutType.GetImportStockLists();

      if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportForecastLists.Name)
         return BestmixImportExportFileLayoutType.GetImportForecastLists();

      if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportCoefficientSets.Name)
         return BestmixImportExportFileLayoutType.GetImportCoefficientSets();

      if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportLots.Name)
         return BestmixImportExportFileLayoutType.GetImportLots();

      if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportProductionOrders.Name)
         return BestmixImportExportFileLayoutType.GetImportProductionOrders();

      if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportRecipes.Name)
         return BestmixImportExportFileLayoutType.GetImportRecipes();

      if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportIngredients.Name)
         return BestmixImportExportFileLayoutType.GetImportIngredients();

      if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportIngredientPrices.Name)
         return BestmixImportExportFileLayoutType.GetImportIngredientPrices();

      if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportProducts.Name)
         return BestmixImportExportFileLayoutType.GetImportProducts();

      if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportSamples.Name)
         return BestmixImportExportFileLayoutType.GetImportSamples();

      return BestmixImportExportFileLayoutType.GetAllImport();
   }

   /// <summary>
   /// Sets one update flag, then derives the descriptions flag. Trace: all flags off and no manual
   /// mark; checking Nutrient gives descriptions true and NotAvailable false. After the user
   /// unchecks descriptions (mark true), checking Coefficient gives descriptions true &amp;&amp;
   /// false = false, and NotAvailable false &amp;&amp; false = false, so the box stays enabled but
   /// off.
   /// </summary>
   private Task OnUpdateExistingItemsChanged(bool itemState, string fieldName)
   {
      switch (fieldName)
      {
         case nameof(ConfigurationSettings.ImportUpdateParameter):
            Entity.Settings.ImportUpdateParameter = itemState;
            break;
         case nameof(ConfigurationSettings.ImportUpdateNutrient):
            Entity.Settings.ImportUpdateNutrient = itemState;
            break;
         case nameof(ConfigurationSettings.ImportUpdateCoefficient):
            Entity.Settings.ImportUpdateCoefficient = itemState;
            break;
         case nameof(ConfigurationSettings.ImportUpdateLookupTable):
            Entity.Settings.ImportUpdateLookupTable = itemState;
            break;
         case nameof(ConfigurationSettings.ImportUpdateUnitSystem):
            Entity.Settings.ImportUpdateUnitSystem = itemState;
            break;
         default:
            // Any field name other than the five handled flags throws, so callers must pass one of
            // these nameof values.
            throw new NotImplementedException($"Field {fieldName} has not been handled!");
      }

      Entity.Settings.ImportUpdateDescriptions =
         (Entity.Settings.ImportUpdateParameter
          || Entity.Settings.ImportUpdateNutrient
          || Entity.Settings.ImportUpdateCoefficient
          || Entity.Settings.ImportUpdateLookupTable
          || Entity.Settings.ImportUpdateUnitSystem)
         && !UpdateSubDescriptionsUncheckedManually;

      IsUpdateDescriptionsNotAvailable =
         !Entity.Settings.ImportUpdateDescriptions
         && !UpdateSubDescriptionsUncheckedManually;

      // With every flag off, descriptions become unavailable and the manual mark is dropped, so
      // the next flag turned on switches descriptions on again automatically.
      if (!Entity.Settings.ImportUpdateParameter
          && !Entity.Settings.ImportUpdateNutrient
          && !Entity.Settings.ImportUpdateCoefficient
          && !Entity.Settings.ImportUpdateLookupTable
          && !Entity.Settings.ImportUpdateUnitSystem)
      {
         IsUpdateDescriptionsNotAvailable = true;
         UpdateSubDescriptionsUncheckedManually = false;
      }

      return Task.CompletedTask;
   }

   /// <summary>
   /// The new path is written into the settings before UpdateWorkingCopy runs, so the refresh sees
   /// it.
   /// </summary>
   private async Task ImportFileChanged(string arg)
   {
      Entity.Settings.ImportFile = arg;
      await UpdateWorkingCopy();
   }

   /// <summary>
   /// Fetches the folder list once and splits it by domain type into report-definition and library
   /// folders. Each set is narrowed to folders the user may update through the FolderId property.
   /// The method then adds a label and two foreign-key lookups; only the report-definition folder
   /// can be required, and only when IsOpenedFromWizard is true.
   /// </summary>
   private async Task AddFieldsToGeneralTabForImportReportDefinitionsConfiguration(
      NorrorelFormContext<Configuration> ctx)
   {
      var folders
         = await ApiClient.GetListObjects<ListFolder>(null, false);
      
      var folderForReportDefinitions
         = folders
           .Where(x => x.DomainTypeName == BestmixDomainType.ReportDefinition.Name)
           .ToList();

      ctx
         .AddFieldLabel(
            TranslateTokens.BestmixToken.UiLabel_DefaultFolderForNewItems);

      folderForReportDefinitions = Permissions
         .FilterForGivenDomainTypeSecurityProperty(
            folderForReportDefinitions,
            BestmixDomainType.ReportDefinition,
            nameof(Norrorel.Framework.DomainObjectInterfaces.IHasFolderId.FolderId),
            Norrorel.Framework.Enums.EntityPermission.Update);

      // The filter by domain type name is passed along with the already filtered list; a selection
      // is stored through SetSettingsForeignKey under ImportReportDefinitionFolderId.
      var filter = new NorrorelFilter<ListFolder>(
         x => x.DomainTypeName, NorrorelFilterOperator.Equals, "ReportDefinition");

      ctx.AddFieldForeignKeyLookup(
            null, this,
            TranslateTokens.BestmixToken.Field_ReportDefinition,
            x => x.Settings.ImportReportDefinitionFolder,
            folderForReportDefinitions, filter,
            null, 
            o => SetSettingsForeignKey(o, nameof(ConfigurationSettings.ImportReportDefinitionFolderId)) )
         .WithIndentation(25)
         .WithIsRequired(IsOpenedFromWizard);


      // Reuses the folders fetched above rather than calling the API again.
      var folderForLibraries = folders
         .Where(x => x.DomainTypeName == BestmixDomainType.Library.Name)
         .ToList();

      folderForLibraries = Permissions
         .FilterForGivenDomainTypeSecurityProperty(
            folderForLibraries,
            BestmixDomainType.Library,
            nameof(Norrorel.Framework.DomainObjectInterfaces.IHasFolderId.FolderId),
            Norrorel.Framework.Enums.EntityPermission.Update);

      // Same pattern as for report definitions; the chosen folder is written to
      // ImportTextLibraryFolderId, and no required rule is set for this field.
      var fileterFolderLibraries = new NorrorelFilter<ListFolder>(
         x => x.DomainTypeName, NorrorelFilterOperator.Equals, "Library");

      ctx.AddFieldForeignKeyLookup(
            null, this,
            TranslateTokens.BestmixToken.Field_Library,
            x => x.Settings.ImportTextLibraryFolder,
            folderForLibraries, fileterFolderLibraries,
            null,
            o => SetSettingsForeignKey(o, nameof(ConfigurationSettings.ImportTextLibraryFolderId)) )
         .WithIndentation(25);
   }
}
