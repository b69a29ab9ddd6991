/*
 * Builds the preview of a forecast list import and, after the import, the task result that reports
 * it. LoadImportData cuts the shared import file down to the filtered forecast lists and sends it
 * as JSON, with the temp store ids, to the server function that makes preview rows. It then keeps
 * the returned rows and ids. CreateGridContext defines the columns and reads those rows through a
 * delegate, so the grid shows whatever the last load produced. GetFrontendTaskResult reuses the
 * StartTime that the load recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.ImportExport;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using Bestmix.Domain.TranslateTokens;
using Bestmix.ImportExport.Domain.Helpers;
using Bestmix.ImportExport.Domain.ImportExportDtos.ImportPreviewDtos;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Helpers.ImportExport.Import
{
    public class ImportForecastListPreviewHelper : IImportPreviewHelper
    {
        private readonly ViewModelBase _viewModelBase;
        private readonly ISharedImportExport _sharedImportExport;
        /// <summary>
        /// Set to 2 in the constructor and not changed in this class; it sets the decimal places of
        /// all four numeric columns.
        /// </summary>
        private int _noOfDecimals;
        protected readonly ApplicationSettings _applicationSettings;

        public NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_PreviewForecast;

        public List<ImportForecastListPreviewRow> ImportForecastListPreviewRows { get; set; }

        /// <summary>
        /// Stays true here, because the private setter is not used in this class.
        /// </summary>
        public bool CreateDefaultGridContext { get; private set; } = true;

        /// <summary>
        /// Until LoadImportData runs, this holds default(DateTime).
        /// </summary>
        public DateTime StartTime { get; private set; }

        public ImportForecastListPreviewHelper(ViewModelBase viewModelBase, ISharedImportExport sharedImportExport, ApplicationSettings applicationSettings)
        {
            _viewModelBase = viewModelBase;
            _sharedImportExport = sharedImportExport;
            _noOfDecimals = 2;
            _applicationSettings = applicationSettings;
        }

        public INorrorelGridContext CreateGridContext()
        {
            // The contextName argument is not read by the overload, so null changes nothing.
            return CreateGridContext(null);
        }

        public INorrorelGridContext CreateGridContext(string contextName)
        {
            var gridContext = new NorrorelGridContext<ImportForecastListPreviewRow>();

            gridContext.AddFieldLabel(BestmixToken.Field_ForecastListCode, x => x.ForecastListCode);
            gridContext.AddFieldLabel(BestmixToken.Field_ForecastListDescription, x => x.ForecastListDescription);
            gridContext.AddFieldLabel(BestmixToken.Field_ForecastListCustomer, x => x.Customer.Description);
            gridContext.AddFieldLabel(BestmixToken.Field_RecipeCode, x => x.Recipe.Code);
            gridContext.AddFieldLabel(BestmixToken.Field_RecipeDescription, x => x.Recipe.Description);
            gridContext.AddFieldLabel(BestmixToken.Field_RecipeExtendedDescription, x => x.Recipe.ExtendedDescription).WithIsVisible(false); ;
            gridContext.AddFieldLabel(BestmixToken.Field_RecipeSite, x => x.Recipe.SiteDescription);
            gridContext.AddFieldLabel(BestmixToken.Field_RecipeCustomer, x => x.Recipe.CustomerDescription);

            // The version column is added only when recipe versions are enabled, so the number of
            // columns depends on this setting.
            if (_applicationSettings.UseRecipeVersions)
            {
                gridContext.AddFieldLabel(BestmixToken.Field_RecipeVersion, x => (IComparable)x.Recipe.Version);
            }

            gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);

            // Difference and DifferencePercentage are read from the rows as the server delivers
            // them; nothing in this class computes them.
            gridContext.AddFieldNumeric(BestmixToken.Field_Forecast, x => x.Value, false, _noOfDecimals);
            gridContext.AddFieldNumeric(BestmixToken.Field_NewForecast, x => x.NewValue, false, _noOfDecimals);
            gridContext.AddFieldNumeric(BestmixToken.Field_Difference, x => x.Difference, false, _noOfDecimals);
            gridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.DifferencePercentage, false, _noOfDecimals);

            // The grid's user settings are stored under a key that belongs to this preview only.
            gridContext.UserSettings = _viewModelBase.UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelEnums.UserSettingKey.ForecastList_PreviewImport);
            // The delegate reads the property every time it is called, so rows assigned by a later
            // LoadImportData appear without building a new context. Before any load it yields
            // null.
            gridContext.DynamicItems = () => ImportForecastListPreviewRows;

            return gridContext;
        }

        public FrontendTaskResult GetFrontendTaskResult(ViewModelBase owner, ImportResult importResult)
        {
            // The wizard helper is used here only to build the result, so its other arguments are
            // left null.
            var helper = new ImportExportWizardHelper(owner, null, null, null);
            // The start time comes from LoadImportData, so the result reflects the most recent
            // preview load.
            return helper.CreateResult(BestmixToken.UiLabel_ImportForecastLists, null, BestmixToken.UiLabel_ForecastListsAreNotSuccessfullyImported,
                                       BestmixToken.UiLabel_ForecastListsAreSuccessfullyImportedWithComments, "ImportForecastLists", StartTime,
                                       importResult.Log, BestmixToken.UiLabel_ImportLogHeader, _sharedImportExport.Configuration.Settings.ImportFile,
                                       importResult.Success);
        }

        public async Task<ImportResult> LoadImportData()
        {
            // Recorded in local time before the request, so the reported start includes the time
            // taken to build the preview.
            StartTime = NorrorelDateTime.UtcNow.ToLocalTime();

            ((ImportExportForecastLists)_sharedImportExport.ImportExportFile).ForecastLists =
                _sharedImportExport.GetFilteredImportEntities().OfType<ImportExportForecastList>().ToList();

            // The line above replaced the file's forecast lists with only the filtered entries, so
            // the serialized JSON carries only the selected lists.
            var argument = new CreateEntityImportPreviewRowsArg(_sharedImportExport.ImportExportFile.ToJson(ImportExportSettings.EntitySettings),
                                                             _sharedImportExport.TempStoreIds);
            // Awaits the server call and takes its Result, whose Json holds the preview rows and
            // temp store ids.
            var result = (await _viewModelBase.ExecuteFunction(ApiFunction.CreateForecastImportPreviewRows, _sharedImportExport.Configuration,
                                                               argument)).Result;

            var previewResult = result.Json.FromJson<CreateForecastListImportPreviewRowsResult>();
            // The returned ids replace the ones that were sent, so the next preview request passes
            // on the latest ones.
            _sharedImportExport.TempStoreIds = previewResult.TempStoreIds;
            // Clearing this flag marks the preview as matching the current filtered import data.
            _sharedImportExport.RefreshPreviewImport = false;
            ImportForecastListPreviewRows = previewResult.ImportForecastListPreviewRows;

            // Returned as an ImportResult, so callers can read the outcome without knowing the
            // preview type.
            return previewResult;
        }

    }
}
