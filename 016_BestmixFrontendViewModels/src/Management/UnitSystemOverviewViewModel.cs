/*
 * Adds a batch-processing button to the unit-system overview. The inherited ribbon groups are
 * built first and the new button is appended to group 30. Pressing the button opens a selection
 * dialog over the items from GetSelectedItemsWithUpdatePermission.
 */
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;

namespace Bestmix.Frontend.ViewModels.Management;

[UseViewFrom(typeof(OverviewViewModel<ListUnitSystem>))]
public class UnitSystemOverviewViewModel : BestmixOverviewViewModel<ListUnitSystem>
{
    protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
    {
        // The base groups are awaited first, so the collection already holds the inherited buttons
        // when the extra one is added.
        var groupedButtons = await base.CreateGroupedButtons();

        // The button's can-execute predicate always returns true. Its visibility is worked out
        // once, when the groups are built, and needs both the batch-processing feature and the
        // unit-system batch-processing function permission.
        groupedButtons.AddToSpecificGroup(30, new NorrorelMenuButton(BestmixToken.Ribbon_Page_BatchProcessing,
                BestmixImage.BatchProcessing, CommandBuilder.Create(BatchProcessing),
                () => true, 100,
                false).WithIsVisible(Permissions.HasFeature(BestmixFeature.BatchProcessing) &&
                                     Permissions.HasFunctionPermission(
                                         DomainObjectFunctionPermissions.BestmixFunctionPermission
                                             .UnitSystem_BatchProcessing))
        );

        return groupedButtons;
    }

    private void BatchProcessing()
    {
        // The selection is taken when the button is clicked and passed to the dialog together with
        // this overview.
        var batchProcessingWrapper =
            new SelectBatchProcessingViewModel<ListUnitSystem>(GetSelectedItemsWithUpdatePermission(), this);

        DialogProvider.ShowDialog(batchProcessingWrapper);
    }
}
