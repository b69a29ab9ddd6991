/*
 * Adds a CalveTix import button to the origin overview and runs that import. CreateGroupedButtons
 * extends the base button groups with a button whose command calls CalveTixGetLocations. That
 * method needs a chosen folder, keeps the grid busy, asks the server to import origins into that
 * folder, reloads the data, then maps the returned code to a message box or the detailed import
 * result dialog.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Business.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Management;

/// <summary>
/// The attribute makes this view model use the view declared for the generic list-origin overview.
/// </summary>
[UseViewFrom(typeof(OverviewViewModel<ListOrigin>))]
public class OriginOverviewViewModel : BestmixOverviewViewModel<ListOrigin>
{
    protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
    {
        // The base groups are built first, so the new button joins the existing group 50 instead
        // of replacing it.
        var collection = await base.CreateGroupedButtons();

        // Shown only when a CalveTix feature and the import permission are both present.
        collection.AddToSpecificGroup(50, new NorrorelMenuButton(BestmixToken.Button_ImportCalveTix, BestmixImage.ImportCalveTix, CommandBuilder.CreateAsync(CalveTixGetLocations))
            .WithIsVisible(Permissions.HasAnyCalveTixFeature() && Permissions.HasFunctionPermission(BestmixFunctionPermission.Origin_ImportOrigins)));

        return collection;
    }

    private async Task CalveTixGetLocations()
    {
        // A negative folder id is treated as no folder chosen: the user is warned and no server
        // call is made. Id 0 passes this check.
        if (CurrentFolderId is < 0)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ImportOriginFolderNotChoosen, BestmixToken.MsgBox_ImportOriginTitle, MsgBoxButton.Ok,
                MsgBoxImage.Warning);
            return;
        }

        // The using declaration keeps the grid busy until the method returns, across the server
        // call, the refresh and the result dialogs.
        using var busyIndicator = new BusyIndicator(this, GridContextCanBeBusy);

        // Taken before the call so the result dialog can report when the import started.
        var importStart = DateTime.Now;
        // The target folder travels as the int argument; the empty Origin only fills the domain
        // object parameter.
        var response = await ExecuteFunction(ApiFunction.ImportOriginsFromCalveTixApi, new Origin(), new FunctionArgument().WithInt(CurrentFolderId));
        // Reloading before the result is shown lets the grid list whatever was imported, even when
        // the import failed partway.
        await RefreshData(true, true);

        // The result code arrives as an int and is cast here; any value not matched below,
        // including OkImportedPartially, goes to the detailed result dialog in the default
        // branch.
        switch ((CalveTixResponseCode)response.Result.Int)
        {
            // Both codes share one generic failure message.
            case CalveTixResponseCode.InvalidURL or CalveTixResponseCode.Error:
                DialogProvider.ShowMessageBox(this, BestmixToken.UiLabel_ImportNotSucceeded, BestmixToken.MsgBox_ImportOriginTitle, MsgBoxButton.Ok,
                    MsgBoxImage.Warning);
                break;
            case CalveTixResponseCode.CannotAuthorize:
                DialogProvider.ShowMessageBox(this, BestmixToken.UiLabel_InvalidCalveTixConnector, BestmixToken.MsgBox_ImportOriginTitle, MsgBoxButton.Ok,
                    MsgBoxImage.Warning);
                break;
            case CalveTixResponseCode.OkImportedEverything:
                // Full success uses a hideable dialog keyed by the origin domain type's token.
                DialogProvider.ShowHideableDialog(this, BestmixDomainType.Origin.TranslateToken, BestmixToken.UiLabel_ImportSucceeded, BestmixToken.MsgBox_ImportOriginTitle, MsgBoxButton.Ok,
                    MsgBoxImage.Warning);
                break;
            default:
                var importExportWizardHelper = new ImportExportWizardHelper(this);

                // A null deserialization result becomes an empty list, so the helper always
                // receives a list; for example, a JSON array of two messages gives two entries.
                var errorList = response.Result.Json.FromJson<List<string>>() ?? [];
                // Only OkImportedPartially counts as a warning; any other unmatched code is
                // passed with hasWarnings false.
                bool hasWarnings = response.Result.Int == (int)CalveTixResponseCode.OkImportedPartially;

                // The helper builds the result from the title, the three outcome labels, the
                // "ImportOrigins" key, the start time and the error messages.
                var result = importExportWizardHelper.CreateResult(BestmixToken.MsgBox_ImportOriginTitle, BestmixToken.UiLabel_ImportSucceeded,
                    BestmixToken.UiLabel_ImportNotSucceeded, BestmixToken.UiLabel_ImportSucceededWithWarnings, "ImportOrigins", importStart,
                    BestmixToken.ErrMsg_BelowOriginsNotImported, errorList.ToList(), hasWarnings);

                importExportWizardHelper.ShowMessage(this, result);
                break;
        }
    }
}
