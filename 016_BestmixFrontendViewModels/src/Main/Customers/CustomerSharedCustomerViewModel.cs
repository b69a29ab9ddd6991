/*
 * Shows, on a customer's edit screen, the users the customer is shared with, and lets an
 * authorised user remove them. OnInitialized builds an API filter from the entity id, creates the
 * grid context and then loads the rows. Entity refresh and save reload the rows with forceRefetch
 * set. The grid reads its rows through DynamicItems from SharedCustomers, so loading and removing
 * only need to change that one collection. Removal asks for confirmation, sends the selected ids
 * to a server function, and drops the rows locally only when that call succeeds.
 */
namespace Bestmix.Frontend.ViewModels.Main.Customers;

using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;
using Bestmix.Domain.TranslateTokens;
using System.Linq;
using System.Linq.Expressions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Other;
using System.Windows.Input;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;

public class CustomerSharedCustomerViewModel : EditViewModelPartBase<Customer>
{
	public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_SharedUsers;

	/// <summary>
	/// Set only in OnInitialized; RepopulateSharedCustomers dereferences it with !, so no reload
	/// may run before initialisation.
	/// </summary>
	private ApiFilter? _customerFilter;

	private NorrorelGridContext<ListSharedCustomer>? _sharedCustomerContext;
	public NorrorelGridContext<ListSharedCustomer>? SharedCustomerContext
	{
		get => _sharedCustomerContext;
		private set
		{
			if (Equals(_sharedCustomerContext, value))
				return;
			_sharedCustomerContext = value;
			OnPropertyChanged(nameof(SharedCustomerContext));
		}
	}

	private NorrorelObservableCollection<ListSharedCustomer> _sharedCustomers;
	public NorrorelObservableCollection<ListSharedCustomer> SharedCustomers
	{
		get => _sharedCustomers;
		private set
		{
			if (Equals(_sharedCustomers, value))
				return;
			_sharedCustomers = value;
			OnPropertyChanged(nameof(SharedCustomers));
		}
	}

	public CustomerSharedCustomerViewModel()
	{
		// Created here and afterwards only cleared and refilled, never replaced, so the grid's
		// DynamicItems delegate and any bindings keep seeing the same instance.
		SharedCustomers = new NorrorelObservableCollection<ListSharedCustomer>();
	}

	public override async Task OnInitialized()
	{
		await base.OnInitialized();

		// Single-entry filter with the id as text, so entity id 42 becomes CustomerId = "42".
		_customerFilter = new ApiFilter
		{
			{ "CustomerId", this.Entity!.Id.ToString() }
		};

		SharedCustomerContext = CreateSharedCustomerContext();
		await RepopulateSharedCustomers();
	}

	protected override async Task OnAfterEntityRefresh()
	{
		await base.OnAfterEntityRefresh();
		// Passes true for forceRefetch, whereas the initial load in OnInitialized uses the default
		// false.
		await RepopulateSharedCustomers(true);
	}

	public override async Task OnAfterEntitySave()
	{
		await base.OnAfterEntitySave();
		await RepopulateSharedCustomers(true);
	}

	private async Task RepopulateSharedCustomers(bool forceRefetch = false)
	{
		// Cleared before the fetch is awaited, so the grid shows no rows while loading, and stays
		// empty if the call throws.
		SharedCustomers.Clear();
		SharedCustomers.AddRange(await ApiClient.GetListObjects<ListSharedCustomer>(_customerFilter!, forceRefetch));
	}

	private NorrorelGridContext<ListSharedCustomer> CreateSharedCustomerContext()
	{
		var ctx = new NorrorelGridContext<ListSharedCustomer>();

		// TargetUser and SourceUser are dereferenced with !, so each returned row is expected to
		// carry both.
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Name, x => x.TargetUser!.Name);
		ctx.AddFieldDate(NorrorelTranslateToken.Field_ModifiedOn, x => x.ModifiedOnLocalTime);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedBy, x => x.ModifiedBy);
		ctx.AddFieldLabel(BestmixToken.Field_SharedBy, x => x.SourceUser!.Code);

		// The remove entry is enabled only while at least one row is selected, is also bound to
		// the Delete key, and is gated on HasAccessUpdate.
		ctx.ContextMenuItems = [
			new NorrorelMenuButton(BestmixToken.Button_RemoveEntities.WithParamsToLower(BestmixToken.Navigation_User), NorrorelImage.Delete, CommandBuilder.CreateAsync(o => RemoveSharedCustomers(ctx.SelectedItems), o => !ctx.SelectedItems.IsNullOrEmpty(), Key.Delete), () => HasAccessUpdate){ AutomationTokenParams = [BestmixToken.Navigation_User] },

		];

		ctx.DynamicItems = () => SharedCustomers;
		// Per-grid settings are read from this key and created if none exist yet.
		ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Customer_Edit_SharedCustomerGrid);

		return ctx;
	}

	private async Task RemoveSharedCustomers(NorrorelObservableCollection<ListSharedCustomer> selectedItems)
	{
		var confirmation = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveEntities.WithParamsToLower(BestmixToken.Navigation_User), BestmixToken.MsgBox_RemoveEntitiesTitle.WithParamsToLower(BestmixToken.Navigation_User));
		// ShowMessageBox yields a nullable bool, so both an explicit No and a dismissed dialog
		// (null) leave everything unchanged.
		if (confirmation == true)
		{
			var selectedSharedCustomerIds = selectedItems.Select(x => x.Id).ToList();
			var result = await ExecuteFunction(ApiFunction.RemoveSharedCustomersForCustomer, this.Entity!, new FunctionArgument().WithIntList(selectedSharedCustomerIds));
			if (result.Success)
			{
				// Removes the selected objects locally instead of refetching; on failure the list
				// keeps them.
				SharedCustomers.RemoveRange(selectedItems);
			}
		}
	}
}
