/*
 * Adds or removes a wizard's import preview page according to showPreview and makes the matching
 * page the wizard's finisher. Showing the preview creates a preview helper for the import type and
 * stores it in the shared state. A preview page is then registered at position 4 and made the
 * finisher. Hiding the preview unregisters that page, clears the shared helper and hands finishing
 * back to the entity selection page for that type. Both paths know four configuration type names
 * and throw NotImplementedException for any other.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;

namespace Bestmix.Frontend.ViewModels.Helpers.ImportExport.Import
{
    public class ImportWizardPreviewHelper
	{
		private readonly ViewModelBase _viewModelBase;
		private readonly ISharedImportExport _sharedState;
		private readonly ImportExportWizardHelper _importExportWizardHelper;


		public ImportWizardPreviewHelper(ViewModelBase viewModelBase, ISharedImportExport sharedState)
		{
			_viewModelBase = viewModelBase;
			_sharedState = sharedState;
			_importExportWizardHelper = new ImportExportWizardHelper(viewModelBase, sharedState);
		}


		/// <summary>
		/// Does nothing when the wizard already matches showPreview, so it can be called on every
		/// toggle.
		/// </summary>
		public async Task UpdateWizardFinisher(IWizardPageViewModel wizardPageViewModel, string configurationComposedTypeName, bool showPreview)
		{
			// Wizard position where the preview page is inserted.
			int itemPosition = 4;
			wizardPageViewModel.Wizard.Finisher.GetType();

			// The HasPage check keeps repeated calls from adding a second preview page.
			if (showPreview && !wizardPageViewModel.Wizard.HasPage<ImportPreviewViewModel>())
			{
				IWizardFinisher newFinisher = CreateWizardFinisher(configurationComposedTypeName);
				// The page is registered before it becomes the finisher.
				await wizardPageViewModel.Wizard.RegisterPage((IWizardPageViewModel)newFinisher, itemPosition);
				wizardPageViewModel.Wizard.RegisterFinisher(newFinisher);
			}
			else if (!showPreview && wizardPageViewModel.Wizard.HasPage<ImportPreviewViewModel>())
			{
				// The preview page is removed first, then finishing moves to the selection page.
				await wizardPageViewModel.Wizard.UnregisterPage<ImportPreviewViewModel>();
				IWizardFinisher noPreviewFinisher = GetSelectImportEntitiesViewModel(wizardPageViewModel, configurationComposedTypeName);
				wizardPageViewModel.Wizard.RegisterFinisher(noPreviewFinisher);
			}
		}


		/// <summary>
		/// Maps the type name to a helper and a page; e.g. "ImportStockLists" stores an
		/// ImportStockListPreviewHelper and returns an ImportPreviewViewModel labelled
		/// UiLabel_PreviewStock. Only ingredients use a dedicated preview view model.
		/// </summary>
		private IWizardFinisher CreateWizardFinisher(string configurationComposedTypeName)
		{
			switch (configurationComposedTypeName)
			{
				case "ImportIngredientPrices":
					var ingredientPricesHelper = new ImportIngredientPricesPreviewHelper(_viewModelBase, _sharedState);
					_sharedState.PreviewHelper = ingredientPricesHelper;

					return new ImportPreviewViewModel(_sharedState, BestmixToken.UiLabel_PreviewPrices);

				case "ImportForecastLists":
					// The forecast helper also needs application settings built from the client
					// context.
					var applicationSettings = new ApplicationSettings(_viewModelBase.ClientContext);
					var forecastListsHelper = new ImportForecastListPreviewHelper(_viewModelBase, _sharedState, applicationSettings);
					_sharedState.PreviewHelper = forecastListsHelper;

					return new ImportPreviewViewModel(_sharedState, BestmixToken.UiLabel_PreviewForecast);

				case "ImportStockLists":
					var stockListsHelper = new ImportStockListPreviewHelper(_viewModelBase, _sharedState);
					_sharedState.PreviewHelper = stockListsHelper;

					return new ImportPreviewViewModel(_sharedState, BestmixToken.UiLabel_PreviewStock);

				case "ImportIngredients":
					var ingredientsHelper = new ImportIngredientsPreviewHelper(_viewModelBase, _sharedState);
					_sharedState.PreviewHelper = ingredientsHelper;

					return new ImportIngredientsPreviewViewModel(_sharedState, BestmixToken.UiLabel_PreviewIngredients);
			}

			// Reached before any page is registered, so an unknown name leaves the wizard
			// unchanged.
			throw new NotImplementedException($"For import of type {configurationComposedTypeName} dynamically switching the finisher hasn't been implemented.");
		}


		/// <summary>
		/// Clears PreviewHelper and returns the selection page typed by the list object that
		/// matches the import.
		/// </summary>
		private IWizardFinisher GetSelectImportEntitiesViewModel(IWizardPageViewModel wizardPageViewModel, string configurationComposedTypeName)
		{
			switch (configurationComposedTypeName)
			{
				case "ImportIngredientPrices":
					_sharedState.PreviewHelper = null;
					return wizardPageViewModel.Wizard.GetPage<SelectImportExportEntitiesViewModel<Domain.ListObjects.ListIngredientPricelist>>();

				case "ImportForecastLists":
					_sharedState.PreviewHelper = null;
					return wizardPageViewModel.Wizard.GetPage<SelectImportExportEntitiesViewModel<Domain.ListObjects.ListForecastList>>();

				case "ImportStockLists":
					_sharedState.PreviewHelper = null;
					return wizardPageViewModel.Wizard.GetPage<SelectImportExportEntitiesViewModel<Domain.ListObjects.ListStocklist>>();

				case "ImportIngredients":
					_sharedState.PreviewHelper = null;
					return wizardPageViewModel.Wizard.GetPage<SelectImportExportEntitiesViewModel<Bestmix.Domain.ListObjects.ListIngredient>>();
			}

			// The same exception for unknown names, thrown after the preview page was already
			// unregistered.
			throw new NotImplementedException($"For import of type {configurationComposedTypeName} dynamically switching the finisher hasn't been implemented.");
		}
	}
}
