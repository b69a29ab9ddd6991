/*
 * Parameter list screen built on the shared Bestmix overview, reusing the generic overview's view.
 * It adds a batch processing button to the base menu groups. The data is reloaded when the working
 * dataset's unit system id changes, or when a self-originated notification concerns the currently
 * selected unit system. The base handlers run in both cases. The batch processing dialog receives
 * only the selected items returned by the update-permission query.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Norrorel.Framework.Frontend.Classes.Menu;

namespace Bestmix.Frontend.ViewModels.Management
{
    /// <summary>
    /// Tells the framework to display this view model with the view registered for the generic
    /// parameter overview instead of a dedicated one.
    /// </summary>
    [UseViewFrom(typeof(OverviewViewModel<ListParameter>))]
    public class ParameterOverviewViewModel : BestmixOverviewViewModel<ListParameter>
    {
        protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
        {
            // Base groups are built first so the extra button is merged into them rather than
            // replacing them.
            NorrorelMenuItemGroupCollection menuItemGroups = await base.CreateGroupedButtons();

            NorrorelMenuItem[] menuItemsForGroup_Norrorel_GeneralOther =
            [
                new NorrorelMenuButton(BestmixToken.Ribbon_Page_BatchProcessing, BestmixImage.BatchProcessing, CommandBuilder.Create(BatchProcessing))
                    .WithIsVisible(Permissions.HasFeature(BestmixFeature.BatchProcessing) && Permissions.HasFunctionPermission(BestmixFunctionPermission.ParameterFunction_BatchProcessing))
            ];

            // Appended to the existing group identified by 30 instead of forming a new group.
            menuItemGroups.AddToSpecificGroup(30, menuItemsForGroup_Norrorel_GeneralOther);

            return menuItemGroups;
        }

        public override async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
        {
            await base.HandleAsync(key, cancellationToken);

            // Only a unit system change reloads the list here; all other keys are handled solely
            // by the base.
            if (key == BestmixWorkingDatasetKey.UnitSystemId)
            {
                await RefreshData(true, true);
            }
        }

        public override async Task HandleAsync(List<Norrorel.Framework.Notifications.EntityNotification> notifications, CancellationToken cancellationToken)
        {
            // Only self-originated notifications are considered for the unit-system check; all
            // notifications are passed on to the base handler.
            List<Norrorel.Framework.Notifications.EntityNotification> selfOriginatedNotifications = notifications.Where(x => x.IsSelfOriginated).ToList();
            // Domain type is matched by the exact string "UnitSystem", case-sensitive.
            List<Norrorel.Framework.Notifications.EntityNotification> unitSystemNotifications = selfOriginatedNotifications.Where(x => x.DomainObjectType == "UnitSystem").ToList();

            if (unitSystemNotifications.Any())
            {
                // A fresh working dataset is read from the client context to get the currently
                // selected unit system id.
                WorkingDataSet wds = new(ClientContext);

                // Any() yields a single refresh even when several match, e.g. notifications for
                // ids 3, 7 and 7 with current id 7 refresh once; with current id 5 nothing
                // refreshes.
                if (unitSystemNotifications.Any(x => wds.UnitSystemId == x.EntityId))
                {
                    await RefreshData(true, true);
                }
            }

            // Runs after any refresh, and receives the full list, not just the self-originated
            // ones.
            await base.HandleAsync(notifications, cancellationToken);
        }

        private void BatchProcessing()
        {
            // The overview itself is passed to the dialog view model along with the permitted
            // selection.
            SelectBatchProcessingViewModel<ListParameter> vm = new(GetSelectedItemsWithUpdatePermission(false), this);
            DialogProvider.ShowDialog(vm, null);
        }
    }
}
