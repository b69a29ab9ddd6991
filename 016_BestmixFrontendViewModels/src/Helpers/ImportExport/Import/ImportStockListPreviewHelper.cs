/*
 * Builds the stock-list import preview and the wizard result for a stock-list import.
 * LoadImportData narrows the shared import file to the filtered stock lists and sends it to a
 * server API function as JSON, together with the shared temp-store ids. It then keeps the preview
 * rows and the new temp-store ids that come back. CreateGridContext reads those rows through a
 * delegate, so the grid shows whatever the latest load produced. GetFrontendTaskResult reports
 * using StartTime, which only LoadImportData sets.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Dtos.ImportExport;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using Bestmix.ImportExport.Domain.Helpers;
using Bestmix.ImportExport.Domain.ImportExportDtos.ImportPreviewDtos;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;

namespace Bestmix.Frontend.ViewModels.Helpers.ImportExport.Import
{
    public class ImportStockListPreviewHelper : IImportPreviewHelper
	{
		private ViewModelBase _viewModelBase;
		private ISharedImportExport _sharedState;
		/// <summary>
		/// Decimal places for all four numeric grid columns; the constructor fixes it at 2.
		/// </summary>
		private int _noOfDecimals;

		public List<ImportStockListPreviewRow> ImportStockListPreviewRows { get; set; }
		/// <summary>
		/// Nothing in this class changes it, so it stays true.
		/// </summary>
		public bool CreateDefaultGridContext { get; private set; } = true;

		public ImportStockListPreviewHelper(ViewModelBase viewModelBase, ISharedImportExport sharedState)
		{
			_viewModelBase = viewModelBase;
			_sharedState = sharedState;
			_noOfDecimals = 2;
		}

		public NorrorelTranslateToken DisplayToken { get => BestmixToken.UiLabel_PreviewStock; }
		public DateTime StartTime { get; private set; }

		public INorrorelGridContext CreateGridContext()
		{
			// Passes a null name; the overload below builds the same columns whatever name it
			// gets.
			return CreateGridContext(null);
		}

		public INorrorelGridContext CreateGridContext(string? contextName)
		{
			NorrorelGridContext<ImportStockListPreviewRow> context = new NorrorelGridContext<ImportStockListPreviewRow>();
			context.AddFieldLabel(BestmixToken.Field_StockListCode, x => x.StockListCode);
			context.AddFieldLabel(BestmixToken.Field_StockListDescription, x => x.StockListDescription);
			context.AddFieldLabel(BestmixToken.Field_StockListCustomer, x => x.Customer);
			context.AddFieldLabel(BestmixToken.Field_IngredientCode, x => x.Ingredient.Code);
			context.AddFieldLabel(BestmixToken.Field_IngredientDescription, x => x.Ingredient.Description);
			// The extended description column exists in the grid but starts hidden.
			context.AddFieldLabel(BestmixToken.Field_IngredientExtendedDescription, x => x.Ingredient.ExtendedDescription)
				.WithIsVisible(false);
			context.AddFieldLabel(BestmixToken.Field_IngredientCustomer, x => x.Ingredient.CustomerDescription);
			context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
			// Stock, new stock, difference and difference percentage all show _noOfDecimals
			// decimals, e.g. 12.35.
			context.AddFieldNumeric(BestmixToken.Field_Stock, x => x.Value, false, _noOfDecimals);
			context.AddFieldNumeric(BestmixToken.Field_NewStock, x => x.NewValue, false, _noOfDecimals);
			context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.Difference, false, _noOfDecimals);
			context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.DifferencePercentage, false, _noOfDecimals);

			// Fetches the stored control setting, or creates it if missing, so the grid's layout
			// is kept per user.
			context.UserSettings = (IControlUserSetting)_viewModelBase.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ForecastList_PreviewImport);
			// A delegate rather than a copy, so rows assigned later by LoadImportData appear
			// without rebuilding the context; before the first load it yields null.
			context.DynamicItems = () => ImportStockListPreviewRows;

			return context;
		}


		/// <summary>
		/// Passes the "ImportStockLists" name, StartTime, the import log, the configured import
		/// file and the success flag on to the wizard helper.
		/// </summary>
		public FrontendTaskResult GetFrontendTaskResult(ViewModelBase owner, ImportResult importResult)
		{
			ImportExportWizardHelper wizardHelper = new ImportExportWizardHelper(owner);
			return wizardHelper.CreateResult(BestmixToken.UiLabel_ImportStockLists, null, BestmixToken.UiLabel_StockListsAreNotSuccessfullyImported, 
				BestmixToken.UiLabel_StockListsAreSuccessfullyImportedWithComments, "ImportStockLists", StartTime, importResult.Log, 
				BestmixToken.UiLabel_ImportLogHeader, _sharedState.Configuration.Settings.ImportFile, importResult.Success);
		}


		public async Task<ImportResult> LoadImportData()
		{
			// Recorded as local time before the server call, so the reported start includes
			// building the preview.
			StartTime = NorrorelDateTime.UtcNow.ToLocalTime();

			((ImportExportStockLists)_sharedState.ImportExportFile).StockLists = _sharedState.GetFilteredImportEntities().OfType<ImportExportStockList>().ToList();

			// Runs after the file was narrowed just above, so only the filtered stock lists are
			// serialized; that cast throws if the shared file is not an ImportExportStockLists.
			// Temp-store ids from an earlier load are sent along.
			CreateEntityImportPreviewRowsArg arg = new CreateEntityImportPreviewRowsArg(_sharedState.ImportExportFile.ToJson(ImportExportSettings.EntitySettings), _sharedState.TempStoreIds);

			FunctionResponse funcResult = await _viewModelBase.ExecuteFunction(ApiFunction.CreateStockListImportPreviewRows, _sharedState.Configuration, arg);
			CreateStockListImportPreviewRowsResult result = funcResult.Result.Json.FromJson<CreateStockListImportPreviewRowsResult>();

			// The returned ids replace the shared ones so the next call reuses them, and the
			// refresh flag is cleared because the preview now matches the selection.
			_sharedState.TempStoreIds = result.TempStoreIds;
			_sharedState.RefreshPreviewImport = false;
			ImportStockListPreviewRows = result.ImportStockListPreviewRows;

			// The result is returned as an ImportResult as well as being kept in the properties
			// above.
			return result;
		}
	}
}
