/*
 * Drives the preview step of the batch recipe price calculation wizard. When the page is
 * activated, it loads the configured spreadsheet definition, has a
 * RecipePriceCalculationPreviewHelper build data sheets from the shared state, and warns about
 * recipes that lack an active product. When the user finishes, it asks the same helper for the
 * rows to save. It refuses to save if the user lacks create permission on any affected recipe
 * pricelist, and otherwise sends all rows to the server in one call.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.RecipeCalculatePrices
{
	[UseViewFrom(typeof(SpreadsheetControlViewModel<>))]
	public class RecipeCalculatePricesSpreadsheetControlViewModel : SpreadsheetControlViewModel<SharedRecipePriceCalculation>
	{
		private readonly SharedRecipePriceCalculation _sharedRecipePriceCalculation;
		private RecipePriceCalculationPreviewHelper _recipePriceCalculationPreviewHelper;

		public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Preview;
		public override NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;

		public RecipeCalculatePricesSpreadsheetControlViewModel(SharedRecipePriceCalculation sharedRecipePriceCalculation) : base(sharedRecipePriceCalculation)
		{
			_sharedRecipePriceCalculation = sharedRecipePriceCalculation;
			Header = BestmixToken.UILabel_CalculationPreview;
		}

		public override async Task OnActivated()
		{
			// The sheets are rebuilt only when the recipe selection or the configuration has
			// changed; if neither flag is set, the sheets and helper from an earlier activation
			// are kept as they are.
			if (_sharedRecipePriceCalculation.IndividualSelectionChanged || _sharedRecipePriceCalculation.HasPendingChanges)
			{
				await LoadSpreadsheetDefinition(_sharedRecipePriceCalculation.SpreadsheetDefinitionId);
				// OnFinish reads this helper, so at least one activation must have taken this
				// branch before the page can be finished.
				_recipePriceCalculationPreviewHelper = new RecipePriceCalculationPreviewHelper(this, _sharedRecipePriceCalculation);
				// CreateDataSheets fills this list with the ids of recipes that have no active
				// product.
				var recipeIdsWithoutActiveProduct = new List<int>();
				var dataSheets = await _recipePriceCalculationPreviewHelper.CreateDataSheets(recipeIdsWithoutActiveProduct);
				// When no sheets come back, the layout is left untouched, but the missing-product
				// warning below can still appear.
				if (dataSheets != null)
				{
					AddDataSheetsToLayout(dataSheets);
				}
				if (recipeIdsWithoutActiveProduct.Any())
				{
					DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_SelectedRecipesDoNotHaveActiveProduct, BestmixToken.UILabel_BatchProcessingRecipesCalculatePrices, MsgBoxButton.OK, MsgBoxImage.Warning);
				}
			}
		}

		public override async Task<bool> OnFinish()
		{
			var recipePricesDataForSave = _recipePriceCalculationPreviewHelper.PrepareRecipePricesDataForSave();
			// Each pricelist is looked up once. For example, rows in pricelists 4, 4 and 7 give
			// the ids [4, 7].
			var recipePricelistIds = recipePricesDataForSave.Select(x => x.RecipePricelistId).Distinct().ToList();
			var recipePricelists = SharedBusinessServices.ListObjectCache.Get<ListRecipePricelist>(recipePricelistIds);
			var noCreatePermissions = new List<ListRecipePricelist>();
			foreach (var recipePricelist in recipePricelists)
			{
				if (!Permissions.HasDataPermission(recipePricelist, Norrorel.Framework.Enums.EntityPermission.Create))
				{
					noCreatePermissions.Add(recipePricelist);
				}
			}
			// A single pricelist without create permission blocks the whole save. The message
			// lists each such pricelist as a "- code - description" line, between a translated
			// intro and a translated closing text.
			if (noCreatePermissions.Any())
			{
				var messageBuilder = new StringBuilder(BestmixToken.MsgBox_InsufficientPermissionsToSaveRecipePriceLists.TokenTranslatedValue);
				foreach (var info in noCreatePermissions)
				{
					messageBuilder.Append($"- {info.Code} - {info.DescriptionOrNoDescription}\n");
				}
				messageBuilder.Append(BestmixToken.MsgBox_ContactYourApplicationManagerToSolveIssue.TokenTranslatedValue);
				DialogProvider.ShowMessageBox(this, messageBuilder.ToString().AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.OK, MsgBoxImage.Error);
				// Returning false keeps the wizard open so that nothing is saved.
				return false;
			}
			// All rows go to the server as one JSON argument, together with a fresh, empty
			// Configuration.
			await ExecuteFunction(ApiFunction.SavePricesAfterBatchProcessingCalculateRecipePrices, new Configuration(), new Norrorel.Framework.Core.FunctionArgument().WithJsonObject(recipePricesDataForSave));
			return true;
		}
	}
}
