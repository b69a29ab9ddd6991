/*
 * Loads and shows a preview of an ingredient price import. LoadImportData writes the filtered
 * pricelists back into the shared import file and serialises it. It sends that file, with the
 * shared temp store ids, to an API function. It then keeps the returned preview rows and stores
 * the new temp store ids back in the shared state. The grid from CreateGridContext reads those
 * rows lazily, so it can be built before loading. GetFrontendTaskResult uses the StartTime
 * recorded by LoadImportData, so it should run after a load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.ImportExport;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using Bestmix.ImportExport.Domain.ImportExportDtos.ImportPreviewDtos;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Helpers.ImportExport.Import
{
    public class ImportIngredientPricesPreviewHelper : IImportPreviewHelper
    {
        private readonly ISharedImportExport _sharedImportExport;
        /// <summary>
        /// Number of decimals for all four price columns, read once in the constructor from the
        /// user's general settings.
        /// </summary>
        private readonly int _priceValuesDecimals;
        private readonly ViewModelBase _viewModelBase;
        /// <summary>
        /// Set by LoadImportData; until then it stays default(DateTime), which
        /// GetFrontendTaskResult would pass on as the start time.
        /// </summary>
        private DateTime StartTime;

        public NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_PreviewPrices;
        public List<ImportIngredientPriceListPreviewRow> ImportIngredientPriceListPreviewRows { get; set; }

        public bool CreateDefaultGridContext { get; private set; } = true;

        public INorrorelGridContext CreateGridContext()
        {
            return CreateGridContext(null);
        }

        public INorrorelGridContext CreateGridContext(string contextName)
        {
            var grid = new NorrorelGridContext<ImportIngredientPriceListPreviewRow>();

            // The third argument is the column width; code columns use 75 and description columns
            // use 150.
            grid.AddFieldLabel(BestmixToken.Field_PricelistCode, x => x.IngredientPriceListCode, 75);
            grid.AddFieldLabel(BestmixToken.Field_PricelistDescription, x => x.IngredientPriceListDescription, 150);
            grid.AddFieldLabel(BestmixToken.Field_PricelistCustomerDescription, x => x.Customer.Description, 150);

            grid.AddFieldLabel(BestmixToken.Field_IngredientCode, x => x.Ingredient.Code, 75);
            grid.AddFieldLabel(BestmixToken.Field_IngredientDescription, x => x.Ingredient.Description, 150);
            grid.AddFieldLabel(BestmixToken.Field_IngredientCustomerDescription, x => x.Ingredient.CustomerDescription, 150);


            // Site and customer columns come from the row's overlay objects, not from the
            // pricelist's own customer shown above.
            grid.AddFieldLabel(BestmixToken.Field_SiteCode, x => x.OverlaySite.Code, 75);
            grid.AddFieldLabel(BestmixToken.Field_SiteDescription, x => x.OverlaySite.Description, 150);
            grid.AddFieldLabel(BestmixToken.Field_CustomerCode, x => x.OverlayCustomer.Code, 75);
            grid.AddFieldLabel(BestmixToken.Field_CustomerDescription, x => x.OverlayCustomer.Description, 150);

            grid.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

            // Old price, new price, difference and percentage all share the decimals from user
            // settings, e.g. 3 gives 1.234.
            grid.AddFieldNumeric(BestmixToken.Field_Price, x => x.Value, isEditable: true, numberOfDecimals: _priceValuesDecimals);
            grid.AddFieldNumeric(BestmixToken.Field_NewPrice, x => x.NewValue, isEditable: true, numberOfDecimals: _priceValuesDecimals);
            grid.AddFieldNumeric(BestmixToken.Field_Difference, x => x.Difference, isEditable: true, numberOfDecimals: _priceValuesDecimals);
            grid.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.DifferencePercentage, isEditable: true, numberOfDecimals: _priceValuesDecimals);

            // Column layout is stored under a key specific to this preview, so it is kept apart
            // from other ingredient pricelist grids.
            grid.UserSettings = _viewModelBase.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientPricelist_IngredientPricesPreviewImport);
            // A delegate rather than a list, so rows assigned later by LoadImportData show up
            // without building a new grid.
            grid.DynamicItems = () => ImportIngredientPriceListPreviewRows;
            return grid;
        }

        public ImportIngredientPricesPreviewHelper(ViewModelBase viewModelBase, ISharedImportExport sharedImportExport)
        {
            _viewModelBase = viewModelBase;
            _sharedImportExport = sharedImportExport;
            var priceValuesDecimals = viewModelBase.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
            // A missing setting falls back to 2 decimals; otherwise the stored JSON is parsed,
            // e.g. "4" gives 4.
            _priceValuesDecimals = priceValuesDecimals == null ? 2 : priceValuesDecimals.FromJson<int>();
        }

        public async Task<ImportResult> LoadImportData()
        {
            // Captured before the API call, so the start time reported in the task result includes
            // the preview round trip.
            StartTime = NorrorelDateTime.UtcNow.ToLocalTime();

            ((ImportExportIngredientPrices) _sharedImportExport.ImportExportFile).IngredientPricelists = _sharedImportExport.GetFilteredImportEntities().OfType<ImportExportIngredientPricelist>().ToList();
            // The preceding statement has already replaced the file's pricelists with the filtered
            // entities, so only those are serialised; the cast there throws if the shared file is
            // not an ImportExportIngredientPrices.
            var arg = new CreateEntityImportPreviewRowsArg(_sharedImportExport.ImportExportFile.ToJson(ImportExportSettings.EntitySettings), _sharedImportExport.TempStoreIds);
            // The server answer is JSON inside Result.Json and is deserialised into the
            // price-list-specific result type.
            var result = (await _viewModelBase.ExecuteFunction(ApiFunction.CreateIngredientPriceListImportPreviewRows, _sharedImportExport.Configuration, arg)).Result.Json.FromJson<CreateIngredientPriceListImportPreviewRowsResult>();
            // Replaced with the ids the server returns, so the next preview or import call sends
            // the current ones.
            _sharedImportExport.TempStoreIds = result.TempStoreIds;
            // Marks the preview as current.
            _sharedImportExport.RefreshPreviewImport = false;
            ImportIngredientPriceListPreviewRows = result.ImportIngredientPriceListPreviewRows;
            // Returned as the general ImportResult, whose Log and Success GetFrontendTaskResult
            // later reads.
            return result;
        }

        public FrontendTaskResult GetFrontendTaskResult(ViewModelBase owner, ImportResult importResult)
        {
            var helper = new ImportExportWizardHelper(owner);
            // Passes the title, failure and success-with-comments labels, a fixed task name, the
            // load start time, the import log, the log header, the import file and the success
            // flag.
            return helper.CreateResult(
                BestmixToken.UiLabel_ImportIngredientPrices,
                null,
                BestmixToken.UiLabel_IngredientPricesAreNotSuccessfullyLoaded,
                BestmixToken.UiLabel_IngredientPricesAreSuccessfullyLoadedWithComments,
                "ImportIngredientPrices",
                StartTime,
                importResult.Log,
                BestmixToken.UiLabel_ImportLogHeader,
                _sharedImportExport.Configuration.Settings.ImportFile,
                importResult.Success
                );
        }
    }
}
