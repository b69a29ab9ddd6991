/*
 * Lists sites, leaving out any row whose Id is -1, and adds two buttons to the standard overview
 * bar. The site hierarchy button opens a hierarchy tab. The reset overlays button runs a chain of
 * steps, each of which can stop it: a selection dialog, a server-side permission check, and an
 * optional reason-for-change dialog. Only after those does the reset go to the queued backend
 * client as a background task, which the task manager tracks. The user is told when the queued
 * work has been processed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Sites;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main;

namespace Bestmix.Frontend.ViewModels.Management.SiteManagement;

[UseViewFrom(typeof(OverviewViewModel<ListSite>))]
public class SiteOverviewViewModel : BestmixOverviewViewModel<ListSite>
{
    private readonly IQueuedBackendClient _queuedBackendClient;
    private readonly ApplicationSettings _applicationSettings;

    public SiteOverviewViewModel(IQueuedBackendClient queuedBackendClient)
    {
        _queuedBackendClient = queuedBackendClient;
        _applicationSettings = new ApplicationSettings(ClientContext);
    }

    /// <summary>
    /// Copying is refused for the Id -1 row, the same Id that the overview filter already hides.
    /// </summary>
    public override bool CanCopy => base.CanCopy && SelectedItem.Id != -1;

    protected override INorrorelFilter CreateOverviewFilter()
    {
        var result = (NorrorelFilter<ListSite>)base.CreateOverviewFilter();

        // The new condition is ANDed onto the base filter, so rows with Id -1 are dropped on top
        // of whatever the base already filters.
        result.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.IsNot, -1);

        return result;
    }

    protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
    {
        var buttonGroupsCollection = await base.CreateGroupedButtons();

        var siteHierarchyButton = new NorrorelMenuButton(BestmixToken.Button_Site_Hierarchy, BestmixImage.Site,
                CommandBuilder.Create(ShowHierarchy),
                () => true,
                165)
            .WithIsVisible(Permissions.HasFeature(BestmixFeature.ManageSites) && // Since it's a feature button also do this check even though this feature already is checked on the menu item itself (MenuModelItem class)
                Permissions.HasFunctionPermission(BestmixFunctionPermission.Site_SiteHierarchy));

        // Placed in group 50, separate from the reset button's group 60.
        buttonGroupsCollection.AddToSpecificGroup(50, [siteHierarchyButton]);

        var resetOverlayStocksButton = new NorrorelMenuButton(BestmixToken.Button_ResetOverlays, BestmixImage.ResetOverlay,
                CommandBuilder.CreateAsync(ResetSitesOverlays), () => true, 166)
            .WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.Site_ResetOverlays));

        buttonGroupsCollection.AddToSpecificGroup(60, [resetOverlayStocksButton]);

        return buttonGroupsCollection;
    }

    /// <summary>
    /// The dialog starts with the current selection. Its reset types are limited by the analysis
    /// and price permissions, so a user holding only one of them is offered only that kind of
    /// reset.
    /// </summary>
    private async Task ResetSitesOverlays()
    {
        var selectionDialog = new ResetOverlaysWithSelectFromListDialogViewModel<ListSite>(GetSelectedIds(),
            BestmixToken.MsgBox_ResetOverlaysWarningBothNutrientAndPrice, true, BestmixResetOverlaysType.GetWithPermissions(
                Permissions.HasFunctionPermission(BestmixFunctionPermission.Site_ResetOverlays_Analysis),
                Permissions.HasFunctionPermission(BestmixFunctionPermission.Site_ResetOverlays_Price)));

        // Cancelling the selection dialog ends the command with nothing sent to the server.
        if (!await DialogProvider.ShowDialog(selectionDialog)) return;

        var selectedSiteIds = selectionDialog.SelectedItems.Select(x => x.Id).ToList();

        var canResetAllOverlaysArg = new CanResetAllOverlaysArg(selectionDialog.ResetOverlaysTypeName, selectedSiteIds);

        // The server decides whether the chosen reset type is allowed for all the picked sites.
        // The call is made against a new Site instance, with the sites carried in the argument.
        var canResetOverlaysResult = await ExecuteFunction(ApiFunction.CanResetAllOverlaysForSites, new Site(), canResetAllOverlaysArg);

        if (!canResetOverlaysResult.ResultTo<bool>())
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysInsufficientPermissions, BestmixToken.UILabel_ResetOverlays);
            
            return;
        }

        // The same object is passed on whether or not the dialog below is shown. Its
        // ReasonForChange is what goes with the reset request.
        var auditTrailReasonForChange = new AuditTrailReasonForChange();
        
        // The reason is asked for only when both audit trail settings are on. If either is off,
        // the reset goes ahead without prompting.
        if (_applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailAnalysisValues)
        {
            var reasonForChangeDialog = new Norrorel.Framework.Frontend.ViewModels.CommonControls.ReasonForChangeViewModel(auditTrailReasonForChange);

            if (!await DialogProvider.ShowDialog(reasonForChangeDialog, this)) return;
        }

        // The task is not awaited here, so the command returns at once. The task manager tracks
        // the running reset under the reset overlays label.
        var resetOverlaysForSitesTask = ResetOverlaysForSites(selectionDialog.ResetOverlaysTypeName, selectedSiteIds, auditTrailReasonForChange);

        ApplicationServices.TaskManager.RegisterRunningTask(BestmixToken.Button_ResetOverlays, resetOverlaysForSitesTask);
    }

    private async Task ResetOverlaysForSites(string resetOverlaysTypeName, List<int> selectedSiteIds, AuditTrailReasonForChange auditTrailReasonForChange)
    {
        // EnqueueFunction completes once the request is queued. The returned object's Task
        // completes only when the backend has processed it.
        var resetOverlaysTask = await _queuedBackendClient.EnqueueFunction(BestmixDomainType.Site, ApiFunction.ResetOverlaysForSites,
            new ResetOverlaysArg(resetOverlaysTypeName, selectedSiteIds, auditTrailReasonForChange.ReasonForChange));

        // Await both the queueTask than the processTask

        await resetOverlaysTask.Task;

        // Reached only after processing completes, so the user is told about a finished reset, not
        // a queued one.
        DialogProvider.ShowHideableDialog(this, BestmixDomainType.Site.TranslateTokenPlural, BestmixToken.MsgBox_ResetOverlaysFinished, BestmixToken.Button_ResetOverlays);
    }

    private void ShowHierarchy()
    {
        // Only one hierarchy tab is kept: an open one is brought forward instead of a second being
        // created.
        var existingTab = TabManager.Tabs.OfType<SiteHierarchyViewModel>()
            .FirstOrDefault();

        TabManager.OpenTab(existingTab ?? new SiteHierarchyViewModel());
    }
}
