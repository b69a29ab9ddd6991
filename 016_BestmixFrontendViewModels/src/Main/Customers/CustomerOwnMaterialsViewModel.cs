/*
 * Manages a customer's own-materials tab. On initialization it caches every ingredient paired with
 * this customer's overlay description. It then builds a plus button whose flyout adds the chosen
 * ingredients, and a grid whose context menu and Delete key remove them. After each add, each
 * remove and each entity refresh after initialization, CalculateOwnMaterialRows rebuilds the grid
 * rows from Entity.OwnMaterials, taking each row's overlay description from the cache. The cache
 * must be loaded before any row calculation, which is why OnInitialized awaits it first.
 */
namespace Bestmix.Frontend.ViewModels.Main.Customers;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

/// <summary>
/// Customer view model that manages OwnMaterials entities of domain type ingredient.
/// </summary>
public class CustomerOwnMaterialsViewModel : EditViewModelPartBase<Customer>
{
	/// <summary>
	/// Filled once in SetIngredientsWithOverlays during initialization; later refreshes reuse it
	/// unchanged.
	/// </summary>
	private List<IngredientWithCustomerOverlay> _ingredientsWithOverlays;
	/// <summary>
	/// Created here and only cleared and refilled by CalculateOwnMaterialRows, so the grid's
	/// DynamicItems delegate keeps seeing the same collection.
	/// </summary>
	private NorrorelObservableCollection<CustomerOwnMaterialRow> _ownMaterialRows = new();
	private NorrorelMenuItemCollection _lookupButtons;
	private INorrorelGridContext _ingredientGridContext;

	public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Customer_OwnMaterials;

	public NorrorelMenuItemCollection LookupButtons
	{
		get { return _lookupButtons; }
		set
		{
			if (Equals(_lookupButtons, value)) { return; }

			_lookupButtons = value;
			OnPropertyChanged(nameof(LookupButtons));
		}
	}

	public INorrorelGridContext IngredientGridContext
	{
		get { return _ingredientGridContext; }
		set
		{
			if (Equals(_ingredientGridContext, value)) { return; }

			_ingredientGridContext = value;
			OnPropertyChanged(nameof(IngredientGridContext));
		}
	}

	public NorrorelObservableCollection<CustomerOwnMaterialRow> OwnMaterialRows
	{
		get { return _ownMaterialRows; }
		set
		{
			if (Equals(_ownMaterialRows, value)) { return; }

			_ownMaterialRows = value;
			OnPropertyChanged(nameof(OwnMaterialRows));
		}
	}

	public override async Task OnInitialized()
	{
		await base.OnInitialized();

		// Must finish before CalculateOwnMaterialRows and before the flyout is used, since both
		// read the cached list.
		await SetIngredientsWithOverlays();

		LookupButtons = new NorrorelMenuItemCollection { CreatePlusButton() };
		CalculateOwnMaterialRows();

		IngredientGridContext = CreateIngredientGridContext();
	}

	protected override async Task OnAfterEntityRefresh()
	{
		await base.OnAfterEntityRefresh();

		// A refresh before initialization finishes would find the overlay cache unset, so rows are
		// only rebuilt once initialized.
		if (IsInitialized)
		{
			CalculateOwnMaterialRows();
		}
	}

	private NorrorelMenuFlyoutButton CreatePlusButton()
	{
		var tooltipLabel = BestmixToken.UiLabel_AddIngredient;

		var selectModelsFlyoutViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder
			.Create<IngredientWithCustomerOverlay>(async () => await GetIngredientsWithOverlays());

		selectModelsFlyoutViewModel.Filter = GetIngredientFilter();
		selectModelsFlyoutViewModel.ActOnAsyncNotification = true;
		selectModelsFlyoutViewModel.EntitiesSelected += async (_, args) =>
		{
			// Sends the ids of every selected ingredient to the customer's own materials in one
			// call; the rows are rebuilt from Entity.OwnMaterials only after the call completes.
			await ExecuteFunction(
				ApiFunction.CustomerAddIdsToOwnMaterials,
				Entity,
				new FunctionArgument().WithIntList(args.Entities.Select(listObject => listObject.Id)));

			CalculateOwnMaterialRows();
		};

		return NorrorelPlusButtonBuilder.Create(tooltipLabel, selectModelsFlyoutViewModel);
	}

	private NorrorelFilter<IngredientWithCustomerOverlay> GetIngredientFilter()
	{
		var customerFilter = new NorrorelFilter<IngredientWithCustomerOverlay>();

		// Keeps ingredients whose CustomerId is either -1 or this customer's Id; this is then
		// And-combined with the ingredient site filters.
		customerFilter.AddFilterOrFields(x => x.CustomerId, [-1, Entity.Id]);

		var cumulatedFilter = new NorrorelFilter<IngredientWithCustomerOverlay>(NorrorelBooleanOperator.And, customerFilter, FilterHelper.GetIngredientSiteFilters<ListIngredient>());

		return cumulatedFilter;
	}

	private INorrorelGridContext CreateIngredientGridContext()
	{
		var ctx = new NorrorelGridContext<CustomerOwnMaterialRow>();

		var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
			.WithIsVisible(false);
		ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);

		if (applicationSettings.UseStatuses)
		{
			ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.StatusDescription)
				.WithIsVisible(false);
		}

		// Runs on the context menu entry or on Delete with no modifier, removing the ingredients
		// behind all currently selected rows.
		var removeOwnMaterialCommand = CommandBuilder.CreateAsync(async _ =>
			{
				await RemoveOwnMaterial(ctx.SelectedItems.Select(x => x.Ingredient).ToList());
			},
			null,
			Key.Delete,
			ModifierKeys.None,
			true);

		ctx.ContextMenuItems = new NorrorelMenuItemCollection
			{
				new NorrorelMenuButton(BestmixToken.Button_RemoveEntities.WithParamsToLower(BestmixDomainType.Ingredient.TranslateToken), NorrorelImage.Delete, removeOwnMaterialCommand, () => HasAccessUpdate)
				{
					AutomationTokenParams =
					[
						BestmixDomainType.Ingredient.TranslateToken
					]
				}
			};

		// A delegate rather than a copy, so the grid always reads the current row collection.
		ctx.DynamicItems = () => OwnMaterialRows;

		// The grid's empty states depend on read permission for ingredients rather than on the
		// customer.
		var hasPermission = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ingredient, Norrorel.Framework.Enums.EntityPermission.Read);

		ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(hasPermission));

		return ctx;
	}

	private async Task SetIngredientsWithOverlays()
	{
		var allIngredients = await ApiClient.GetListObjects<ListIngredient>();

		// The overlay lookup is keyed by this customer's Id; the new Ingredient only selects the
		// domain type for the call.
		var overlayDescriptionsForIngredientsForCustomerResponse = await ExecuteFunction(
			ApiFunction.GetIngredientOverlayDescriptionsForCustomer,
			new Ingredient(),
			new FunctionArgument().WithInt(Entity.Id));

		// Maps ingredient id to overlay description, so each ingredient in the full list can look
		// up its own text by Id.
		var overlayDictionary = overlayDescriptionsForIngredientsForCustomerResponse.Result.Json.FromJson<Dictionary<int, string>>();

		_ingredientsWithOverlays = allIngredients
			.Select(x => new IngredientWithCustomerOverlay(x.Id, overlayDictionary.GetValueForKey(x.Id)))
			.ToList();
	}

	private async Task<List<IngredientWithCustomerOverlay>> GetIngredientsWithOverlays()
	{
		// Returns the cached list without a new request; the awaited completed task only gives the
		// method its async shape for the flyout builder.
		await Task.CompletedTask;
		return _ingredientsWithOverlays;
	}

	private async Task RemoveOwnMaterial(IList ingredientsToRemove)
	{
		// The helper receives the parent customer edit view model, the ingredient domain type and
		// the remove function, and the rows are rebuilt after it completes.
		await EntityIdBlobCollectionHelper.RemoveFromCollection(ParentViewModel as CustomerEditViewModel, BestmixDomainType.Ingredient, ApiFunction.CustomerRemoveIdsFromOwnMaterials, ingredientsToRemove);

		CalculateOwnMaterialRows();
	}

	private void CalculateOwnMaterialRows()
	{
		// Clearing first means an own material removed from the entity disappears from the grid
		// instead of lingering.
		OwnMaterialRows.Clear();

		foreach (var listIngredient in Entity.OwnMaterials.ListObjects)
		{
			var row = new CustomerOwnMaterialRow(listIngredient.Cast<ListIngredient>());
			// An own material absent from the cache gets a null description, while duplicate ids
			// in the cache would make SingleOrDefault throw.
			row.IngredientOverlayDescription = _ingredientsWithOverlays.SingleOrDefault(x => x.Id == listIngredient.Id)?.IngredientOverlayDescription;

			OwnMaterialRows.Add(row);
		}
	}
}
