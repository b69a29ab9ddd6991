/*
 * Shows a product's approval status for each role in a grid and lets the current user approve or
 * reject the roles they belong to. On initialization a grid context is built whose rows are read
 * from the entity's ApprovalRoleStatuses. ApplyStatusToGridRows keeps only the user's roles whose
 * status differs from the target and that are not security-blocked. It then opens the
 * approve/reject dialog when more than one row qualifies, or asks for confirmation and applies the
 * status locally for a single row. UpdateGridRows copies the results onto the entity's rows and
 * calls the constructor callback only when at least one row matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Products;

public class ProductApprovalStatusViewModel : FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Product>
{
    /// <summary>
    /// Callback run after at least one role row has taken a new status.
    /// </summary>
    private Action _actionOnApprovalStatusChange;
    private NorrorelGridContext<ProductApprovalRoleStatus> _gridContext;

    public override NorrorelTranslateToken DisplayToken { get => BestmixToken.Navigation_ApprovalStatus; }

    public ProductApprovalStatusViewModel(Action actionOnApprovalStatusChange)
    {
        _actionOnApprovalStatusChange = actionOnApprovalStatusChange;
    }

    public NorrorelGridContext<ProductApprovalRoleStatus> GridContext
    {
        get => _gridContext;
        set
        {
            // Only a different instance raises PropertyChanged, so assigning the same context
            // again does not refresh bindings.
            if (Equals(_gridContext, value))
            {
                return;
            }

            _gridContext = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }

    /// <inheritdoc/>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Built after the base initialization has run, because the grid reads Entity and
        // UserSettingsService.
        GridContext = CreateApprovalRoleRows();
    }

    private NorrorelGridContext<ProductApprovalRoleStatus> CreateApprovalRoleRows()
    {
        NorrorelGridContext<ProductApprovalRoleStatus> approvalRoleGridContext = new NorrorelGridContext<ProductApprovalRoleStatus>();

        approvalRoleGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.DisplayCode);
        approvalRoleGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.DisplayDescription);
        // The extended description column is defined but starts hidden.
        approvalRoleGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.DisplayExtendedDescription).WithIsVisible(false);
        approvalRoleGridContext.AddFieldLabel(BestmixToken.Field_ApprovalRoleStatus, x => x.DisplayApprovalStatus);

        approvalRoleGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedBy, x => x.DisplayModifiedBy);
        approvalRoleGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedOn, x => x.DisplayModifiedOn);

        approvalRoleGridContext.ShowIndicator = false;

        // A delegate rather than a fixed list, so the grid reads the entity's current collection
        // each time. Changes made in UpdateGridRows then show without replacing the context.
        approvalRoleGridContext.DynamicItems = () => Entity.ApprovalRoleStatuses;

        // Column layout for this grid is stored per user under this key.
        var userSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.User_ApprovalRoleGrid);
        approvalRoleGridContext.UserSettings = userSetting;

        return approvalRoleGridContext;
    }

    public async Task ApplyStatusToGridRows(BestmixApprovalStatus toStatus)
    {
        // With no role rows there is nothing to apply, so it returns silently with no message.
        if (!Entity.ApprovalRoleStatuses.Any())
        {
            return;
        }

        // A non-zero LoggedInAsUserId takes precedence. For example, LoggedInAsUserId 0 and
        // LoggedInUserId 12 give 12.
        int userId = ClientContext.Session.LoggedInAsUserId != 0 ? ClientContext.Session.LoggedInAsUserId : ClientContext.Session.LoggedInUserId;
        // Fetches the latest version so role membership checks use current data.
        var currentUser = await SharedBusinessServices.DomainObjectCache.Cache<Domain.DomainObjects.User>(userId, shouldFetchLatestVersion: true);

        bool isApproval = toStatus == BestmixApprovalStatus.Approved;
        NorrorelTranslateToken modalTitle = isApproval ? BestmixToken.UILabel_ApproveProduct : BestmixToken.UILabel_RejectProduct;

        // Keeps only the rows whose ApprovalRoleId is among the user's role ids.
        List<ProductApprovalRoleStatus> userApprovalRoles = Entity.ApprovalRoleStatuses.Where(x => currentUser.BelongsToApprovalRoleIds.Contains(x.ApprovalRoleId)).ToList();
        if (!userApprovalRoles.Any())
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoApprovalRolesToYou, modalTitle, MsgBoxButton.Ok, MsgBoxImage.Warning, defaultButton: MsgBoxResult.Yes);
            return;
        }

        // only the roles with a different status than the status we are applying
        List<ProductApprovalRoleStatus> userApprovalRolesToApplyFor = userApprovalRoles.Where(x => x.ApprovalStatus.Name != toStatus.Name).ToList();
        // Statuses are compared by Name, not by instance.
        if (!userApprovalRolesToApplyFor.Any())
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ApprovalRoleStatusAlreadyApplied, modalTitle, MsgBoxButton.Ok, MsgBoxImage.Warning, defaultButton: MsgBoxResult.Yes);
            return;
        }

        // only the roles we can apply for
        var targetRowsToUpdate = userApprovalRolesToApplyFor.Where(x => !x.IsApprovalRoleSecurityBlocked).ToList();
        // Security-blocked roles are dropped even when the user belongs to them.
        if (!targetRowsToUpdate.Any())
        {
            DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_InsufficientPermissions, modalTitle, MsgBoxButton.Ok, MsgBoxImage.Warning, defaultButton: MsgBoxResult.Yes);
            return;
        }

        List<ProductApprovalRoleStatus> updatedRoleStatuses;
        // only open the modal if there are more items than the one the button was executed from
        if (targetRowsToUpdate.Count > 1)
        {
            // Only this product's id is passed, and canLoadProducts is false, so the dialog works
            // on this product alone.
            var productApprovalStatusViewModel = new ProductApproveRejectDialogViewModel(isApproval, new int[] { Entity.Id }, canLoadProducts: false);
            bool approveRejectSuccess = await DialogProvider.ShowDialog(productApprovalStatusViewModel, this);

            if (approveRejectSuccess)
            {
                // The parent reloads only on success. The updated rows are still read from the
                // dialog whatever the result.
                await ParentViewModel.RefreshData(triggeredByNotification: false);
            }
            updatedRoleStatuses = productApprovalStatusViewModel.UpdatedProductApprovalRoleRows;
        }
        else
        {
            // Exactly one row remains here, since zero rows returned earlier and more than one
            // took the dialog branch.
            ProductApprovalRoleStatus userApprovalRoleToApplyFor = targetRowsToUpdate.Single();

            // Rejecting a role on a product that was already sent needs an extra warning. A null
            // result from closing the box counts as No.
            if (!isApproval && userApprovalRoleToApplyFor.IsProductSent())
            {
                bool sentApprovalWarningAccepted = DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_WarningRejectApprovalRolesForSentProduct,
                    BestmixToken.UILabel_RejectSentProduct,
                    MsgBoxButton.YesNo, MsgBoxImage.Exclamation, defaultButton: MsgBoxResult.Yes) ?? false;
                if (!sentApprovalWarningAccepted)
                {
                    return;
                }
            }

            // The translated button label, lowercased, is inserted into the confirmation text.
            string toStatusName = (isApproval ? BestmixToken.Button_Approve : BestmixToken.Button_Reject).TokenTranslatedValue.ToLower();
            NorrorelTranslateToken confirmAssignApprovalRoleStatusToken = BestmixToken.MsgBox_ApplyStatusToApprovalRole.WithParams(toStatusName);

            bool assignSuccess = DialogProvider.ShowMessageBox(this, confirmAssignApprovalRoleStatusToken, modalTitle,
                                                                        MsgBoxButton.YesNo, MsgBoxImage.Question,
                                                                        defaultButton: MsgBoxResult.Yes) ?? false;

            // Declining yields an empty list, so UpdateGridRows changes nothing and skips the
            // callback.
            updatedRoleStatuses = assignSuccess
                ? ApprovalRoleHelper.ApplyStatusToProductRoleStatuses(targetRowsToUpdate, toStatus, currentUser.Code, currentUser.BelongsToApprovalRoleIds)
                : new List<ProductApprovalRoleStatus>();
        }

        UpdateGridRows(updatedRoleStatuses);
    }

    private void UpdateGridRows(List<ProductApprovalRoleStatus> updatedRoles)
    {
        // Each role id may appear only once in updatedRoles, since ToDictionary throws on a
        // duplicate key.
        Dictionary<int, ProductApprovalRoleStatus> updatedRolesDict = updatedRoles.ToDictionary(x => x.ApprovalRoleId, x => x);
        List<ProductApprovalRoleStatus> rowsToUpdate = Entity.ApprovalRoleStatuses.Where(x => updatedRolesDict.ContainsKey(x.ApprovalRoleId)).ToList();
        rowsToUpdate.ForEach(x =>
        {
            var updatedRow = updatedRolesDict[x.ApprovalRoleId];
            // Only status name and modification fields are copied onto the existing entity
            // objects, which the grid reads through DynamicItems.
            x.ApprovalStatusName = updatedRow.ApprovalStatusName;
            x.ModifiedBy = updatedRow.ModifiedBy;
            x.ModifiedOn = updatedRow.ModifiedOn;
        });

        if (!rowsToUpdate.Any())
        {
            return;
        }

        // Reached only when some entity row matched an updated role.
        _actionOnApprovalStatusChange.Invoke();
    }
}
