/*
 * Overview list of approval roles that replaces the default delete confirmation with an
 * approval-role-specific dialog built from the tab manager and the selected roles.
 */
using System.Collections.Generic;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Management;

public class ApprovalRoleOverviewViewModel : BestmixOverviewViewModel<ListApprovalRole>
{
    protected override DeleteConfirmationViewModel CreateDeleteConfirmationDialogViewModel(
        IEnumerable<ListApprovalRole> selectedItems)
    {
        return new DeleteApprovalRoleConfirmationViewModel(TabManager, selectedItems);
    }
}
