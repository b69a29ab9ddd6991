/*
 * Shows, on a product's edit screen, which communication routes the product has and their status.
 * OnInitialized rebuilds the grid, and so does every entity refresh once the view model is
 * initialized. Each rebuild first fetches the product's communications from the API into
 * ProductCommunications, then configures a new grid context with its columns and stored user
 * settings. The grid pulls its rows through a lambda, so it reads whatever ProductCommunications
 * holds at that moment.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;


namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public sealed class ProductCommunicationStatusViewModel : FormulaEditViewModelPartBase<Product>
{
	public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_CommunicationStatus;

	private FormulaEditController Controller { get; }

	public ProductCommunicationStatusViewModel(FormulaEditController controller)
	{
		Controller = controller;
	}

	/// <summary>
	/// Null when the parent is not a product formula edit view model.
	/// </summary>
	public FormulaEditViewModel<Product>? FormulaEditViewModel => ParentViewModel as FormulaEditViewModel<Product>;

	private NorrorelObservableCollection<ListProductCommunication>? _productCommunications;

	public NorrorelObservableCollection<ListProductCommunication>? ProductCommunications
	{
		get => _productCommunications;
		set
		{
			if (Equals(_productCommunications, value))
			{
				return;
			}

			_productCommunications = value;
			OnPropertyChanged(nameof(ProductCommunications));
		}
	}

	private NorrorelGridContext<ListProductCommunication>? _productCommunicationStatusGridContext;

	public NorrorelGridContext<ListProductCommunication>? ProductCommunicationStatusGridContext
	{
		get => _productCommunicationStatusGridContext;
		set
		{
			if (Equals(_productCommunicationStatusGridContext, value))
			{
				return;
			}

			_productCommunicationStatusGridContext = value;
			OnPropertyChanged(nameof(ProductCommunicationStatusGridContext));
		}
	}

	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		await CreateAndSetProductCommunicationStatusGridContext();
	}

	protected override async Task OnAfterEntityRefresh()
	{
		await base.OnAfterEntityRefresh();

		// Skipped before initialization, since OnInitialized builds the grid itself.
		if (IsInitialized)
		{
			await CreateAndSetProductCommunicationStatusGridContext();
		}
	}

	private async Task CreateAndSetProductCommunicationStatusGridContext()
	{
		await GetProductCommunications();

		var gridContext = new NorrorelGridContext<ListProductCommunication>();

		// The null-forgiving operators assume every row from the API carries a CommunicationRoute
		// and a Status.
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.CommunicationRoute!.Code);
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.CommunicationRoute!.DescriptionText);
		// The extended description column is set up but hidden by default.
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.CommunicationRoute!.ExtendedDescriptionText)
			.WithIsVisible(false);
		gridContext.AddFieldLabel(BestmixToken.Field_CommunicationRouteStatus, x => x.Status!.DisplayValue);

		gridContext.DynamicItems = () => ProductCommunications;

		ProductCommunicationStatusGridContext = gridContext;
		// The settings key is obtained through Controller.GetOrCreateUserTemplateKey rather than
		// used directly.
		gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(Controller.GetOrCreateUserTemplateKey(UserSettingKey.Product_Edit_ProductCommunicationStatusGrid));
		await Task.FromResult(true);
	}

	private async Task GetProductCommunications()
	{
		// Asks the API for the communications of the product with Entity.Id and turns the returned
		// JSON into list rows, so Entity must be loaded before this runs.
		List<ListProductCommunication> productCommunications = (await ExecuteFunction(ApiFunction.GetProductCommunicationsForProduct, new ProductCommunication(), new FunctionArgument().WithInt(Entity.Id)))
			.Result.Json.FromJson<List<ListProductCommunication>>();

		// The collection is created on the first load only and refilled in place afterwards, so
		// holders of the instance see the new rows. Clear before AddRange stops rows from an
		// earlier load from piling up.
		ProductCommunications ??= new NorrorelObservableCollection<ListProductCommunication>();
		ProductCommunications.Clear();
		ProductCommunications.AddRange(productCommunications);
	}
}
