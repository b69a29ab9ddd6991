/*
 * Lets the user edit the template, customer and, when statuses are enabled, status of every
 * ingredient in a multi-copy grid before the copy is saved. CreateGridContext builds on the base
 * grid and adds one foreign-key lookup column per field, each filtered by the user's Update
 * permission. Each column's selection callback runs an API function on that row's entity and then
 * raises a change notification so the grid re-reads the row. OnListSelectedCustomerSelected
 * applies one customer to all copied rows at once. The copy method from the shared
 * CopyMultipleContext decides which permission version applies to templates and whether the
 * customer can be edited.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Ingredients;

[UseViewFrom(typeof(ChangeMultipleEntityFieldsViewModel<>))]
public class ChangeMultipleIngredientFieldsViewModel : ChangeMultipleEntityFieldsViewModel<Ingredient>
{
    private readonly NorrorelFilter<ListCustomer> _customerFilter;

    public ChangeMultipleIngredientFieldsViewModel(CopyMultipleContext<Ingredient> copyMultipleContext, NorrorelFilter<ListCustomer> customerFilter) : base(copyMultipleContext)
    {
        _customerFilter = customerFilter;
        _ = new ApplicationSettings(ClientContext);
    }

    /// <summary>
    /// Builds on the base grid context, so any columns it defines come before the template,
    /// customer and status columns added here.
    /// </summary>
    public override async Task<NorrorelGridContext<CopyMultipleRow<Ingredient>>> CreateGridContext()
    {
        var context = await base.CreateGridContext();
        var appSettings = new ApplicationSettings(ClientContext);

        // Templates are checked against only one permission version: General for
        // CopyMethod.CopyToNew and Customer for every other copy method.
        var permissionVersionsToCheck = new HashSet<string>
        {
            CopyMultipleContext.CopyMethod == CopyMethod.CopyToNew
                ? PermissionVersions.HasCustomerPermissionVersion.General.Name
                : PermissionVersions.HasCustomerPermissionVersion.Customer.Name
        };

        var listIngredientTemplates = await ApiClient.GetListObjects<ListIngredientTemplate>();
        // Keeps only the templates whose TemplateId the user may set with Update permission on
        // this domain type, under the chosen permission version.
        listIngredientTemplates = Permissions.FilterForGivenDomainTypeSecurityProperty(listIngredientTemplates, DomainType, nameof(Bestmix.Domain.DomainObjectInterfaces.IHasTemplate.TemplateId), Norrorel.Framework.Enums.EntityPermission.Update, permissionVersionsToCheck);
        context.AddFieldForeignKeyLookup(null,
            BestmixToken.Field_Template,
            x => x.Entity.IngredientTemplate,
            listIngredientTemplates,
            onSelectItemChanged: SetTemplate);

        context.UserSettings = CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_CopyMultipleGrid);

        // Customers are filtered by Update permission on CustomerId, with no permission-version
        // set.
        var listCustomers = await ApiClient.GetListObjects<ListCustomer>();
        listCustomers = Permissions.FilterForGivenDomainTypeSecurityProperty(listCustomers, DomainType, nameof(Norrorel.Framework.DomainObjectInterfaces.IHasCustomerId.CustomerId), Norrorel.Framework.Enums.EntityPermission.Update);
        // The customer column is read-only for CopyToNew. In all other modes an empty cell is
        // highlighted as a required value.
        context.AddFieldForeignKeyLookup(null,
                BestmixToken.Field_Customer,
                x => x.Entity.Customer,
                listCustomers,
                _customerFilter,
                null,
                onSelectItemChanged: SetCustomer)
            .WithDecorator(Decorating)
            .WithIsEditable(CopyMultipleContext.CopyMethod != CopyMethod.CopyToNew);

        if (appSettings.UseStatuses)
        {
            // Only statuses whose ForDomainTypeName is the Ingredient type are loaded. They are
            // then filtered by Update permission and sorted by Sequence, so the lookup lists them
            // in workflow order.
            var statuses = await ApiClient.GetListObjects<ListStatus>(ApiFilter.ForField(nameof(Status.ForDomainTypeName), BestmixDomainType.Ingredient.Name));
            statuses = Permissions.FilterAllowedListObjects(statuses, Norrorel.Framework.Enums.EntityPermission.Update)
                .OrderBy(x => x.Sequence)
                .ToList();
            // The status column is hidden, but its selection callback still writes StatusId
            // through SetStatus.
            context.AddFieldForeignKeyLookup(null,
                    BestmixToken.Field_Status,
                    x => x.Entity.Status,
                    statuses,
                    onSelectItemChanged: SetStatus)
                .WithIsVisible(false);
        }


        return context;
    }

    /// <summary>
    /// IsSetCustomerExecuting stays true while the server call runs, so bound UI can show that a
    /// customer assignment is in progress.
    /// </summary>
    private async Task SetCustomer(CopyMultipleRow<Ingredient> row, ListCustomer customer)
    {
        IsSetCustomerExecuting = true;
        // Writes the customer through the generic SetForeignKey function, passing the property
        // name followed by the selected id.
        await ExecuteFunction(NorrorelApiFunction.SetForeignKey, row.Entity, new FunctionArgument().WithString("CustomerId").WithInt(customer.Id));
        NotifyRowEntityChange(row);
        IsSetCustomerExecuting = false;
    }

    private async Task SetStatus(CopyMultipleRow<Ingredient> row, ListStatus status)
    {
        IsSetStatusExecuting = true;
        await ExecuteFunction(NorrorelApiFunction.SetForeignKey, row.Entity, new FunctionArgument().WithString("StatusId").WithInt(status.Id));
        NotifyRowEntityChange(row);
        IsSetStatusExecuting = false;
    }

    /// <summary>
    /// The boolean argument is always false here, whereas the single-copy wizard computes it from
    /// the copy method.
    /// </summary>
    private async Task SetTemplate(CopyMultipleRow<Ingredient> row, ListIngredientTemplate template)
    {
        await ExecuteFunction(ApiFunction.IngredientSetTemplate, row.Entity, new IngredientSetTemplateArg(template.Id,false));
        NotifyRowEntityChange(row);
    }

    /// <summary>
    /// The row's Entity reference is unchanged, so the grid needs this notification to refresh the
    /// cells bound to the modified entity.
    /// </summary>
    private void NotifyRowEntityChange(CopyMultipleRow<Ingredient> row)
    {
        row.NotifyOfPropertyChange(nameof(CopyMultipleRow<Ingredient>.Entity));
    }

    /// <summary>
    /// An empty cell gets a light-red background, a cancel image and the required-value tooltip.
    /// Any filled value gets no decoration.
    /// </summary>
    private NorrorelGridCellDecoration? Decorating(RowCellValue rowCell)
    {
        if (rowCell.CellValue == null)
        {
            return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel,
                BestmixToken.Tooltip_RequiredValueNotFilled);
        }
        return null;
    }

    public override async Task OnListSelectedCustomerSelected(ListCustomer arg)
    {
        // A cleared selection (null) is sent as customer id 0 to every row.
        int customerId = arg?.Id ?? 0;
        // Select followed by ToList starts every row's SetForeignKey call at once rather than one
        // after another. ListSelectedCustomer ends up as the customer of whichever row finishes
        // last.
        var taskList = CopiedEntities.Select(async row => {
            await ExecuteFunction(NorrorelApiFunction.SetForeignKey, row.Entity, new FunctionArgument().WithString("CustomerId").WithInt(customerId));
            NotifyRowEntityChange(row);
            ListSelectedCustomer = row.Entity.Customer;
        }).ToList();

        // Awaits the tasks in the order they complete; awaiting each finished task again rethrows
        // its exception, if any.
        while (taskList.Count > 0)
        {
            var task = await Task.WhenAny(taskList);
            taskList.Remove(task);
            await task;
        }
    }
}
