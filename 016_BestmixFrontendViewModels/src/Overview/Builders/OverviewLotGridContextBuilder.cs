/*
 * Sets up the overview grid for lots by mixing the shared default fields with lot-specific columns
 * for material, site, storage, template, dates, quantities, status, references and archive state.
 * AddFields first tries to build ApplicationSettings from the static
 * ViewModelBase.ApplicationServices client context. Later in the method, that object is read only
 * to decide whether the status field is added.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;

using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewLotGridContextBuilder : OverviewGridContextBuilderBase<OverviewLot>
{
    public override void AddFields()
    {
        // The value stays null when no application services are available, so the status check
        // below is false instead of throwing.
        var applicationSettings = default(ApplicationSettings);

        if (ViewModelBase.ApplicationServices != null)
        {
            applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);
        }

        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();

        Context.AddFieldLabel(BestmixToken.UiLabel_Materials,
            nameof(OverviewLot.LinkedMaterial));

        // WithName gives this field the name SiteDescriptionText, while its values still come from
        // SiteDescription.
        Context.AddFieldLabel(BestmixToken.Field_Site,
                nameof(OverviewLot.SiteDescription))
            .WithName("SiteDescriptionText");

        // Storage bin and storage location are registered but hidden with WithIsVisible(false).
        Context.AddFieldLabel(BestmixToken.Field_StorageBin,
                nameof(OverviewLot.StorageBinDescription))
            .WithIsVisible(false);

        Context.AddFieldLabel(BestmixToken.Field_StorageLocation,
                nameof(OverviewLot.StorageLocation))
            .WithIsVisible(false);

        Context.AddFieldLabel(BestmixToken.Field_Template,
            nameof(OverviewLot.LotTemplateDescriptionOrNoDescription));

        // The three date columns bind to the Local-suffixed properties of the lot.
        Context.AddFieldDate(BestmixToken.Field_IntakeDate, nameof(OverviewLot.IntakeDateLocal));
        Context.AddFieldDate(BestmixToken.Field_AvailableDate, nameof(OverviewLot.AvailableDateLocal));
        Context.AddFieldDate(BestmixToken.Field_ShelflifeDate, nameof(OverviewLot.ShelflifeDateLocal));

        // All three quantity columns bind to the Visual-prefixed properties and are right aligned.
        Context.AddFieldNumeric(BestmixToken.Field_AvailableQuantity,
                nameof(OverviewLot.VisualAvailableQuantity))
            .WithAlignment(Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridFieldAlignment.Right);

        Context.AddFieldNumeric(BestmixToken.Field_AllocatedQuantity,
                nameof(OverviewLot.VisualAllocatedQuantity))
            .WithAlignment(Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridFieldAlignment.Right);

        Context.AddFieldNumeric(BestmixToken.Field_Quantity,
                nameof(OverviewLot.VisualQuantity))
            .WithAlignment(Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridFieldAlignment.Right);

        #region Statuses

        // The property pattern fails when applicationSettings is null or UseStatuses is false. The
        // status field is therefore added only when settings exist and have statuses switched on.
        if (applicationSettings is { UseStatuses: true })
        {
            Context.AddDefaultStatusField();
        }

        #endregion

        Context.AddFieldLabel(BestmixToken.Field_InternalReference,
            nameof(OverviewLot.InternalReference));

        Context.AddFieldLabel(BestmixToken.Field_ExternalReference,
            nameof(OverviewLot.ExternalReference));

        Context.AddDefaultOverviewCheckBox(BestmixToken.Field_Archived, nameof(OverviewLot.IsArchived));

        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
