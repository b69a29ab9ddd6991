/*
 * Backs the customer overview list: it shows customers except the entry with Id -1, adds share and
 * batch-processing buttons to the ribbon, and allows deletion only for admins. Sharing runs
 * through ShareApiWrapper, which checks that one customer is selected, opens that customer from
 * the API, and asks the backend whether the current user may share it. If so, it runs the chosen
 * share routine, then closes the entity. New customers are created through a shared template
 * helper with a customer create dialog.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Customers;

using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Norrorel.Framework.ListObjects;
using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;
using System.Threading.Tasks;
using System.Linq;

/// <summary>
/// Overview for customers that are created from customer templates; the generic arguments tie the
/// list row, the full entity and the template row types together.
/// </summary>
public class CustomerOverviewViewModel : HasTemplateOverviewViewModel<ListCustomer, Customer, ListCustomerTemplate>
{
    /// <summary>
    /// Kept only so the batch-processing dialog can send its work through the queued backend
    /// client.
    /// </summary>
    private readonly IQueuedBackendClient _queuedBackendClient;

    /// <summary>
    /// Adds to the base rule that the row with Id -1 can never be copied.
    /// </summary>
    public override bool CanCopy => base.CanCopy && ((IHasId)SelectedItem).Id != -1;

    /// <summary>
    /// Read access on the template comes from the selected row's template, so no selection or no
    /// template gives false.
    /// </summary>
    public override bool HasAccessReadOnTemplate => ((SelectedItem as ListCustomer)?.CustomerTemplate?.HasReadPermission) ?? false;
    protected override bool HasCustomerSpecificEntities => false;

    protected override NorrorelImage EntityImage => BestmixImage.Customer;

    public override bool AllowCopyToExisting => false;

    public CustomerOverviewViewModel(IQueuedBackendClient queuedBackendClient)
        : base(BestmixToken.MsgBox_NoExistingCustomerTemplates, BestmixToken.MsgBox_CreateNewCustomerTitle)
    {
        _queuedBackendClient = queuedBackendClient;
    }

    protected override async Task<Customer> CreateNewEntity(NorrorelDomainSubType subtype)
    {
        return await new HasTemplateOverviewViewModelHelper<ListCustomer, Customer, ListCustomerTemplate, CustomerCreateDialogViewModel>(this).CreateNewEntity(subtype);
    }

    private bool CanShareCustomer()
    {
        // Matches only a ListCustomer whose Id is not -1; a null selection or any other type gives
        // false.
        return SelectedItem is ListCustomer { Id: not -1 };
    }

    private bool CanShareCustomerWithUserList
    {
        get
        {
            return Permissions.HasFunctionPermission(BestmixFunctionPermission.Customer_ShareWithUserList, false);
        }
    }

    private bool CanShareCustomerWithUserEmail
    {
        get
        {
            return Permissions.HasFunctionPermission(BestmixFunctionPermission.Customer_ShareWithUserEmail, false);
        }
    }

    /// <summary>
    /// Keeps only templates that the Customer security rule on the TemplateId property allows;
    /// isCustomerSpecific is not used here.
    /// </summary>
    protected override List<ListCustomerTemplate> FilterTemplatesOnCreatePermission(List<ListCustomerTemplate> templates, bool isCustomerSpecific = false)
    {
        return this.Permissions
            .FilterForGivenDomainTypeSecurityProperty(templates, BestmixDomainType.Customer, nameof(ListCustomer.TemplateId));
    }

    protected override void CreateAdditionalButtons(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
		// The dropdown's own command does nothing and only supplies enabled state; each child
		// wraps its share routine in ShareApiWrapper. Visibility is a bool computed once, when the
		// buttons are built, so permission changes later do not show or hide it.
		buttonGroupsCollection.AddToSpecificGroup(30,
			new NorrorelMenuButton(BestmixToken.UiLabel_ShareCustomer, BestmixImage.ShareCustomer,
					CommandBuilder.CreateAsync(() => Task.CompletedTask, CanShareCustomer), () => HasAccessUpdate, 95)
				{ Type = NorrorelMenuButton.ButtonType.Dropdown }
				.Add(
					new NorrorelMenuButton(BestmixToken.Button_ShareWithUserList,
							BestmixImage.ShareCustomer,
							CommandBuilder.CreateAsync(() => ShareApiWrapper(ShareWithUserList), () => CanShareCustomerWithUserList), () => HasAccessUpdate))
				.Add(
					new NorrorelMenuButton(BestmixToken.Button_ShareWithUserEmail, BestmixImage.ShareCustomer, CommandBuilder.CreateAsync(() => ShareApiWrapper(ShareWithUserEmail), () => CanShareCustomerWithUserEmail), () => HasAccessUpdate))
				.WithIsVisible(CanShareCustomerWithUserList || CanShareCustomerWithUserEmail));

	    // Shown only when the batch-processing feature and the matching function permission are
	    // both present, also checked once at build time.
	    buttonGroupsCollection.AddToSpecificGroup(30,
		    new NorrorelMenuButton(BestmixToken.Ribbon_Page_BatchProcessing, BestmixImage.BatchProcessing, CommandBuilder.Create(BatchProcessing), () => true, 100)
			    .WithIsVisible(this.Permissions.HasFeature((NorrorelFeature)BestmixFeature.BatchProcessing, false) && this.Permissions.HasFunctionPermission(BestmixFunctionPermission.CustomerFunction_BatchProcessing)));
    }

    private void BatchProcessing()
    {
        // Rows the user may update are the ones to process; the ids of readable rows are passed to
        // the dialog separately.
        var items = GetSelectedItemsWithUpdatePermission(false);
        var idsWithReadPermission = GetSelectedItemsWithReadPermission(false).Select(x => x.Id).ToList();

        var vm = new SelectBatchProcessingViewModel<ListCustomer>(items, this, idsWithReadPermission, _queuedBackendClient);

        DialogProvider.ShowDialog(vm, this);
    }

	private async Task ShareApiWrapper(Func<Customer, Task> shareFunction)
	{
		// With several rows selected, the user gets a message and nothing is opened; a null list
		// makes the comparison false and the check passes.
		if (GetSelectedListObjects(true)?.Count > 1)
		{
			DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_SelectOnlyOneCustomerToShare, BestmixToken.UiLabel_ShareCustomer,
				MsgBoxButton.Ok, MsgBoxImage.Information);

			return;
		}

		if (SelectedItem is ListCustomer { } listCustomer)
		{
			// Opens the full entity by the row's id so the backend check and share calls work on
			// it.
			var entity = await ApiClient.Open<Customer>(listCustomer.Id);
			// Comparing with true treats a null result as not allowed.
			if ((await ExecuteFunction(ApiFunction.CanCurrentUserShareCustomer, entity)).Result.Bool == true)
			{
				await shareFunction(entity);
			}
			else
			{
				DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NotPossibleToShareCustomer, BestmixToken.UiLabel_ShareCustomer,
					MsgBoxButton.Ok, MsgBoxImage.Information);
			}

			// Closes the entity opened above whether or not sharing ran.
			await ApiClient.Close(entity);
		}
    }

    private async Task ShareWithUserList(Customer entity)
    {
	    // Repeats the wrapper's single-selection guard for this routine.
	    if (GetSelectedListObjects(true)?.Count > 1)
	    {
		    DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_SelectOnlyOneCustomerToShare, BestmixToken.UiLabel_ShareCustomer,
			    MsgBoxButton.Ok, MsgBoxImage.Information);

		    return;
	    }

        // The backend returns the ids of users this customer may be shared with; the filter limits
        // the selection dialog to those ids.
        var userIdsResult = await ExecuteFunction(ApiFunction.GetPossibleUsersToShareCustomerWith, entity);

        var filter = new NorrorelFilter<ListUser>(user => user.Id, userIdsResult.Result.IntListNonNullable);
        var dialog = new SelectFromListDialogViewModel<ListUser>(true, filter);

        if (await DialogProvider.ShowDialog(dialog, this))
        {
            // Ids are taken through IListObject from each chosen user.
            List<int> selectedUserIds = [.. dialog.SelectedItems.Select(user => ((IListObject)user).Id)];
            // Sends every chosen id in one call.
            await ExecuteFunction(ApiFunction.AddSharedCustomersForCustomer, entity, new FunctionArgument().WithIntList(selectedUserIds));
            DialogProvider.ShowHideableDialog(this, BestmixDomainType.Customer.TranslateTokenPlural, BestmixToken.MsgBox_CustomerIsSuccessfullyShared, BestmixToken.UiLabel_ShareCustomer, MsgBoxButton.Ok, MsgBoxImage.Asterisk);
        }
    }

    private async Task ShareWithUserEmail(Customer entity)
    {
        // On confirm, the dialog's UserId is sent as a one-element list, the same call used for
        // list sharing.
        var dialog = new ShareCustomerWithEmailDialogViewModel(entity, this);
        if (await DialogProvider.ShowDialog(dialog, this))
        {
            await ExecuteFunction(ApiFunction.AddSharedCustomersForCustomer, entity, new FunctionArgument().WithIntList([dialog.UserId]));
            DialogProvider.ShowHideableDialog(this, BestmixDomainType.Customer.TranslateTokenPlural, BestmixToken.MsgBox_CustomerIsSuccessfullyShared, BestmixToken.UiLabel_ShareCustomer, MsgBoxButton.Ok, MsgBoxImage.Asterisk);
        }
    }

    protected override INorrorelFilter CreateOverviewFilter()
    {
        // Combines the base overview filter with the Id -1 exclusion using And, so both must hold.
        var filter = new NorrorelFilter<ListCustomer>(NorrorelBooleanOperator.And, base.CreateOverviewFilter(), CreateFilterHideBaseCustomer());

        return filter;
    }

    private INorrorelFilter CreateFilterHideBaseCustomer()
    {
        var customerFilter = new NorrorelFilter<ListCustomer>();
        // NotSame against -1 removes only the row with that Id; no parentheses are added around
        // the clause.
        customerFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotSame, -1,
			NorrorelFilterFieldParenthesisMode.NoParenthesis);

        return customerFilter;
    }

    protected override DeleteConfirmationViewModel CreateDeleteConfirmationDialogViewModel(IEnumerable<ListCustomer> selectedItems)
    {
        // Uses a customer-specific confirmation that also receives the TabManager.
        return new DeleteCustomerConfirmationViewModel(TabManager, selectedItems);
    }

	public override async Task Delete()
	{
		// Non-admins get a message and base deletion never runs, whatever other delete permissions
		// they hold.
		if (!Permissions.IsAdmin)
		{
			DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_CannotDeleteBecauseInsufficientPermissions, BestmixToken.MsgBox_DeleteCustomersTitle);
			return;
		}

		await base.Delete();
	}
}
