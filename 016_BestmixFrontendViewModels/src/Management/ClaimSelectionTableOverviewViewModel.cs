/*
 * Overview view model for claim selection tables that adds security checks before copying and
 * before opening for edit. Copy rejects a multiple selection, loads the full table and blocks the
 * copy when a security-blocked claim has child values, and only then opens the copy method dialog.
 * EditEntity loads the full table and refuses to open it when any of its claims is blocked by
 * security.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;

namespace Bestmix.Frontend.ViewModels.Management
{
    /// <summary>
    /// Reuses the view of the generic overview view model.
    /// </summary>
    [UseViewFrom(typeof(OverviewViewModel<>))]
    public class ClaimSelectionTableOverviewViewModel : BestmixOverviewViewModel<ListClaimSelectionTable>
    {

        /// <summary> Overridden because claimselectiontable copies can only be done from customer specific container to customer specific containers, not from management to any container that's not for a customer </summary>
        public override async Task Copy()
        {
            // A copy is only offered for a single item; two or more selected items end with an
            // error message.
            if (GetSelectedIds(true).Count > 1)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_SelectOnlyOneItemForCopy, BestmixToken.UiLabel_Copy_CST, MsgBoxButton.OK, MsgBoxImage.Error);
                return;
            }

            // When SelectedItem is not a ListClaimSelectionTable, the security check is skipped
            // and the dialog still opens.
            if (SelectedItem is ListClaimSelectionTable cst)
            {
                // A value blocks the copy when its claim is BlockedBySecurity and another value
                // has a ParentId equal to its Id. For example, a blocked value with Id 7 and a row
                // with ParentId 7 stops the copy, while a blocked value without children does not.
                ClaimSelectionTable c = await ApiClient.Get<ClaimSelectionTable>(cst.Id);
                // cannot allow copies when any protected claim of the selection has child values; extra security warning
                if (c.ClaimSelectionValues.Any(x => x.Claim.BlockedBySecurity && c.ClaimSelectionValues.Any(y => y.ParentId == x.Id)))
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_CopyCstNoPermissionOnClaim, BestmixToken.UiLabel_Copy_CST, MsgBoxButton.OK, MsgBoxImage.Warning);
                    return;
                }
            }


            // The copy permission flags from the base class decide which copy methods the dialog
            // offers.
            SelectCopyMethodDialogViewModel<ListClaimSelectionTable> selectMethodDialog = new SelectCopyMethodDialogViewModel<ListClaimSelectionTable>(this, CanCopyToNew, CanCopyToNewCustomerSpecific, CanCopyToExisting, AllowCopyToNew, AllowCopyToNewCustomerSpecific, AllowCopyToExisting);
            await DialogProvider.ShowDialog(selectMethodDialog, this);
        }

        /// <summary> overridden because of securitycheck of the claims provided </summary>
        public override async Task EditEntity(ListClaimSelectionTable listObject, string entityPassword = null)
        {
            ClaimSelectionTable cst = await ApiClient.Get<ClaimSelectionTable>(listObject.Id);
            // Stricter than Copy: any blocked claim prevents opening, whether or not it has child
            // values.
            if (cst.ClaimSelectionValues.Any(x => x.Claim.BlockedBySecurity))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoPermissionOnClaim, BestmixToken.ErrMsg_PermissionToOpen.WithParamsToLower(BestmixToken.UiLabel_ClaimSelectionTable), MsgBoxButton.OK, MsgBoxImage.Warning);
                return;
            }
            // Only tables without blocked claims reach the base edit flow.
            await base.EditEntity(listObject, entityPassword);
        }

    }
}
