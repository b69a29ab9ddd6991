/*
 * Supplies the ingredient import preview. It builds the grid layouts for the on-product and
 * on-dry-matter tabs and loads their rows from the server. LoadImportData writes the filtered
 * import entities into the shared import file and sends the file as JSON, with the shared
 * temporary store ids, to a server function. It then stores the returned rows and temp store ids
 * and clears the refresh flag. The grids read the row lists through DynamicItems delegates, so
 * they see lists replaced by a later load. GetFrontendTaskResult turns an import result into the
 * user-facing task result, using the start time of the last load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Dtos.ImportExport;
using Bestmix.Domain.TranslateTokens;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using Bestmix.ImportExport.Domain.ImportExportDtos.ImportPreviewDtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.Frontend.ViewModels.Helpers.ImportExport.Import;
using Bestmix.Domain.ApiFunctions;
using Bestmix.ImportExport.Domain.Helpers;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.ImportExport
{
    public class ImportIngredientsPreviewHelper : IImportPreviewHelper
    {
        private readonly ISharedImportExport _sharedState;
        private readonly ViewModelBase _viewModelBase;

        /// <summary>
        /// Local time at which LoadImportData last started. It is passed on to the task result and
        /// keeps its default until a load has run.
        /// </summary>
        private DateTime StartTime;

        public NorrorelTranslateToken DisplayToken
        {
            get { return BestmixToken.Navigation_PreviewIngredients; }
        }

        public NorrorelGridContext<ImportIngredientPreviewRow> OnProductPreviewGridContext { get; set; }
        public NorrorelGridContext<ImportIngredientPreviewRow> OnDryMatterPreviewGridContext { get; set; }

        public List<ImportIngredientPreviewRow> OnProductPreviewItems { get; set; } = new();
        public List<ImportIngredientPreviewRow> OnDryMatterPreviewItems { get; set; } = new();
        public bool CreateDefaultGridContext { get; private set; } = false;

        public ImportIngredientsPreviewHelper(ViewModelBase viewModelBase, ISharedImportExport sharedState)
        {
            _sharedState = sharedState;
            _viewModelBase = viewModelBase;
        }

        public INorrorelGridContext CreateGridContext()
        {
            // Passing no context type matches neither tab, so this overload returns null.
            return CreateGridContext(null);
        }
        
        public INorrorelGridContext CreateGridContext(string contextType)
        {
            NorrorelGridContext<ImportIngredientPreviewRow> retval = null;
            // The value is matched against the tab token names. Any other value, including null,
            // leaves retval null.
            if (contextType == BestmixToken.Navigation_AnalysisOnProduct.Name)
            {
                retval = CreateOnProductGridContext(BestmixToken.Navigation_AnalysisOnProduct);
            }

            if (contextType == BestmixToken.Navigation_AnalysisOnDryMatter.Name)
            {
                // The same builder serves both tabs; the token passed in chooses the user setting
                // and the row list.
                retval = CreateOnProductGridContext(BestmixToken.Navigation_AnalysisOnDryMatter);
            }

            return retval;
        }

        private NorrorelGridContext<ImportIngredientPreviewRow> CreateOnProductGridContext(NorrorelTranslateToken analysisTab)
        {
            // Both tabs get identical columns. The old, new and difference columns format with
            // each row's own NumberOfDecimals.
            NorrorelGridContext<ImportIngredientPreviewRow> gridContext = new();
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.IngredientCode);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.IngredientDescription);
            // The extended description column exists but starts hidden.
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.IngredientExtendedDescription).WithIsVisible(false);
            gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);
            gridContext.AddFieldLabel(BestmixToken.Field_SiteOverlay, x => x.SiteOverlayDescription);
            gridContext.AddFieldLabel(BestmixToken.Field_CustomerOverlay, x => x.CustomerOverlayDescription);
            gridContext.AddFieldLabel(BestmixToken.Field_Nutrient, x => x.NutrientDescription);
            gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
            gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_OldValue, x => x.OldValue, false, x => x.NumberOfDecimals);
            gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_NewValue, x => x.NewValue, false, x => x.NumberOfDecimals);
            gridContext.AddFieldNumeric(BestmixToken.Field_DifferenceAbs, x => x.Difference, false, x => x.NumberOfDecimals);
            gridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.DiffPercent, false, x => x.NumberOfDecimals);

            if (analysisTab == BestmixToken.Navigation_AnalysisOnProduct)
            {
                gridContext.UserSettings = _viewModelBase.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_IngredientOnProductPreviewImport);
                // A delegate rather than the list itself, so the grid reads whichever list
                // LoadImportData assigned last.
                gridContext.DynamicItems = () => OnProductPreviewItems;
            }

            if (analysisTab == BestmixToken.Navigation_AnalysisOnDryMatter)
            {
                gridContext.UserSettings = _viewModelBase.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_IngredientOnDryMatterPreviewImport);
                gridContext.DynamicItems = () => OnDryMatterPreviewItems;
            }
            return gridContext;
        }

        public async Task<ImportResult> LoadImportData()
        {

            // The start time is taken before the file is rebuilt and sent. The file's ingredient
            // list is then replaced by the filtered import entities that are
            // ImportExportIngredient, so other entity types are not sent. The cast requires the
            // shared file to be ImportExportIngredients; any other type throws
            // InvalidCastException.
            StartTime = NorrorelDateTime.UtcNow.ToLocalTime();
            ((ImportExportIngredients)_sharedState.ImportExportFile).Ingredients = _sharedState.GetFilteredImportEntities().OfType<ImportExportIngredient>().ToList();

            // The server receives the file as JSON plus the temp store ids returned by a previous
            // load, or an empty list when there are none yet.
            var arguments = new FunctionArgument()
                .WithString(_sharedState.ImportExportFile.ToJson(ImportExportSettings.EntitySettings))
                .WithIntList(_sharedState.TempStoreIds ?? new List<int>());

            var serverResponse = await _viewModelBase.ExecuteFunction(ApiFunction.CreateImportIngredientsPreviewRows,
                _sharedState.Configuration,
                arguments);

            // The response JSON is deserialized into the preview result, which carries both tabs'
            // rows, the log, the new nutrient codes and updated temp store ids.
            var previewRows = serverResponse.Result.Json.FromJson<CreateImportIngredientsPreviewRowsResult>();
            
            // The log is pruned before the result is stored and returned, so callers only ever see
            // the filtered log.
            VerifyLogs(previewRows);
            
            OnProductPreviewItems = previewRows.OnProductPreviewRows;
            OnDryMatterPreviewItems = previewRows.OnDryMatterPreviewRows;
            // Kept so the next load sends them back to the server.
            _sharedState.TempStoreIds = previewRows.TempStoreIds;
            // Clears the flag that the cross-reference page sets when its table has changed.
            _sharedState.RefreshPreviewImport = false;
            return previewRows;
        }

        /// <summary>
        /// MIA-270. Remove logs if they have a new nutrient code
        /// </summary>
        /// <param name="result"></param>
        private static void VerifyLogs(CreateImportIngredientsPreviewRowsResult result)
        {
            // Log entries are matched on SubDomainKey. For example, with new codes {A}, an entry
            // keyed A is dropped and one keyed B stays.
            var newNutrientCodes = result.NewNutrientCodes.ToHashSet();
            var importExportLogs = result.Log.ToList();
            importExportLogs.RemoveAll(x => newNutrientCodes.Contains(x.SubDomainKey));
            // Result.Log is replaced by the pruned copy, so the removal is visible to the caller's
            // result object.
            result.Log = importExportLogs;
        }
        
        public FrontendTaskResult GetFrontendTaskResult(ViewModelBase owner, ImportResult importResult)
        {
            // Only the owner is given; the other three constructor arguments are null.
            ImportExportWizardHelper wizardHelper = new ImportExportWizardHelper(owner, null, null, null);

            // Builds the result from ingredient-specific labels, the log and success flag of
            // importResult, the start time of the last load and the configured import file.
            return wizardHelper.CreateResult(
                BestmixToken.UiLabel_ImportIngredients,
                null,
                BestmixToken.UiLabel_IngredientsAreNotSuccessfullyLoaded,
                BestmixToken.UiLabel_IngredientsAreSuccessfullyLoadedWithComments,
                "ImportIngredients",
                StartTime,
                importResult.Log,
                BestmixToken.UiLabel_ImportLogHeader,
                _sharedState.Configuration.Settings.ImportFile,
                importResult.Success
                );
        }
    }
}
